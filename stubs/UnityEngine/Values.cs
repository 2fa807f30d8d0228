// Part of the stand-in for the Unity engine: value types (vectors, rotations, colours, bounds, rays, touches) and Mathf.
using System;

namespace UnityEngine {

	public struct Vector2 {
		public float x, y;
		public Vector2(float x, float y){ this.x = x; this.y = y; }
		public static Vector2 zero { get { return new Vector2(0, 0); } }
		public static implicit operator Vector3(Vector2 v){ return new Vector3(v.x, v.y, 0); }
		public static implicit operator Vector2(Vector3 v){ return new Vector2(v.x, v.y); }
		public static Vector2 operator +(Vector2 a, Vector2 b){ return new Vector2(a.x + b.x, a.y + b.y); }
		public static Vector2 operator -(Vector2 a, Vector2 b){ return new Vector2(a.x - b.x, a.y - b.y); }
		public static Vector2 operator *(Vector2 a, float d){ return new Vector2(a.x * d, a.y * d); }
	}

	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y, float z){ this.x = x; this.y = y; this.z = z; }
		public Vector3(float x, float y){ this.x = x; this.y = y; this.z = 0; }
		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
		public static Vector3 one { get { return new Vector3(1, 1, 1); } }
		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }
		public static float Distance(Vector3 a, Vector3 b){ return (a - b).magnitude; }
		public static Vector3 LerpUnclamped(Vector3 a, Vector3 b, float t){ return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t); }
		public static Vector3 Scale(Vector3 a, Vector3 b){ return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
		public static Vector3 operator +(Vector3 a, Vector3 b){ return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b){ return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator *(Vector3 a, float d){ return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator /(Vector3 a, float d){ return new Vector3(a.x / d, a.y / d, a.z / d); }
		public static bool operator ==(Vector3 a, Vector3 b){ return (a - b).magnitude < 1e-5f; }
		public static bool operator !=(Vector3 a, Vector3 b){ return !(a == b); }
		public override bool Equals(object o){ return o is Vector3 && this == (Vector3)o; }
		public override int GetHashCode(){ return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2); }
		public override string ToString(){ return "(" + x.ToString("F1") + ", " + y.ToString("F1") + ", " + z.ToString("F1") + ")"; }
	}

	public struct Quaternion {
		public float x, y, z, w;
		public Quaternion(float x, float y, float z, float w){ this.x = x; this.y = y; this.z = z; this.w = w; }
		public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

		// Unity's order: z first, then x, then y (degrees).
		public static Quaternion Euler(float ex, float ey, float ez){
			return AxisAngle(0, 1, 0, ey) * AxisAngle(1, 0, 0, ex) * AxisAngle(0, 0, 1, ez);
		}
		public static Quaternion Euler(Vector3 e){ return Euler(e.x, e.y, e.z); }
		static Quaternion AxisAngle(float ax, float ay, float az, float deg){
			double h = deg * Math.PI / 360.0;
			float s = (float)Math.Sin(h);
			return new Quaternion(ax * s, ay * s, az * s, (float)Math.Cos(h));
		}

		public Vector3 eulerAngles {
			get {
				// inverse of Euler above (ZXY order)
				double sx = 2 * (w * x - y * z);
				sx = Math.Max(-1, Math.Min(1, sx));
				double ex = Math.Asin(sx);
				double ey, ez;
				if (Math.Abs(sx) < 0.9999) {
					ey = Math.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y));
					ez = Math.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z));
				} else {
					ey = Math.Atan2(-2 * (x * z - w * y), 1 - 2 * (y * y + z * z));
					ez = 0;
				}
				return new Vector3(Deg(ex), Deg(ey), Deg(ez));
			}
		}
		static float Deg(double r){
			double d = r * 180.0 / Math.PI;
			d %= 360.0;
			if (d < 0) d += 360.0;
			if (d > 359.9995 || d == 0) d = 0;
			return (float)d;
		}

		public static Quaternion operator *(Quaternion a, Quaternion b){
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}
		public static Vector3 operator *(Quaternion q, Vector3 v){
			// v' = v + 2w(u x v) + 2u x (u x v)
			float tx = 2 * (q.y * v.z - q.z * v.y);
			float ty = 2 * (q.z * v.x - q.x * v.z);
			float tz = 2 * (q.x * v.y - q.y * v.x);
			return new Vector3(
				v.x + q.w * tx + (q.y * tz - q.z * ty),
				v.y + q.w * ty + (q.z * tx - q.x * tz),
				v.z + q.w * tz + (q.x * ty - q.y * tx));
		}
		public static Quaternion Inverse(Quaternion q){ return new Quaternion(-q.x, -q.y, -q.z, q.w); }
	}

	public struct Color {
		public float r, g, b, a;
		public Color(float r, float g, float b, float a){ this.r = r; this.g = g; this.b = b; this.a = a; }
		public Color(float r, float g, float b){ this.r = r; this.g = g; this.b = b; this.a = 1; }
		public static Color white { get { return new Color(1, 1, 1, 1); } }
		public static Color black { get { return new Color(0, 0, 0, 1); } }
		public static Color gray { get { return new Color(0.5f, 0.5f, 0.5f, 1); } }
		public static Color Lerp(Color a, Color b, float t){
			t = Mathf.Clamp01(t);
			return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
		}
	}

	public struct Bounds {
		Vector3 c, e;
		public Bounds(Vector3 center, Vector3 size){ c = center; e = size * 0.5f; }
		/// <summary>
		/// The bounds cannot be changed after construction here: center and size are read-only, and
		/// there is no extents. Unity's Bounds lets center, size, extents, min and max all be set.
		/// </summary>
		public Vector3 center { get { return c; } }
		public Vector3 size { get { return e * 2f; } }
		public Vector3 min { get { return c - e; } }
		public Vector3 max { get { return c + e; } }
	}

	public struct Ray {
		/// <summary>
		/// The direction is stored as given. Unity's Ray normalizes the direction in its
		/// constructor, so code that relies on a unit direction gets different lengths here.
		/// </summary>
		public Ray(Vector3 origin, Vector3 direction){ this.origin = origin; this.direction = direction; }
		public Vector3 origin { get; }
		public Vector3 direction { get; }
	}

	public struct RaycastHit {
		internal Collider hitCollider;
		public Collider collider { get { return hitCollider; } }
	}

	/// <summary>
	/// Stationary is missing here; Unity has it between Moved and Ended. As a result, Ended and
	/// Canceled have the numeric values 2 and 3 instead of Unity's 3 and 4.
	/// </summary>
	public enum TouchPhase { Began, Moved, Ended, Canceled }

	public struct Touch {
		internal Vector2 pos, delta;
		internal float dt;
		internal TouchPhase ph;
		public Vector2 position { get { return pos; } }
		public Vector2 deltaPosition { get { return delta; } }
		public float deltaTime { get { return dt; } }
		public TouchPhase phase { get { return ph; } }
	}

	public static class Mathf {
		public static float Pow(float f, float p){ return (float)Math.Pow(f, p); }
		public static float Max(float a, float b){ return a > b ? a : b; }
		public static int Max(int a, int b){ return a > b ? a : b; }
		public static int Abs(int v){ return Math.Abs(v); }
		public static float Clamp01(float v){ return v < 0f ? 0f : (v > 1f ? 1f : v); }
	}
}
