// Part of the stand-in for the Unity engine: Component and the engine's own components (Renderer, TextMesh, colliders, Camera, AudioSource, ParticleSystem).
using System;

namespace UnityEngine {

	public class Component : Object {
		internal GameObject go;

		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go == null ? null : go.transform; } }
		public override string name { get { return go == null ? "" : go.name; } set { if (go != null) go.name = value; } }

		public T GetComponent<T>() where T : Component { return go.GetComponent<T>(); }
		public T[] GetComponents<T>() where T : Component { return go.GetComponents<T>(); }

		public void SendMessage(string methodName, SendMessageOptions options){ go.SendMessage(methodName, null, options); }

		// A unit box centred on the object, scaled by its world scale (a renderer's quad, a collider's box).
		internal Bounds UnitBox(){
			Vector3 s = transform.lossyScale;
			return new Bounds(transform.position, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
		}
	}

	public class Renderer : Component {
		Material mat;
		bool on = true;
		public bool enabled { get { return on; } set { on = value; } }
		public Material material {
			get { if (mat == null) mat = new Material(); return mat; }
			set { mat = value; }
		}
		internal void CopyMaterialFrom(Renderer src){ mat = src.mat == null ? null : (Material)src.mat.CloneAsset(); }
		public Bounds bounds { get { return UnitBox(); } }
	}

	public enum TextAnchor { MiddleLeft, MiddleCenter }

	public class TextMesh : Component {
		public string text { get; set; } = "";
		public Color color { get; set; } = Color.white;
		public TextAnchor anchor { get; set; } = TextAnchor.MiddleCenter;
		public int fontSize { get; set; }
		public Font font { get; set; }
	}

	public class Collider : Component {
		bool on = true;
		public bool enabled { get { return on; } set { on = value; } }
		public Bounds bounds { get { return UnitBox(); } }
	}

	public class BoxCollider : Collider { }

	// Orthographic only; the camera looks along +z and is not rotated.
	public class Camera : Component {
		public float orthographicSize { get; set; } = 5f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;

		public static Camera main {
			get {
				Camera first = null;
				foreach (Component c in Engine.components) {
					Camera cam = c as Camera;
					if (cam == null || cam.destroyed || !cam.go.activeInHierarchy) continue;
					if (cam.go.name == "Main Camera" || cam.go.tag == "MainCamera") return cam;
					if (first == null) first = cam;
				}
				return first;
			}
		}

		float UnitsPerPixel { get { return 2f * orthographicSize / Screen.height; } }

		// z of the point given is the distance in front of the camera.
		public Vector3 ScreenToWorldPoint(Vector3 p){
			Vector3 c = transform.position;
			return new Vector3(c.x + (p.x - Screen.width / 2f) * UnitsPerPixel, c.y + (p.y - Screen.height / 2f) * UnitsPerPixel, c.z + p.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 p){
			Vector3 c = transform.position;
			return new Vector3((p.x - c.x) / UnitsPerPixel + Screen.width / 2f, (p.y - c.y) / UnitsPerPixel + Screen.height / 2f, p.z - c.z);
		}
	}

	// No sound: the source only keeps its settings; Play/Stop drive isPlaying, a one-shot does not.
	public class AudioSource : Component {
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1;
		public float pitch { get; set; } = 1;
		public bool loop { get; set; }
		public bool isPlaying { get; private set; }
		public void Play(){ isPlaying = clip != null; }
		public void Stop(){ isPlaying = false; }
		public void PlayOneShot(AudioClip c){ }
	}

	public enum ParticleSystemCurveMode { Constant }

	// No particles are drawn: the settings are only kept.
	public class ParticleSystem : Component {
		public struct MinMaxCurve {
			public ParticleSystemCurveMode mode;
			public float constantMin, constantMax;
		}
		public struct EmissionModule {
			internal ParticleSystem ps;
			public MinMaxCurve rate { get { return ps.emissionRate; } set { ps.emissionRate = value; } }
		}
		MinMaxCurve emissionRate;
		public EmissionModule emission { get { EmissionModule e = new EmissionModule(); e.ps = this; return e; } }
		public int maxParticles { get; set; } = 1000;
		public void Play(){ }
		public void Clear(){ }
	}
}
