/*
 * Builds the mesh for party territory borders. Each addBorder call appends one triangle for one
 * hex side to the inherited vertex, color, index and UV lists. reset destroys the filter's mesh.
 */
using UnityEngine;

public class Borders : MeshControl
{
	public float tiles_per_row = 8;

	/// reset mesh
	public void reset()
	{
		if (mesh_filter == null || mesh_filter.mesh == null)
			return;

		Destroy(mesh_filter.mesh);
		Destroy(mesh_filter.sharedMesh);
		mesh_filter.mesh = null;
		mesh_filter.sharedMesh = null;
	}

	/// add border
	public void addBorder(MapData map, int x, int y, int side, float[] alpha)
	{
		if (!isAdd())
			return;

		// init
		MapField field = map.getField(x, y);
		int v_idx = avert.Count;

		// process
		for (int i = 0; i < 3; i++) {
			int v = side*3 + i;
			int v_nm = m_hex_i[v];

			float height =
				v_nm == 0 ? field.height : map.getVInterpolatedHeight(x, y, v_nm-1);
			if (height < 0) height = 0;

			avert.Add(new Vector3(m_hex_v[v_nm, 0] + field.x, height, m_hex_v[v_nm, 1] + field.y));
			Color c = GameSetup.PARTY_COLORS_BORDERS[field.ownedByParty];
			c.a = alpha[i];
			acolor.Add(c);
			// This index reduces to v_idx + i, so the three new vertices form one triangle.
			aind.Add(v - side*3 + v_idx);

			float u = m_hex_uv[v_nm, 0];
			float y_u = m_hex_uv[v_nm, 1];
			auv.Add(new Vector2(u, y_u));
		}
	} // addBorder
}
