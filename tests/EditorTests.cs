/*
 * Drives the map editor and the game scene through simulated input and checks the state they leave
 * behind. The helpers point the camera and mouse at a map field, type into UI inputs, open the
 * editor with a tool button, and wait until the editor's private loaded flag is set, read by
 * reflection. Each fact clicks named buttons, advances frames through TestWorld, then checks field
 * state, PlayerPrefs keys or private static SoundTrack flags. SlotTable writes map 42 into slot 1,
 * reloads the game scene and starts a skirmish from that slot, which the save-panel and seat facts
 * build on.
 */
using System;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// The map editor's jobs (terrain, elevation, roads, named towns, capitals, nations, armies, saving
/// and leaving), the game scene's information window, camera keys, settings and save panel, and
/// the seat and ready rules of the table offline.
/// </summary>
public class EditorTests
{
    /// <summary>
    /// Points the camera and the mouse at a field, then holds the left button for the given frames
    /// (none: only hovers).
    /// </summary>
    static void Mouse(MapField f, int held = 2)
    {
        // Both the camera manager's own position and its transform are moved to the field, so the
        // screen point computed next comes from a camera above this field.
        Cameraman.instance.setPosition(f.x, f.y);
        Cameraman.instance.transform.position = new Vector3(f.x, 0f, f.y);
        // The mouse goes to the screen projection of the field's centre at its absolute height, so
        // the editor's pick under the mouse lands on this field.
        Input.SetMousePosition(Camera.main.WorldToScreenPoint(new Vector3(f.x, f.getAbsHeight(), f.y)));
        // Three frames let the hover register; with held 0 the helper stops here and only hovers.
        TestWorld.Frames(3);
        if (held == 0) return;
        Input.SetMouseButton(0, true);
        // The number of held frames decides how long a tool that acts each frame, such as
        // elevation, keeps working; the two frames after release let release handling run.
        TestWorld.Frames(held);
        Input.SetMouseButton(0, false);
        TestWorld.Frames(2);
    }

    static void Type(string input, string text)
    {
        UIInput field = TestWorld.Find(input).GetComponent<UIInput>();
        // The input is selected and then submitted, so its submit handling runs as if a user
        // typed; one frame lets the result take effect.
        field.selected = true;
        field.text = text;
        field.Submit();
        TestWorld.Frames(1);
    }

    /// <summary>The editor on map 1234 once built, with tool picked by its button.</summary>
    static void Editor(string tool)
    {
        TestWorld.Editor();
        Loaded();
        // The tool name picks the button, e.g. "desert" clicks btn_edit_desert.
        TestWorld.Click("btn_edit_" + tool);
        TestWorld.Frames(1);
    }

    static void Loaded()
    {
        // The private instance field m_map_loaded is read by reflection; if it is renamed,
        // GetField returns null and the wait below fails.
        FieldInfo loaded = typeof(EditorManager).GetField("m_map_loaded", BindingFlags.NonPublic | BindingFlags.Instance);
        // Polls until the editor instance exists and its loaded flag is true; "the map" names what
        // was awaited.
        TestWorld.Until(() => EditorManager.instance != null && (bool)loaded.GetValue(EditorManager.instance), "the map");
    }

    /// <summary>Inland plain land far from any town.</summary>
    static bool Open(MapField f)
    {
        // Not sea or mountains, type below Airport, no road, no army, map_x and map_y both above
        // 3, and every neighbour is land below Town whose own neighbours are all below Town, so no
        // town lies within two steps.
        return !f.isSea() && !f.isMountains() && f.type < FieldType.Airport && !f.road && f.army == null && f.map_x > 3 && f.map_y > 3
            && Array.TrueForAll(f.neighbors, n => !n.isSea() && !n.isMountains() && n.type < FieldType.Town
                && Array.TrueForAll(n.neighbors, m => m.type < FieldType.Town));
    }

