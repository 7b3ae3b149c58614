// Stand-in for UnityEngine's Ray, Plane, RaycastHit and Physics (plain replacement written from the game's callers; a ray is cast against the colliders' axis-aligned bounds).
using System;

namespace UnityEngine
{
	public struct Ray
	{
		public Vector3 origin, direction;

		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }

		public Vector3 GetPoint(float distance) => origin + direction * distance;
		public override string ToString() => "Origin: " + origin + ", Dir: " + direction;
	}

	public struct Plane
	{
		public Vector3 normal;
		public float distance;

		public Plane(Vector3 inNormal, Vector3 inPoint) { normal = inNormal.normalized; distance = -Vector3.Dot(normal, inPoint); }

		public bool Raycast(Ray ray, out float enter)
		{
			float a = Vector3.Dot(ray.direction, normal), b = -Vector3.Dot(ray.origin, normal) - distance;
			if (Mathf.Approximately(a, 0f)) { enter = 0f; return false; }
			enter = b / a;
			return enter > 0f;
		}
	}

	public struct RaycastHit
	{
		/// <summary>
		/// Only the hit collider is recorded; Unity's RaycastHit also gives the hit point, normal
		/// and distance, which this stub lacks.
		/// </summary>
		public Collider collider { get; set; }
	}

	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = -5)
		{
			hitInfo = default(RaycastHit);
			float nearest = distance;
			foreach (Collider c in EngineLoop.FindAll(typeof(Collider)))
				if (c.enabled && (layerMask & 1 << c.gameObject.layer) != 0 && Enter(ray, c.bounds, out float d) && d <= nearest)
				{
					nearest = d;
					hitInfo.collider = c;
				}
			return hitInfo.collider != null;
		}

		static bool Enter(Ray ray, Bounds b, out float enter)
		{
			float near = 0f, far = float.PositiveInfinity;
			Vector3 ro = ray.origin, rd = ray.direction, min = b.min, max = b.max;
			float[] os = { ro.x, ro.y, ro.z }, ds = { rd.x, rd.y, rd.z }, los = { min.x, min.y, min.z }, his = { max.x, max.y, max.z };
			for (int k = 0; k < 3; k++)
			{
				float o = os[k], d = ds[k], lo = los[k], hi = his[k];
				if (Mathf.Approximately(d, 0f))
				{
					if (o < lo || o > hi) { enter = 0f; return false; }
					continue;
				}
				float t1 = (lo - o) / d, t2 = (hi - o) / d;
				near = Math.Max(near, Math.Min(t1, t2));
				far = Math.Min(far, Math.Max(t1, t2));
			}
			enter = near;
			return near > 0f && near <= far;
		}
	}
}
