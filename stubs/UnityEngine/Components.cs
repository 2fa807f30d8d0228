// Part of the stand-in for the Unity engine: Component and the engine's own components (Renderer, TextMesh, colliders, Camera, AudioSource, ParticleSystem).
using System;
using System.Collections.Generic;

namespace UnityEngine {

	public class Component : Object {
		internal GameObject go;

		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go == null ? null : go.transform; } }
		public override string name { get { return go == null ? "" : go.name; } set { if (go != null) go.name = value; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }

		public T GetComponent<T>() where T : Component { return go.GetComponent<T>(); }
		public Component GetComponent(Type type){ return go.GetComponent(type); }
		public T[] GetComponents<T>() where T : Component { return go.GetComponents<T>(); }
		public T GetComponentInChildren<T>() where T : Component { return go.GetComponentInChildren<T>(); }

		public void SendMessage(string methodName){ go.SendMessage(methodName); }
		public void SendMessage(string methodName, object value){ go.SendMessage(methodName, value); }
		public void SendMessage(string methodName, SendMessageOptions options){ go.SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options){ go.SendMessage(methodName, value, options); }
	}

	public class Behaviour : Component {
		internal bool enabledFlag = true;
		public bool enabled { get { return enabledFlag; } set { enabledFlag = value; } }
		public bool isActiveAndEnabled { get { return enabledFlag && go != null && go.activeInHierarchy; } }
	}

	// In Unity a Renderer is not a Behaviour: it has its own enabled flag.
	public class Renderer : Component {
		Material mat;
		bool on = true;
		public bool enabled { get { return on; } set { on = value; } }
		public Material material {
			get { if (mat == null) mat = new Material(); return mat; }
			set { mat = value; }
		}
		public Material sharedMaterial { get { return material; } set { material = value; } }
		public bool isVisible { get { return on && go.activeInHierarchy; } }
		internal void CopyMaterialFrom(Renderer src){ mat = src.mat == null ? null : new Material(src.mat); }

		// A unit quad (or box) centred on the object, scaled by its world scale.
		public Bounds bounds {
			get {
				Vector3 s = transform.lossyScale;
				return new Bounds(transform.position, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum TextAlignment { Left, Center, Right }

	public class TextMesh : Component {
		public string text { get; set; } = "";
		public Color color { get; set; } = Color.white;
		public TextAnchor anchor { get; set; } = TextAnchor.MiddleCenter;
		public TextAlignment alignment { get; set; }
		public int fontSize { get; set; }
		public float characterSize { get; set; } = 1;
		public Font font { get; set; }
	}

	public class Collider : Component {
		bool on = true;
		public bool enabled { get { return on; } set { on = value; } }
		public Bounds bounds { get { return WorldBox(); } }
		internal virtual Bounds WorldBox(){
			Vector3 s = transform.lossyScale;
			return new Bounds(transform.position, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
		}
	}

	public class BoxCollider : Collider {
		public Vector3 center { get; set; } = Vector3.zero;
		public Vector3 size { get; set; } = Vector3.one;
		internal override Bounds WorldBox(){
			Vector3 s = transform.lossyScale;
			Vector3 c = transform.position + Vector3.Scale(s, center);
			Vector3 sz = Vector3.Scale(s, size);
			return new Bounds(c, new Vector3(Math.Abs(sz.x), Math.Abs(sz.y), Math.Abs(sz.z)));
		}
	}

	// Orthographic only; the camera looks along +z and is not rotated.
	public class Camera : Behaviour {
		public bool orthographic { get; set; } = true;
		public float orthographicSize { get; set; } = 5f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public float aspect { get { return (float)Screen.width / Screen.height; } }
		public Color backgroundColor { get; set; } = Color.black;

		public static Camera main {
			get {
				Camera first = null;
				foreach (Component c in Engine.components) {
					Camera cam = c as Camera;
					if (cam == null || cam.destroyed || !cam.enabledFlag || !cam.go.activeInHierarchy) continue;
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
		public Ray ScreenPointToRay(Vector3 p){
			return new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane)), Vector3.forward);
		}
	}

	// No sound: the source only keeps its settings; Play/Stop drive isPlaying, a one-shot does not.
	public class AudioSource : Behaviour {
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1;
		public float pitch { get; set; } = 1;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; }
		public bool isPlaying { get; private set; }
		public void Play(){ isPlaying = clip != null; }
		public void Stop(){ isPlaying = false; }
		public void Pause(){ isPlaying = false; }
		public void PlayOneShot(AudioClip c){ }
		public void PlayOneShot(AudioClip c, float volumeScale){ }
	}

	public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }

	public class ParticleSystem : Component {
		public struct MinMaxCurve {
			public ParticleSystemCurveMode mode;
			public float constantMin, constantMax;
			public MinMaxCurve(float constant){ mode = ParticleSystemCurveMode.Constant; constantMin = constantMax = constant; }
			public float constant { get { return constantMax; } set { constantMin = constantMax = value; } }
		}
		public struct EmissionModule {
			internal ParticleSystem ps;
			public bool enabled { get { return ps.emissionOn; } set { ps.emissionOn = value; } }
			public MinMaxCurve rate { get { return ps.emissionRate; } set { ps.emissionRate = value; } }
			public MinMaxCurve rateOverTime { get { return ps.emissionRate; } set { ps.emissionRate = value; } }
		}
		internal bool emissionOn = true;
		internal MinMaxCurve emissionRate = new MinMaxCurve(10);
		public EmissionModule emission { get { EmissionModule e = new EmissionModule(); e.ps = this; return e; } }
		public int maxParticles { get; set; } = 1000;
		public bool isPlaying { get; private set; }
		public int particleCount { get { return 0; } }
		public void Play(){ isPlaying = true; }
		public void Stop(){ isPlaying = false; }
		public void Clear(){ }
	}
}