    [Fact]
    public void TerrainToolsPaintAFieldAndDrawARoad()
    {
        Editor("desert");
        // The desert tool turns an open grass field into Sand; the forest tool then turns the same
        // field into Forest.
        MapField field = TestWorld.Field(f => Open(f) && f.type == FieldType.Grass);
        Mouse(field);
        Assert.Equal(FieldType.Sand, field.type);

        TestWorld.Click("btn_edit_forest");
        Mouse(field);
        Assert.Equal(FieldType.Forest, field.type);

        // A road cannot lie in a forest: the field becomes grass.
        TestWorld.Click("btn_edit_road");
        Mouse(field);
        Assert.True(field.road);
        Assert.Equal(FieldType.Grass, field.type);
    }

    [Fact]
    public void ElevationRisesAndFallsWithinItsRange()
    {
        Editor("up");
        // The field starts below height 1; six held frames raise it, and 120 frames bring it to 3,
        // the top of the range checked here.
        MapField field = TestWorld.Field(f => Open(f) && f.height < 1f);
        float before = field.height;
        Mouse(field, 6);
        Assert.True(field.height > before);
        Mouse(field, 120);
        Assert.Equal(3f, field.height);

        // A raised field hides the mouse's way to it: the mouse leaves the map and the field is
        // pointed at as the map's chunks do.
        TestWorld.Click("btn_edit_down");
        // The mouse is sent far off the map so the pick under it misses, and setHoveredField sets
        // the target directly; 240 frames lower the field to -3, the bottom of the range.
        Input.SetMousePosition(new Vector3(0f, 100000f, 0f));
        TestWorld.Frames(2);
        EditorManager.setHoveredField(field);
        Input.SetMouseButton(0, true);
        TestWorld.Frames(240);
        Input.SetMouseButton(0, false);
        TestWorld.Frames(1);
        Assert.Equal(-3f, field.height);

        // A town beside a field lowered to the sea, in frames long enough to take it below the
        // town's port elevation at once, keeps its name.
        MapField shore = TestWorld.Field(f => Open(f) && f.height < 1f);
        // The shore's first neighbour is made a town and given the name Riverton through
        // updateObject, before the shore below it is lowered.
        MapField town = shore.neighbors[0];
        town.type = FieldType.Town;
        MapControl.instance.updateObject(town, "Riverton");
        EditorManager.setHoveredField(shore);
        Input.SetMouseButton(0, true);
        // Ten steps of 0.1 seconds each, one second of long frames in all.
        for (int i = 0; i < 10; i++) Engine.Step(0.1f);
        Input.SetMouseButton(0, false);
        TestWorld.Frames(1);
        Assert.True(shore.isSea());
        Assert.Equal("Riverton", town.getCityName());
    }

    [Fact]
    public void TownTakesTheTypedOrARandomName()
    {
        Editor("object");
        // The name is typed before the click, so the placed town takes Springfield.
        Type("input_city_name", "Springfield");
        MapField field = TestWorld.Field(Open);
        Mouse(field);
        Assert.Equal(FieldType.Town, field.type);
        Assert.Equal("Springfield", field.getCityName());

        // With random naming on, the next town needs a non-empty name other than the typed one.
        TestWorld.Click("chk_random_name");
        MapField other = TestWorld.Field(Open);
        Mouse(other);
        Assert.Equal(FieldType.Town, other.type);
        Assert.False(string.IsNullOrEmpty(other.getCityName()));
        Assert.NotEqual("Springfield", other.getCityName());
    }

    [Fact]
    public void NationGetsOneCapitalAndPaintedLand()
    {
        Editor("capital");
        TestWorld.Click("btn_nation_2");
        // old is a field already holding party 2's flag, checked below to have lost it once
        // another town becomes party 2's capital.
        MapField old = TestWorld.Field(f => f.hasFlag && f.ownedByParty == 2);
        MapField town = TestWorld.Field(f => f.type >= FieldType.Town && !f.hasFlag && !f.isSea() && !f.isMountains());
        Mouse(town);
        Assert.True(town.hasFlag);
        Assert.Equal(2, town.ownedByParty);
        Assert.False(old.hasFlag);   // one capital a nation

        TestWorld.Click("btn_edit_nation");
        // The nation tool paints ownership onto land of another owner; with the neutral button
        // picked, the same field goes back to -1.
        MapField land = TestWorld.Field(f => Open(f) && f.ownedByParty != 2);
        Mouse(land);
        Assert.Equal(2, land.ownedByParty);
        TestWorld.Click("btn_nation_neutral");
        Mouse(land);
        Assert.Equal(-1, land.ownedByParty);
    }

