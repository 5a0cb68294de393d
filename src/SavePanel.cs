/*
 * Saves the current map into a numbered slot. It starts on the slot the lobby loaded from, shows
 * the slot's current contents, and asks for confirmation before overwriting. Saving either stores
 * the raw map data string under "map_slot_N" or calls MapControl's SaveToSlot with a title and
 * author.
 */
using UnityEngine;

public class SavePanel : MonoBehaviour {
    /// <summary>
    /// When true, only the raw map data string is written, which is the key Lobby reads for
    /// multiplayer maps.
    /// </summary>
    public bool saveDataBuffer;
	public UILabel slot_label;
	public UIButton slot_next_button;
    public UIInput title;
    public UIInput author;
    public UIButton save_button;
    public UILabel save_button_label;
    public UIButton sure_button;

    private bool m_occupied;
    private int m_current_slot = 1;

    void Start() {
	    // Decodes the lobby's saved-slot ID: -3 becomes slot 1.
	    if (Lobby.mapID < -2) {
	        m_current_slot = -Lobby.mapID - 2;
	    }

        updateSlotInfo();
        sure_button.gameObject.SetActive(false);
    }

    void Update() {
        // Saving needs a non-empty title (or no title input) and must wait while the confirmation
        // button is up.
        save_button.isEnabled = (title == null || title.text != string.Empty) && !sure_button.gameObject.activeInHierarchy;
    }

    void updateSlotInfo() {
        string title, author;

        // Validate fills title and author from the slot. For an empty slot, its title text is
        // shown in red instead.
        m_occupied = MapControl.Validate(m_current_slot, out title, out author, false);
        if (m_occupied) {
            slot_label.text = string.Empty + m_current_slot + ": " + title;
            save_button_label.text = "Overwrite";

            // An untitled map takes the slot's existing title and author; a titled map keeps its
            // own.
            if (MapControl.instance.title == string.Empty && this.title != null) {
                this.title.text = title;
                this.author.text = author;
            }
            else if (this.title != null) {
                this.title.text = MapControl.instance.title ;
                this.author.text = MapControl.instance.author ;                
            }
        }
        else {
            slot_label.text = string.Empty + m_current_slot + ": [ff0000]" + title + "[-]";
            save_button_label.text = "Save";
            if (this.title != null) {
                this.title.text = MapControl.instance.title ;
                this.author.text = MapControl.instance.author ;                
            }
        }
    }

    /// <summary>
    /// Slots wrap between 1 and SAVE_SLOTS_COUNT.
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
    /// The first cancel only dismisses the overwrite confirmation; a second cancel closes the
    /// panel.
    /// </summary>
    void cancel() {
        if (sure_button.gameObject.activeInHierarchy) {
            sure_button.gameObject.SetActive(false);
        }
        else {
            gameObject.SetActive(false);
        }
    }

    void save() {
        if (title != null && title.text == string.Empty) {
            return;
        }

        // An occupied slot shows the confirmation instead of saving.
        if (m_occupied) {
            sure_button.gameObject.SetActive(true);
        }
        else {
            doSave();
        }
    }
    
    /// <summary>
    /// Writes the slot, refreshes the slot label, and closes both the confirmation and the panel.
    /// </summary>
    void doSave() {
        if (saveDataBuffer) {
            if (MapControl.instance != null && MapControl.instance.getMapData() != null) {
                // Nothing is written when there is no map or its data is null, but the panel still
                // closes.
                PlayerPrefs.SetString("map_slot_" + m_current_slot, MapControl.instance.getMapData());
                PlayerPrefs.Save();
            }
        }
        else {
            if (title != null && title.text == string.Empty) {
                return;
            }

            // Without title and author inputs the map's current title and author are used.
            MapControl.instance.SaveToSlot(m_current_slot, title != null ? title.text : MapControl.instance.title, author != null ? author.text : MapControl.instance.author);
        }

        updateSlotInfo();
        sure_button.gameObject.SetActive(false);
        gameObject.SetActive(false);
    }
}
