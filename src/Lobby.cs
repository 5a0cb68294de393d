/*
 * Drives the single-player, multiplayer and editor lobby screens. Map size is chosen through
 * checkbox callbacks, save slots are cycled, and each start action encodes the chosen map into a
 * shared map ID: a generated seed, a saved slot, or -1 when a map string or blank map is used. The
 * map ID, map data and file name are static, so the scene loaded next can read them through the
 * static accessors. Single player goes through startSkirmish to MapControl. Multiplayer creates or
 * joins a channel and finishes in OnNetworkJoinChannel, where the host publishes the map as
 * channel data.
 */
using UnityEngine;

public class Lobby : MonoBehaviour {
    public bool multiplayer;
    public UILabel welcome;
    public UILabel map_id;
    public SlotSelector slot_picker;
    public GameObject file_picker;
    public UILabel file_picker_label;
    public FileSelector file_selector;
    public GameObject active_panel;
    public UICheckbox autopause;
    public UICheckbox tutorial;
    public UICheckbox difficulty;
    public GameObject overwrite_confirm;
    public UIButton load_map;
    public UICheckbox map_small;
    public UICheckbox map_mid;
    public UICheckbox map_big;
    public UICheckbox map_equal;
    public UICheckbox oldGenerator;

    /// <summary>
    /// These statics outlive this component when Application.LoadLevel replaces the scene. They are
    /// the hand-off to whatever reads mapID, getData, getFileName or getEditorMapSize.
    /// </summary>
    private static int mMapID;
    private static string mMapData;
    private static string mFileName;
    /// <summary>
    /// Set only when joining a channel fails with a positive slot time; it is stored as that value
    /// plus 2000.
    /// </summary>
    private static float slot_time = -1f;
    private static int mEditorMapSize = 1;

    private bool m_occupied;
    private int m_current_slot = 1;
    /// <summary>
    /// Size codes: 0 small, 1 mid, 2 big, 3 equal. Update forces any other value to 2.
    /// </summary>
    private int _mMapSize = 1;

    public static int mapID {
        get { return mMapID; }
    }

    /// <summary>
    /// Recomputes the ID only while the map_id label is active; otherwise it returns whatever
    /// mMapID was last stored, which may be -1 or a slot code.
    /// </summary>
    public int GetMapID() {
        if (map_id != null && map_id.gameObject.activeInHierarchy) {
            // Seed + 10000 * size, plus 100000 unless the old-generator box is ticked. For
            // example, seed 1234 at size 2 with the new generator gives 121234. Non-numeric label
            // text makes Convert.ToInt32 throw.
            mMapID = System.Convert.ToInt32(map_id.text) + 10000 * mMapSize + (oldGenerator != null && oldGenerator.isChecked ? 0 : 100000);
        }

        return mMapID;
    }

    public static string getData() {
        return mMapData;
    }

    public static string getFileName() {
        return mFileName;
    }

    private int mMapSize {
        get { return _mMapSize; }
        set { _mMapSize = value; }
    }

    public Vector2 getMapSize(out bool equal) {
        return GetSize(mMapSize, out equal);
    }

    public static Vector2 getEditorMapSize(out bool equal) {
        return GetSize(mEditorMapSize, out equal);
    }

    /// <summary>
    /// Maps a size code to map dimensions, and reports through equal whether code 3 was used.
    /// </summary>
    private static Vector2 GetSize(int size, out bool equal) {
        equal = false;

        switch (size) {
            case 0:
                return new Vector2(40, 40);
            case 1:
                return new Vector2(50, 50);
            // Code 3 shares the big map's 60x60 dimensions and differs only by setting equal.
            case 3:
                equal = true;
                return new Vector2(60, 60);
            default:
                return new Vector2(60, 60);
        }
    }

