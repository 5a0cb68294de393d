// Stand-in for the NGUI plug-in: UICamera, which turns the mouse into OnHover/OnPress/OnClick messages to the
// collider under the pointer (a ray from Camera.main), and Notify, which also serves the host's clicks.
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public static GameObject hoveredObject;
	static UICamera mActive;
	static readonly GameObject[] mPressed = new GameObject[3];

	public static bool inputHasFocus { get { return UIInput.selection != null; } }

	void Update()
	{
		// With several UICameras in a scene only one delivers the events.
		if (mActive != null && mActive != this && mActive.enabled && mActive.gameObject.activeInHierarchy) return;
		mActive = this;

		Camera cam = Camera.main;
		GameObject hit = null;
		RaycastHit info;
		if (cam != null && Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out info, Mathf.Infinity))
			hit = info.collider.gameObject;
		if (hit != hoveredObject)
		{
			Notify(hoveredObject, "OnHover", false);
			hoveredObject = hit;
			Notify(hit, "OnHover", true);
		}
		for (int b = 0; b < 3; b++)
		{
			if (Input.GetMouseButtonDown(b)) { mPressed[b] = hit; Notify(hit, "OnPress", true); }
			if (Input.GetMouseButtonUp(b))
			{
				GameObject pressed = mPressed[b];
				mPressed[b] = null;
				Notify(pressed, "OnPress", false);
				if (pressed != null && pressed == hit) Notify(hit, "OnClick", null);
			}
		}
	}

	// Sends funcName to an active go, unless it has a disabled UIButton.
	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go == null || !go.activeInHierarchy) return;
		UIButton button = go.GetComponent(typeof(UIButton)) as UIButton;
		if (button != null && !button.isEnabled) return;
		go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}
}
