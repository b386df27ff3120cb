// Stand-in for the Unity engine's renderer, sound and effect components (UnityEngine): Renderer, SpriteRenderer,
// AudioSource, ParticleSystem, CanvasGroup. Nothing is drawn or heard: they hold the state the scripts set.
namespace UnityEngine {
	public class Renderer : Component {
		public bool enabled = true;
		Material m_Material;

		/// <summary>This renderer's own Material (white), made on first access; a copied renderer makes its own.</summary>
		public Material material {
			get {
				if (m_Material == null || m_Material.owner != this) {
					m_Material = m_Material == null ? new Material("Default-Material") : new Material(m_Material);
					m_Material.owner = this;
				}
				return m_Material;
			}
		}
	}

	public class SpriteRenderer : Renderer {
		public Sprite sprite;
		public Color color = Color.white;
		public int sortingOrder;
		public string sortingLayerName = "Default";
	}

	public class AudioSource : Behaviour {
		public AudioClip clip;
		public float volume = 1;
		public float pitch = 1;
		bool playing;

		public bool isPlaying { get { return playing; } }
		public void Play() { playing = true; }
	}

	/// <summary>No simulation: Play emits (one live particle), Stop ends emission and its particles, Clear removes the particles.</summary>
	public class ParticleSystem : Component {
		bool playing;
		int count;

		public bool isPlaying { get { return playing; } }
		public bool isPaused { get { return false; } }
		public bool isStopped { get { return !playing; } }
		public int particleCount { get { return count; } }

		public void Play() {
			playing = true;
			count = 1;
		}
		public void Stop() {
			playing = false;
			count = 0;
		}
		public void Clear() { count = 0; }
	}

	public class CanvasGroup : Component {
		public float alpha = 1;
	}
}