    [Fact]
    public void ArmyIsPlacedOnNationLandAndRemoved()
    {
        Editor("army");
        Type("input_army_men", "120");
        Type("input_army_tanks", "30");
        // Morale is typed as 75 and checked as 0.75 on the placed army.
        Type("input_army_morale", "75");
        MapField neutral = TestWorld.Field(f => !f.isSea() && !f.isMountains() && f.ownedByParty < 0);
        Assert.NotNull(neutral);
        // On land no nation owns, a click places no army.
        Mouse(neutral);
        Assert.Null(neutral.army);

        MapField field = TestWorld.Field(f => f.hasFlag);   // a capital: its nation's land
        Mouse(field);
        Assert.Equal(120f, field.army.manpower);
        Assert.Equal(30f, field.army.tankpower);
        Assert.Equal(0.75f, field.army.morale);

        // With the remove checkbox on, a click on the capital takes its army away.
        TestWorld.Click("chk_army_remove");
        Mouse(field);
        Assert.Null(field.army);
    }

    [Fact]
    public void EditedMapIsSavedToASlotLeftAndOpenedAgain()
    {
        Editor("army");
        Type("input_army_men", "400");
        MapField capital = TestWorld.Field(f => f.hasFlag);
        Mouse(capital);
        TestWorld.Click("btn_editor_save");
        // The typed title is checked below as the title stored in slot 1, and the save panel is
        // gone afterwards, so GameObject.Find returns null.
        Type("input_map_title", "Lakes");
        TestWorld.Click("btn_save");
        string title, author;
        Assert.True(MapControl.Validate(1, out title, out author, false));
        Assert.Equal("Lakes", title);
        Assert.Null(GameObject.Find("save_panel"));

        TestWorld.Click("btn_editor_quit");
        // Quitting and confirming leads, three frames later, to the scene named game.
        TestWorld.Click("btn_quit_yes");
        TestWorld.Frames(3);
        Assert.Equal("game", Application.loadedLevelName);

        // The slot opens in the editor, its army with it.
        TestWorld.Click("btn_editor_tab");
        TestWorld.Click("btn_editor_saved");
        Loaded();
        // The field is looked up again by its coordinates from the freshly loaded map, which must
        // still carry the army of 400 men.
        Assert.Equal(400f, MapControl.instance.getField(capital.map_x, capital.map_y).army.manpower);
    }

