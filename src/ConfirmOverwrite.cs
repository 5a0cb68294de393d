using UnityEngine;

/// <summary>
/// The dialog Lobby.startSkirmish opens when a saved game would be overwritten. The lobby stores
/// its arguments here before showing it.
/// </summary>
public class ConfirmOverwrite : MonoBehaviour {
    public static Lobby lobby;
    public static int map;
    public static string data;

    void confirm() {
        gameObject.SetActive(false);
        lobby.startSkirmish(map, data, false);
    }

    void cancel() {
        gameObject.SetActive(false);
    }
}
