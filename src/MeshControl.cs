using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Base of every map mesh (terrain chunks, sea, flora, roads, borders, toxic areas, clouds). A mesh is
/// built in an add session (startAdd, fill the a* lists, endAdd), edited in place in a mod session
/// (startMod, change the m* arrays, endMod) or recoloured in a mod-colour session. The sessions
/// exclude each other and repeated start calls do nothing, so edits made so far are kept.
/// </summary>
[RequireComponent (typeof (MeshFilter))]
[RequireComponent (typeof (MeshRenderer))]
public class MeshControl : MonoBehaviour {

	/// <summary>
	/// Hex of width 1 (x) and height 1 (z): vertex 0 is the centre, vertex v + 1 is corner v, which
	/// lies between neighbours MapData.vertex_neighbors[v].
	/// </summary>
	protected static float[,] m_hex_v = new float[,] {
		{ 0, 0 }, { 0, -0.5f }, { 0.5f, -0.25f }, { 0.5f, 0.25f }, { 0, 0.5f }, { -0.5f, 0.25f }, { -0.5f, -0.25f }
	};

	/// <summary>
	/// Texture coordinates of the hex vertices inside one atlas tile.
	/// </summary>
	protected static float[,] m_hex_uv = new float[,] {
		{ 0.5f, 0.5f }, { 0.5f, 0 }, { 1, 0.25f }, { 1, 0.75f }, { 0.5f, 1 }, { 0, 0.75f }, { 0, 0.25f }
	};

	/// <summary>
	/// Six faces over 7 vertices, clockwise from above. Face s (entries 3s..3s+2) starts with the
	/// centre and faces neighbour (s + 2) % 6.
	/// </summary>
	protected static int[] m_hex_i = new int[] {
		0, 2, 1, 0, 3, 2, 0, 4, 3, 0, 5, 4, 0, 6, 5, 0, 1, 6
	};

	/// <summary>
	/// Subdivided layout of 18 vertices: 0..5 are copies of the centre, 6 + 2c and 7 + 2c copies of
	/// corner c. Face s uses centre copy s, so every face keeps its own normal and texture.
	/// </summary>
	protected static int[] m_hex_i_doubled = new int[] {
		0, 8, 7, 1, 10, 9, 2, 12, 11, 3, 14, 13, 4, 16, 15, 5, 6, 17
	};

	/// <summary>
	/// Face of each vertex of the subdivided layout.
	/// </summary>
	protected static int[] m_hex_v_doubled_sides = new int[] {
		0, 1, 2, 3, 4, 5, 5, 0, 0, 1, 1, 2, 2, 3, 3, 4, 4, 5
	};

	/// <summary>
	/// Atlas column per FieldType: [2t] for the field, [2t + 1] for faces next to another type.
	/// Placeholder columns: the terrain types share column 5 as their seam texture.
	/// </summary>
	protected static float[] m_tex_off = new float[] {
		0, 5, 1, 5, 2, 5, 3, 5, 4, 5, 5, 5, 6, 6, 7, 7, 7, 7, 7, 7
	};

	// Add session buffers.
	public List<Vector3> avert;
	public List<Color> acolor;
	public List<Vector2> auv;
	public List<Vector3> anorm;
	public List<int> aind;

	// Mod session buffers, copied from the mesh.
	public Vector3[] mvert;
	protected Color[] m_mcolor;
	public Vector2[] muv;
	public Vector3[] mnorm;
	public int[] mind;

	public Color[] mcolor {
		get { return m_mcolor; }
	}

	private MeshFilter m_mesh_filter;
	private bool m_add;
	private bool m_mod;
	private bool m_mod_color;

	public MeshFilter mesh_filter {
		get {
			if (m_mesh_filter == null)
				m_mesh_filter = GetComponent (typeof (MeshFilter)) as MeshFilter;
			return m_mesh_filter;
		}
	}

	public bool isAdd () {
		return m_add;
	}

	public bool isMod () {
		return m_mod;
	}

	public bool isModColor () {
		return m_mod_color;
	}

	public virtual void startAdd () {
		if (m_add || m_mod || m_mod_color)
			return;

		m_add = true;
		avert = new List<Vector3> ();
		acolor = new List<Color> ();
		auv = new List<Vector2> ();
		anorm = new List<Vector3> ();
		aind = new List<int> ();
	}

