/*
 * Controls the lobby tab bar. Each tab button is disabled while its own panel is showing. When
 * full single player becomes unavailable, the single and challenge buttons swap places, the single
 * button is relabelled "More Maps", and the single and editor buttons are greyed. It also polls
 * the server for player and war counts and shows them under the version string.
 */
using UnityEngine;
using System.IO;
using System.Net;

public class LobbyTabs : MonoBehaviour {
    public GameObject lobby_multi;
    public GameObject lobby_multi_free;
    public GameObject lobby_single;
    public GameObject lobby_editor;
    public GameObject lobby_challenge;
    public UIButton btn_multi;
    public UIButton btn_single;
    public UILabel btn_single_label;
    public UIButton btn_editor;
    public UIButton btn_challenge;
    public UILabel players_info;
    public UIButton change_flags;

    private float m_players_info_update_time;
    /// <summary>
    /// First instance wins; later ones leave the static reference unchanged.
    /// </summary>
    private static LobbyTabs m_instance;
    private Color m_not_available;
    /// <summary>
    /// Starts true, so if full single player is unavailable the swap happens on the first frame.
    /// Each later change toggles the layout back and forth.
    /// </summary>
    private bool m_can_full_singleplayer;
    /// <summary>
    /// Holds the single-player label while it reads "More Maps", so it can be restored.
    /// </summary>
    private string m_single_label;

    public static LobbyTabs instance {
        get { return m_instance; }
    }

    void Start() {
        if (m_instance == null) {
            m_instance = this;
        }

        m_not_available = new Color(.8f, .8f, .8f);
        m_can_full_singleplayer = true;
        players_info.text = "v" + GameSetup.VERSION;

        // Registers OnPlayersInfo as the handler for players-info responses on the shared client.
        TNManager.client.packetHandlers[(byte)TNet.Packet.ResponsePlayersInfo] = OnPlayersInfo;
    }

    void Update() {
        // Multiplayer is also disabled while offline or while either multiplayer panel is active.
        if (NetManager.isOffline() || lobby_multi.activeInHierarchy || lobby_multi_free.activeInHierarchy) {
            btn_multi.isEnabled = false;
        }
        else {
            btn_multi.isEnabled = true;
        }

        if (lobby_single.activeInHierarchy) {
            btn_single.isEnabled = false;
        }
        else {
            btn_single.isEnabled = true;
        }

        if (lobby_editor.activeInHierarchy) {
            btn_editor.isEnabled = false;
        }
        else {
            btn_editor.isEnabled = true;
        }

        if (lobby_challenge.activeInHierarchy) {
            btn_challenge.isEnabled = false;
        }
        else {
            btn_challenge.isEnabled = true;
        }

        // Acts only when availability changes, because swapping on every frame would keep undoing
        // the swap.
        if (m_can_full_singleplayer != NetManager.canFullSingleplayer()) {
            m_can_full_singleplayer = NetManager.canFullSingleplayer();

            if (!NetManager.canFullSingleplayer()) {
                Vector3 single_pos = btn_single.transform.localPosition;
                Vector3 challenge_pos = btn_challenge.transform.localPosition;
                // Swaps the single player and challenge button positions; they swap back when
                // availability returns.
                btn_single.transform.localPosition = challenge_pos;
                btn_challenge.transform.localPosition = single_pos;

                m_single_label = btn_single_label.text;
                btn_single_label.text = "More Maps";
                btn_single.defaultColor = m_not_available;
                btn_editor.defaultColor = m_not_available;
                btn_single.UpdateColor(btn_single.isEnabled, true);
                btn_editor.UpdateColor(btn_editor.isEnabled, true);
            }
            else {
                Vector3 single_pos = btn_single.transform.localPosition;
                btn_single.transform.localPosition = btn_challenge.transform.localPosition;
                btn_challenge.transform.localPosition = single_pos;
                btn_single_label.text = m_single_label;
                btn_single.defaultColor = Color.white;
                btn_editor.defaultColor = Color.white;
                btn_single.UpdateColor(btn_single.isEnabled, true);
                btn_editor.UpdateColor(btn_editor.isEnabled, true);
            }
        }

        // The timer starts at 0, so the first request goes out on the first frame and then once
        // every 60 seconds.
        if (!NetManager.canFullMultiplayer()) {
            m_players_info_update_time -= Time.deltaTime;

            if (m_players_info_update_time <= 0) {
                m_players_info_update_time = 60;
                TNManager.client.BeginSend(TNet.Packet.RequestPlayersInfo);
                TNManager.client.EndSend();
            }
        }

        // While offline, the multiplayer button is grey in both its normal and disabled states.
        if (NetManager.isOffline()) {
            btn_multi.defaultColor = m_not_available;
            btn_multi.disabledColor = m_not_available;
            btn_multi.UpdateColor(btn_multi.isEnabled, true);
        }

        // Guest players cannot open the flag chooser.
        if (TNManager.player.isGuest()) {
            change_flags.isEnabled = false;
        }
        else {
            change_flags.isEnabled = true;
        }
    }

    /// <summary>
    /// Reads two Int32 values in order, war count then player count, and rewrites the label from
    /// the version string each time.
    /// </summary>
    void OnPlayersInfo(TNet.Packet response, BinaryReader reader, IPEndPoint source) {
        int wars = reader.ReadInt32();
        int players = reader.ReadInt32();

        players_info.text = "v" + GameSetup.VERSION + "\n";
        players_info.text += players == 1 ? "One player online" : players + " players online";

        // The war count shown is one less than the count received. For example, 4 gives "3
        // multiplayer wars", and values of 1 or below add no war line.
        if (wars > 1) {
            players_info.text += wars == 2 ? "\nOne multiplayer war" : "\n" + (wars - 1) + " multiplayer wars";
        }
    }

    public void showMultiplayer() {
        DisplayManager.setScreen(DisplayManager.Screens.LobbyMulti);
    }

    public void showSingleplayer() {
        DisplayManager.setScreen(DisplayManager.Screens.LobbySingle);
    }

    public void showEditor() {
        DisplayManager.setScreen(DisplayManager.Screens.LobbyEditor);
    }

    public void showChallenge() {
        DisplayManager.setScreen(DisplayManager.Screens.LobbyChallenge);
    }
}
