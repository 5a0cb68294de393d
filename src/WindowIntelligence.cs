/*
 * Builds a tooltip for the field under the cursor: owner name and flag, empire and conquests, army
 * strength, per-turn yields, a terrain name and a legend for the active tool. The background is
 * sized to the text, and a condition bar sits below. The text is rebuilt when the hovered field
 * changes or every 0.25 seconds, and a placeholder replaces it when nothing is hovered. A second
 * label, description, gets newlines and headings that track the sections of the main text.
 * getFieldShortcut maps a field's map position to one of 16 keys on a 4 by 4 grid.
 */
using UnityEngine;

public class WindowIntelligence : MonoBehaviour {
    public UILabel text_field;
    public UILabel description;
    public UISlicedSprite background;
    public UISlicedSprite destruction;
    public UISlicedSprite destruction_background;
    public UISprite flag;

    /// <summary>
    /// Indexed as [row from y, column from x] by getFieldShortcut.
    /// </summary>
    static string[,] m_shortcuts = new string[,]{{"[1]","[2]","[3]","[4]"},
                                                 {"[Q]","[W]","[E]","[R]"},
                                                 {"[A]","[S]","[D]","[F]"},
                                                 {"[Z]","[X]","[C]","[V]"} };
    MapField mLastField;
    float mTimeToTick = 0.25f;

