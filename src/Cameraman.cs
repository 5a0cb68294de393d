/*
 * Moves a camera rig over the map using mouse drags, the scroll wheel, zoom buttons, keyboard
 * shortcuts and eased targets, and adds a decaying rotational shake. Each frame, Update eases the
 * child camera's local z toward a zoom target and soft-limits it. It then eases the rig toward a
 * destination or drags it, and finally applies any shake to the rig's rotation. The public zoom
 * and position methods only set targets or flags that Update reads, so their effect spreads over
 * the following frames. The drag flag is static so other code can tell a drag from a click.
 */
using System;
using UnityEngine;

public class Cameraman : MonoBehaviour {

	/// <summary>
	/// Rows follow the keyboard rows from top to bottom and columns from left to right.
	/// checkShortcuts maps each key to the centre of one cell of a 4 by 4 grid over the map.
	/// </summary>
	private static KeyCode[,] m_shortcuts = new KeyCode[,] {
		{KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4},
		{KeyCode.Q, KeyCode.W, KeyCode.E, KeyCode.R},
		{KeyCode.A, KeyCode.S, KeyCode.D, KeyCode.F},
		{KeyCode.Z, KeyCode.X, KeyCode.C, KeyCode.V}
	};
	
	public Camera camera;
	private bool m_mouse_down = false;
	private Vector3 m_last_pos;
	/// <summary>
	/// Zoom values are camera distances: the camera sits at local z = -distance, so 70 is the
	/// closest and 150 the farthest.
	/// </summary>
	private float m_min_zoom = 70f;
	private float m_max_zoom = 150f;
	private static bool m_drag = false;
	/// <summary>
	/// Eased targets for rig position and zoom distance; null means no easing is in progress.
	/// </summary>
	private Vector3? m_dest = null;
	private Vector3? m_spring = null;
	private float? m_dest_zoom = null;
	private bool m_zoom_in = false;
	private bool m_zoom_out = false;
	private Vector3 m_s_axis;
	private float m_time_to_tick = 0.25f;
	private bool m_wait_mouse_up = false;
	private bool m_shake = false;
	private float m_shake_strength = 0f;
	private Vector3 m_shake_v;
	private Vector3 m_shake_current;
	private float m_xr_orig = 0f;
	private static Cameraman m_instance;
	private static bool m_editor = false;

	public static bool isDrag() {
		return m_drag;
	}
	
	public static Cameraman instance {
		get {
			return m_instance;
		}
	}

	public static void setEditorMode(bool doit) {
		m_editor = doit;
	}
	
	void Start () {	
		m_instance = this;
		m_xr_orig = transform.localRotation.eulerAngles.x;
		zoomMid();
	}
	
	void Update () {
		if (!UICamera.inputHasFocus) {
			checkShortcuts();
		}

		Vector3 new_pos = camera.transform.localPosition;
		// Lerp by deltaTime covers a fraction of the remaining gap each frame, so the camera slows
		// near the target; the target is dropped once within 0.1.
		if (m_dest_zoom != null) {
			Vector3 new_d = new_pos;
			new_d.z = -(float)m_dest_zoom;
			new_pos = Vector3.Lerp(new_pos, new_d, Time.deltaTime);
			
			if (Vector3.Distance(new_pos, new_d) < 0.1f) {
				m_dest_zoom = null;
			}
		}

		float zoom_spd = 0f;
		if (m_zoom_in) {
			zoom_spd = -32f;
		} else if (m_zoom_out) {
			zoom_spd = 32f;
		}
		// Held zoom buttons move 32 units per second and win over the wheel, which moves 16 units
		// per unit of wheel axis. Any manual change cancels an eased zoom target.
		float dz = zoom_spd != 0f ? zoom_spd * Time.deltaTime : (Input.GetAxis ("Mouse ScrollWheel") * 16f);
		if (dz != 0f) {
			new_pos.z += dz;
			m_dest_zoom = null;
		}

		// Limits are soft: past either end the distance is pulled back over several frames rather
		// than clamped, so a brief overshoot is possible.
		if (new_pos.z > -m_min_zoom) {
			Vector3 limit = new_pos;
			limit.z = -m_min_zoom;
			new_pos = Vector3.Lerp(new_pos, limit, Time.deltaTime * 10f);
		}

		if (new_pos.z < -m_max_zoom) {
			Vector3 limit = new_pos;
			limit.z = -m_max_zoom;
			new_pos = Vector3.Lerp(new_pos, limit, Time.deltaTime * 10f);
		}

		camera.transform.localPosition = new_pos;

		new_pos = transform.position;
		if (m_dest != null) {
			new_pos = Vector3.Lerp(new_pos, (Vector3)m_dest, Time.deltaTime * 2f);
			if (Vector3.Distance(new_pos, (Vector3)m_dest) < 0.1f) {
				m_dest = null;
			}
		}

		// Game mode drags with the left or middle button, editor mode with the right or middle
		// button.
		if (
			(!m_editor && (Input.GetMouseButton(0) || Input.GetMouseButton(2))) ||	// game mode
			(m_editor && ((Input.GetMouseButton(1) || Input.GetMouseButton(2)))))	// editor mode
		{
			// The first pressed frame only records the mouse, so a press alone never moves the
			// rig.
			if (!m_mouse_down) {
				m_mouse_down = true;
				m_last_pos = Input.mousePosition;
			} else {
				// Screen y goes into z to match the map plane. m_last_pos still holds the raw
				// mouse position, hence its .y below.
				Vector3 curr_pos = new Vector3(
					Input.mousePosition.x, 
					0f, 
					Input.mousePosition.y
				);

				if (m_last_pos != Input.mousePosition) {
					m_drag = true;
				}

				// The map follows the mouse at 0.01 units per pixel at closest zoom and 0.03 at
				// farthest; 100 pixels at mid zoom (0.5) move the rig 2 units. Dragging also
				// cancels any eased destination.
				new_pos -= new Vector3(
					(curr_pos.x - m_last_pos.x) * (0.01f + zoomPercent() * 0.02f), 
					0f,
					(curr_pos.z - m_last_pos.y) * (0.01f + zoomPercent() * 0.02f)
				);

				m_last_pos = Input.mousePosition;				

				m_dest = null;
			}
		}
		else {
			m_mouse_down = false;
			m_drag = false;
		}

		transform.position = new_pos;

		// The shake eases toward a target. On arrival, both strength and target flip sign and
		// halve, giving a decaying swing. From strength 10 it takes 10 flips to fall below 0.01
		// and end.
		if (m_shake) {
			m_shake_current = Vector3.Lerp (m_shake_current, m_shake_v, Time.deltaTime * 25f);
			if (Vector3.Distance(m_shake_current, m_shake_v) < 0.01f) {
				if (Mathf.Abs (m_shake_strength) < 0.01f) {
					m_shake_current = Vector3.zero;
					m_shake_strength = 0f;
					m_shake = false;
				} else {
					m_shake_strength *= -0.5f;
					m_shake_v *= -0.5f;
				}
			}

			// Pitch is rest pitch plus offset; yaw and roll are the offset alone.
			Vector3 euler = transform.localRotation.eulerAngles;
			euler.x = m_xr_orig + m_shake_current.x;
			euler.y = m_shake_current.y;
			euler.z = m_shake_current.z;
			transform.localRotation = Quaternion.Euler(euler);
		}
	}

