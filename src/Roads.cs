/*
 * Builds road strips as quads in the shared mesh lists, one per call, joining a hex field to one
 * neighbor.
 */
using UnityEngine;

public class Roads : MeshControl
{
    private MapObject m_map_object;

    /// <summary>
    /// Quad corners before rotation: the first two at x -0.51 toward the neighbor, the last two at
    /// 0.04 near the field center, 0.2 wide.
    /// </summary>
    private static float[,] m_road_v = 
    {
        { -0.51f, 0, -0.1f },
        { -0.51f, 0, +0.1f },
        { +0.04f, 0, +0.1f },
        { +0.04f, 0, -0.1f },
    };

    private static float[,] m_road_uv =
    {
        { +0, +1 },
        { +0.5f, +1 },
        { +0.5f, +0 },
        { +0, +0 },
    };

    private static int[] m_road_i =
    {
        0, 1, 2,
        0, 2, 3,
    };

    /// <summary>
    /// Rotation in degrees for each of the six neighbor directions; to_neighbor must be 0 to 5.
    /// </summary>
    private static float[] m_angles =
    {
        +0,
        -57,
        -123,
        -180,
        -237,
        -304,
    };

    /// <summary>
    /// Light weight per neighbor direction: positive on one side, negative on the opposite one, so
    /// slopes shade brighter or darker.
    /// </summary>
    private static float[] m_light =
    {
        +0.5f,
        +1,
        +0.5f,
        -0.5f,
        -1,
        -0.5f,
    };

    public void setMapObject(MapObject obj)
    {
        m_map_object = obj;
    }

    /// <summary>
    /// Appends four vertices and two triangles and returns the index of the first vertex. It
    /// returns 0 when the mesh is not accepting additions or no MapObject is set.
    /// </summary>
    public int addRoad(MapField field, int to_neighbor)
    {
        // check if we can add
        if (!isAdd())
        {
            return 0;
        }

        if (m_map_object == null)
        {
            return 0;
        }

        // save cur number of verticies
        int start_vidx = avert.Count;

        // get an angle
        Quaternion q = Quaternion.AngleAxis(m_angles[to_neighbor], Vector3.up);

        // calculate mid color
        float mid_color = 0;
        for (int j = 0; j < 6; j++)
        {
            // Shade term per neighbor: 1 minus the height difference times 6 times the light
            // weight. Flat ground gives 1, and the average over six directions gives the shade.
            mid_color += (1 - (field.neighbors[to_neighbor].neighbors[j].height - field.neighbors[to_neighbor].height) * 6 * m_light[j]);
        }
        mid_color /= 6;
        float mid_color2 = 0;
        for (int j = 0; j < 6; j++)
        {
            mid_color2 += 1 - (field.neighbors[j].height - field.height) * 6 * m_light[j];
        }
        mid_color2 /= 6;
        // The far end blends the neighbor's shade with this field's; both ends are clamped to
        // 0.25..1.75.
        mid_color = (mid_color + mid_color2) / 2;

        mid_color = Mathf.Clamp(mid_color, 0.25f, 1.75f);
        mid_color2 = Mathf.Clamp(mid_color2, 0.25f, 1.75f);

        // add verticies, normals, colors and uvs
        for (int j = 0; j < 4; j++)
        {
            // vertex
            Vector3 tile_v = q * new Vector3(
                m_road_v[j, 0],
                m_road_v[j, 1],
                m_road_v[j, 2]) + new Vector3(field.x, 0, field.y);

            // The far corners take the elevation sampled just past them from the map object, and
            // the near corners take the field height, both lifted 0.05 above the ground.
            tile_v.y = (j < 2) ? m_map_object.getElevation(tile_v.x + 0.01f, tile_v.z + 0.01f, true) + 0.05f : field.height + 0.05f;

            avert.Add(tile_v);

            // color
            float col = (j < 2) ? mid_color : mid_color2;
            acolor.Add(new Color(col, col, col));

            // uv
            float u = m_road_uv[j, 0];
            // A condition of 0 or less shifts u by 0.5 onto the other half of the texture.
            if (field.condition <= 0)
            {
                u += 0.5f;
            }
            // v is scaled to 0..0.25, so roads use only the first quarter of the texture height.
            float v = m_road_uv[j, 1] * 1.0f / 4;

            auv.Add(new Vector2(u, v));
        }

        // add triangle indicies
        for (int j = 0; j < m_road_i.Length; j++)
        {
            // Indices are offset by the vertex count before this call, so they point at the
            // vertices just added.
            aind.Add(m_road_i[j] + start_vidx);
        }

        // return number of verticies
        return start_vidx;
    }
}
