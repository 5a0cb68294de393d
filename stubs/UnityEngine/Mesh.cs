// Stand-in for the Unity engine (UnityEngine): Mesh, MeshFilter, Renderer, Material, Texture2D (data only, no rendering).
using System;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        internal Vector3[] m_vertices = new Vector3[0], m_normals = new Vector3[0];
        Color[] m_colors = new Color[0];
        Vector2[] m_uv = new Vector2[0], m_uv2 = new Vector2[0];
        Vector4[] m_tangents = new Vector4[0];
        internal int[] m_triangles = new int[0];

        public Bounds bounds;

        static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }
        public Vector3[] vertices { get { return Copy(m_vertices); } set { m_vertices = Copy(value); } }
        public Vector3[] normals { get { return Copy(m_normals); } set { m_normals = Copy(value); } }
        public Color[] colors { get { return Copy(m_colors); } set { m_colors = Copy(value); } }
        public Vector2[] uv { get { return Copy(m_uv); } set { m_uv = Copy(value); } }
        public Vector2[] uv2 { get { return Copy(m_uv2); } set { m_uv2 = Copy(value); } }
        public Vector4[] tangents { get { return Copy(m_tangents); } set { m_tangents = Copy(value); } }
        public int[] triangles { get { return Copy(m_triangles); } set { m_triangles = Copy(value); RecalculateBounds(); } }

        public void Clear()
        {
            m_vertices = new Vector3[0]; m_normals = new Vector3[0]; m_colors = new Color[0];
            m_uv = new Vector2[0]; m_uv2 = new Vector2[0]; m_tangents = new Vector4[0]; m_triangles = new int[0];
            bounds = new Bounds();
        }

        public void RecalculateBounds() { bounds = BoundsOf(m_vertices); }

        internal static Bounds BoundsOf(Vector3[] vertices)
        {
            if (vertices.Length == 0) return new Bounds();
            Vector3 lo = vertices[0], hi = vertices[0];
            foreach (Vector3 v in vertices)
            {
                lo = new Vector3(Math.Min(lo.x, v.x), Math.Min(lo.y, v.y), Math.Min(lo.z, v.z));
                hi = new Vector3(Math.Max(hi.x, v.x), Math.Max(hi.y, v.y), Math.Max(hi.z, v.z));
            }
            return new Bounds((lo + hi) / 2, hi - lo);
        }

        /// <summary>Area-weighted average of the normals of the triangles at each vertex.</summary>
        public void RecalculateNormals()
        {
            var n = new Vector3[m_vertices.Length];
            for (int i = 0; i + 2 < m_triangles.Length; i += 3)
            {
                int a = m_triangles[i], b = m_triangles[i + 1], c = m_triangles[i + 2];
                Vector3 face = Vector3.Cross(m_vertices[b] - m_vertices[a], m_vertices[c] - m_vertices[a]);
                n[a] += face; n[b] += face; n[c] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i].Normalize();
            m_normals = n;
        }
    }

    public class MeshFilter : Component
    {
        Mesh m_mesh;
        public Mesh sharedMesh { get { return m_mesh; } set { m_mesh = value; } }
        /// <summary>A new empty mesh is made when there is none.</summary>
        public Mesh mesh
        {
            // This returns the shared mesh itself, unlike Unity, which on first access replaces a
            // shared mesh with a copy owned by this filter.
            get { if (m_mesh == null) m_mesh = new Mesh(); return m_mesh; }
            set { m_mesh = value; }
        }
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Texture mainTexture;
        public Material() { }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] sharedMaterials = new Material[0];
        public Material sharedMaterial
        {
            get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
            set { sharedMaterials = new[] { value }; }
        }
        /// <summary>
        /// This reads and writes the shared material itself, unlike Unity, which gives the renderer
        /// its own copy of the material on first access.
        /// </summary>
        public Material material { get { return sharedMaterial; } set { sharedMaterial = value; } }
        public Material[] materials { get { return sharedMaterials; } set { sharedMaterials = value; } }
    }

    public class MeshRenderer : Renderer { }

    public enum TextureFormat { Alpha8 = 1, ARGB4444, RGB24, RGBA32, ARGB32 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        Color32[] pixels;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
        }
        public void SetPixels32(Color32[] colors) { pixels = (Color32[])colors.Clone(); }
        /// <summary>
        /// Apply does nothing here, whereas Unity uploads the changed pixels to the graphics card.
        /// </summary>
        public void Apply() { }
    }
}
