/*
 * Provides parameterless public methods, usable as UI button callbacks, that play, stop and clear
 * the ParticleSystem assigned in the Inspector, and log its state flags.
 */
using UnityEngine;

public class DebugTestButton : MonoBehaviour {
    public ParticleSystem myParticleSystem;

    public void Particle_Play(){
        myParticleSystem.Play();
    }

    public void Particle_Stop(){
        myParticleSystem.Stop();
    }

    public void Particle_Clear(){
        myParticleSystem.Clear();
    }

    /// <summary>
    /// Logs isPaused, isPlaying and isStopped, one per line, so the effect of the other three calls
    /// can be checked.
    /// </summary>
    public void Particle_DumpStatus(){
        Debug.Log(
            "Particle Status Dump:\n" +
            "isPaused=" + myParticleSystem.isPaused + "\n" +
            "isPlaying=" + myParticleSystem.isPlaying + "\n" +
            "isStopped=" + myParticleSystem.isStopped + "\n"
        );
    }
}
