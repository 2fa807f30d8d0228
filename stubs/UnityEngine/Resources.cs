// Part of the stand-in for the Unity engine: Resources.Load with blank placeholders for prefabs, textures, sounds, fonts and materials.
using System;
using System.Collections.Generic;

namespace UnityEngine {

	public class Texture : Object { }

	public class Texture2D : Texture { }

	public class Material : Object {
		public Color color { get; set; } = Color.white;
		public Texture mainTexture { get; set; }
		internal Material(){ name = "Default-Material"; }
	}

	public class Font : Object {
		Material mat;
		public Material material { get { if (mat == null) { mat = new Material(); mat.name = name; } return mat; } set { mat = value; } }
	}

	public class AudioClip : Object { }

	public static class Resources {
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		// Without a type: a prefab if the prefab table has the path, else a texture (as src uses it).
		public static Object Load(string path){
			return Load(path, Engine.prefabs.ContainsKey(path) ? typeof(GameObject) : typeof(Texture2D));
		}

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		public static Object Load(string path, Type type){
			string key = type.FullName + ":" + path;
			Object o;
			if (cache.TryGetValue(key, out o) && !o.destroyed) return o;
			o = Make(path, type);
			cache[key] = o;
			return o;
		}

		static Object Make(string path, Type type){
			string name = path.Substring(path.LastIndexOf('/') + 1);
			if (type == typeof(GameObject)) {
				// a prefab: an inactive template carrying the scripts the prefab table lists
				GameObject g = new GameObject(name);
				g.template = true;
				g.scene = null;
				Action<GameObject> setup;
				if (Engine.prefabs.TryGetValue(path, out setup)) setup(g);
				return g;
			}
			Object o = (Object)Activator.CreateInstance(type, true);
			o.name = name;
			return o;
		}

		public static void UnloadUnusedAssets(){ }

		internal static void Clear(){ cache.Clear(); }
	}
}
