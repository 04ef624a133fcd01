// Stand-in for UnityEngine's renderers, materials, shaders and meshes (headless: values are kept, nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		public static Shader Find(string name)
		{
			// Every name yields a new shader, even a name that matches no shader; Unity's
			// Shader.Find returns null for a name it cannot find.
			return new Shader { name = name };
		}
	}

	public class Material : Object
	{
		private Dictionary<string, object> values;

		// Created lazily: a placeholder material may be made without running constructors.
		private Dictionary<string, object> props { get { return values ?? (values = new Dictionary<string, object>()); } }

		public Shader shader { get; set; }

		// For blank placeholder materials.
		private Material()
		{
		}

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			values = new Dictionary<string, object>(source.props);
		}

		internal override Object CloneAsset()
		{
			var m = (Material)base.CloneAsset();
			m.values = new Dictionary<string, object>(props);
			return m;
		}

		/// <summary>
		/// A name never set gives the fallback passed in, such as 0 or a zero colour, where Unity
		/// gives the default value the shader declares for that property.
		/// </summary>
		private T Get<T>(string name, T fallback)
		{
			return props.TryGetValue(name, out var v) && v is T t ? t : fallback;
		}

		// The shader's property list is unknown headless: every property is taken to exist.
		public bool HasProperty(string name) { return true; }

		public void SetColor(string name, Color value) { props[name] = value; }
		public Color GetColor(string name) { return Get(name, default(Color)); }
		public void SetFloat(string name, float value) { props[name] = value; }
		public float GetFloat(string name) { return Get(name, 0f); }
		public void SetTexture(string name, Texture value) { props[name] = value; }
		public Texture GetTexture(string name) { return Get<Texture>(name, null); }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return Get("_MainTex_ST.offset", Vector2.zero); } set { props["_MainTex_ST.offset"] = value; } }
		public Vector2 mainTextureScale { get { return Get("_MainTex_ST.scale", new Vector2(1f, 1f)); } set { props["_MainTex_ST.scale"] = value; } }
	}

	public class Renderer : Component
	{
		// A renderer comes with its (blank) material, as one in a prefab does.
		private Material shared = new Material((Shader)null);
		private bool own;

		public bool enabled { get; set; } = true;

		public Material sharedMaterial
		{
			get { return shared; }
			set { shared = value; own = false; }
		}

		// The first read gives this renderer its own copy of the shared material.
		public Material material
		{
			get
			{
				if (!own && shared != null)
				{
					shared = new Material(shared);
					own = true;
				}
				return shared;
			}
			set { shared = value; own = true; }
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
	}

	public class LineRenderer : Renderer
	{
		private Vector3[] positions = new Vector3[2];

		public Color startColor { get; set; } = Color.white;
		public Color endColor { get; set; } = Color.white;

		public int positionCount
		{
			get { return positions.Length; }
			set { System.Array.Resize(ref positions, System.Math.Max(0, value)); }
		}

		public void SetPosition(int index, Vector3 position)
		{
			if (index >= 0 && index < positions.Length)
			{
				positions[index] = position;
			}
		}
	}

	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Color[] colors { get; set; } = new Color[0];
	}

	public class MeshFilter : Component
	{
		private Mesh m;

		public Mesh mesh
		{
			get { return m ?? (m = new Mesh()); }
			set { m = value; }
		}
	}

	public class TextMesh : Component
	{
		public string text { get; set; }
	}

	public class Font : Object
	{
	}

	public static class RenderSettings
	{
		public static float ambientIntensity { get; set; } = 1f;
		public static Material skybox { get; set; }
	}

	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;

		public static void DrawWireCube(Vector3 center, Vector3 size)
		{
		}
	}
}
