// Part of the stand-in for the Unity engine: Input (a touch screen and the back key, fed by Engine.Touch / Engine.Back).
using System.Collections.Generic;

namespace UnityEngine {

	public enum KeyCode { Escape = 27 }

	public static class Input {
		static readonly List<Touch> fed = new List<Touch>();
		static Touch[] current = new Touch[0];
		static Touch last;
		static bool backFed, backDown;
		static Vector2 fingerAt;
		static bool fingerDown;

		public static int touchCount { get { return current.Length; } }

		// With no touch this frame, the last touch is given back as ended.
		public static Touch GetTouch(int index){
			// An index out of range gives the ended copy below, where Unity throws.
			if (index >= 0 && index < current.Length) return current[index];
			Touch t = last;
			t.ph = TouchPhase.Ended;
			t.delta = Vector2.zero;
			return t;
		}

		public static bool GetKeyDown(KeyCode key){ return key == KeyCode.Escape && backDown; }
		/// <summary>
		/// Always 0, whatever the name; Unity reads the named axis.
		/// </summary>
		public static float GetAxis(string axisName){ return 0f; }

		internal static void Feed(Vector2 pos, TouchPhase phase){
			Touch t = new Touch();
			t.pos = pos;
			t.ph = phase;
			t.dt = (float)Time.Step;
			t.delta = (phase == TouchPhase.Began || !fingerDown) ? Vector2.zero : pos - fingerAt;
			fingerAt = pos;
			fingerDown = phase != TouchPhase.Ended && phase != TouchPhase.Canceled;
			fed.Add(t);
		}
		internal static void FeedBack(){ backFed = true; }

		internal static void BeginFrame(){
			current = fed.ToArray();
			fed.Clear();
			if (current.Length > 0) last = current[current.Length - 1];
			backDown = backFed;
			backFed = false;
		}
		internal static void EndFrame(){
			current = new Touch[0];
			backDown = false;
		}
		internal static void Clear(){
			fed.Clear();
			current = new Touch[0];
			last = new Touch();
			last.ph = TouchPhase.Ended;
			backFed = backDown = false;
			fingerDown = false;
			fingerAt = Vector2.zero;
		}
	}
}
