using UnityEngine;
using Xunit;

/// <summary>
/// The start: each scene's builder gives a scene that runs, and the offline single player job goes
/// from the login screen to a moved army and a new turn through clicks and the mouse.
/// </summary>
public class StartTests
{
    /// <summary>
    /// Points the camera and the mouse at a field and clicks, as the host's "field", "press" and
    /// "release" do.
    /// </summary>
    static void ClickField(MapField f)
    {
        Cameraman.instance.setPosition(f.x, f.y);
        Cameraman.instance.transform.position = new Vector3(f.x, 0f, f.y);
        Input.SetMousePosition(Camera.main.WorldToScreenPoint(new Vector3(f.x, f.getAbsHeight(), f.y)));
        TestWorld.Frames(3);
        Input.SetMouseButton(0, true);
        TestWorld.Frames(2);
        Input.SetMouseButton(0, false);
        TestWorld.Frames(3);
    }

    [Fact]
    public void LoginSceneWaitsForSignIn()
    {
        TestWorld.Fresh();
        TestWorld.Load("login");
        TestWorld.Frames(30);
        Assert.NotNull(Login.instance);
        Assert.True(NetManager.isOffline());
        Assert.Null(GameObject.Find("error_panel"));
        Assert.Equal("login", Application.loadedLevelName);
    }

    [Fact]
    public void IntroEndsInTheGameScene()
    {
        TestWorld.Fresh();
        TestWorld.Load("intro");
        // The menu music queued behind the intro's plays.
        AudioClip menu = SoundTrack.instance.menu;
        AudioSource queued = null;
        TestWorld.Until(() => (queued = System.Array.Find(SoundTrack.instance.GetComponents<AudioSource>(), s => s.clip == menu)) != null, "the menu music");
        TestWorld.Frames(2);
        Assert.True(queued != null && queued.isPlaying);
        TestWorld.Until(() => Application.loadedLevelName != "intro", "the end of the intro");
        Assert.Equal("game", Application.loadedLevelName);
    }

    [Fact]
    public void GameSceneAsFirstSceneConnectsAtOnce()
    {
        TestWorld.Fresh();
        TestWorld.Load("game");
        Assert.Equal(DisplayManager.Screens.Connecting, DisplayManager.getCurrentScreen());
        TestWorld.Until(() => Application.loadedLevelName == "error", "the error screen");
        Assert.NotNull(GameObject.Find("update_panel"));
    }

    [Fact]
    public void EditorSceneBuildsAGeneratedMap()
    {
        TestWorld.Editor();
        // Saving opens once the map is built.
        TestWorld.Until(() =>
        {
            UICamera.Notify(TestWorld.Find("btn_editor_save"), "OnClick", null);
            return GameObject.Find("input_map_title") != null;
        }, "the save dialog");
        Assert.Equal("editor", Application.loadedLevelName);
        Assert.Equal("1234-M", MapControl.instance.getCurrentMapInfo());
        Assert.NotNull(GameObject.Find("input_map_title"));
    }

    [Fact]
    public void OfflineSinglePlayerGameMovesAnArmyAndEndsTheTurn()
    {
        TestWorld.Offline();
        TestWorld.Click("btn_single_tab");
        // The seed input shows the lobby's random seed until another is typed.
        TestWorld.Frames(1);
        Assert.Matches("^[0-9]+$", TestWorld.Find("map_seed_text").GetComponent<UILabel>().text);
        TestWorld.Find("map_seed").GetComponent<UIInput>().text = "1234";
        TestWorld.Click("chk_map_small");
        TestWorld.Click("chk_hide_tutorial");
        TestWorld.Click("btn_start_generated");
        TestWorld.Until(() => DisplayManager.getCurrentScreen() == DisplayManager.Screens.Seating, "the table");
        TestWorld.Frames(1);
        Assert.EndsWith("1234-S", TestWorld.Find("table_room_id").GetComponent<UILabel>().text);
        TestWorld.Click("btn_seat_0");
        TestWorld.Click("btn_ready");
        TestWorld.Until(() => GameManager.isGameStarted(), "the war");
        Assert.Equal(1, GameManager.turnID);

        Army army = null;
        foreach (Army a in Object.FindObjectsOfType(typeof(Army)))
            if (a.getParty() == 0) army = a;
        MapField from = army.field;
        MapField to = System.Array.Find(from.neighbors, n => !n.isSea() && !n.isMountains() && n.army == null);
        ClickField(from);
        Assert.Equal(from, GameManager.getSelectedField());
        ClickField(to);
        TestWorld.Click("btn_move_all");
        Assert.Equal(GameSetup.MAX_ORDERS_PER_TURN - 1, GameManager.getOrdersLeft());

        TestWorld.Click("btn_end_turn");
        TestWorld.Until(() => GameManager.turnID == 2, "the second turn");
        Assert.Equal(0, to.army.getParty());
    }
}
