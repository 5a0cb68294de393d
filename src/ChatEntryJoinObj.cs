using UnityEngine;

/// <summary>
/// A "room:" chat line announcing a new multiplayer room, shown in a game; clicking it leaves the
/// game as BackToLobby does and joins that room.
/// </summary>
public class ChatEntryJoinObj : MonoBehaviour {
    public UISlicedSprite background;
    public UILabel label;
    public int room_id;

    void OnClick() {
        TNManager.JoinChannel(room_id, null, GameSetup.VERSION_INT);
        BackToLobby.resetStuff();
        Application.LoadLevel("game");
    }
}