    void Update() {
        mTimeToTick -= Time.deltaTime;

        MapField field = GameManager.getHoveredField();

        // Rebuilds when the tick expires or the hovered field differs from the last one; a null
        // field falls through to the placeholder below.
        if (mTimeToTick <= 0.0f || mLastField != field) {
            if (field != null) {
                mLastField = field;
                mTimeToTick = 0.25f;

                string desc = "";
                string condition_desc = "";
                // build description text
                if (field.ownedByParty >= 0) {
                    BetterList<int> conquests = GameManager.getGameLogic().getConquests(field.ownedByParty);

                    desc += TableControl.getPlayerName(field.ownedByParty);

                    // The flag sprite shows only outside the editor and for human owners, and the
                    // added spaces leave room for it after the name.
                    if (MapControl.instance.editor == false &&
                        TableControl.isAI(field.ownedByParty) == false &&
                        flag != null)
                    {
                        desc += "     ";
                        flag.gameObject.SetActive(true);
                        flag.spriteName = TableControl.getPlayerFlag(field.ownedByParty);
                    }
                    else if (flag != null) {
                        flag.gameObject.SetActive(false);
                    }
                    
                    // Each line added to desc gets a matching newline or heading in
                    // condition_desc, so headings such as Conquests and Army stay level with their
                    // sections.
                    desc += "\n";
                    condition_desc += "\n";

                    // "Empire of" comes before the party name only when the owner has conquests;
                    // each conquest then adds one symbol in that party's color.
                    if (conquests.size > 0)
                        desc += "Empire of ";

                    desc += GameSetup.PARTY_NAMES[field.ownedByParty] + "\n";
                    condition_desc += "\n";

                    if (conquests.size > 0) {
                        for (int i = 0; i < conquests.size; i++) {
                            desc += GameSetup.PARTY_COLORS_HTML[conquests[i]] + GameSetup.SYMBOLS[0] + "[-]";
                        }
                        desc += "\n";
                        condition_desc += "Conquests:\n";
                    }


                    Color c = GameSetup.PARTY_COLORS[field.ownedByParty];

                    // The background takes the owner's party color at 0.9 alpha; neutral fields
                    // are set to dark gray further down.
                    c.a = 0.9f;

                    background.color = c;

                } else if (flag != null) {
                    flag.gameObject.SetActive(false);
                }

                // The three army cases exclude each other: tanks and men, tanks only, or men only;
                // with neither, no army line is written. Morale is rounded up to a whole percent,
                // so 0.874 gives 88%.
                if (field.tankpower > 0 && field.manpower > 0) {
                    desc += "[ffff00]" + field.tankpower + "Æ+" + field.manpower + "Ý×" + Mathf.Ceil(field.morale * 100.0f) + "%Ò[-]\n";
                    condition_desc += "Army:\n";
                }
                if (field.tankpower > 0 && field.manpower == 0) {
                    desc += "[ffff00]" + field.tankpower + "Æ[-]\n";
                    condition_desc += "Army:\n";
                }
                if (field.tankpower == 0 && field.manpower > 0) {
                    desc += "[ffff00]" + field.manpower + "Ý×" + Mathf.Ceil(field.morale * 100.0f) + "%Ò[-]\n";
                    condition_desc += "Army:\n";
                }

                // The field line appears when the field is toxic, or when its condition is
                // positive and it yields men, tanks or capacity for the local seat.
                if (field.toxic || (field.condition > 0 && (
                    field.getManpowerPerTurn(GameManager.GetPlayerSeat()) > 0 || 
                    field.getTankpowerPerTurn(GameManager.GetPlayerSeat()) > 0 ||
                    field.getCapacity() > 0))) 
                {
                    desc += "[ffff00]";
                    // Toxic fields show only the fixed -50% entry and no yields.
                    if (field.toxic) {
                        desc += "-50%Ý";
                    }
                    else {
                       // A yield is listed only when its base value for the field type in
                       // GameSetup is positive, but the amount shown is the per-turn value for the
                       // local seat.
                       if (GameSetup.FIELD_TANKPOWER[(byte)field.type] > 0)
                            desc += "+" + field.getTankpowerPerTurn(GameManager.GetPlayerSeat()) + "Æ ";
                        if (GameSetup.FIELD_MANPOWER[(byte)field.type] > 0)
                            desc += "+" + field.getManpowerPerTurn(GameManager.GetPlayerSeat()) + "Ý ";
                        if (field.getCapacity() > 0)
                            desc += "+" + field.getCapacity() + "Cap. ";
                    }
                    desc += "[-]\n";
                    condition_desc += "Field:";
                }

                if (field.ownedByParty < 0) {
                    desc += "Neutral ";
                    background.color = new Color(0.125f, 0.125f, 0.125f, 0.9f);
                }

                if (field.toxic)
                    desc += "Toxic ";

                // Friendly is added only for fields without a flag whose friendlyParty is the
                // local seat.
                if (!field.hasFlag && field.friendlyParty >= 0 && field.friendlyParty == GameManager.GetPlayerSeat())
                    desc += "Friendly ";

                // Terrain name precedence: water, mountains, road (only on types ordered before
                // Airport), wasteland (condition 0 or less), port, capital, then the type name.
                if (field.isSea()) {
                    desc += "Water\n";
                }
                else if (field.isMountains()) {
                    desc += "Mountains\n";
                }
                else if (field.road && field.type < FieldType.Airport) {
                    if (field.condition <= 0)
                        desc += "Dirt ";
                    desc += "Road\n";
                }
                else if (field.condition <= 0) {
                    desc += "Wasteland\n";
                }
                else if (field.isPortTown()) {
                    desc += "Port\n";
                }
                else if (field.hasFlag) {
                    desc += "Capital\n";
                }
                else {
                    desc += GameSetup.getFieldTypeName((byte)field.type) + "\n";
                }

                if (GameManager.isGameStarted()) {

                    // The legend depends on the tool; movement with a selected field takes
                    // precedence over movement with the left button held. Nothing is added before
                    // the game starts.
                    if (GameManager.instance.getTool() == GameManager.Tools.Movement &&
                        GameManager.getSelectedField() != null)
                    {
                        desc += "\naccessible within one turn Õ\n";
                        desc += "accessible [ff00ff]Õ[-]\n";
                        desc += "currently inaccessible [000000]Õ[-]\n";
                        desc += "impassable [0000ff]Õ[-]\n";
                    }
                    else if (GameManager.instance.getTool() == GameManager.Tools.Movement &&
                        Input.GetMouseButton(0))
                    {
                        desc += "\nsafe from air attacks [ff00ff]Õ[-]\n";
                        desc += "danger of air attacks [ffffff]Õ[-]\n";
                    }
                    else if (GameManager.instance.getTool() == GameManager.Tools.Nuke) {
                        desc += "\ninaccessible [000000]Õ[-]\n";
                    }
                    else if (GameManager.instance.getTool() == GameManager.Tools.Bomb) {
                        desc += "\ninaccessible [000000]Õ[-]\n";
                    }
                    else if (GameManager.instance.getTool() == GameManager.Tools.Tower) {
                        desc += "\naccessible Õ [ff00ff]Õ[-]\n";
                        desc += "inaccessible [000000]Õ[-] [990099]Õ[-]\n";
                        desc += "safe from air attacks [ff00ff]Õ[-] [990099]Õ[-]\n";
                    }
                }

                // The background height follows the printed text at a fixed width of 240: a text
                // height of 10 at scale 16 gives 180.
                Vector2 s = text_field.font.CalculatePrintedSize(desc, true, UIFont.SymbolStyle.None);
                background.transform.localScale = new Vector3(240, s.y * text_field.transform.localScale.y + 20, 0);
                text_field.text = desc;
                description.text = condition_desc;

                if (destruction != null && destruction_background != null) {
                    // Sea and mountain fields have no condition bar; on other fields the bar is
                    // getCCondition times 232 units, so 0.5 gives 116.
                    if (field.isSea() || field.isMountains()) {
                        destruction.gameObject.SetActive(false);
                        destruction_background.gameObject.SetActive(false);
                    }
                    else {
                        destruction.gameObject.SetActive(true);
                        destruction_background.gameObject.SetActive(true);
                        destruction_background.transform.localScale = new Vector3(232, 6, 1);
                        destruction.transform.localScale = new Vector3(field.getCCondition() * 232, 6, 1);
                    }
                }
                // Returning here skips the placeholder check below.
                return;
            }
        }
        // Reached when the tick is still running on the same field or when no field is hovered;
        // only the second case sets the placeholder.
        if (GameManager.getHoveredField() == null) {
            text_field.text = "Hover a field\nto see the details...\n";
            if (flag != null) {
                flag.gameObject.SetActive(false);
            }

            Vector2 s = text_field.font.CalculatePrintedSize(text_field.text, true, UIFont.SymbolStyle.None);
            background.transform.localScale = new Vector3(240, s.y * text_field.transform.localScale.y + 20, 0);
        }
    }

    string getFieldShortcut(MapField field) {
        // x scales map_x to 0–4 across the width, and y does the same for height minus map_y;
        // clamping puts edge values such as 4.0 on index 3. On a 100 by 100 map, field (30, 80)
        // gives x 1.2 and y 0.8, so row 0, column 1, which is [2].
        float x = (float)field.map_x / (float)MapControl.instance.width * 4.0f;
        float y = (float)(MapControl.instance.height - field.map_y) / (float)MapControl.instance.height * 4.0f;

        return m_shortcuts[Mathf.Clamp((int)y, 0, 3), Mathf.Clamp((int)x, 0, 3)];
    }
}
