// Part of the stand-in for the Unity engine: MonoBehaviour (game scripts' base), coroutines and yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {

	public sealed class WaitForSeconds {
		internal readonly float seconds;
		public WaitForSeconds(float seconds){ this.seconds = seconds; }
	}

	// A running coroutine: steps its IEnumerator, waiting on what it yields.
	public sealed class Coroutine {
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;		// set when started by name (StopCoroutine(string) stops these)
		internal bool done;
		internal Coroutine waiter;		// a coroutine waiting for this one to finish
		object waitFor;					// what the routine last yielded
		int resumeFrame;				// for yield return null
		double resumeTime;				// for WaitForSeconds (scaled time)

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName){
			this.owner = owner; this.routine = routine; this.methodName = methodName;
		}

		internal bool Ready(){
			if (waitFor is WaitForSeconds) return Engine.frameCount >= resumeFrame && Time.timeD >= resumeTime - 1e-7;
			if (waitFor is Coroutine) return ((Coroutine)waitFor).done;
			if (waitFor is WWW) return ((WWW)waitFor).isDone;
			return Engine.frameCount >= resumeFrame;
		}

		// Stopped from outside (StopCoroutine, destroyed or inactive owner): as in Unity, a coroutine
		// that waits for this one is not resumed.
		internal void Stop(){ End(false); }

		// Finished: a coroutine that waits for this one goes on at once.
		void End(bool finished){
			if (done) return;
			done = true;
			Engine.coroutines.Remove(this);
			Coroutine w = waiter;
			waiter = null;
			if (finished && w != null && !w.done && w.Ready()) w.Step();
		}

		// Runs the routine up to its next yield (or its end).
		internal void Step(){
			if (done) return;
			if (owner.destroyed || owner.go == null || !owner.go.activeInHierarchy) { Stop(); return; }
			bool more;
			try {
				more = routine.MoveNext();
			} catch (Exception e) {
				Engine.Report(e, owner);
				Stop();
				return;
			}
			if (!more) { End(true); return; }
			object y = routine.Current;
			if (y is IEnumerator) y = owner.StartCoroutine((IEnumerator)y);
			waitFor = y;
			resumeFrame = Engine.inFrame ? Engine.frameCount + 1 : Engine.frameCount;
			if (y is WaitForSeconds) resumeTime = Time.timeD + ((WaitForSeconds)y).seconds;
			if (y is Coroutine) {
				Coroutine c = (Coroutine)y;
				if (c.done) { waitFor = null; }
				else c.waiter = this;
			}
		}
	}

	public class MonoBehaviour : Component {
		internal bool awoken, started;

		public Coroutine StartCoroutine(IEnumerator routine){ return Begin(routine, null); }

		public Coroutine StartCoroutine(string methodName){ return StartCoroutine(methodName, null); }

		public Coroutine StartCoroutine(string methodName, object value){
			MethodInfo m = Engine.FindMethod(GetType(), methodName, value);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType)) {
				Debug.Log("Coroutine '" + methodName + "' couldn't be started!");
				return Begin(null, methodName);
			}
			object[] args = m.GetParameters().Length == 0 ? null : new object[] { value };
			IEnumerator e;
			try {
				e = (IEnumerator)m.Invoke(this, args);
			} catch (TargetInvocationException ex) {
				Engine.Report(ex.InnerException ?? ex, this);
				return null;
			}
			return Begin(e, methodName);
		}

		Coroutine Begin(IEnumerator routine, string methodName){
			Coroutine c = new Coroutine(this, routine, methodName);
			if (routine == null || destroyed || go == null || !go.activeInHierarchy) {
				if (routine != null)
					Debug.Log("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				c.done = true;
				return c;
			}
			Engine.coroutines.Add(c);
			c.Step();
			return c;
		}

		public void StopCoroutine(string methodName){
			foreach (Coroutine c in Engine.coroutines.ToArray())
				if (ReferenceEquals(c.owner, this) && c.methodName == methodName) c.Stop();
		}
	}
}