	public void doShake(float strength) {
		if (!Setup.instance.doShakes ()) {
			return;
		}
		// During a shake only the strength can grow, which lengthens the decay; the swing target
		// stays unchanged.
		if (m_shake) {
			// do not dirupt ongoing shakes
			if (m_shake_strength < strength) {
				m_shake_strength = strength;
			}
			return;
		}

		if (strength > 10f) {
			strength = 10f;
		}

		m_shake = true;
		m_shake_strength = strength;

		// random vector
		m_shake_v = new Vector3(
			UnityEngine.Random.Range(0, 2) == 0 ? -strength : strength,
			UnityEngine.Random.Range(0, 2) == 0 ? -strength : strength,
			UnityEngine.Random.Range(0, 2) == 0 ? -strength : strength
		);
		// current shake position
		m_shake_current = transform.localRotation.eulerAngles;
		m_shake_current.x -= m_xr_orig;
	}

	private void checkShortcuts() {
		if (MapControl.instance == null) {
			return;
		}
		// With width 400, column j = 0 gives x = 100 - 50 = 50, the centre of the first quarter.
		// Row k = 0 gives the largest y, so the top keyboard row maps to the far edge.
		for (int j = 0; j < 4; j++) {
			for (int k = 0; k < 4; k++) {
				if (Input.GetKeyDown(m_shortcuts[k, j])) {
					float x = MapControl.instance.width / 4f * (j + 1f) - MapControl.instance.width / 8f;
					float y = 0.75f * (MapControl.instance.height / 4f * (4f - k) - MapControl.instance.height / 8f);
					setPosition(x, y);
				}
			}
		}

		// Arrow keys step one grid cell from the current position. The usable depth is 0.75 of the
		// map height, matching the shortcut grid and center().
		float new_x = transform.position.x;
		float new_y = transform.position.z;
		float tileW = (MapControl.instance.width / 4f);
		float tileH = (MapControl.instance.height / 4f) * 0.75f;

		bool check = false;

		if (Input.GetKeyDown(KeyCode.LeftArrow)) {
			check = true;
			new_x -= tileW;
		}

		if (Input.GetKeyDown(KeyCode.RightArrow)) {
			check = true;
			new_x += tileW;
		}

		if (Input.GetKeyDown(KeyCode.UpArrow)) {
			check = true;
			new_y += tileH;
		}

		if (Input.GetKeyDown(KeyCode.DownArrow)) {
			check = true;
			new_y -= tileH;
		}

		if (!check) {
			return;
		}

		new_x = Mathf.Clamp(new_x, 0f, MapControl.instance.width);
		new_y = Mathf.Clamp(new_y, 0f, MapControl.instance.height * 0.75f);
		setPosition(new_x, new_y);
	}

	/// <summary>
	/// Gives 0 at closest zoom and 1 at farthest, for example 0.5 at distance 110.
	/// </summary>
	private float zoomPercent() {
		float d = -camera.transform.localPosition.z;
		return (d - m_min_zoom) / (m_max_zoom - m_min_zoom);
	}

	public void zoomMax() {
		m_dest_zoom = m_max_zoom;
	}
		
	public void zoomMin() {
		m_dest_zoom = m_min_zoom;
	}

	public void zoomMid() {
		m_dest_zoom = (m_max_zoom - m_min_zoom) / 2f + m_min_zoom;
	}

	/// <summary>
	/// Stays active until zoomInStop clears the flag.
	/// </summary>
	public void zoomIn() {
		m_zoom_in = true;
	}

	public void zoomInStop() {
		m_zoom_in = false;
	}

	public void zoomOut() {
		m_zoom_out = true;
	}

	public void zoomOutStop() {
		m_zoom_out = false;
	}

	public void center() {
		// Half the width and half of the usable depth (0.75 of the height).
		m_dest = new Vector3(MapControl.instance.width * 0.5f, 0f, MapControl.instance.height * 0.375f);
	}
	
	public void setPosition(float x, float y) {
		m_dest = new Vector3(x, 0f, y);
	}
}
