/*
 * Builds tree quads into the inherited mesh lists. addForest scatters trees around a field using
 * seeded randomness and records the field's vertex range. updateFloraCurrentColor later tints that
 * range in m_mcolor. No trees are added until setMapObject supplies the terrain height source.
 */
using UnityEngine;

public class Flora : MeshControl
{
	/// flora
	private int m_vidx, m_vcount;
	private MapObject m_map_object = null;	// computing terrain height
	public int textures_per_row = 4;		// tree types in texture file

	/// geometry for trees
	private static float[,] m_tree_v = new float[,] {
		{ 0,  0,  0 }, { 0,  1,  1 }, { 1,  1,  1 }, { 1, 0, 0 }
	};

	private static float[,] m_tree_uv = new float[,] {
		{ 0,  0 }, { 0,  1 }, { 1,  1 }, { 1, 0 }
	};

	/// <summary>
	/// These indices form two triangles, 0-1-2 and 0-2-3, which make up one quad.
	/// </summary>
	private static int[] m_tree_i = new int[] {
		0, 1, 2, 0, 2, 3
	};

	/// set map object
	public void setMapObject(MapObject obj) { m_map_object = obj; }

	/// tint the field's trees like the field: white unless the field is highlighted
	public void updateFloraCurrentColor(MapData map, MapField field)
	{
		if (!isMod() && !isModColor())
			return;

		Color col = field.current_color == field.color ? Color.white : field.current_color;
		// The loop starts at 0 if flora_vid is negative and stops at the end of the color array. A
		// range of length zero writes nothing.
		for (int i = Mathf.Max(field.flora_vid, 0); i < field.flora_vid + field.flora_vcn && i < m_mcolor.Length; i++)
			m_mcolor[i] = col;
	}

	/// forest
	public void addForest(MapField field, int amount, float radius, bool crosses = false)
	{
		// don't add?
		if (!isAdd())
			return;

		if (m_map_object == null)
			return;

		// init random seed
		Random.seed = field.map_x * field.map_y;

		// prepare
		m_vidx = avert.Count;
		m_vcount = 0;

		// process
		for (int i = 0; i < amount; i++)
		{
			if (crosses)
				Random.seed = field.map_x * field.map_y + i;

			float ang = Random.value * 360f * Mathf.Deg2Rad;
			float d = radius * Random.value;
			addTree(field.x + d * Mathf.Cos(ang), field.y + d * Mathf.Sin(ang), crosses);
		}

		// Only forests without crosses record their vertex range for later tinting.
		if (!crosses)
		{
			field.flora_vid = m_vidx;
			field.flora_vcn = m_vcount;
		}
	}

	/// tree
	public void addTree(float tx, float ty, bool cross)
	{
		// don't add?
		if (!isAdd())
			return;

		if (m_map_object == null)
			return;

		// init
		int i;
		int v_idx = avert.Count;

		float elv = m_map_object.getElevation(tx, ty, true);
		// Trees at elevation zero or below are skipped and not counted.
		if (elv <= 0)
			return;

		float tscale = Random.Range(0.2f, 0.3f);
		float rscale = Random.Range(0.2f, 0.3f);
		float trandom = Mathf.Floor(Random.value * 4f);

		// vertices & uv's && normals
		for (i = 0; i < 4; i++)
		{
			avert.Add(new Vector3(m_tree_v[i,0]*tscale, m_tree_v[i,1]*rscale, m_tree_v[i,2]*tscale)
				+ new Vector3(tx, elv, ty));

			acolor.Add(new Color(1f, 1f, 1f));

			// With 4 textures per row, trandom 2 and corner u 1, u is (0.25 + 0.5) × 0.5 = 0.375.
			// Crosses shift it by 0.5 into the right half of the texture.
			float u = (m_tree_uv[i,0]/textures_per_row + trandom * (1f/textures_per_row)) * 0.5f;
			if (cross)
				u = u + 0.5f;
			float v = m_tree_uv[i,1] / textures_per_row;
			auv.Add(new Vector2(u, v));

			anorm.Add(Vector3.Normalize(new Vector3(-1f, 0f, -1f)));
			m_vcount++;
		}

		// indices
		for (i = 0; i < m_tree_i.Length; i++)
			aind.Add(m_tree_i[i] + v_idx);
	} // addTree
}
