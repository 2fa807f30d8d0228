// Part of the stand-ins for LeanTween and iTween: what the two share. A tween on one object waits
// out its delay, reads where it starts (Begin), then sets the object (Apply) every frame over
// scaled game time; the easing curves both libraries name; the colour a fade works on.
// Public only because LTDescr, which the scripts get back from LeanTween, derives from it; none of
// its members is open to the scripts.
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class Tweening {
	internal Tweening(){ }

	internal GameObject go;
	internal float time, delay, elapsed;
	internal int loops = 1;			// legs (ping-pong) or cycles (clamp) still to run, this one included; -1 = for ever
	internal bool pingPong, started, backwards, dead;

	// Reads the starting value, once the delay is over.
	internal abstract void Begin();
	// Sets the object at time progress r (0..1) of the leg, already turned round for a ping-pong's way back.
	internal abstract void Apply(float r);

	// One frame of dt; true when the tween has just ended (it is then dead).
	bool Step(float dt){
		if (!started) {
			if (delay > 0) {
				delay -= dt;
				if (delay > 0) return false;
				dt = -delay;
				delay = 0;
			}
			Begin();
			started = true;
		}
		elapsed += dt;
		bool legDone = elapsed >= time;
		float r = legDone || time <= 0 ? 1f : elapsed / time;
		Apply(backwards ? 1f - r : r);
		if (!legDone || dead) return false;

		if (loops < 0 || loops > 1) {
			if (loops > 0) loops--;
			elapsed = time > 0 ? (elapsed - time) % time : 0;
			if (pingPong) backwards = !backwards;
			return false;
		}
		dead = true;
		return true;
	}

	// One frame for every tween of the list; ended gets each one that ends, once it is off the list.
	internal static void StepAll<T>(List<T> tweens, Action<T> ended) where T : Tweening {
		float dt = Time.deltaTime;
		foreach (T t in tweens.ToArray()) {
			if (t.dead) continue;
			if (t.go == null) { t.dead = true; continue; }	// its object was destroyed
			if (!t.Step(dt)) continue;
			tweens.Remove(t);
			ended(t);
		}
		tweens.RemoveAll(t => t.dead);
	}

	// Stops those tweens where they are, without their completions.
	internal static void Stop<T>(List<T> tweens, Predicate<T> which) where T : Tweening {
		foreach (T t in tweens)
			if (which(t)) t.dead = true;
		tweens.RemoveAll(t => t.dead);
	}

	// The object's tweens, delayed ones included.
	internal static int Count<T>(List<T> tweens, GameObject go) where T : Tweening {
		int n = 0;
		foreach (T t in tweens)
			if (!t.dead && ReferenceEquals(t.go, go)) n++;
		return n;
	}

	// The usual easing curves, by the name both libraries give them: progress 0..1 in, eased
	// progress out (the Back, Bounce and Elastic ones overshoot on the way).
	internal static float Ease(string name, float t){
		if (t <= 0f) return 0f;
		if (t >= 1f) return 1f;
		const float s = 1.70158f;
		float u;
		switch (name) {
		case "easeInQuad": return t * t;
		case "easeOutQuad": return t * (2f - t);
		case "easeInOutQuad": return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
		case "easeInSine": return 1f - (float)Math.Cos(t * Math.PI / 2);
		case "easeOutSine": return (float)Math.Sin(t * Math.PI / 2);
		case "easeInBack": return t * t * ((s + 1f) * t - s);
		case "easeOutBack": u = t - 1f; return 1f + u * u * ((s + 1f) * u + s);
		case "easeOutQuint": u = 1f - t; return 1f - u * u * u * u * u;
		case "easeInOutQuint":
			if (t < 0.5f) return 16f * t * t * t * t * t;
			u = 1f - t;
			return 1f - 16f * u * u * u * u * u;
		case "easeOutExpo": return 1f - (float)Math.Pow(2, -10 * t);
		case "easeOutBounce":
			if (t < 1f / 2.75f) return 7.5625f * t * t;
			if (t < 2f / 2.75f) { u = t - 1.5f / 2.75f; return 7.5625f * u * u + 0.75f; }
			if (t < 2.5f / 2.75f) { u = t - 2.25f / 2.75f; return 7.5625f * u * u + 0.9375f; }
			u = t - 2.625f / 2.75f;
			return 7.5625f * u * u + 0.984375f;
		case "easeOutElastic":
			return (float)(Math.Pow(2, -10 * t) * Math.Sin((t * 10 - 0.75) * (2 * Math.PI / 3)) + 1);
		default: return t;		// linear
		}
	}

	// The colour a fade or colour tween works on: the TextMesh's colour when the object has a
	// TextMesh, else its Renderer's material colour.
	internal static Color GetColor(GameObject go){
		TextMesh[] texts = go.GetComponents<TextMesh>();
		if (texts.Length > 0) return texts[0].color;
		Renderer r = go.GetComponent<Renderer>();
		return r == null || r.material == null ? Color.white : r.material.color;
	}
	internal static void SetColor(GameObject go, Color c){
		TextMesh[] texts = go.GetComponents<TextMesh>();
		if (texts.Length > 0) { texts[0].color = c; return; }
		Renderer r = go.GetComponent<Renderer>();
		if (r != null && r.material != null) r.material.color = c;
	}
}
