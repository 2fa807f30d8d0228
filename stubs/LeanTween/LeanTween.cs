// Stands in for LeanTween, the tweening library the game's scripts call (global namespace).
// Only the members the scripts use: move / moveLocal (x, y, z or whole vector), scale, scaleY,
// rotateZ, alpha and color, chained with setEase, setDelay, setRepeat, setLoopPingPong,
// setLoopClamp, setLoopCount, setOnComplete, setOnCompleteParam and setOnUpdate; plus cancel,
// isTweening and init. The engine's frame loop advances the tweens (Engine.AddFrameHook) over
// scaled game time, and Engine.Reset clears them (Engine.AddResetHook).
using System;
using System.Collections.Generic;
using UnityEngine;

// The eases the scripts name, with the usual easing curves.
public enum LeanTweenType {
	linear,
	easeInQuad,
	easeOutQuad,
	easeInOutQuad,
	easeInSine,
	easeOutSine,
	easeInBack,
	easeOutBack,
	easeOutQuint,
	easeInOutQuint
}

// One running tween; the set... calls change it and return it for chaining.
public class LTDescr {
	internal enum Kind { MoveX, MoveY, MoveZ, Move, MoveLocalX, MoveLocalY, MoveLocalZ, MoveLocal, Scale, ScaleY, RotateZ, Alpha, Color }
	internal enum Loop { Once, Clamp, PingPong }

	internal GameObject go;
	internal Kind kind;
	internal Vector3 from, to;		// scalar tweens use x
	internal Color fromColor, toColor;
	internal Quaternion startRotation;
	internal float time, delay, elapsed;
	internal LeanTweenType ease = LeanTweenType.linear;
	internal Loop loop = Loop.Once;
	internal int loops = 1;			// legs (ping-pong) or cycles (clamp) still to run, this one included; -1 = for ever
	internal bool loopsSet, started, backwards, dead;
	internal Action onComplete;
	internal Action<object> onCompleteObject;
	internal object onCompleteParam;
	internal Action<float> onUpdate;

	public LTDescr setEase(LeanTweenType easeType){ ease = easeType; return this; }
	public LTDescr setDelay(float seconds){ delay = seconds; return this; }

	// A repeat with no loop type chosen restarts from the start each cycle (-1 = until cancelled).
	public LTDescr setRepeat(int repeat){
		loops = repeat;
		loopsSet = true;
		if (loop == Loop.Once && (repeat > 1 || repeat < 0)) loop = Loop.Clamp;
		return this;
	}
	// Each leg (there, or back) counts as one loop; without a count it goes on until cancelled.
	public LTDescr setLoopPingPong(){
		loop = Loop.PingPong;
		if (!loopsSet) loops = -1;
		return this;
	}
	public LTDescr setLoopClamp(){
		loop = Loop.Clamp;
		if (!loopsSet) loops = -1;
		return this;
	}
	public LTDescr setLoopCount(int count){
		loops = count;
		loopsSet = true;
		if (loop == Loop.Once && (count > 1 || count < 0)) loop = Loop.Clamp;
		return this;
	}

	public LTDescr setOnComplete(Action callback){ onComplete = callback; return this; }
	public LTDescr setOnComplete(Action<object> callback){ onCompleteObject = callback; return this; }
	public LTDescr setOnCompleteParam(object param){ onCompleteParam = param; return this; }
	// Called every frame the tween runs, with its eased progress (0 to 1).
	public LTDescr setOnUpdate(Action<float> callback){ onUpdate = callback; return this; }

	// Reads the starting value, once the delay is over.
	internal void Begin(){
		Transform t = go.transform;
		switch (kind) {
		case Kind.MoveX: from.x = t.position.x; break;
		case Kind.MoveY: from.x = t.position.y; break;
		case Kind.MoveZ: from.x = t.position.z; break;
		case Kind.Move: from = t.position; break;
		case Kind.MoveLocalX: from.x = t.localPosition.x; break;
		case Kind.MoveLocalY: from.x = t.localPosition.y; break;
		case Kind.MoveLocalZ: from.x = t.localPosition.z; break;
		case Kind.MoveLocal: from = t.localPosition; break;
		case Kind.Scale: from = t.localScale; break;
		case Kind.ScaleY: from.x = t.localScale.y; break;
		case Kind.RotateZ:
			startRotation = t.localRotation;
			from.x = startRotation.eulerAngles.z;
			break;
		case Kind.Alpha: from.x = LeanTween.GetColor(go).a; break;
		case Kind.Color: fromColor = LeanTween.GetColor(go); break;
		}
		started = true;
	}

