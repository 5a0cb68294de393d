/*
 * Minimap clicks move the main camera to the matching map location, and hovering switches to a
 * crosshair cursor.
 */
using UnityEngine;

public class Minimap : MonoBehaviour {
    public Texture2D mouse_arrow;
    public Texture2D mouse_crosshair;
    public GameObject cursor;

    void OnHover(bool isOver)  {
        if (isOver) {
            // The hotspot (16,16) puts the click point in the crosshair's middle; the arrow uses
            // its top-left corner.
            Cursor.SetCursor(mouse_crosshair, new Vector2(16, 16), CursorMode.Auto);
        }
        else {
            Cursor.SetCursor(mouse_arrow, new Vector2(0, 0), CursorMode.Auto);
        }
    }

    void OnClick() {
        Vector2 mouse_pos = Input.mousePosition;

        Camera cam = NGUITools.FindCameraForLayer(gameObject.layer);
        Vector3 world_coords = cam.ScreenToWorldPoint(mouse_pos);

        // Converts the click into the minimap's local space.
        Vector3 relative_coords = this.transform.worldToLocalMatrix.MultiplyPoint3x4(world_coords);
        float x = relative_coords.x;
        // Local x is used as the map fraction directly, while y is shifted by 0.75. For example,
        // local (0.5, -0.25) gives fractions (0.5, 0.5), which put the camera at half width and
        // half height.
        float y = .75f + relative_coords.y;

        float x_abs = MapControl.instance.width;
        float y_abs = MapControl.instance.height;

        Cameraman.instance.setPosition(x * x_abs, y * y_abs);
    }
}
