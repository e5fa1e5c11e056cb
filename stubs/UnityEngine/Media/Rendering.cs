// Stand-in for UnityEngine's Camera, Renderer/MeshRenderer, Material, Shader, Mesh, MeshFilter, LensFlare and QualitySettings
// (engine not available here): they hold their settings and data; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f, nearClipPlane = 0.3f;
		public Rect rect = new Rect(0, 0, 1, 1);
		Matrix4x4? projection;
		// Unity's default perspective (far plane 1000, the screen's aspect) until a script sets one.
		public Matrix4x4 projectionMatrix { get => projection ?? Matrix4x4.Perspective(fieldOfView, (float)Screen.width / Screen.height, nearClipPlane, 1000f); set => projection = value; }
		public RenderTexture targetTexture;

		// The first enabled camera tagged "MainCamera".
		public static Camera main { get { foreach (var c in FindObjectsOfType<Camera>()) if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c; return null; } }
		public void Render() { } // nothing is drawn
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material[] sharedMaterials = { new Material((Shader)null) };
		bool own;

		// As in Unity: the first use gives this renderer its own copies of its materials; the array itself is a copy.
		public Material[] materials
		{
			get { if (!own) { own = true; sharedMaterials = Array.ConvertAll(sharedMaterials, m => m == null ? null : new Material(m)); } return (Material[])sharedMaterials.Clone(); }
			set { sharedMaterials = (Material[])value.Clone(); own = true; }
		}
		public Material material => materials[0];
	}
	public class MeshRenderer : Renderer { }

	public class Material : Object
	{
		public Shader shader;
		readonly Dictionary<string, object> props = new Dictionary<string, object>();
		public Material() { } // a material asset that Resources or a prefab names (a placeholder)
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { shader = source.shader; name = source.name; props = new Dictionary<string, object>(source.props); }

		public void SetColor(string name, Color value) => props[name] = value;
		public Color GetColor(string name) => props.TryGetValue(name, out var v) ? (Color)v : default;
		public void SetTexture(string name, Texture value) => props[name] = value;
		public void SetTextureScale(string name, Vector2 value) => props[name + "_Scale"] = value;
		public void SetTextureOffset(string name, Vector2 value) => props[name + "_Offset"] = value;
	}

	public class Shader : Object
	{
		// Nothing is drawn: shader state has no reader.
		public static void SetGlobalFloat(string name, float value) { }
		public static void EnableKeyword(string keyword) { }
		public static void DisableKeyword(string keyword) { }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public int[][] subMeshTriangles = { new int[0] };

		public Mesh() { }
		internal Mesh(Mesh m) { vertices = (Vector3[])m.vertices.Clone(); uv = (Vector2[])m.uv.Clone(); subMeshTriangles = m.subMeshTriangles; name = m.name; }
		public int[] GetTriangles(int submesh) => submesh < subMeshTriangles.Length ? (int[])subMeshTriangles[submesh].Clone() : new int[0];
		public void SetUVs(int channel, List<Vector2> uvs) => uv = uvs.ToArray();
		// Normals only light what is drawn, and nothing is drawn.
		public void RecalculateNormals() { }
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh = new Mesh();
		bool own;
		// As in Unity: the first use gives this filter its own copy of the mesh.
		public Mesh mesh { get { if (!own) { own = true; sharedMesh = new Mesh(sharedMesh); } return sharedMesh; } set { sharedMesh = value; own = true; } }
	}

	public class LensFlare : Behaviour { }

	public static class QualitySettings
	{
		static int level;
		public static void SetQualityLevel(int index) => level = index;
		public static int GetQualityLevel() => level;
	}
}