	// Sets the object to the value at eased progress v (v may overshoot 0..1 with the Back eases).
	internal void Apply(float v){
		Transform t = go.transform;
		float s = from.x + (to.x - from.x) * v;
		Vector3 p;
		switch (kind) {
		case Kind.MoveX: p = t.position; p.x = s; t.position = p; break;
		case Kind.MoveY: p = t.position; p.y = s; t.position = p; break;
		case Kind.MoveZ: p = t.position; p.z = s; t.position = p; break;
		case Kind.Move: t.position = Lerp(from, to, v); break;
		case Kind.MoveLocalX: p = t.localPosition; p.x = s; t.localPosition = p; break;
		case Kind.MoveLocalY: p = t.localPosition; p.y = s; t.localPosition = p; break;
		case Kind.MoveLocalZ: p = t.localPosition; p.z = s; t.localPosition = p; break;
		case Kind.MoveLocal: t.localPosition = Lerp(from, to, v); break;
		case Kind.Scale: t.localScale = Lerp(from, to, v); break;
		case Kind.ScaleY: p = t.localScale; p.y = s; t.localScale = p; break;
		case Kind.RotateZ: t.localRotation = startRotation * Quaternion.Euler(0, 0, s - from.x); break;
		case Kind.Alpha:
			Color c = LeanTween.GetColor(go);
			c.a = s;
			LeanTween.SetColor(go, c);
			break;
		case Kind.Color:
			LeanTween.SetColor(go, new Color(
				fromColor.r + (toColor.r - fromColor.r) * v,
				fromColor.g + (toColor.g - fromColor.g) * v,
				fromColor.b + (toColor.b - fromColor.b) * v,
				fromColor.a + (toColor.a - fromColor.a) * v));
			break;
		}
	}

	static Vector3 Lerp(Vector3 a, Vector3 b, float v){
		return new Vector3(a.x + (b.x - a.x) * v, a.y + (b.y - a.y) * v, a.z + (b.z - a.z) * v);
	}
}

public static class LeanTween {
	static readonly List<LTDescr> tweens = new List<LTDescr>();

	static LeanTween(){
		Engine.AddFrameHook(Update);
		Engine.AddResetHook(Clear);
	}

	// Room for that many tweens at once: nothing here runs out of room, so there is nothing to do.
	public static void init(int maxSimultaneousTweens){ }

	public static LTDescr move(GameObject go, Vector3 to, float time){ return Add(go, LTDescr.Kind.Move, to, time); }
	public static LTDescr moveX(GameObject go, float to, float time){ return Add(go, LTDescr.Kind.MoveX, new Vector3(to, 0, 0), time); }
	public static LTDescr moveY(GameObject go, float to, float time){ return Add(go, LTDescr.Kind.MoveY, new Vector3(to, 0, 0), time); }
	public static LTDescr moveZ(GameObject go, float to, float time){ return Add(go, LTDescr.Kind.MoveZ, new Vector3(to, 0, 0), time); }
	public static LTDescr moveLocal(GameObject go, Vector3 to, float time){ return Add(go, LTDescr.Kind.MoveLocal, to, time); }
	public static LTDescr moveLocalX(GameObject go, float to, float time){ return Add(go, LTDescr.Kind.MoveLocalX, new Vector3(to, 0, 0), time); }
	public static LTDescr moveLocalY(GameObject go, float to, float time){ return Add(go, LTDescr.Kind.MoveLocalY, new Vector3(to, 0, 0), time); }
	public static LTDescr moveLocalZ(GameObject go, float to, float time){ return Add(go, LTDescr.Kind.MoveLocalZ, new Vector3(to, 0, 0), time); }
	public static LTDescr scale(GameObject go, Vector3 to, float time){ return Add(go, LTDescr.Kind.Scale, to, time); }
	public static LTDescr scaleY(GameObject go, float to, float time){ return Add(go, LTDescr.Kind.ScaleY, new Vector3(to, 0, 0), time); }
	// Turns the object about z to that angle (degrees), from the angle it has when the tween starts.
	public static LTDescr rotateZ(GameObject go, float to, float time){ return Add(go, LTDescr.Kind.RotateZ, new Vector3(to, 0, 0), time); }
	public static LTDescr alpha(GameObject go, float to, float time){ return Add(go, LTDescr.Kind.Alpha, new Vector3(to, 0, 0), time); }
	public static LTDescr color(GameObject go, Color to, float time){
		LTDescr d = Add(go, LTDescr.Kind.Color, Vector3.zero, time);
		d.toColor = to;
		return d;
	}