    void Start() {
        // Reseeds Unity's generator from the tick count, so the suggested map seed below changes
        // between visits.
        Random.seed = System.Environment.TickCount;

        if (map_id != null) {
            map_id.text = Random.Range(0, 10000).ToString();
        }

        if (tutorial != null) {
            tutorial.isChecked = PlayerPrefs.GetInt("hide_tutorial02") == 1;
        }

        // Joins channel 0 when connected but not in a channel. OnNetworkJoinChannel ignores a
        // successful join of channel 0, so this join does not start a game.
        if (TNManager.isConnected && !TNManager.isInChannel) {
            TNManager.JoinChannel(0, null, GameSetup.VERSION_INT);
        }

        // Clears map data left in the statics by an earlier visit, so a later start does not reuse
        // a stale map.
        mMapData = null;
        mFileName = null;
        mMapSize = 1;

        if (slot_picker != null) {
            slot_picker.gameObject.SetActive(true);
            updateSlotInfo();
        }

        if (file_picker != null) {
            file_picker.SetActive(false);
        }
    }

    void Update() {
        if (TNManager.client != null && TNManager.client.player != null) {
            welcome.text = "Welcome     " + TNManager.playerName + "!\nFeel like destroying some cultures?";
        }
        else {
            welcome.text = string.Empty;
        }

        // Re-syncs the four size checkboxes from mMapSize every frame, so exactly one of them
        // stays ticked.
        if (map_small != null) {
            switch (mMapSize) {
                case 0:
                    map_small.isChecked = true;
                    map_mid.isChecked = false;
                    map_big.isChecked = false;
                    map_equal.isChecked = false;
                    break;
                case 1:
                    map_small.isChecked = false;
                    map_mid.isChecked = true;
                    map_big.isChecked = false;
                    map_equal.isChecked = false;
                    break;
                case 3:
                    map_small.isChecked = false;
                    map_mid.isChecked = false;
                    map_big.isChecked = false;
                    map_equal.isChecked = true;
                    break;
                default:
                    mMapSize = 2;
                    map_small.isChecked = false;
                    map_mid.isChecked = false;
                    map_big.isChecked = true;
                    map_equal.isChecked = false;
                    break;
            }
        }
    }

    void updateSlotInfo() {
        string title, author;

        // Validate reports whether the slot holds a usable map; in multiplayer mode it also
        // requires a multiplayer map. Loading is enabled only when it does.
        m_occupied = MapControl.Validate(m_current_slot, out title, out author, multiplayer);
        if (m_occupied) {
            file_picker_label.text = string.Empty;
            load_map.isEnabled = true;
        }
        else {
            if (multiplayer) {
                file_picker_label.text = "[ff0000]Not a multiplayer map";
            }
            else {
                file_picker_label.text = "[ff0000]Invalid map file";
            }

            load_map.isEnabled = false;
        }
    }

    /// <summary>
    /// Slots run from 1 to SAVE_SLOTS_COUNT and wrap at both ends.
    /// </summary>
    void nextSlot() {
        m_current_slot++;
        if (m_current_slot > GameSetup.SAVE_SLOTS_COUNT) {
            m_current_slot = 1;
        }

        updateSlotInfo();
    }

    void prevSlot() {
        m_current_slot--;
        if (m_current_slot < 1) {
            m_current_slot = GameSetup.SAVE_SLOTS_COUNT;
        }

        updateSlotInfo();
    }

    /// <summary>
    /// The editor reads its size from the separate static mEditorMapSize; ID -1 with no data asks
    /// for a blank map.
    /// </summary>
    void startEditorBlank() {
        mEditorMapSize = mMapSize;
        mMapID = -1;
        mMapData = null;
        mFileName = null;
        Application.LoadLevel("editor");
    }

    void startEditorGenerated() {
        mEditorMapSize = mMapSize;
        // Called for its side effect of storing the generated ID in mMapID.
        GetMapID();
        mMapData = null;
        mFileName = null;
        Application.LoadLevel("editor");
    }

    void startEditorSaved() {
        // Saved slots are encoded as -slot - 2, so slot 1 becomes -3. SavePanel decodes any ID
        // below -2 back to a slot.
        mMapID = -m_current_slot - 2;
        Application.LoadLevel("editor");
    }

    void startGenerated() {
        if (multiplayer) {
            // Clearing the data makes the host publish the generated map ID instead of a map
            // string when the channel join succeeds.
            mMapData = null;
            NewRoom();
        }
        else {
            startSkirmish(GetMapID(), null, true);
        }
    }

    void startLoaded() {
        if (multiplayer) {
            // Multiplayer sends the slot's raw stored map string to other players; single player
            // passes only the encoded slot ID.
            mMapData = PlayerPrefs.GetString("map_slot_" + slot_picker.getSlot());
            NewRoom();
        }
        else {
            startSkirmish(-slot_picker.getSlot() - 2, null, true);
        }
    }