    [Fact]
    public void HoverFillsTheIntelligenceWindowAndKeysAndMinimapMoveTheCamera()
    {
        GameLogic logic = TestWorld.Play();
        int seat = GameManager.GetPlayerSeat();
        // Held 0 only hovers over the player's capital; the intelligence window must then name the
        // party and show Capital.
        Mouse(logic.getPartyFlag(seat), 0);
        string text = TestWorld.Find("window_intel").GetComponent<WindowIntelligence>().text_field.text;
        Assert.Contains(GameSetup.PARTY_NAMES[seat], text);
        Assert.Contains("Capital", text);

        // The keys 1 and V send the camera to the map's top left and bottom right.
        MapControl map = MapControl.instance;
        Transform rig = Cameraman.instance.transform;
        // The key is held for one frame, then four seconds let the camera travel; on a 40 by 40
        // map x must end below 10 and z above 22.5.
        Input.SetKey(KeyCode.Alpha1, true);
        TestWorld.Frames(1);
        Input.SetKey(KeyCode.Alpha1, false);
        TestWorld.Seconds(4f);
        Assert.True(rig.position.x < map.width / 4f && rig.position.z > map.height * 0.75f * 0.75f, rig.position.ToString());
        Input.SetKey(KeyCode.V, true);
        TestWorld.Frames(1);
        Input.SetKey(KeyCode.V, false);
        TestWorld.Seconds(4f);
        // Key V: on a 40 by 40 map x must end above 30 and z below 7.5.
        Assert.True(rig.position.x > map.width * 0.75f && rig.position.z < map.height * 0.75f / 4f, rig.position.ToString());

        // A click on the minimap's middle sends the camera to the map's middle.
        Transform minimap = TestWorld.Find("minimap").transform;
        Camera ui = TestWorld.Find("ui_camera").GetComponent<Camera>();
        // The mouse goes half the minimap's x scale right of and a quarter of its y scale below
        // the minimap's position; the click there must bring the camera within 1 of the map's
        // centre.
        Input.SetMousePosition(ui.WorldToScreenPoint(minimap.position + new Vector3(0.5f * minimap.localScale.x, -0.25f * minimap.localScale.y, 0f)));
        TestWorld.Frames(1);
        TestWorld.Click("minimap");
        TestWorld.Seconds(4f);
        Assert.True(Mathf.Abs(rig.position.x - map.width / 2f) < 1f && Mathf.Abs(rig.position.z - map.height / 2f) < 1f, rig.position.ToString());
    }