	// Stops every tween on the object where it is, without their completions.
	public static void cancel(GameObject go){
		foreach (LTDescr d in tweens)
			if (ReferenceEquals(d.go, go)) d.dead = true;
		tweens.RemoveAll(d => d.dead);
	}

	// True while the object has a tween, delayed ones included.
	public static bool isTweening(GameObject go){
		foreach (LTDescr d in tweens)
			if (!d.dead && ReferenceEquals(d.go, go)) return true;
		return false;
	}

	static LTDescr Add(GameObject go, LTDescr.Kind kind, Vector3 to, float time){
		LTDescr d = new LTDescr();
		d.go = go;
		d.kind = kind;
		d.to = to;
		d.time = time;
		// a tween on no object does nothing (the library would fail on it later)
		if (go != null) tweens.Add(d);
		return d;
	}

	static void Clear(){ tweens.Clear(); }

	// One frame: every tween moves on by the frame's scaled time. As in LeanTween's update, the
	// completions of the tweens that finished run after every tween of the frame has moved.
	static void Update(){
		float frameDt = Time.deltaTime;
		List<LTDescr> finished = new List<LTDescr>();
		foreach (LTDescr d in tweens.ToArray()) {
			if (d.dead) continue;
			if (d.go == null) { d.dead = true; continue; }	// its object was destroyed
			float dt = frameDt;
			if (!d.started) {
				if (d.delay > 0) {
					d.delay -= dt;
					if (d.delay > 0) continue;
					dt = -d.delay;
					d.delay = 0;
				}
				d.Begin();
			}
			d.elapsed += dt;
			bool legDone = d.elapsed >= d.time;
			float r = legDone || d.time <= 0 ? 1f : d.elapsed / d.time;
			float v = Ease(d.ease, d.backwards ? 1f - r : r);
			d.Apply(v);
			if (d.onUpdate != null) Call(() => d.onUpdate(v), d.go);
			if (!legDone || d.dead) continue;

			if (d.loops < 0 || d.loops > 1) {
				if (d.loops > 0) d.loops--;
				d.elapsed = d.time > 0 ? (d.elapsed - d.time) % d.time : 0;
				if (d.loop == LTDescr.Loop.PingPong) d.backwards = !d.backwards;
				continue;
			}
			d.dead = true;
			tweens.Remove(d);
			finished.Add(d);
		}
		foreach (LTDescr d in finished) {
			if (d.onComplete != null) Call(d.onComplete, d.go);
			if (d.onCompleteObject != null) Call(() => d.onCompleteObject(d.onCompleteParam), d.go);
		}
		tweens.RemoveAll(d => d.dead);
	}

	// A script's callback that throws is reported, and the other tweens go on.
	static void Call(Action a, GameObject go){
		try { a(); } catch (Exception e) { Engine.Report(e, go); }
	}

	// The usual easing curves: progress 0..1 in, eased progress out.
	internal static float Ease(LeanTweenType type, float t){
		if (t <= 0f) return 0f;
		if (t >= 1f) return 1f;
		const float s = 1.70158f;
		float u;
		switch (type) {
		case LeanTweenType.easeInQuad: return t * t;
		case LeanTweenType.easeOutQuad: return t * (2f - t);
		case LeanTweenType.easeInOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
		case LeanTweenType.easeInSine: return 1f - (float)Math.Cos(t * Math.PI / 2);
		case LeanTweenType.easeOutSine: return (float)Math.Sin(t * Math.PI / 2);
		case LeanTweenType.easeInBack: return t * t * ((s + 1f) * t - s);
		case LeanTweenType.easeOutBack: u = t - 1f; return 1f + u * u * ((s + 1f) * u + s);
		case LeanTweenType.easeOutQuint: u = 1f - t; return 1f - u * u * u * u * u;
		case LeanTweenType.easeInOutQuint:
			if (t < 0.5f) return 16f * t * t * t * t * t;
			u = 1f - t;
			return 1f - 16f * u * u * u * u * u;
		default: return t;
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
