using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;

/// <summary>
/// Runs the game's scenes the way the host does: a fresh engine, a temporary PlayerPrefs file,
/// the start's builders, and the frame loop stepped with a fixed time step.
/// </summary>
public static class TestWorld
{
    public const float STEP = 1f / 30f;

    /// <summary>A program start: no connection, the game's connection statics, web page and start
    /// settings as at a start, and the scenes registered.</summary>
    public static void Fresh()
    {
        TNManager.Disconnect();
        SetStatic(typeof(NetManager), "m_is_connected", false);
        SetStatic(typeof(NetManager), "m_is_offline", false);
        SetStatic(typeof(NetManager), "m_days_left", -2);
        SetStatic(typeof(NetManager), "m_last_error", null);
        SetStatic(typeof(Kongregate), "m_is_kongregate", false);
        Application.absoluteURL = Application.srcValue = "";
        Scenes.portalURL = "http://127.0.0.1:1";   // no portal here, and none of the game's own addresses reached
        Scenes.serverPort = 5127;
        Engine.ThrowExceptions = true;
        Engine.Reset();
        BackToLobby.resetStuff();
        PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".txt");
        Scenes.Register();
    }

    public static void SetStatic(Type type, string field, object value)
    {
        type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
    }

    /// <summary>The game scene reached offline, as the login's "play offline" button does; it shows
    /// Connecting with the lobby tabs.</summary>
    public static void Offline()
    {
        Fresh();
        Load("login");
        Click("btn_offline");
        Frames(3);
    }

    /// <summary>A skirmish on the generated map 1234 started from the single-player lobby; the player
    /// sits at the first nation with a capital and declares ready. Returns the seat.</summary>
    public static int Skirmish(bool tutorial = false)
    {
        LobbyTabs.instance.showSingleplayer();
        Lobby lobby = Find("lobby_single").GetComponent<Lobby>();
        lobby.tutorial.isChecked = !tutorial;
        lobby.startSkirmish(1234, null, false);
        return SitAndReady();
    }

    /// <summary>An offline skirmish (see Skirmish) that has started, or shows the tutorial.</summary>
    public static GameLogic Play(bool tutorial = false)
    {
        Offline();
        Skirmish(tutorial);
        Until(() => GameManager.isGameStarted() || Tutorial.instance != null, "the war");
        return GameManager.getGameLogic();
    }

    /// <summary>Waits for the table of a started game, then sits the player at the first nation with
    /// a capital and declares ready; returns the seat.</summary>
    public static int SitAndReady()
    {
        Until(() => DisplayManager.getCurrentScreen() == DisplayManager.Screens.Seating, "the table");
        int seat = 0;
        while (GameManager.getGameLogic().getPartyFlag(seat) == null) seat++;
        TableControl.instance.takeSeat(seat);
        Frames(1);
        Click("btn_ready");
        Frames(2);
        return seat;
    }

    /// <summary>The editor on the generated map of seed 1234, opened from the offline editor lobby.</summary>
    public static void Editor()
    {
        Offline();
        Click("btn_editor_tab");
        Find("editor_map_seed").GetComponent<UIInput>().text = "1234";
        Click("btn_editor_generated");
        Until(() => Application.loadedLevelName == "editor", "the editor");
    }

    /// <summary>The first field of the map, off its edge, that matches.</summary>
    public static MapField Field(Predicate<MapField> match)
    {
        for (int x = 1; x < MapControl.instance.width - 1; x++)
            for (int y = 1; y < MapControl.instance.height - 1; y++)
            {
                MapField f = MapControl.instance.getField(x, y);
                if (f != null && match(f)) return f;
            }
        return null;
    }

    public static void Load(string scene)
    {
        Application.LoadLevel(scene);
        Frames(2);
    }

    public static void Frames(int n)
    {
        for (int i = 0; i < n; i++)
        {
            Engine.Step(STEP);
        }
    }

    public static void Seconds(float seconds)
    {
        Frames(Mathf.CeilToInt(seconds / STEP));
    }

    /// <summary>Steps frames until the condition holds; fails when it still does not after two
    /// simulated minutes and a minute of real time (the server, portal and web requests run on
    /// threads of their own, which a loaded machine may hold back).</summary>
    public static void Until(Func<bool> done, string what)
    {
        Stopwatch clock = Stopwatch.StartNew();
        for (int i = 0; !done(); i++)
        {
            Xunit.Assert.True(i < 3600 || clock.Elapsed.TotalSeconds < 60, "waited in vain for " + what);
            Frames(1);
            Thread.Sleep(1);
        }
    }

    public static GameObject Find(string name)
    {
        GameObject go = GameObject.Find(name);
        Xunit.Assert.True(go != null, "no active object " + name);
        return go;
    }

    public static void Click(string name)
    {
        // An NGUI click: pressed, released, clicked.
        GameObject go = Find(name);
        UICamera.Notify(go, "OnPress", true);
        UICamera.Notify(go, "OnPress", false);
        UICamera.Notify(go, "OnClick", null);
        Frames(1);
    }
}
