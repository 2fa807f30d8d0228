// Part of the stand-in for the Unity engine: the driver (frame loop, scenes, prefab table, input feed). Not Unity API.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {

	public static class Engine {
		// ---- driver API ----

		// The device's network (env DEVICE_ONLINE=0 means offline).
		public static bool online = DefaultOnline();
		// Set by Application.Quit; the start ends its loop when it sees it.
		public static bool quitRequested;
		// Exceptions thrown by scripts during engine calls (logged and collected, as the engine does).
		public static readonly List<Exception> exceptions = new List<Exception>();

		// Destroys everything and clears scenes, prefab table, input, time and the hooks' state.
		public static void Reset(){
			foreach (Coroutine c in coroutines) c.done = true;
			coroutines.Clear();
			foreach (GameObject g in objects.ToArray()) Kill(g);
			objects.Clear();
			components.Clear();
			pendingDestroy.Clear();
			startQueue.Clear();
			scenes.Clear();
			prefabs.Clear();
			Resources.Clear();
			Input.Clear();
			Time.Clear();
			exceptions.Clear();
			frameCount = 0;
			inFrame = false;
			currentScene = null;
			activeScene = null;
			quitRequested = false;
			online = DefaultOnline();
			Random.InitState(0);
			foreach (Action a in resetHooks.ToArray()) a();
		}

		// One frame of 1/60 s: pending Starts, Update, coroutines, frame hooks, end-of-frame destroys, time.
		public static void Frame(){
			inFrame = true;
			try {
				Input.BeginFrame();
				RunStarts();
				foreach (Component c in components.ToArray()) {
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb == null || mb.destroyed || !mb.started || !mb.go.activeInHierarchy) continue;
					Call(mb, "Update");
				}
				foreach (Coroutine co in coroutines.ToArray())
					if (!co.done && co.Ready()) co.Step();
				foreach (Action a in frameHooks.ToArray()) {
					try { a(); } catch (Exception e) { Report(e, null); }
				}
				FlushDestroys();
			} finally {
				inFrame = false;
			}
			Time.Advance();
			frameCount++;
			Input.EndFrame();
		}

		// Frames until that much unscaled time has passed.
		public static void Run(float seconds){
			int n = (int)Math.Round(seconds * 60.0);
			for (int i = 0; i < n && !quitRequested; i++) Frame();
		}

		public static void AddFrameHook(Action a){ if (!frameHooks.Contains(a)) frameHooks.Add(a); }
		public static void AddResetHook(Action a){ if (!resetHooks.Contains(a)) resetHooks.Add(a); }

		public static void RegisterScene(string name, Action build){ scenes[name] = build; }

		// Creates the scene's objects; their Awake runs once all are there, Start before the next Update.
		public static void LoadScene(string name){
			Action build;
			if (!scenes.TryGetValue(name, out build)) {
				Debug.Log("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			if (activeScene == null) activeScene = name;
			string outer = currentScene;
			currentScene = name;
			deferWake++;
			try {
				build();
			} finally {
				deferWake--;
				currentScene = outer;
			}
			foreach (GameObject g in objects.ToArray())
				if (!g.destroyed && g.transform.parentRaw == null) Wake(g);
		}

		// Destroys the objects that scene created (at the end of the frame).
		internal static void UnloadScene(string name){
			foreach (GameObject g in objects.ToArray())
				if (!g.destroyed && g.scene == name && g.transform.parentRaw == null) Object.Destroy(g);
		}

		// The game scripts a Resources.Load placeholder carries (setup adds them, on the root or on children).
		public static void RegisterPrefab(string path, Action<GameObject> setup){ prefabs[path] = setup; }

		// Feeds one touch for the next frame (a tap: Began, Frame(), Ended, Frame()).
		public static void Touch(Vector2 screenPos, TouchPhase phase){ Input.Feed(screenPos, phase); }
		// The back key (Escape) is down in the next frame.
		public static void Back(){ Input.FeedBack(); }

		// Seeds UnityEngine.Random.
		public static void Seed(int seed){ Random.InitState(seed); }

		// Sends OnApplicationPause(paused) to every active script, as the device does when the app is left or resumed.
		public static void ApplicationPause(bool paused){
			foreach (Component c in components.ToArray()) {
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.destroyed || !mb.go.activeInHierarchy) continue;
				Send(mb, "OnApplicationPause", paused);
			}
		}

		// ---- internals ----

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Component> components = new List<Component>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		internal static readonly Dictionary<string, Action<GameObject>> prefabs = new Dictionary<string, Action<GameObject>>();
		static readonly List<Object> pendingDestroy = new List<Object>();
		static readonly List<MonoBehaviour> startQueue = new List<MonoBehaviour>();
		static readonly List<Action> frameHooks = new List<Action>();
		static readonly List<Action> resetHooks = new List<Action>();
		internal static int frameCount;
		internal static bool inFrame;
		internal static string currentScene;	// the scene being built
		internal static string activeScene;		// the first scene loaded: objects made at run time belong to it
		static int deferWake;

		static bool DefaultOnline(){ return Environment.GetEnvironmentVariable("DEVICE_ONLINE") != "0"; }

		static readonly HashSet<Type> engineComponents = new HashSet<Type> {
			typeof(Renderer), typeof(TextMesh), typeof(BoxCollider), typeof(AudioSource), typeof(ParticleSystem), typeof(Camera)
		};
		internal static bool IsEngineComponent(Type t){ return engineComponents.Contains(t); }

		// Awake for every script in this object's tree that has not had it, if the object is active.
		internal static void Wake(GameObject g){
			if (deferWake > 0 || g.destroyed || !g.activeInHierarchy) return;
			foreach (Component c in g.components.ToArray()) {
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.awoken || mb.destroyed) continue;
				mb.awoken = true;
				startQueue.Add(mb);
				Call(mb, "Awake");
				if (g.destroyed || !g.activeInHierarchy) return;
			}
			foreach (Transform ch in g.transform.children.ToArray())
				if (!ch.destroyed) Wake(ch.gameObject);
		}

		static void RunStarts(){
			for (int guard = 0; guard < 100 && startQueue.Count > 0; guard++) {
				MonoBehaviour[] batch = startQueue.ToArray();
				startQueue.Clear();
				foreach (MonoBehaviour mb in batch) {
					if (mb.destroyed) continue;
					if (!mb.go.activeInHierarchy) { startQueue.Add(mb); continue; }
					mb.started = true;
					Call(mb, "Start");
				}
				bool progress = false;
				foreach (MonoBehaviour mb in startQueue)
					if (!mb.destroyed && mb.go.activeInHierarchy) { progress = true; break; }
				if (!progress) break;
			}
		}

		internal static void StopCoroutinesIn(GameObject g){
			foreach (Coroutine c in coroutines.ToArray())
				if (!c.done && c.owner.go != null && c.owner.transform.IsChildOf(g.transform)) c.Stop();
		}

		internal static void QueueDestroy(Object o){ if (!pendingDestroy.Contains(o)) pendingDestroy.Add(o); }

		static void FlushDestroys(){
			while (pendingDestroy.Count > 0) {
				Object[] batch = pendingDestroy.ToArray();
				pendingDestroy.Clear();
				foreach (Object o in batch) DestroyNow(o);
			}
		}

		internal static void DestroyNow(Object o){
			if (o.destroyed) return;
			if (o is GameObject) {
				GameObject g = (GameObject)o;
				g.transform.Detach();
				Kill(g);
				objects.RemoveAll(x => x.destroyed);
				components.RemoveAll(x => x.destroyed);
			} else if (o is Component) {
				Component c = (Component)o;
				KillComponent(c);
				c.go.components.Remove(c);
				components.Remove(c);
			} else {
				o.destroyed = true;
			}
		}

		static void Kill(GameObject g){
			if (g.destroyed) return;
			foreach (Transform ch in g.transform.children.ToArray()) Kill(ch.gameObject);
			foreach (Component c in g.components) KillComponent(c);
			g.destroyed = true;
		}

		static void KillComponent(Component c){
			c.destroyed = true;
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null) return;
			foreach (Coroutine co in coroutines.ToArray())
				if (ReferenceEquals(co.owner, mb)) co.Stop();
		}

		// ---- calling scripts by name ----

		static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();

		// An instance method of that name, any access modifier, taking no argument or one.
		internal static MethodInfo FindMethod(Type type, string name, object value){
			string key = type.FullName + ":" + name + ":" + (value == null ? "" : value.GetType().FullName);
			MethodInfo found;
			if (methodCache.TryGetValue(key, out found)) return found;
			found = null;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType) {
				MethodInfo one = null, none = null;
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (m.Name != name || m.IsGenericMethodDefinition) continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 0) none = m;
					else if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) one = m;
				}
				found = value != null ? (one ?? none) : (none ?? one);
			}
			methodCache[key] = found;
			return found;
		}

		// Calls a message on a script; true if it has such a method.
		internal static bool Send(MonoBehaviour mb, string name, object value){
			MethodInfo m = FindMethod(mb.GetType(), name, value);
			if (m == null) return false;
			object[] args = m.GetParameters().Length == 0 ? null : new object[] { value };
			try {
				object r = m.Invoke(mb, args);
				if (r is IEnumerator && !mb.destroyed && mb.go.activeInHierarchy) mb.StartCoroutine((IEnumerator)r);
			} catch (TargetInvocationException e) {
				Report(e.InnerException ?? e, mb);
			}
			return true;
		}

		static void Call(MonoBehaviour mb, string name){ Send(mb, name, null); }

		internal static void Report(Exception e, Object context){
			exceptions.Add(e);
			Console.Error.WriteLine(e.GetType().Name + ": " + e.Message + (context == null ? "" : " (in " + context.GetType().Name + " on '" + context.name + "')"));
			Console.Error.WriteLine(e.StackTrace);
		}
	}
}
