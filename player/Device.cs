// The touch device: runs the player's commands (tap, drag, back, wait, screen, quit) against the
// engine stand-in, and lists what is on the screen. The program reads the commands from standard
// input; the tests call the same methods.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;

public static class Device {

	// Frames run after a tap, drag or back key, so that the game sees it and answers it.
	const int FramesAfterInput = 5;
	// Moves of a drag between its two ends (one frame each).
	const int DragSteps = 5;

	// When set (the program does), frames keep pace with the real clock, 60 a second, as on a
	// device: some scripts time things by the real clock (DateTime.Now), e.g. the tutorial's steps
	// (Tutorial.cs:1137-1151). Unset (the tests), frames run as fast as they can.
	public static bool RealTime;
	static readonly Stopwatch clock = new Stopwatch();
	static long paced;

	/// <summary>
	/// Runs one command line; what it prints goes to output, mistakes to error. Returns false when
	/// the program should stop: "quit", or the game called Application.Quit.
	/// </summary>
	public static bool Do(string line, TextWriter output, TextWriter error){
		string[] words = line.Trim().Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0 || words[0].StartsWith("#")) return !Engine.quitRequested;
		string args = words.Length > 1 ? words[1].Trim() : "";
		clock.Restart();
		paced = 0;
		switch (words[0]) {
		case "tap": {
			Vector2 p;
			if (!Point(args, out p, error)) break;
			Tap(p);
			break;
		}
		case "drag": {
			// two object paths, which may hold spaces themselves ("Main Camera"): split at the first
			// space that leaves two objects there
			GameObject a = null, b = null;
			for (int i = args.IndexOf(' '); i >= 0 && (a == null || b == null); i = args.IndexOf(' ', i + 1)) {
				a = Find(args.Substring(0, i).Trim());
				b = Find(args.Substring(i + 1).Trim());
			}
			if (a == null || b == null) {
				error.WriteLine("player: drag needs two objects: " + args);
				break;
			}
			Drag(ScreenPoint(a), ScreenPoint(b));
			break;
		}
		case "back":
			Engine.Back();
			Frames(1 + FramesAfterInput);
			break;
		case "wait": {
			float s;
			if (!float.TryParse(args, NumberStyles.Float, CultureInfo.InvariantCulture, out s) || s < 0) {
				error.WriteLine("player: wait needs seconds: " + args);
				break;
			}
			Frames((int)Math.Round(s * 60.0));
			break;
		}
		case "screen":
			foreach (string l in Screen()) output.WriteLine(l);
			output.WriteLine();
			output.Flush();
			break;
		case "quit":
			return false;
		default:
			error.WriteLine("player: unknown command: " + line.Trim());
			break;
		}
		return !Engine.quitRequested;
	}

	// "X Y" in screen pixels, or an object path (its collider's centre).
	static bool Point(string args, out Vector2 p, TextWriter error){
		p = Vector2.zero;
		string[] xy = args.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		float x, y;
		if (xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
			&& float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y)) {
			p = new Vector2(x, y);
			return true;
		}
		GameObject g = Find(args);
		if (g == null) {
			error.WriteLine("player: nothing at " + args);
			return false;
		}
		p = ScreenPoint(g);
		return true;
	}

	/// <summary>A tap: the finger is down one frame (Began) and up the next (Ended), then a few frames run.</summary>
	public static void Tap(Vector2 p){
		Engine.Touch(p, TouchPhase.Began);
		Frame();
		Engine.Touch(p, TouchPhase.Ended);
		Frame();
		Frames(FramesAfterInput);
	}

	/// <summary>A drag: down on a, moved to b over a few frames, lifted at b, then a few frames run.</summary>
	public static void Drag(Vector2 a, Vector2 b){
		Engine.Touch(a, TouchPhase.Began);
		Frame();
		for (int i = 1; i <= DragSteps; i++) {
			Engine.Touch(a + (b - a) * ((float)i / DragSteps), TouchPhase.Moved);
			Frame();
		}
		Engine.Touch(b, TouchPhase.Ended);
		Frame();
		Frames(FramesAfterInput);
	}

	static void Frames(int n){
		for (int i = 0; i < n && !Engine.quitRequested; i++) Frame();
	}

	static void Frame(){
		if (RealTime) {
			long due = paced * 1000 / 60, now = clock.ElapsedMilliseconds;
			if (due > now) Thread.Sleep((int)(due - now));
			paced++;
		}
		Engine.Frame();
	}

	/// <summary>The point on the screen an object is tapped at: its collider's centre, else its position.</summary>
	public static Vector2 ScreenPoint(GameObject g){
		BoxCollider[] colliders = g.GetComponents<BoxCollider>();
		Vector3 w = colliders.Length > 0 ? colliders[0].bounds.center : g.transform.position;
		return Camera.main.WorldToScreenPoint(w);
	}

	/// <summary>
	/// The active object at a path such as "StatusBar/Options" or "ButtonWide(Clone)". When several
	/// objects have that path, "#n" after it picks the n-th (as the screen listing numbers them).
	/// </summary>
	public static GameObject Find(string path){
		int n;
		int hash = path.LastIndexOf('#');
		if (hash > 0 && int.TryParse(path.Substring(hash + 1), out n)) path = path.Substring(0, hash);
		else n = 1;
		List<GameObject> all = WithPath(path);
		return n >= 1 && n <= all.Count ? all[n - 1] : null;
	}

	static List<GameObject> WithPath(string path){
		List<GameObject> found = new List<GameObject>();
		foreach (GameObject g in UnityEngine.Object.FindObjectsOfType<GameObject>())
			if (PathOf(g.transform) == path) found.Add(g);
		return found;
	}

	static string PathOf(Transform t){
		string p = t.gameObject.name;
		for (Transform a = t.parent; a != null; a = a.parent) p = a.gameObject.name + "/" + p;
		return p;
	}

	/// <summary>
	/// What is on the screen, top to bottom (then left to right): every visible TextMesh text and
	/// every tap target (an object with a BoxCollider), with its screen position in pixels and its
	/// object path. Inactive objects, transparent ones and things parked off the screen or behind
	/// the camera (the hidden depth) are left out.
	/// </summary>
	public static List<string> Screen(){
		Camera cam = Camera.main;
		List<string> lines = new List<string>();
		if (cam == null) return lines;
		List<(float y, float x, string line)> items = new List<(float, float, string)>();
		Dictionary<string, int> seen = new Dictionary<string, int>();
		Dictionary<string, int> count = new Dictionary<string, int>();
		GameObject[] all = UnityEngine.Object.FindObjectsOfType<GameObject>();
		foreach (GameObject g in all) {
			string path = PathOf(g.transform);
			int c;
			count.TryGetValue(path, out c);
			count[path] = c + 1;
		}
		foreach (GameObject g in all) {
			string path = PathOf(g.transform);
			int k;
			seen.TryGetValue(path, out k);
			seen[path] = ++k;
			if (count[path] > 1) path += "#" + k;

			foreach (TextMesh tm in g.GetComponents<TextMesh>()) {
				if (string.IsNullOrEmpty(tm.text) || tm.color.a <= 0.01f || !RendererShown(g)) continue;
				Vector3 s = cam.WorldToScreenPoint(g.transform.position);
				if (!OnScreen(cam, s)) continue;
				items.Add((s.y, s.x, At(s) + "  text \"" + Escape(tm.text) + "\"  " + path));
			}
			BoxCollider[] colliders = g.GetComponents<BoxCollider>();
			if (colliders.Length > 0 && colliders[0].enabled && RendererShown(g) && Alpha(g) > 0.01f) {
				Vector3 s = cam.WorldToScreenPoint(colliders[0].bounds.center);
				if (!OnScreen(cam, s)) continue;
				items.Add((s.y, s.x, At(s) + "  tap  " + path));
			}
		}
		items.Sort((a, b) => a.y != b.y ? b.y.CompareTo(a.y) : a.x.CompareTo(b.x));
		foreach (var item in items) lines.Add(item.line);
		return lines;
	}

	static bool OnScreen(Camera cam, Vector3 s){
		return s.z > cam.nearClipPlane && s.z < cam.farClipPlane
			&& s.x >= 0 && s.x <= UnityEngine.Screen.width && s.y >= 0 && s.y <= UnityEngine.Screen.height;
	}

	// False when the object has a renderer that is switched off, or is shrunk to nothing (the
	// displays hide buttons by scaling them to zero).
	static bool RendererShown(GameObject g){
		foreach (Renderer r in g.GetComponents<Renderer>()) if (!r.enabled) return false;
		Vector3 size = g.transform.lossyScale;
		return size.x != 0f && size.y != 0f;
	}

	// The object's own colour alpha (its TextMesh's, else its renderer's), 1 with neither.
	static float Alpha(GameObject g){
		foreach (TextMesh tm in g.GetComponents<TextMesh>()) return tm.color.a;
		foreach (Renderer r in g.GetComponents<Renderer>()) return r.material.color.a;
		return 1f;
	}

	static string At(Vector3 s){
		return string.Format(CultureInfo.InvariantCulture, "{0,5:0} {1,5:0}", s.x, s.y);
	}

	static string Escape(string text){
		StringBuilder b = new StringBuilder();
		foreach (char ch in text) {
			if (ch == '\n') b.Append("\\n");
			else if (ch == '"') b.Append("\\\"");
			else if (ch != '\r') b.Append(ch);
		}
		return b.ToString();
	}
}