    void NewRoom() {
        GameManager.easy = false;
        TNManager.CreateChannel(null, false, GameSetup.MAX_PARTIES_COUNT, null, GameSetup.VERSION_INT);
    }

    /// <summary>
    /// When check_save is true and a game_state save exists, it stores the request in
    /// ConfirmOverwrite's statics, shows the confirmation, and starts nothing. Otherwise it applies
    /// the options and hands the map to MapControl.
    /// </summary>
    public void startSkirmish(int set_map_id, string data = null, bool check_save = true) {
        if (check_save && PlayerPrefs.GetString("game_state", string.Empty) != string.Empty) {
            ConfirmOverwrite.lobby = this;
            ConfirmOverwrite.map = set_map_id;
            ConfirmOverwrite.data = data;
            overwrite_confirm.SetActive(true);
            return;
        }

        GameManager.instance.setSingleplayer();

        if (autopause != null) {
            GameManager.instance.autopause = !autopause.isChecked;
        }
        else {
            GameManager.instance.autopause = true;
        }

        if (difficulty != null) {
            GameManager.easy = difficulty.isChecked;
        }
        else {
            GameManager.easy = false;
        }

        // Saves the tutorial checkbox as hide_tutorial02, which Start reads back to restore the
        // checkbox.
        GameManager.show_tutorial = !tutorial.isChecked;
        PlayerPrefs.SetInt("hide_tutorial02", tutorial.isChecked ? 1 : 0);
        PlayerPrefs.Save();

        // When a data string is given, the ID becomes -1 so MapControl builds the map from the
        // data.
        int map = data != null ? -1 : set_map_id;
        MapControl.instance.initialize(DisplayManager.Screens.Seating, map, data);
    }

    void OnNetworkJoinChannel(bool success, string error, int slot_time, bool is_new) {
        // Skipped in single player and for the lobby channel 0 joined in Start; only other
        // channels lead on to seating.
        if (GameManager.instance.isSingleplayer() || (success && TNManager.channelID == 0)) {
            return;
        }

        if (success) {
            if (TNManager.isHosting) {
                string channel_data;

                // The host publishes map data in this order: stored map string, then generated ID
                // from the label, then a random new-generator ID such as 5000 + 1 * 10000 + 100000
                // = 115000 for a mid map.
                if (mMapData != null) {
                    channel_data = mMapData;
                }
                else if (map_id != null) {
                    channel_data = GetMapID().ToString();
                }
                else {
                    channel_data = (Random.Range(0, 10000) + mMapSize * 10000 + 100000).ToString();
                }

                TNManager.channelData = channel_data;

                if (is_new) {
                    Chat.instance.sendSystemMessage("room:" + TNManager.channelID + "|[ffff00]" + TNManager.player.short_name + "[-] created new [ffff00]multiplayer room[-]", true);
                }
            }

            MapControl.instance.initialize(DisplayManager.Screens.Seating, -1, null);
        }
        else {
            if (slot_time > 0) {
                // The parameter hides the static field of the same name, so the static must be
                // named through the class.
                Lobby.slot_time = slot_time + 2000;
            }
            else {
                NGUIDebug.Log(error);
            }

            DisplayManager.setScreen(DisplayManager.Screens.LobbyMulti);
        }
    }

    /// <summary>
    /// Checkbox callbacks change the size only when a box is ticked, so unticking events leave the
    /// size unchanged.
    /// </summary>
    void MapSmall(bool isChecked) {
        if (isChecked) {
            mMapSize = 0;
        }
    }

    void MapMid(bool isChecked) {
        if (isChecked) {
            mMapSize = 1;
        }
    }

    void MapBig(bool isChecked) {
        if (isChecked) {
            mMapSize = 2;
        }
    }

    void MapEqual(bool isChecked) {
        if (isChecked) {
            mMapSize = 3;
        }
    }

    void joinRandom() {
        GameManager.easy = false;
        TNManager.JoinRandomChannel(null, false, GameSetup.MAX_PARTIES_COUNT, null, GameSetup.VERSION_INT);
    }
}
