// Stand-in for the iTween tween library (outside code): Hash, ValueTo, FadeTo, AudioTo, Stop, StopByName and EaseType.
// Each tween is an iTween component on the target object, advanced by Time.deltaTime in Update, so it runs only
// while the object is active and dies with it. Handlers are called by name like SendMessage.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour {
	public enum EaseType { linear, easeInQuad, easeInOutCirc }

	enum Kind { Value, Fade, Audio }

	static readonly List<iTween> tweens = new List<iTween>();

	static iTween() {
		PlayerLoop.onReset += () => tweens.Clear();
	}

	Kind kind;
	bool running;
	float time, elapsed;
	EaseType ease;
	object from, to;
	float fromA, toA, fromPitch, toPitch;
	string onUpdate, onComplete, tweenName;
	GameObject completeTarget;

	public static Hashtable Hash(params object[] args) {
		var h = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2) {
			h[args[i]] = args[i + 1];
		}
		return h;
	}

	public static void ValueTo(GameObject target, Hashtable args) {
		Launch(target, args, Kind.Value);
	}

	public static void FadeTo(GameObject target, float alpha, float time) {
		FadeTo(target, Hash("alpha", alpha, "time", time));
	}
	public static void FadeTo(GameObject target, Hashtable args) {
		Launch(target, args, Kind.Fade);
	}

	public static void AudioTo(GameObject target, float volume, float pitch, float time) {
		AudioTo(target, Hash("volume", volume, "pitch", pitch, "time", time));
	}
	public static void AudioTo(GameObject target, Hashtable args) {
		Launch(target, args, Kind.Audio);
	}

	/// <summary>Ends the tweens of this object.</summary>
	public static void Stop(GameObject target) {
		StopByName(target, null);
	}
	/// <summary>Ends the tweens of this object that were given this name (null: all of them).</summary>
	public static void StopByName(GameObject target, string name) {
		tweens.RemoveAll(t => t == null);
		foreach (var t in tweens.ToArray()) {
			if (t.gameObject == target && (name == null || t.tweenName == name)) t.Kill();
		}
	}

	static void Launch(GameObject target, Hashtable args, Kind kind) {
		tweens.RemoveAll(t => t == null);
		// A new FadeTo / AudioTo replaces the object's running one; ValueTo tweens run side by side.
		if (kind != Kind.Value) {
			foreach (var t in tweens.ToArray()) {
				if (t.kind == kind && t.gameObject == target) t.Kill();
			}
		}
		var tw = target.AddComponent<iTween>();
		tw.kind = kind;
		tw.time = args.Contains("time") ? Convert.ToSingle(args["time"]) : 1f;
		tw.ease = args["easetype"] is EaseType ? (EaseType)args["easetype"] : EaseType.linear;
		tw.onUpdate = args["onupdate"] as string;
		tw.onComplete = args["oncomplete"] as string;
		tw.tweenName = args["name"] as string;
		tw.completeTarget = args["oncompletetarget"] as GameObject ?? target;
		switch (kind) {
		case Kind.Value:
			tw.from = args["from"];
			tw.to = args["to"];
			break;
		case Kind.Fade:
			tw.fromA = target.GetComponent<Renderer>().material.color.a;
			tw.toA = Convert.ToSingle(args["alpha"]);
			break;
		case Kind.Audio:
			var a = target.GetComponent<AudioSource>();
			tw.fromA = a.volume;
			tw.toA = args.Contains("volume") ? Convert.ToSingle(args["volume"]) : a.volume;
			tw.fromPitch = a.pitch;
			tw.toPitch = args.Contains("pitch") ? Convert.ToSingle(args["pitch"]) : a.pitch;
			break;
		}
		tw.running = true;
		tweens.Add(tw);
		// A fade or audio tween of no time applies at once; a ValueTo of no time ends in its first Update.
		if (kind != Kind.Value && tw.time <= 0) tw.Finish();
	}

	void Update() {
		if (!running) return;
		elapsed += Time.deltaTime;
		if (elapsed >= time) {
			Finish();
			return;
		}
		Apply(Ease(ease, elapsed / time), false);
	}

	void Finish() {
		Apply(1f, true);
		Kill();
		if (onComplete != null) completeTarget.SendMessage(onComplete);
	}

	void Kill() {
		running = false;
		tweens.Remove(this);
		Destroy(this);
	}

	/// <summary>Sets the value at eased progress p; at the end the exact target values.</summary>
	void Apply(float p, bool end) {
		switch (kind) {
		case Kind.Value:
			object v;
			if (end) {
				v = to is Vector2 ? to : Convert.ToSingle(to);
			} else if (from is Vector2) {
				Vector2 f = (Vector2)from, t = (Vector2)to;
				v = new Vector2(f.x + (t.x - f.x) * p, f.y + (t.y - f.y) * p);
			} else {
				float f = Convert.ToSingle(from), t = Convert.ToSingle(to);
				v = f + (t - f) * p;
			}
			if (onUpdate != null) gameObject.SendMessage(onUpdate, v);
			break;
		case Kind.Fade:
			var r = GetComponent<Renderer>();
			Color c = r.material.color;
			c.a = end ? toA : fromA + (toA - fromA) * p;
			r.material.color = c;
			break;
		case Kind.Audio:
			var a = GetComponent<AudioSource>();
			a.volume = end ? toA : fromA + (toA - fromA) * p;
			a.pitch = end ? toPitch : fromPitch + (toPitch - fromPitch) * p;
			break;
		}
	}

	static float Ease(EaseType type, float t) {
		switch (type) {
		case EaseType.easeInQuad:
			return t * t;
		case EaseType.easeInOutCirc:
			return t < 0.5f
				? (1f - (float)Math.Sqrt(1f - 4f * t * t)) / 2f
				: ((float)Math.Sqrt(1f - (2f - 2f * t) * (2f - 2f * t)) + 1f) / 2f;
		default:
			return t;
		}
	}
}
