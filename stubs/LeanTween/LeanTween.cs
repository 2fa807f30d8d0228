// Stands in for LeanTween, the tweening library the game's scripts call (global namespace).
// Only the members the scripts use: move / moveLocal (x, y, z or whole vector), scale, scaleY,
// rotateZ, alpha and color, chained with setEase, setDelay, setRepeat, setLoopPingPong,
// setLoopClamp, setLoopCount, setOnComplete, setOnCompleteParam and setOnUpdate; plus cancel,
// isTweening and init. The engine's frame loop advances the tweens (Engine.AddFrameHook) over
// scaled game time, and Engine.Reset clears them (Engine.AddResetHook); Tweening.cs holds what
// this shares with the iTween stand-in.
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
public class LTDescr : Tweening {
	internal enum Kind { MoveX, MoveY, MoveZ, Move, MoveLocalX, MoveLocalY, MoveLocalZ, MoveLocal, Scale, ScaleY, RotateZ, Alpha, Color }

	internal Kind kind;
	internal Vector3 from, to;		// scalar tweens use x
	internal Color fromColor, toColor;
	internal Quaternion startRotation;
	internal LeanTweenType ease = LeanTweenType.linear;
	internal bool loopsSet;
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
		return this;
	}
	public LTDescr setLoopCount(int count){ return setRepeat(count); }
	// Each leg (there, or back) counts as one loop; without a count it goes on until cancelled.
	public LTDescr setLoopPingPong(){
		pingPong = true;
		if (!loopsSet) loops = -1;
		return this;
	}
	public LTDescr setLoopClamp(){
		pingPong = false;
		if (!loopsSet) loops = -1;
		return this;
	}

	public LTDescr setOnComplete(Action callback){ onComplete = callback; return this; }
	public LTDescr setOnComplete(Action<object> callback){ onCompleteObject = callback; return this; }
	public LTDescr setOnCompleteParam(object param){ onCompleteParam = param; return this; }
	// Called every frame the tween runs, with its eased progress (0 to 1).
	public LTDescr setOnUpdate(Action<float> callback){ onUpdate = callback; return this; }

	// Reads the starting value, once the delay is over.
	internal override void Begin(){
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
		case Kind.Alpha: from.x = GetColor(go).a; break;
		case Kind.Color: fromColor = GetColor(go); break;
		}
	}

	// Sets the object to the value at the eased progress v of r (v may overshoot 0..1 with the Back eases).
	internal override void Apply(float r){
		float v = Ease(ease.ToString(), r);
		Transform t = go.transform;
		float s = from.x + (to.x - from.x) * v;
		Vector3 p;
		switch (kind) {
		case Kind.MoveX: p = t.position; p.x = s; t.position = p; break;
		case Kind.MoveY: p = t.position; p.y = s; t.position = p; break;
		case Kind.MoveZ: p = t.position; p.z = s; t.position = p; break;
		case Kind.Move: t.position = Vector3.LerpUnclamped(from, to, v); break;
		case Kind.MoveLocalX: p = t.localPosition; p.x = s; t.localPosition = p; break;
		case Kind.MoveLocalY: p = t.localPosition; p.y = s; t.localPosition = p; break;
		case Kind.MoveLocalZ: p = t.localPosition; p.z = s; t.localPosition = p; break;
		case Kind.MoveLocal: t.localPosition = Vector3.LerpUnclamped(from, to, v); break;
		case Kind.Scale: t.localScale = Vector3.LerpUnclamped(from, to, v); break;
		case Kind.ScaleY: p = t.localScale; p.y = s; t.localScale = p; break;
		case Kind.RotateZ: t.localRotation = startRotation * Quaternion.Euler(0, 0, s - from.x); break;
		case Kind.Alpha:
			Color c = GetColor(go);
			c.a = s;
			SetColor(go, c);
			break;
		case Kind.Color:
			SetColor(go, Color.Lerp(fromColor, toColor, v));		// the scripts' colour tweens are linear: v stays in 0..1
			break;
		}
		if (onUpdate != null) LeanTween.Call(() => onUpdate(v), go);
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
	public static void cancel(GameObject go){ Tweening.Stop(tweens, d => ReferenceEquals(d.go, go)); }

	// True while the object has a tween, delayed ones included.
	public static bool isTweening(GameObject go){ return Tweening.Count(tweens, go) > 0; }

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
		List<LTDescr> finished = new List<LTDescr>();
		Tweening.StepAll(tweens, finished.Add);
		foreach (LTDescr d in finished) {
			if (d.onComplete != null) Call(d.onComplete, d.go);
			if (d.onCompleteObject != null) Call(() => d.onCompleteObject(d.onCompleteParam), d.go);
		}
	}

	// A script's callback that throws is reported, and the other tweens go on.
	internal static void Call(Action a, GameObject go){
		try { a(); } catch (Exception e) { Engine.Report(e, go); }
	}
}