    static bool Muted(string channel)
    {
        // Reads a private static flag by channel name, e.g. Muted("main") reads m_main_mute.
        return (bool)typeof(SoundTrack).GetField("m_" + channel + "_mute", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
    }

    [Fact]
    public void SettingsSwitchSoundsShakesHintsAndFullscreen()
    {
        TestWorld.Play();
        TestWorld.Click("btn_settings");
        TestWorld.Click("chk_music");
        // Switching music off mutes only the main channel and stores music_on as 0.
        Assert.True(Muted("main") && !Muted("background"));
        Assert.Equal(0, PlayerPrefs.GetInt("music_on"));
        TestWorld.Click("chk_music");
        Assert.False(Muted("main"));
        Assert.Equal(1, PlayerPrefs.GetInt("music_on"));
        TestWorld.Click("chk_fx");
        Assert.True(Muted("background"));
        Assert.Equal(0, PlayerPrefs.GetInt("fx_on"));
        TestWorld.Click("chk_notifications");
        Assert.True(Muted("notifications"));
        Assert.Equal(0, PlayerPrefs.GetInt("notifications_on"));
        TestWorld.Click("btn_mute");
        Assert.True(Muted("main") && Muted("background") && Muted("notifications"));
        Assert.False(TestWorld.Find("chk_music").GetComponent<UICheckbox>().isChecked);
        // Each key defaults to 1 when missing, so the sum is 0 only when all three are stored as
        // 0.
        Assert.Equal(0, PlayerPrefs.GetInt("music_on", 1) + PlayerPrefs.GetInt("fx_on", 1) + PlayerPrefs.GetInt("notifications_on", 1));

        Assert.True(Setup.instance.doShakes());
        TestWorld.Click("chk_shake");
        // Shakes start on and are switched off here; the hints checkbox stores hide_hints as 1 and
        // then as 0 again.
        Assert.False(Setup.instance.doShakes());
        Assert.Equal(0, PlayerPrefs.GetInt("shakes_on"));
        TestWorld.Click("chk_hints");
        Assert.Equal(1, PlayerPrefs.GetInt("hide_hints"));
        TestWorld.Click("chk_hints");
        Assert.Equal(0, PlayerPrefs.GetInt("hide_hints"));

        bool full = Screen.fullScreen;
        TestWorld.Click("btn_fullscreen");
        // Each click on the fullscreen button flips the screen mode, so two clicks restore it.
        Assert.Equal(!full, Screen.fullScreen);
        TestWorld.Click("btn_fullscreen");
        Assert.Equal(full, Screen.fullScreen);
    }

    /// <summary>The table of a skirmish on the data of map 42 kept in slot 1, as a listed map
    /// starts it; drop: a party whose capital is taken off.</summary>
    static GameLogic SlotTable(int drop = -1)
    {
        TestWorld.Offline();
        MapControl.instance.initialize(DisplayManager.Screens.Null, 42);
        TestWorld.Until(() => GameManager.getGameLogic().map != null, "the map");
        // With drop given, that party's capital loses its flag before the map is saved.
        if (drop >= 0) GameManager.getGameLogic().getPartyFlag(drop).hasFlag = false;
        // The map is saved into slot 1 under the title Islands, and the skirmish below starts from
        // the string stored under map_slot_1.
        MapControl.instance.SaveToSlot(1, "Islands", "me");
        BackToLobby.resetStuff();
        TestWorld.Load("game");
        TestWorld.Frames(2);
        LobbyTabs.instance.showSingleplayer();
        Lobby lobby = TestWorld.Find("lobby_single").GetComponent<Lobby>();
        lobby.tutorial.isChecked = true;
        lobby.startSkirmish(-1, PlayerPrefs.GetString("map_slot_1"), false);
        // Waits until the seating screen shows, two frames more let it settle, then returns the
        // game logic.
        TestWorld.Until(() => DisplayManager.getCurrentScreen() == DisplayManager.Screens.Seating, "the table");
        TestWorld.Frames(2);
        return GameManager.getGameLogic();
    }

    [Fact]
    public void GameSavePanelKeepsThePlayedMapInASlot()
    {
        SlotTable();
        TestWorld.SitAndReady();
        TestWorld.Seconds(3f);
        TestWorld.Click("btn_save_map");
        // One press of next-slot saves into slot 2, whose stored string must equal the current map
        // data and keep the title Islands.
        TestWorld.Click("btn_save_slot_next");
        TestWorld.Click("btn_save");
        string title, author;
        Assert.Equal(MapControl.instance.getMapData(), PlayerPrefs.GetString("map_slot_2"));
        Assert.True(MapControl.Validate(2, out title, out author, false));
        Assert.Equal("Islands", title);

        // Out of buffer mode, a panel with no title input saves the map and closes.
        TestWorld.Click("btn_save_map");
        SavePanel panel = TestWorld.Find("save_panel").GetComponent<SavePanel>();
        // With buffer mode off, the panel is checked to save into slot 3 and then close.
        panel.saveDataBuffer = false;
        TestWorld.Click("btn_save_slot_next");
        TestWorld.Click("btn_save");
        Assert.True(MapControl.Validate(3, out title, out author, false));
        Assert.False(panel.gameObject.activeSelf);
    }

    [Fact]
    public void SeatNeedsAFlagAndReadyNeedsASeat()
    {
        SlotTable(5);
        // Party 5 has no capital, so neither its seat nor ready is granted and the war does not
        // start.
        TestWorld.Click("btn_seat_5");
        TestWorld.Click("btn_ready");
        TestWorld.Frames(2);
        Assert.False(TestWorld.Find("btn_ready").GetComponent<UIButton>().isEnabled);
        Assert.False(TableControl.isSeatOccupied(5) || GameManager.isGameStarted());

        TestWorld.Click("btn_seat_1");
        Assert.Equal(1, TableControl.getLocalPlayerSeat());
        // Taking seat 2 moves the local player off seat 1, leaves seat 1 free and enables ready.
        TestWorld.Click("btn_seat_2");
        Assert.Equal(2, TableControl.getLocalPlayerSeat());
        Assert.False(TableControl.isSeatOccupied(1) || GameManager.isGameStarted());
        Assert.True(TestWorld.Find("btn_ready").GetComponent<UIButton>().isEnabled);

        // Ready starts the war; the other parties of the map get generals, the flagless none.
        TestWorld.Click("btn_ready");
        TestWorld.Until(() => GameManager.isGameStarted(), "the war");
        // Once the war starts, parties 1 and 4 are run by AI, and the flagless party 5 gets
        // neither AI nor a seat.
        Assert.True(TableControl.isAI(1) && TableControl.isAI(4));
        Assert.False(TableControl.isAI(5) || TableControl.isSeatOccupied(5));
    }
}
