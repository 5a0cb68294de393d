using UnityEngine;

/// <summary>
/// Returns to the lobby: as a button (the multiplayer capitulation confirm, the editor's exit) it
/// leaves the room and reloads the game scene; resetStuff clears the statics that outlive a load.
/// </summary>
public class BackToLobby : MonoBehaviour {

    public static void resetStuff() {
        Army.resetStuff();
        EditorManager.resetStuff();
        GameManager.resetStuff();
        TableControl.resetStuff();
        DisplayManager.resetStuff();
    }

    void OnClick() {
        TNManager.JoinChannel(0, null, GameSetup.VERSION_INT);
        resetStuff();
        Application.LoadLevel("game");
    }
}
