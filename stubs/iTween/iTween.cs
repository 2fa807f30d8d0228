// Stands in for iTween, the tweening library the game's scripts call (global class).
// Only the members the scripts use, all in their Hashtable form: Hash, MoveTo, MoveBy, ScaleTo,
// ScaleFrom, FadeTo, RotateBy, PunchScale, PunchPosition, PunchRotation, Stop, Count and Init,
// with the nested EaseType and LoopType. Keys may come in any case ("Time", "EaseType", "X") and
// numbers as boxed int or float. The engine's frame loop advances the tweens (Engine.AddFrameHook)
// over scaled game time, and Engine.Reset clears them (Engine.AddResetHook); the tween machinery
// and the easing curves are the ones the LeanTween stand-in has (stubs/LeanTween/Tweening.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class iTween {

	public enum EaseType { linear, easeOutQuad, easeInOutQuad, easeOutBack, easeOutBounce, easeOutElastic }
	public enum LoopType { none, pingPong }

	enum Kind { MoveTo, MoveBy, ScaleTo, ScaleFrom, FadeTo, RotateBy, PunchScale, PunchPosition, PunchRotation }

	class Tween : Tweening {
		public Kind kind;
		public Hashtable args;
		public EaseType? ease;		// none given: the library's default, an exponential ease-out
		public Vector3 from, to;
		public Quaternion startRotation;
		public List<GameObject> faded;		// FadeTo: the object and its children
		public List<float> fadeFrom;

		// Reads the starting values, once the delay is over.
		internal override void Begin(){
			Transform tr = go.transform;
			switch (kind) {
			case Kind.MoveTo: from = tr.position; to = Axes(args, from); break;
			case Kind.MoveBy: from = tr.position; to = from + tr.rotation * Axes(args, Vector3.zero); break;
			case Kind.ScaleTo: from = tr.localScale; to = Axes(args, from); break;
			case Kind.ScaleFrom: break;		// set when it was launched
			case Kind.FadeTo:
				faded = new List<GameObject>();
				fadeFrom = new List<float>();
				AddFaded(go);
				to.x = Num(args, "a", 0f);
				break;
			case Kind.RotateBy: startRotation = tr.localRotation; to = Axes(args, Vector3.zero) * 360f; break;
			case Kind.PunchScale: from = tr.localScale; to = Axes(args, Vector3.zero); break;
			case Kind.PunchPosition: from = tr.position; to = Axes(args, Vector3.zero); break;
			case Kind.PunchRotation: startRotation = tr.localRotation; to = Axes(args, Vector3.zero); break;
			}
		}

		// The object, and those of its children that have a TextMesh or a Renderer already.
		void AddFaded(GameObject g){
			if (ReferenceEquals(g, go) || g.GetComponents<TextMesh>().Length > 0 || g.GetComponents<Renderer>().Length > 0) {
				faded.Add(g);
				fadeFrom.Add(GetColor(g).a);
			}
			for (int i = 0; i < g.transform.childCount; i++) AddFaded(g.transform.GetChild(i).gameObject);
		}

		internal override void Apply(float r){
			Transform tr = go.transform;
			float v = Ease(ease == null ? "easeOutExpo" : ease.Value.ToString(), r);
			switch (kind) {
			case Kind.MoveTo:
			case Kind.MoveBy:
				tr.position = Vector3.LerpUnclamped(from, to, v);
				break;
			case Kind.ScaleTo:
			case Kind.ScaleFrom:
				tr.localScale = Vector3.LerpUnclamped(from, to, v);
				break;
			case Kind.FadeTo:
				for (int i = 0; i < faded.Count; i++) {
					if (faded[i] == null) continue;
					Color c = GetColor(faded[i]);
					c.a = fadeFrom[i] + (to.x - fadeFrom[i]) * v;
					SetColor(faded[i], c);
				}
				break;
			case Kind.RotateBy: tr.localRotation = startRotation * Quaternion.Euler(to * v); break;
			case Kind.PunchScale: tr.localScale = from + to * Punch(r); break;
			case Kind.PunchPosition: tr.position = from + to * Punch(r); break;
			case Kind.PunchRotation: tr.localRotation = startRotation * Quaternion.Euler(to * Punch(r)); break;
			}
		}
	}

	static readonly List<Tween> tweens = new List<Tween>();

	static iTween(){
		Engine.AddFrameHook(Update);
		Engine.AddResetHook(Clear);
	}

	// Pairs of key and value; the keys are kept in lower case.
	public static Hashtable Hash(params object[] args){
		Hashtable h = new Hashtable();
		if (args.Length % 2 != 0) {
			Debug.Log("Tween Error: Hash requires an even number of arguments!");
			return h;
		}
		for (int i = 0; i < args.Length; i += 2) h[args[i].ToString().ToLowerInvariant()] = args[i + 1];
		return h;
	}

	public static void MoveTo(GameObject target, Hashtable args){ Launch(target, Kind.MoveTo, args); }
	public static void MoveBy(GameObject target, Hashtable args){ Launch(target, Kind.MoveBy, args); }
	public static void ScaleTo(GameObject target, Hashtable args){ Launch(target, Kind.ScaleTo, args); }
	// Jumps to the given scale now and tweens back to the scale the object had.
	public static void ScaleFrom(GameObject target, Hashtable args){ Launch(target, Kind.ScaleFrom, args); }
	// "a" is the alpha to fade to, on the object and its children.
	public static void FadeTo(GameObject target, Hashtable args){ Launch(target, Kind.FadeTo, args); }
	// x, y, z in whole turns (1 = 360 degrees), about the object's own axes.
	public static void RotateBy(GameObject target, Hashtable args){ Launch(target, Kind.RotateBy, args); }
	// Punches shake out by the given amounts and settle back where they started.
	public static void PunchScale(GameObject target, Hashtable args){ Launch(target, Kind.PunchScale, args); }
	public static void PunchPosition(GameObject target, Hashtable args){ Launch(target, Kind.PunchPosition, args); }
	// x, y, z in degrees.
	public static void PunchRotation(GameObject target, Hashtable args){ Launch(target, Kind.PunchRotation, args); }

	// Stops every tween on the object where it is, without its "oncomplete".
	public static void Stop(GameObject target){ Tweening.Stop(tweens, t => ReferenceEquals(t.go, target)); }

	// The tweens on the object, delayed ones included.
	public static int Count(GameObject target){ return Tweening.Count(tweens, target); }

	// Sets the library up ahead of the first tween; here there is nothing to load.
	public static void Init(GameObject target){ }

	// args come from Hash, so their keys are in lower case already.
	static void Launch(GameObject go, Kind kind, Hashtable args){
		if (go == null) return;
		Tween t = new Tween();
		t.go = go;
		t.kind = kind;
		t.args = args;
		t.time = Num(args, "time", 1f);
		t.delay = Num(args, "delay", 0f);
		t.ease = args["easetype"] as EaseType?;
		if (Equals(args["looptype"], LoopType.pingPong)) {		// until Stop
			t.pingPong = true;
			t.loops = -1;
		}

		// a new tween of the same kind takes over from the one the object has
		Tweening.Stop(tweens, old => ReferenceEquals(old.go, go) && old.kind == kind);

		if (kind == Kind.ScaleFrom) {
			t.to = go.transform.localScale;
			t.from = Axes(args, t.to);
			go.transform.localScale = t.from;
		}
		tweens.Add(t);
	}

	static void Clear(){ tweens.Clear(); }

	// One frame: every tween moves on by the frame's scaled time.
	static void Update(){ Tweening.StepAll(tweens, Complete); }

	// "oncomplete" names a method that gets the message, on "oncompletetarget" or else the tweened
	// object, with "oncompleteparams" as its argument when given. (SendMessage reports what the
	// method throws.)
	static void Complete(Tween t){
		string method = t.args["oncomplete"] as string;
		if (string.IsNullOrEmpty(method)) return;
		GameObject target = t.args["oncompletetarget"] as GameObject;
		if (target == null) target = t.go;
		target.SendMessage(method, t.args["oncompleteparams"], SendMessageOptions.DontRequireReceiver);
	}

	// x, y and z from the arguments; a missing axis keeps the value it has in current.
	static Vector3 Axes(Hashtable args, Vector3 current){
		return new Vector3(Num(args, "x", current.x), Num(args, "y", current.y), Num(args, "z", current.z));
	}

	static float Num(Hashtable args, string key, float missing){
		object v = args[key];
		return v == null ? missing : Convert.ToSingle(v);
	}

	// A shake that dies away: 0 at the start and the end; the first swing goes out to the full
	// amount, and the swings after it (a period of 0.3 of the time) shrink by half every tenth.
	static float Punch(float r){
		if (r <= 0f || r >= 1f) return 0f;
		return (float)(Math.Pow(2, -10 * r) * Math.Sin(r * PunchW) / PunchPeak);
	}
	const double PunchW = 2 * Math.PI / 0.3;
	static readonly double PunchPeak = FirstPeak();
	static double FirstPeak(){
		double th = Math.Atan(PunchW / (10 * Math.Log(2)));
		return Math.Pow(2, -10 * th / PunchW) * Math.Sin(th);
	}
}
