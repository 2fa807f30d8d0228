// Stands in for iTween, the tweening library the game's scripts call (global class).
// Only the members the scripts use, all in their Hashtable form: Hash, MoveTo, MoveBy, ScaleTo,
// ScaleFrom, FadeTo, RotateBy, PunchScale, PunchPosition, PunchRotation, Stop, Count and Init,
// with the nested EaseType and LoopType. Keys may come in any case ("Time", "EaseType", "X") and
// numbers as boxed int or float. The engine's frame loop advances the tweens (Engine.AddFrameHook)
// over scaled game time, and Engine.Reset clears them (Engine.AddResetHook).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class iTween {

	public enum EaseType { linear, easeOutQuad, easeInOutQuad, easeOutBack, easeOutBounce, easeOutElastic }
	public enum LoopType { none, pingPong }

	enum Kind { MoveTo, MoveBy, ScaleTo, ScaleFrom, FadeTo, RotateBy, PunchScale, PunchPosition, PunchRotation }

	class Tween {
		public GameObject go;
		public Kind kind;
		public Hashtable args;
		public float time, delay, elapsed;
		public EaseType? ease;		// none given: the library's default, an exponential ease-out
		public bool pingPong, started, backwards, dead;
		public Vector3 from, to;
		public Quaternion startRotation;
		public List<GameObject> faded;		// FadeTo: the object and its children
		public List<float> fadeFrom;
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
		for (int i = 0; i < args.Length; i += 2) h[Key(args[i])] = args[i + 1];
		return h;
	}

	public static void MoveTo(GameObject target, Hashtable args){ Launch(target, Kind.MoveTo, args); }
	public static void MoveBy(GameObject target, Hashtable args){ Launch(target, Kind.MoveBy, args); }
	public static void ScaleTo(GameObject target, Hashtable args){ Launch(target, Kind.ScaleTo, args); }
	// Jumps to the given scale now and tweens back to the scale the object had.
	public static void ScaleFrom(GameObject target, Hashtable args){ Launch(target, Kind.ScaleFrom, args); }
	// "a" (or "alpha") is the alpha to fade to, on the object and its children.
	public static void FadeTo(GameObject target, Hashtable args){ Launch(target, Kind.FadeTo, args); }
	// x, y, z in whole turns (1 = 360 degrees), about the object's own axes.
	public static void RotateBy(GameObject target, Hashtable args){ Launch(target, Kind.RotateBy, args); }
	// Punches shake out by the given amounts and settle back where they started.
	public static void PunchScale(GameObject target, Hashtable args){ Launch(target, Kind.PunchScale, args); }
	public static void PunchPosition(GameObject target, Hashtable args){ Launch(target, Kind.PunchPosition, args); }
	// x, y, z in degrees.
	public static void PunchRotation(GameObject target, Hashtable args){ Launch(target, Kind.PunchRotation, args); }

	// Stops every tween on the object where it is, without its "oncomplete".
	public static void Stop(GameObject target){
		foreach (Tween t in tweens)
			if (ReferenceEquals(t.go, target)) t.dead = true;
		tweens.RemoveAll(t => t.dead);
	}

	// The tweens on the object, delayed ones included.
	public static int Count(GameObject target){
		int n = 0;
		foreach (Tween t in tweens)
			if (!t.dead && ReferenceEquals(t.go, target)) n++;
		return n;
	}

	// Sets the library up ahead of the first tween; here there is nothing to load.
	public static void Init(GameObject target){ }

	static string Key(object k){ return k is string ? ((string)k).ToLowerInvariant() : k.ToString().ToLowerInvariant(); }

	static void Launch(GameObject go, Kind kind, Hashtable given){
		if (go == null) return;
		Hashtable args = new Hashtable();
		foreach (DictionaryEntry e in given) args[Key(e.Key)] = e.Value;

		Tween t = new Tween();
		t.go = go;
		t.kind = kind;
		t.args = args;
		t.time = Num(args, "time", 1f);
		t.delay = Num(args, "delay", 0f);
		if (args.ContainsKey("easetype")) t.ease = ToEase(args["easetype"]);
		object lt = args["looptype"];
		t.pingPong = lt is LoopType ? (LoopType)lt == LoopType.pingPong
			: lt is string && ((string)lt).ToLowerInvariant() == "pingpong";

		// a new tween of the same kind takes over from the one the object has
		foreach (Tween old in tweens)
			if (ReferenceEquals(old.go, go) && old.kind == kind) old.dead = true;
		tweens.RemoveAll(x => x.dead);

		if (kind == Kind.ScaleFrom) {
			t.to = go.transform.localScale;
			t.from = Axes(args, t.to);
			go.transform.localScale = t.from;
		}
		tweens.Add(t);
	}

	// Reads the starting values, once the delay is over.
	static void Begin(Tween t){
		Transform tr = t.go.transform;
		switch (t.kind) {
		case Kind.MoveTo:
			t.from = tr.position;
			t.to = Axes(t.args, t.from);
			break;
		case Kind.MoveBy:
			t.from = tr.position;
			t.to = t.from + tr.rotation * Axes(t.args, Vector3.zero);
			break;
		case Kind.ScaleTo:
			t.from = tr.localScale;
			t.to = Axes(t.args, t.from);
			break;
		case Kind.ScaleFrom:
			break;
		case Kind.FadeTo:
			t.faded = new List<GameObject>();
			t.fadeFrom = new List<float>();
			AddFaded(t, t.go);
			t.to.x = t.args.ContainsKey("a") ? Num(t.args, "a", 0f) : Num(t.args, "alpha", 0f);
			break;
		case Kind.RotateBy:
			t.startRotation = tr.localRotation;
			t.to = Axes(t.args, Vector3.zero) * 360f;
			break;
		case Kind.PunchScale:
			t.from = tr.localScale;
			t.to = Axes(t.args, Vector3.zero);
			break;
		case Kind.PunchPosition:
			t.from = tr.position;
			t.to = Axes(t.args, Vector3.zero);
			break;
		case Kind.PunchRotation:
			t.startRotation = tr.localRotation;
			t.to = Axes(t.args, Vector3.zero);
			break;
		}
		t.started = true;
	}

	// The object, and those of its children that have a TextMesh or a Renderer already.
	static void AddFaded(Tween t, GameObject g){
		if (ReferenceEquals(g, t.go) || g.GetComponents<TextMesh>().Length > 0 || g.GetComponents<Renderer>().Length > 0) {
			t.faded.Add(g);
			t.fadeFrom.Add(GetColor(g).a);
		}
		for (int i = 0; i < g.transform.childCount; i++) AddFaded(t, g.transform.GetChild(i).gameObject);
	}

	// r is the time progress 0..1 of the leg, already turned round for a ping-pong's way back.
	static void Apply(Tween t, float r){
		Transform tr = t.go.transform;
		float v = Ease(t.ease, r);
		switch (t.kind) {
		case Kind.MoveTo:
		case Kind.MoveBy:
			tr.position = Lerp(t.from, t.to, v);
			break;
		case Kind.ScaleTo:
		case Kind.ScaleFrom:
			tr.localScale = Lerp(t.from, t.to, v);
			break;
		case Kind.FadeTo:
			for (int i = 0; i < t.faded.Count; i++) {
				if (t.faded[i] == null) continue;
				Color c = GetColor(t.faded[i]);
				c.a = t.fadeFrom[i] + (t.to.x - t.fadeFrom[i]) * v;
				SetColor(t.faded[i], c);
			}
			break;
		case Kind.RotateBy:
			tr.localRotation = t.startRotation * Quaternion.Euler(t.to * v);
			break;
		case Kind.PunchScale:
			tr.localScale = t.from + t.to * Punch(r);
			break;
		case Kind.PunchPosition:
			tr.position = t.from + t.to * Punch(r);
			break;
		case Kind.PunchRotation:
			tr.localRotation = t.startRotation * Quaternion.Euler(t.to * Punch(r));
			break;
		}
	}

	static void Clear(){ tweens.Clear(); }

	// One frame: every tween moves on by the frame's scaled time.
	static void Update(){
		float frameDt = Time.deltaTime;
		foreach (Tween t in tweens.ToArray()) {
			if (t.dead) continue;
			if (t.go == null) { t.dead = true; continue; }	// its object was destroyed
			float dt = frameDt;
			if (!t.started) {
				if (t.delay > 0) {
					t.delay -= dt;
					if (t.delay > 0) continue;
					dt = -t.delay;
					t.delay = 0;
				}
				Begin(t);
			}
			t.elapsed += dt;
			bool legDone = t.elapsed >= t.time;
			float r = legDone || t.time <= 0 ? 1f : t.elapsed / t.time;
			Apply(t, t.backwards ? 1f - r : r);
			if (!legDone) continue;

			if (t.pingPong) {		// until Stop
				t.elapsed = t.time > 0 ? (t.elapsed - t.time) % t.time : 0;
				t.backwards = !t.backwards;
				continue;
			}
			t.dead = true;
			tweens.Remove(t);
			Complete(t);
		}
		tweens.RemoveAll(t => t.dead);
	}

	// "oncomplete" names a method that gets the message, on "oncompletetarget" or else the tweened
	// object, with "oncompleteparams" as its argument when given.
	static void Complete(Tween t){
		string method = t.args["oncomplete"] as string;
		if (string.IsNullOrEmpty(method)) return;
		GameObject target = t.args["oncompletetarget"] as GameObject;
		if (target == null) target = t.go;
		if (target == null) return;
		try {
			target.SendMessage(method, t.args["oncompleteparams"], SendMessageOptions.DontRequireReceiver);
		} catch (Exception e) {
			Engine.Report(e, target);
		}
	}

	// x, y and z from the arguments; a missing axis keeps the value it has in current.
	static Vector3 Axes(Hashtable args, Vector3 current){
		return new Vector3(Num(args, "x", current.x), Num(args, "y", current.y), Num(args, "z", current.z));
	}

	static float Num(Hashtable args, string key, float missing){
		object v = args[key];
		if (v == null) return missing;
		try { return Convert.ToSingle(v); } catch (Exception) { return missing; }
	}

	static EaseType? ToEase(object v){
		if (v is EaseType) return (EaseType)v;
		EaseType e;
		if (v is string && Enum.TryParse((string)v, true, out e)) return e;
		return null;
	}

	static Vector3 Lerp(Vector3 a, Vector3 b, float v){
		return new Vector3(a.x + (b.x - a.x) * v, a.y + (b.y - a.y) * v, a.z + (b.z - a.z) * v);
	}

	// The usual easing curves: progress 0..1 in, eased progress out.
	static float Ease(EaseType? type, float t){
		if (t <= 0f) return 0f;
		if (t >= 1f) return 1f;
		if (type == null) return 1f - (float)Math.Pow(2, -10 * t);	// the default, exponential ease-out
		const float s = 1.70158f;
		float u;
		switch (type.Value) {
		case EaseType.easeOutQuad: return t * (2f - t);
		case EaseType.easeInOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
		case EaseType.easeOutBack: u = t - 1f; return 1f + u * u * ((s + 1f) * u + s);
		case EaseType.easeOutBounce:
			if (t < 1f / 2.75f) return 7.5625f * t * t;
			if (t < 2f / 2.75f) { u = t - 1.5f / 2.75f; return 7.5625f * u * u + 0.75f; }
			if (t < 2.5f / 2.75f) { u = t - 2.25f / 2.75f; return 7.5625f * u * u + 0.9375f; }
			u = t - 2.625f / 2.75f;
			return 7.5625f * u * u + 0.984375f;
		case EaseType.easeOutElastic:
			return (float)(Math.Pow(2, -10 * t) * Math.Sin((t * 10 - 0.75) * (2 * Math.PI / 3)) + 1);
		default: return t;
		}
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

	// The colour a fade works on: the TextMesh's colour when the object has a TextMesh, else its
	// Renderer's material colour.
	static Color GetColor(GameObject go){
		TextMesh[] texts = go.GetComponents<TextMesh>();
		if (texts.Length > 0) return texts[0].color;
		Renderer r = go.GetComponent<Renderer>();
		return r == null || r.material == null ? Color.white : r.material.color;
	}
	static void SetColor(GameObject go, Color c){
		TextMesh[] texts = go.GetComponents<TextMesh>();
		if (texts.Length > 0) { texts[0].color = c; return; }
		Renderer r = go.GetComponent<Renderer>();
		if (r != null && r.material != null) r.material.color = c;
	}
}
