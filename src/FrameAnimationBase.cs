/*
 * Plays a list of sprites one at a time, every intervalSec, through a coroutine that restarts
 * itself. Each sprite goes to the virtual Updater, which subclasses implement to draw it. Play
 * resets to frame 0 and starts the loop. Stop only clears flags, so the loop ends at its next
 * step.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// スプライトアニメーューションクラス
/// 
/// GameObjectの参照を保持しないので基底クラスとして使われる前提。
/// フレームごとのスプライト更新処理は各フレームアニメクラスで継承とoverride必須。
/// 
/// </summary>
public class FrameAnimationBase : MonoBehaviour
{
	public List<Sprite> _sprites = new List<Sprite> ();
	
	private int _currentFrame = 0;

	public bool playOnAwake = false;
	public bool looping = false;
	
	private bool _isPlaying = false;
	public float intervalSec = 0.1f;

	private bool started = false;

	public List<Sprite> sprites {
		get {
			return _sprites;
		}

		set {
			_sprites = value;
			_currentFrame = 0;
			// Draws the first sprite at once; an empty list makes [0] throw.
			Updater (_sprites [0]);
		}
	}

	public int currentFrame {
		get {
			return _currentFrame;
		}
	}

	public bool isPlaying {
		get {
			return _isPlaying;
		}
	}

	public bool isStopped {
		get {
			return !_isPlaying;
		}
	}
	
	public void Play ()
	{
		_isPlaying = true;
		_currentFrame = 0;
		StartCoroutine (AnimationUpdate ());
	}
	
	public void Stop ()
	{
		_isPlaying = false;
		started = false;
	}

	public virtual void Updater (Sprite sprite)
	{
	}

	IEnumerator AnimationUpdate ()
	{
		// 2回動いている場合はbreak
		if (started) {
			yield break;
		}
		started = true;
		
		yield return new WaitForSeconds (intervalSec);
		
		Updater (_sprites [_currentFrame % _sprites.Count]);
		
		_currentFrame++;
		
		// ループしない設定であれば、終了時再生終了
		if (!looping && _currentFrame == _sprites.Count) {
			Stop ();
			
			_currentFrame = 0;
		}
		
		started = false;
		
		if (_isPlaying)
			StartCoroutine (AnimationUpdate ());
	}
	
}