	public virtual void endAdd () {
		if (!m_add)
			return;
		m_add = false;

		// reset() of borders and toxic areas leaves no mesh behind.
		Mesh mesh = mesh_filter.sharedMesh;
		if (mesh == null)
			mesh = new Mesh ();
		else
			mesh.Clear ();

		mesh.vertices = avert.ToArray ();
		if (acolor.Count == avert.Count)
			mesh.colors = acolor.ToArray ();
		if (auv.Count == avert.Count)
			mesh.uv = auv.ToArray ();
		mesh.triangles = aind.ToArray ();
		if (anorm.Count == avert.Count)
			mesh.normals = anorm.ToArray ();
		else
			mesh.RecalculateNormals ();
		mesh.RecalculateBounds ();

		mesh_filter.mesh = mesh;
		updateCollider (mesh);
	}

	public virtual void startMod () {
		if (m_add || m_mod || m_mod_color)
			return;

		m_mod = true;
		Mesh mesh = mesh_filter.sharedMesh;
		if (mesh == null) {
			mvert = new Vector3[0];
			m_mcolor = new Color[0];
			muv = new Vector2[0];
			mnorm = new Vector3[0];
			mind = new int[0];
			return;
		}
		mvert = mesh.vertices;
		m_mcolor = mesh.colors;
		muv = mesh.uv;
		mnorm = mesh.normals;
		mind = mesh.triangles;
	}

	public virtual void endMod () {
		if (!m_mod)
			return;
		m_mod = false;

		Mesh mesh = mesh_filter.sharedMesh;
		if (mesh == null)
			return;

		mesh.vertices = mvert;
		mesh.colors = m_mcolor;
		mesh.uv = muv;
		mesh.normals = mnorm;
		mesh.RecalculateBounds ();
		// The editor moves vertices, so picking and elevation need the new shape.
		updateCollider (mesh);
	}

	public virtual void startModColor () {
		// Inside a mod session the colours are already open and endMod writes them back.
		if (m_add || m_mod || m_mod_color)
			return;

		m_mod_color = true;
		Mesh mesh = mesh_filter.sharedMesh;
		m_mcolor = mesh == null ? new Color[0] : mesh.colors;
	}

	public virtual void endModColor () {
		if (!m_mod_color)
			return;
		m_mod_color = false;

		Mesh mesh = mesh_filter.sharedMesh;
		if (mesh != null)
			mesh.colors = m_mcolor;
	}

	private void updateCollider (Mesh mesh) {
		MeshCollider mesh_collider = GetComponent (typeof (MeshCollider)) as MeshCollider;
		if (mesh_collider == null)
			return;
		mesh_collider.sharedMesh = null;
		mesh_collider.sharedMesh = mesh;
	}

	// Move vcn vertices from vid on by shift in texture v (0.25 is one atlas row).
	public void shiftTex (int vid, int vcn, float shift) {
		if (!m_mod)
			return;

		for (int i = Mathf.Max (vid, 0); i < vid + vcn && i < muv.Length; i++) {
			muv [i].y += shift;
		}
	}

	// Face normal of a clockwise (seen from above) triangle, pointing up.
	public Vector3 calculateNormal (Vector3 a, Vector3 b, Vector3 c) {
		return Vector3.Cross (b - a, c - a).normalized;
	}

	// Colour a hex: the centre gets color, the corners color (flat) or the blend with the neighbours.
	// Simple (minimap) hexes have 7 vertices from layers_vid; terrain hexes 7 or 18 from map_vid.
	public virtual void updateHexFieldCurrentColor (MapData map, MapField field, Color color, bool flat, bool simple = true) {
		if (!isMod () && !isModColor ())
			return;

		int offset = simple ? field.layers_vid : field.map_vid;
		bool big = !simple && field.map_vcn == 18;
		int centres = big ? 6 : 1;
		for (int i = 0; i < centres; i++) {
			m_mcolor [offset + i] = color;
		}
		for (int c = 0; c < 6; c++) {
			Color corner = flat ? color : map.getVInterpolatedColor (field.map_x, field.map_y, c);
			if (big) {
				m_mcolor [offset + 6 + 2 * c] = corner;
				m_mcolor [offset + 7 + 2 * c] = corner;
			}
			else {
				m_mcolor [offset + 1 + c] = corner;
			}
		}
	}
}
