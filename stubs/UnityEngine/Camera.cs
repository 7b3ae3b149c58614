// Stand-in for UnityEngine's Camera (plain replacement written from the game's callers; simple pinhole/orthographic maths, nothing drawn).
using System;

namespace UnityEngine
{
	/// <summary>
	/// Nothing is drawn and Render does nothing, unlike Unity; the conversions use a plain pinhole
	/// or orthographic view built from fieldOfView, orthographicSize and the viewport rect, and the
	/// clip planes and culling mask are only stored.
	/// </summary>
	public class Camera : Behaviour
	{
		public Color backgroundColor = new Color(0f, 0f, 0f, 0f);
		public int cullingMask = -1;
		public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f, orthographicSize = 5f;
		public bool orthographic;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);

		public static Camera main
		{
			get
			{
				foreach (Camera c in FindObjectsOfType(typeof(Camera)))
					if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
				return null;
			}
		}

		public Rect pixelRect => new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height);
		public int pixelWidth => (int)pixelRect.width;
		public int pixelHeight => (int)pixelRect.height;
		public float aspect => pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;

		public void Render() { }

		Vector2 HalfSize(float depth)
		{
			float h = orthographic ? orthographicSize : depth * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector2(h * aspect, h);
		}

		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			Vector2 h = HalfSize(l.z);
			return new Vector3(h.x != 0f ? 0.5f + l.x / h.x * 0.5f : 0.5f, h.y != 0f ? 0.5f + l.y / h.y * 0.5f : 0.5f, l.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			Vector2 h = HalfSize(v.z);
			return transform.position + transform.rotation * new Vector3((v.x - 0.5f) * 2f * h.x, (v.y - 0.5f) * 2f * h.y, v.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 s)
		{
			Rect r = pixelRect;
			return new Vector3(r.width > 0f ? (s.x - r.x) / r.width : 0f, r.height > 0f ? (s.y - r.y) / r.height : 0f, s.z);
		}

		public Vector3 ViewportToScreenPoint(Vector3 v)
		{
			Rect r = pixelRect;
			return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
		}

		public Ray ScreenPointToRay(Vector3 s)
		{
			Vector3 v = ScreenToViewportPoint(s);
			v.z = nearClipPlane;
			Vector3 p = ViewportToWorldPoint(v);
			return new Ray(p, orthographic ? transform.rotation * Vector3.forward : p - transform.position);
		}
	}
}
