/*
 * Cycles through save slots 1 to GameSetup.SAVE_SLOTS_COUNT, wrapping at both ends. It labels the
 * current slot with the map name from MapControl.Validate and enables the start button only when
 * that slot validates.
 */
using UnityEngine;

public class SlotSelector : MonoBehaviour {
    public UILabel slot_label;
    public UIButton start;

    bool m_occupied;
    int m_current_slot = 1;

    public int getSlot() {
        return m_current_slot;
    }

    void Start() {
        updateSlotInfo();
    }

    void Update() {
        // Re-applies the cached occupied state each frame while active, so only a change of slot
        // runs Validate again.
        if (gameObject.activeInHierarchy)
            start.isEnabled = m_occupied;
    }

    void updateSlotInfo() {
        string map_name, author;

        m_occupied = MapControl.Validate(m_current_slot, out map_name, out author, false);

        if (m_occupied) {
            slot_label.text = "" + m_current_slot + ": " + map_name;
            start.isEnabled = true;
        } else {
            // An unoccupied slot still shows whatever map_name Validate returned, wrapped in a
            // color tag.
            slot_label.text = "" + m_current_slot + ": [ff0000]" + map_name + "[-]";
            start.isEnabled = false;
        }
    }

    void nextSlot() {
        m_current_slot++;

        if (m_current_slot > GameSetup.SAVE_SLOTS_COUNT) {
            m_current_slot = 1;
        }

        updateSlotInfo();
    }

    void prevSlot() {
        m_current_slot--;

        if (m_current_slot < 1)
            m_current_slot = GameSetup.SAVE_SLOTS_COUNT; ;

        updateSlotInfo();
    }
}
