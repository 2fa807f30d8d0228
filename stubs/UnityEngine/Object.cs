// Part of the stand-in for the Unity engine: Object (names, Unity-style null, find, instantiate, destroy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {

	public class Object {
		internal bool destroyed;
		string objName = "";

		public virtual string name { get { return objName; } set { objName = value ?? ""; } }

		// A destroyed object compares equal to null, as in Unity.
		static bool IsNull(Object o){ return (object)o == null || o.destroyed; }
		public static bool operator ==(Object a, Object b){
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b){ return !(a == b); }
		public override bool Equals(object o){
			if (o == null) return IsNull(this);
			return ReferenceEquals(this, o);
		}
		public override int GetHashCode(){ return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
		public override string ToString(){ return name + " (" + GetType().FullName + ")"; }

		// ---- find ----

		public static Object FindObjectOfType(Type type){
			// Only components are searched here, so asking for GameObject finds nothing, unlike
			// Unity, which also returns an active GameObject for that type.
			foreach (Component c in Engine.components)
				if (!c.destroyed && type.IsInstanceOfType(c) && c.gameObject.activeInHierarchy) return c;
			return null;
		}
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

		public static T[] FindObjectsOfType<T>() where T : Object {
			List<T> found = new List<T>();
			if (typeof(T) == typeof(GameObject)) {
				foreach (GameObject g in Engine.objects)
					if (!g.destroyed && g.activeInHierarchy) found.Add(g as T);
			} else {
				foreach (Component c in Engine.components)
					if (!c.destroyed && c is T && c.gameObject.activeInHierarchy) found.Add(c as T);
			}
			return found.ToArray();
		}

		// ---- destroy ----

		public static void Destroy(Object obj){
			if (IsNull(obj)) return;
			if (obj is Transform) {
				Debug.Log("Can't destroy Transform component of '" + ((Transform)obj).gameObject.name + "'.");
				return;
			}
			Engine.QueueDestroy(obj);
		}
		public static void DestroyObject(Object obj){ Destroy(obj); }
		public static void DontDestroyOnLoad(Object obj){
			GameObject g = obj as GameObject;
			if (g == null && obj is Component) g = ((Component)obj).gameObject;
			// A child object here marks its root to be kept, unlike Unity, which applies
			// DontDestroyOnLoad only to root objects (or components on them) and logs a warning
			// for a child.
			if (g != null) g.transform.root.gameObject.keep = true;
		}

		// ---- instantiate ----

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation){
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject;
			if (srcGo == null && original is Component) srcGo = ((Component)original).gameObject;
			if (srcGo == null) return original.CloneAsset();

			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject copy = CopyTree(srcGo, null, map);
			copy.name = srcGo.name + "(Clone)";
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			// Every field is copied here, private non-serialized ones included, and references
			// other than arrays, lists and objects in the copied tree stay shared. Unity instead
			// copies only serialized fields and makes fresh copies of serializable classes.
			foreach (KeyValuePair<object, object> kv in map)
				if (kv.Key is Component && !(kv.Key is Transform)) CopyFields(kv.Key, kv.Value, map);
			Engine.Wake(copy);
			if (original is Component) return (Object)map[original];
			return copy;
		}

		// Assets (textures, materials, ...) copy as a placeholder of the same kind with the same settings.
		internal Object CloneAsset(){ return (Object)MemberwiseClone(); }

		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map){
			GameObject g = new GameObject(src.name);
			g.activeSelf_ = src.activeSelf_;
			map[src] = g;
			map[src.transform] = g.transform;
			Transform st = src.transform, gt = g.transform;
			if (parent != null) gt.AttachTo(parent);
			gt.localPosition = st.localPosition;
			gt.localRotation = st.localRotation;
			gt.localScale = st.localScale;
			foreach (Component c in src.components) {
				if (c is Transform || c.destroyed) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				map[c] = n;
				g.Attach(n);
			}
			foreach (Transform child in st.children.ToArray())
				if (!child.destroyed) CopyTree(child.gameObject, gt, map);
			return g;
		}

		// Copies every field declared below Component (public and private), remapping references
		// to objects inside the copied hierarchy; arrays and lists are copied by value.
		static void CopyFields(object src, object dst, Dictionary<object, object> map){
			for (Type t = src.GetType(); t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType) {
				if (t == typeof(MonoBehaviour)) continue;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					f.SetValue(dst, CopyValue(f.GetValue(src), map));
				}
			}
			if (src is Renderer) ((Renderer)dst).CopyMaterialFrom((Renderer)src);
		}

		static object CopyValue(object v, Dictionary<object, object> map){
			if (v == null) return null;
			object m;
			if (!(v is ValueType) && !(v is string) && map.TryGetValue(v, out m)) return m;
			if (v is Array) {
				Array a = (Array)v;
				if (a.Rank != 1) return a.Clone();
				Array n = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map), i);
				return n;
			}
			if (v is IList && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>)) {
				IList n = (IList)Activator.CreateInstance(v.GetType());
				foreach (object e in (IList)v) n.Add(CopyValue(e, map));
				return n;
			}
			return v;
		}
	}
}
