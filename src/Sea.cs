/*
 * Handles a sea mesh chunk: mouse hover and clicks on its triangles, plus colors and tangents.
 * While hovered, Update raycasts against the collider and asks the IMapControl set by init which
 * field the hit triangle belongs to, then reports it as the hovered field. OnPress and OnClick
 * share m_allow_click: a press either selects a field at once or defers the choice to the click,
 * and right or middle buttons reset the tool instead.
 */
using UnityEngine;

[RequireComponent(typeof(MeshCollider))]
public class Sea : MeshControl
{
    /// <summary>
    /// Set by init; it must be called before hovering, since Update calls it on every raycast hit.
    /// </summary>
    private IMapControl m_ctrl;
    private int m_chunk_x;
    private int m_chunk_y;
    private MapField m_over_field = null;

    private bool m_is_over = false;
    private bool m_allow_click = false;

	private void Update()
	{
        if (m_is_over)
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            // The hit triangle index together with the chunk coordinates identifies the field.
            if (collider.Raycast(ray, out hit, Mathf.Infinity))
            {
                m_over_field = m_ctrl.getFieldByTriangleIdx(m_chunk_x, m_chunk_y, hit.triangleIndex);
                GameManager.setHoveredField(m_over_field);
                EditorManager.setHoveredField(m_over_field);
            }
        }
	}

    private void OnHover(bool isOver)
    {
        if (isOver)
        {
            m_is_over = true;
        }
        else
        {
            m_is_over = false;
            // A field is cleared only if it is still the one this chunk reported, so another
            // chunk's newer hover is left alone.
            if (m_over_field == GameManager.getHoveredField())
            {
                GameManager.setHoveredField(null);
            }
            if (m_over_field == EditorManager.getHoveredField())
            {
                EditorManager.setHoveredField(null);
            }
            m_over_field = null;
        }
    }

    private void OnPress(bool isDown)
    {
        if (GameManager.instance == null)
        {
            return;
        }

        // Right button held, or middle button released, only arms OnClick, which then switches
        // back to the movement tool.
        if (Input.GetMouseButton(1) || Input.GetMouseButtonUp(2))
        {
            m_allow_click = true;
            return;
        }

        // On release with the movement tool and nothing selected, the highlight is removed.
        if (!isDown)
        {
            if (GameManager.instance.getTool() == GameManager.Tools.Movement
                && GameManager.getSelectedField() == null)
            {
                MapControl.instance.highlightFieldsSafe(false);
            }
            return;
        }
        if (GameManager.isGameStarted()
            && GameManager.instance.getTool() == GameManager.Tools.Movement
            && GameManager.getSelectedField() == null
            && !Input.GetMouseButton(2))
        {
            MapControl.instance.highlightFieldsSafe(true);
        }

        // Pressing with the movement tool and nothing selected picks the field at once; in any
        // other case the choice waits for OnClick.
        if (!Cameraman.isDrag() && GameManager.getSelectedField() == null 
            && m_over_field != null && GameManager.instance.getTool() == GameManager.Tools.Movement)
        {
            GameManager.setSelectedField(m_over_field);
        }
        else
        {
            m_allow_click = true;
        }
    }

    private void OnClick()
    {
        if (!m_allow_click || GameManager.instance == null)
        {
            return;
        }

        if (Input.GetMouseButtonUp(1) || Input.GetMouseButtonUp(2))
        {
            GameManager.instance.setToolMovement();
            return;
        }

        // Clicks while dragging are ignored; a field is selected when one is already selected or
        // when a tool other than movement is active.
        if (!Cameraman.isDrag() && GameManager.getSelectedField() != null &&  m_over_field != null)
        {

            GameManager.setSelectedField(m_over_field);
        }
        else if (!Cameraman.isDrag() && GameManager.instance.getTool() != GameManager.Tools.Movement && m_over_field != null)
        {
            GameManager.setSelectedField(m_over_field);
        }

        // The flag is reset after every handled click, so each click needs its own qualifying
        // press.
        m_allow_click = false;
    }

    public void init(IMapControl ctrl, int cx, int cy)
    {
        m_ctrl = ctrl;
        m_chunk_x = cx;
        m_chunk_y = cy;
    }

    public override void endAdd()
    {
        base.endAdd();

        if (mesh_filter == null || mesh_filter.mesh == null || mesh_filter.mesh.normals == null)
        {
            return;
        }

        // Every vertex gets the same tangent (1, 0, 1, 0), one per normal.
        Vector4[] tangents = new Vector4[mesh_filter.mesh.normals.Length];

        for (int i = 0; i < tangents.Length; i++)
        {
            tangents[i] = new Vector4(1, 0, 1, 0);
        }

        mesh_filter.mesh.tangents = tangents;
    }

    // override function
    public override void updateHexFieldCurrentColor(MapData map, MapField field, Color color, bool flat, bool simple = true)
    {
        // Each hex uses seven colors from layers_vid: the center and then its six corners. When
        // flat is set all seven share the color; otherwise the corners take interpolated sea
        // colors from the map.
        if (!isMod() && !isModColor())
        {
            return;
        }

        m_mcolor[field.layers_vid] = color;

        for (int j = 0; j < 6; j++)
        {
            if (flat)
            {
                m_mcolor[field.layers_vid + j + 1] = color;
            }
            else
            {
                m_mcolor[field.layers_vid + j + 1] = map.getVInterpolatedSeaColor(field.map_x, field.map_y, j);
            }
        }
    }
}
