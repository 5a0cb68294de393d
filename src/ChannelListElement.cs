using UnityEngine;

/// <summary>
/// An entry of the multiplayer room list, or of the challenge maps (map_data set in the scene, the
/// lobby set to the single player lobby).
/// </summary>
public class ChannelListElement : MonoBehaviour {
    public int channel_id;
    public int players_count;
    public UILabel host;
    public UILabel map_name;
    public UITexture thumbnail;
    public string map_data;
    public Lobby lobby;

    void OnClick() {
        // A challenge map starts as a single player game from its data, so the map id (or "custom")
        // and the hash of map_data that GameManager.gameWon stores match the key Stars reads.
        if (!string.IsNullOrEmpty(map_data)) {
            lobby.startSkirmish(-1, map_data);
        }
        else {
            TNManager.JoinChannel(channel_id, null, GameSetup.VERSION_INT);
        }
    }
}
