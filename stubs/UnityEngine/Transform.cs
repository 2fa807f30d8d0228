// Part of the stand-in for the Unity engine: Transform (hierarchy, local and world position, rotation, scale, Find).
using System;
using System.Collections.Generic;

namespace UnityEngine {

	public class Transform : Component {
		internal Transform parentRaw;
		internal readonly List<Transform> children = new List<Transform>();

		internal Transform(){ }

		// ---- hierarchy ----

		// The world position, rotation and scale stay, as in Unity.
		public Transform parent {
			get { return parentRaw; }
			set {
				Transform p = value;
				if ((object)p != null && p.destroyed) p = null;
				if (ReferenceEquals(p, parentRaw)) return;
				for (Transform a = p; a != null; a = a.parentRaw)
					if (ReferenceEquals(a, this)) return;	// would make a loop
				Vector3 wp = position, ws = lossyScale;
				Quaternion wr = rotation;
				Detach();
				if (p != null) AttachTo(p);
				rotation = wr;
				position = wp;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				localScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
				if (go.activeInHierarchy) Engine.Wake(go);
			}
		}
		static float Div(float a, float b){ return b == 0 ? a : a / b; }

		internal void Detach(){
			if (parentRaw != null) parentRaw.children.Remove(this);
			parentRaw = null;
		}
		internal void AttachTo(Transform p){
			parentRaw = p;
			p.children.Add(this);
		}

		public Transform root {
			get { Transform t = this; while (t.parentRaw != null) t = t.parentRaw; return t; }
		}
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index){ return children[index]; }
		public bool IsChildOf(Transform p){
			for (Transform t = this; t != null; t = t.parentRaw) if (ReferenceEquals(t, p)) return true;
			return false;
		}

		// Finds a child by name or "a/b" path (inactive ones too); a missing one is created blank,
		// standing in for the scene or prefab content that is not written.
		public Transform Find(string name){
			Transform t = this;
			foreach (string part in name.Split('/')) {
				if (part.Length == 0) continue;
				// Where no child has this name, one is made and returned, so this stub's Find
				// never gives null; Unity's Transform.Find gives null for a missing child.
				Transform next = t.Child(part);
				if (next == null) {
					GameObject g = new GameObject(part);
					g.scene = t.go.scene;
					g.transform.AttachTo(t);
					next = g.transform;
				}
				t = next;
			}
			return t;
		}
		public Transform FindChild(string name){ return Find(name); }

		Transform Child(string n){
			foreach (Transform c in children)
				if (!c.destroyed && c.go.name == n) return c;
			return null;
		}

		// ---- local values ----

		public Vector3 localPosition { get; set; } = Vector3.zero;
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		// ---- world values ----

		public Vector3 position {
			get { return parentRaw == null ? localPosition : parentRaw.TransformPoint(localPosition); }
			set { localPosition = parentRaw == null ? value : parentRaw.InverseTransformPoint(value); }
		}
		public Quaternion rotation {
			get { return parentRaw == null ? localRotation : parentRaw.rotation * localRotation; }
			set { localRotation = parentRaw == null ? value : Quaternion.Inverse(parentRaw.rotation) * value; }
		}
		public Vector3 eulerAngles {
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}
		public Vector3 lossyScale {
			// The parent's scale and the local scale are multiplied axis by axis, and rotation is
			// not used. Unity's lossyScale is taken from the world matrix, so it can differ under
			// a rotated parent with unequal scale.
			get { return parentRaw == null ? localScale : Vector3.Scale(parentRaw.lossyScale, localScale); }
		}

		public Vector3 TransformPoint(Vector3 p){
			return position + rotation * Vector3.Scale(lossyScale, p);
		}
		public Vector3 InverseTransformPoint(Vector3 p){
			Vector3 d = Quaternion.Inverse(rotation) * (p - position);
			Vector3 s = lossyScale;
			return new Vector3(Div(d.x, s.x), Div(d.y, s.y), Div(d.z, s.z));
		}

		public void Rotate(Vector3 eulers){ localRotation = localRotation * Quaternion.Euler(eulers); }
	}
}
