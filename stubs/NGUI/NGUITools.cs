// Stand-in for the NGUI plug-in: NGUITools (adding children, finding a layer's camera) and NGUIDebug.
using UnityEngine;

public static class NGUITools
{
	// A copy of prefab placed at the origin of parent (or at the root when parent is null), on parent's layer.
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab);
		if (parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	// The first enabled active camera that renders the layer, else the main camera.
	public static Camera FindCameraForLayer(int layer)
	{
		foreach (Camera cam in Object.FindObjectsOfType(typeof(Camera)))
			if (cam.enabled && (cam.cullingMask & (1 << layer)) != 0) return cam;
		return Camera.main;
	}
}

public static class NGUIDebug
{
	public static void Log(string text) { Debug.Log(text); }
}
