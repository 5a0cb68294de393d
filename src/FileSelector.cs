using UnityEngine;

/// <summary>
/// The standalone map-file picker field; the lobby and the standalone save panel only hold it.
/// </summary>
public class FileSelector : MonoBehaviour {
}
