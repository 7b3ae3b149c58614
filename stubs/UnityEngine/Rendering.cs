// Stand-in for UnityEngine's rendering types: Renderer, Material, Texture, Light, Projector, ParticleSystem, RenderSettings, LightProbes, Gizmos (values kept, nothing drawn).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
		public Material[] sharedMaterials { get; set; } = new Material[0];
		public Material sharedMaterial
		{
			get => sharedMaterials.Length > 0 ? sharedMaterials[0] : null;
			set { if (sharedMaterials.Length > 0) sharedMaterials[0] = value; else sharedMaterials = new[] { value }; }
		}
		/// <summary>
		/// A zero-size box at the transform's position; Unity gives the world-space box around the
		/// rendered mesh.
		/// </summary>
		public Bounds bounds => new Bounds(transform.position, Vector3.zero);
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> _props = new Dictionary<string, object> { { "_Color", Color.white }, { "_MainTex", null } };

		public Material(Material source)
		{
			if (source == null) return;
			name = source.name;
			_props = new Dictionary<string, object>(source._props);
			shaderKeywords = (string[])source.shaderKeywords.Clone();
		}

		public string[] shaderKeywords { get; set; } = new string[0];
		public Color color { get => (Color)_props["_Color"]; set => _props["_Color"] = value; }
		public Texture mainTexture { get => (Texture)_props["_MainTex"]; set => _props["_MainTex"] = value; }

		/// <summary>
		/// True only for _Color, _MainTex and names already set through SetColor or SetVector;
		/// Unity asks the material's shader.
		/// </summary>
		public bool HasProperty(string propertyName) => _props.ContainsKey(propertyName);
		public void SetColor(string propertyName, Color c) => _props[propertyName] = c;
		public void SetVector(string propertyName, Vector4 v) => _props[propertyName] = v;
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Light : Behaviour
	{
		public Color color = Color.white;
	}

	public class Projector : Behaviour
	{
	}

	public class ParticleSystem : Component
	{
		/// <summary>
		/// Does nothing; Unity's Clear removes the system's particles.
		/// </summary>
		public void Clear(bool withChildren = true) { }
	}

	public enum FogMode { Linear = 1, Exponential, ExponentialSquared }

	public static class RenderSettings
	{
		public static bool fog { get; set; }
		public static Color fogColor { get; set; }
		public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
		public static float fogDensity { get; set; }
		public static float fogStartDistance { get; set; }
		public static float fogEndDistance { get; set; } = 300f;
		public static Color ambientLight { get; set; }
		public static Material skybox { get; set; }
		public static float haloStrength { get; set; }
		public static float flareStrength { get; set; }
	}

	public class LightProbes : Object
	{
	}

	public static class LightmapSettings
	{
		public static LightProbes lightProbes { get; set; }
	}

	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawIcon(Vector3 center, string name) { }
	}
}
