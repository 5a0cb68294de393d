using UnityEngine;

/// <summary>
/// A "room:" chat line announcing a new multiplayer room; clicking it joins that room.
/// </summary>
public class ChatEntryJoinObj : MonoBehaviour {
    public UISlicedSprite background;
    public UILabel label;
    public int room_id;

    void OnClick() {
        TNManager.JoinChannel(room_id, null, GameSetup.VERSION_INT);
    }
}
