// Part of the stand-in for the Unity engine: GameObject (components, active flag, Find, SendMessage).
using System;
using System.Collections.Generic;

namespace UnityEngine {

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelf_ = true;
		internal bool template;		// a Resources.Load placeholder: an inactive asset, never live in the scene
		internal string scene;		// the scene this root belongs to (the one being loaded, else the active one)
		internal bool keep;			// DontDestroyOnLoad
		readonly Transform tr;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name){
			this.name = name;
			scene = Engine.currentScene ?? Engine.activeScene;
			tr = new Transform();
			Attach(tr);
			Engine.objects.Add(this);
		}

		public Transform transform { get { return tr; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return activeSelf_; } }
		public bool activeInHierarchy {
			get {
				if (destroyed || !activeSelf_) return false;
				Transform p = tr.parentRaw;
				if (p == null) return !template;
				return p.gameObject.activeInHierarchy;
			}
		}
		public string tag { get; set; } = "Untagged";

		public void SetActive(bool value){
			if (activeSelf_ == value) return;
			activeSelf_ = value;
			if (value) Engine.Wake(this);
			else Engine.StopCoroutinesIn(this);
		}

		internal void Attach(Component c){
			c.go = this;
			components.Add(c);
			Engine.components.Add(c);
		}

		// ---- components ----

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type){
			if (type == typeof(Transform)) return tr;
			Component c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			if (activeInHierarchy) Engine.Wake(this);
			return c;
		}

		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }
		public Component GetComponent(Type type){
			foreach (Component c in components)
				if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			// engine components are there on first ask (the scene content is not written)
			if (Engine.IsEngineComponent(type) && !destroyed) return AddComponent(type);
			return null;
		}
		public T[] GetComponents<T>() where T : Component {
			List<T> r = new List<T>();
			foreach (Component c in components)
				if (!c.destroyed && c is T) r.Add((T)c);
			return r.ToArray();
		}

		// ---- messages ----

		// As in Unity, an inactive object gets no message.
		public void SendMessage(string methodName, object value, SendMessageOptions options){
			if (!activeInHierarchy) return;
			bool received = false;
			foreach (Component c in components.ToArray()) {
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.destroyed) continue;
				if (Engine.Send(mb, methodName, value)) received = true;
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.Log("SendMessage " + methodName + " has no receiver!");
		}

		// ---- find ----

		// Finds an active object by name; one that is not there is created blank as a root (missing scene content).
		public static GameObject Find(string name){
			foreach (GameObject g in Engine.objects)
				if (!g.destroyed && g.activeInHierarchy && g.name == name) return g;
			return new GameObject(name);
		}
	}
}
