// Part of the stand-in for the Unity engine: Physics.Raycast against box colliders (no other physics).
using System;

namespace UnityEngine {

	public static class Physics {
		// The nearest enabled BoxCollider on an active object whose world box the ray crosses.
		// Boxes are taken as thick in z: a ray along z hits where its x,y fall inside the box.
		public static bool Raycast(Ray ray, out RaycastHit hit){
			hit = new RaycastHit();
			Vector3 o = ray.origin, d = ray.direction;
			float best = float.PositiveInfinity;
			foreach (Component c in Engine.components) {
				BoxCollider bc = c as BoxCollider;
				if (bc == null || bc.destroyed || !bc.enabled || !bc.gameObject.activeInHierarchy) continue;
				Bounds b = bc.bounds;
				Vector3 min = b.min, max = b.max;
				// distance along the ray to the box's middle plane in z (or to the origin's plane for a flat ray)
				float dist = d.z != 0 ? (b.center.z - o.z) / d.z : 0f;
				if (dist < 0 && (b.max.z - o.z) * Math.Sign(d.z) < 0) continue;	// wholly behind the ray
				if (dist < 0) dist = 0;
				float x = o.x + d.x * dist, y = o.y + d.y * dist;
				if (x < min.x || x > max.x || y < min.y || y > max.y) continue;
				if (dist >= best) continue;
				best = dist;
				hit.hitCollider = bc;
			}
			return hit.hitCollider != null;
		}
	}
}
