/*
 * Builds toxic hex areas into the shared mesh lists and can destroy the built mesh to start over.
 */
using UnityEngine;
public class Toxic : MeshControl
{
    public float tiles_per_row = 8;

    public void reset()
    {
        if (mesh_filter == null || mesh_filter.mesh == null)
        {
            return;
        }

        // Both the instance mesh and the shared mesh are destroyed and cleared before the next
        // build.
        Destroy(mesh_filter.mesh);
        Destroy(mesh_filter.sharedMesh);

        mesh_filter.mesh = null;
        mesh_filter.sharedMesh = null;
    }

    /// <summary>
    /// Adds seven vertices, the center and then six corners, plus the hex triangles offset by the
    /// vertices already present; it does nothing while the mesh is not accepting additions.
    /// </summary>
    public void addToxicArea(MapData map, int x, int y)
    {
        if (!isAdd())
        {
            return;
        }

        MapField field = map.getField(x, y);

        int vstart = avert.Count;

        for (int j = 0; j < 7; j++)
        {
            float vx = m_hex_v[j, 0] + field.x;
            float vz = m_hex_v[j, 1] + field.y;

            float h = (j == 0) ? field.height : map.getVInterpolatedHeight(x, y, j - 1);

            // Heights are clamped to at least 0.
            if (h < 0) h = 0;

            // The center, and any corner where both neighbors listed in vertex_neighbors are
            // toxic, get a yellow tint varying with position; any other corner is pure red.
            if (j == 0 || (field.neighbors[MapData.vertex_neighbors[j - 1, 0]].toxic && field.neighbors[MapData.vertex_neighbors[j - 1, 1]].toxic))
            {
                acolor.Add(new Color(1, 0.75f + Mathf.Sin(vx * 2) * Mathf.Cos(vz * 2) * 0.5f, 0));
            }
            else
            {
                acolor.Add(new Color(1, 0, 0));
            }

            // Corners at height 1.5 or above are jittered up to 0.15 units; vz is shifted using
            // the already shifted vx.
            if (j > 0 && h >= 1.5f)
            {
                vx += Mathf.Sin(vz * 10) * 0.15f;
                vz += Mathf.Cos(vx * 10) * 0.15f;
            }

            avert.Add(new Vector3(vx, h, vz));
        }

        for (int j = 0; j < m_hex_i.Length; j++)
        {
            aind.Add(m_hex_i[j] + vstart);
        }
    }
}
