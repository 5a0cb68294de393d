/*
 * Fills an info window each frame. With a local seat outside map preview, it shows the party name
 * and color, map, turn, power against capacity and orders left, and highlights immune parties.
 * Otherwise it shows only the map and turn.
 */
using UnityEngine;

public class WindowInfo : MonoBehaviour {
    public UILabel country_name;
    public UILabel text;
    public UILabel orders;
    public UISprite coat;
    public UISlicedSprite background;

    public Color green;
    public Color red;
    int m_power;
    int m_capacity;
    float m_update_time;
    Color m_background_orig_color;

    void Start() {
        // Saved so the background can be restored when the highlight ends.
        m_background_orig_color = background.color;
    }

    void Update() {
        int local_player_seat = GameManager.GetPlayerSeat();

        if (local_player_seat >= 0 && DisplayManager.getCurrentScreen() != DisplayManager.Screens.PreviewMap) {
            country_name.text = GameSetup.PARTY_NAMES[local_player_seat];
            coat.color = GameSetup.PARTY_COLORS[local_player_seat];

            // Power and capacity are recomputed at most once a second; the first frame refreshes
            // at once because the timer starts at 0.
            m_update_time -= Time.deltaTime;
            if (m_update_time <= 0.0f) {
                m_update_time = 1.0f;
                m_power = GameManager.getGameLogic().GetPartyTotalPower(local_player_seat);
                m_capacity = GameManager.getGameLogic().GetPartyCapacity(local_player_seat);
            }

            int ap = GameManager.getOrdersLeft();

            string turn = "" + GameManager.turnID;

            text.text =
                "Map: [ffff00]" + MapControl.instance.getCurrentMapInfo() + "[-]" +
                " Turn: [ffff00]" + turn + "\n[-]" +
                "Capacity: "+(m_power >= m_capacity ? "[ff0000]": "[ffff00]") + m_power + "[-]/[ffff00]" + m_capacity + "[-]";

            text.text += " AP: " + (ap <= 0 ? "[ff0000]" : "[ffff00]") + ap;

            if (GameManager.getGameLogic().isImmune(local_player_seat)) {
                // Immune parties show a fixed name instead of the party name, on red when isDanger
                // holds and green otherwise.
                country_name.text = "Motivated!";
                background.color = GameManager.getGameLogic().isDanger(local_player_seat) ? red : green;
            } else {
                country_name.text = GameSetup.PARTY_NAMES[local_player_seat];
                background.color = m_background_orig_color;
            }

        } else {
            // Preview
            string turn = "" + GameManager.turnID;

            text.text =
                "[ffff00]" + MapControl.instance.getCurrentMapInfo() + "[-]" +
                " Turn: [ffff00]" + turn;

            background.color = m_background_orig_color;
        }
    }
}
