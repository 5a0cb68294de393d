/*
 * Drives the game's UI through TestWorld helpers and checks which named objects are active and
 * which screen DisplayManager reports. Each test starts from TestWorld.Offline or TestWorld.Fresh.
 * It then clicks buttons by name, sets statics or advances frames and seconds before asserting.
 * Active is the shared probe: a name counts as shown only when GameObject.Find returns an object.
 * The tests cover lobby tabs, map preview, the waiting screen, tutorial and war cry, leaving the
 * table, the overwrite dialog, challenge stars, flags, the intro and the credits.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// The screens and the lobby, seating and game-screen jobs that run through DisplayManager,
/// BackToLobby, ConfirmOverwrite, ChannelListElement, FlagButton, FitToScreen and Credits.
/// </summary>
public class UiTests
{
    /// <summary>
    /// GameObject.Find returns only active objects, so a panel that exists but is deactivated
    /// counts as hidden here.
    /// </summary>
    static bool Active(string name)
    {
        return GameObject.Find(name) != null;
    }

    [Fact]
    public void LobbyTabsShowTheirPanels()
    {
        TestWorld.Offline();
        Assert.Equal(DisplayManager.Screens.Connecting, DisplayManager.getCurrentScreen());
        // Before any tab is clicked, the lobby sits on the Connecting screen with only the
        // connecting text shown.
        Assert.True(Active("lobby") && Active("connecting_text") && !Active("lobby_single"));

        TestWorld.Click("btn_single_tab");
        Assert.True(Active("lobby_single") && !Active("lobby_challenge") && !Active("connecting_text"));
        // The tab just opened shows as a disabled button, so it cannot be clicked again.
        Assert.False(TestWorld.Find("btn_single_tab").GetComponent<UIButton>().isEnabled);

        LobbyTabs tabs = LobbyTabs.instance;
        // With NetManager.m_days_left at its starting value, showMultiplayer picks the free panel.
        // Calling it again after the static changes switches to the full panel, so the choice is
        // made on each call.
        tabs.showMultiplayer();
        Assert.True(Active("lobby_multi_free") && !Active("lobby_multi") && !Active("lobby_single"));
        TestWorld.SetStatic(typeof(NetManager), "m_days_left", -1);   // unlimited
        tabs.showMultiplayer();
        Assert.True(Active("lobby_multi") && !Active("lobby_multi_free"));

        tabs.showChallenge();
        Assert.True(Active("lobby_challenge") && !Active("lobby_multi"));
        // Setting the Null screen does not leave the challenge lobby: the current screen and its
        // panel stay as they were.
        DisplayManager.setScreen(DisplayManager.Screens.Null);
        Assert.Equal(DisplayManager.Screens.LobbyChallenge, DisplayManager.getCurrentScreen());
        Assert.True(Active("lobby_challenge"));
    }

    [Fact]
    public void MapPreviewGoesBackToTheTableOrTheGame()
    {
        TestWorld.Offline();
        DisplayManager.setScreen(DisplayManager.Screens.Seating);
        TestWorld.Click("btn_preview");
        Assert.Equal(DisplayManager.Screens.PreviewMap, DisplayManager.getCurrentScreen());
        Assert.True(!Active("btn_ready") && !Active("lobby"));

        TestWorld.Click("btn_preview_back");
        Assert.Equal(DisplayManager.Screens.Seating, DisplayManager.getCurrentScreen());
        Assert.True(Active("btn_ready") && !Active("btn_preview_back"));

        // During a game the HUD's button opens it.
        TestWorld.Play();
        TestWorld.Click("btn_game_preview");
        Assert.Equal(DisplayManager.Screens.PreviewMap, DisplayManager.getCurrentScreen());
        TestWorld.Click("btn_preview_back");
        // Back from a preview opened in the HUD returns to Game rather than Seating, so where the
        // back button goes depends on which screen opened the preview.
        Assert.Equal(DisplayManager.Screens.Game, DisplayManager.getCurrentScreen());
        Assert.True(Active("btn_end_turn"));
    }

    [Fact]
    public void WaitingScreenDrawsAText()
    {
        TestWorld.Offline();
        // m_label is cleared first so the check does not rely on a label stored by an earlier
        // test. One frame later the label must hold some text.
        TestWorld.SetStatic(typeof(WaitingScreen), "m_label", null);
        DisplayManager.setScreen(DisplayManager.Screens.Waiting);
        TestWorld.Frames(1);
        Assert.False(string.IsNullOrEmpty(TestWorld.Find("waiting_screen_text").GetComponent<UILabel>().text));
    }

    [Fact]
    public void FirstSwitchToGameShowsTutorialOrWarCry()
    {
        TestWorld.Offline();
        // With show_tutorial set, the first switch to Game shows the tutorial and holds back the
        // war cry.
        GameManager.show_tutorial = true;
        DisplayManager.setScreen(DisplayManager.Screens.Game);
        Assert.True(Active("tutorial") && !Active("war_cry"));

        // A skirmish with the tutorial hidden: the war cry starts the war.
        TestWorld.Offline();
        TestWorld.Skirmish();
        Assert.True(Active("war_cry") && !Active("tutorial"));
        // Three seconds after the war cry, the game counts as started.
        TestWorld.Seconds(3);
        Assert.True(GameManager.isGameStarted());

        // After a speech the game screen comes back without either.
        TestWorld.Click("btn_speech");
        Assert.Equal(DisplayManager.Screens.Speech, DisplayManager.getCurrentScreen());
        TestWorld.Click("btn_speech_cancel");
        // Cancelling the speech returns to the staff window without showing the tutorial or the
        // war cry a second time.
        Assert.True(Active("window_staff") && !Active("war_cry") && !Active("tutorial"));
    }

    [Fact]
    public void LeavingTheTableResetsAndReloads()
    {
        TestWorld.Offline();
        DisplayManager.setScreen(DisplayManager.Screens.Seating);
        GameManager before = GameManager.instance;
        // OnClick is sent straight to the leave button. The asserts that follow run before any
        // frame passes, so the screen and both singletons are cleared at once, while the reload
        // only shows after frames.
        UICamera.Notify(TestWorld.Find("btn_leave_table"), "OnClick", null);
        Assert.Equal(DisplayManager.Screens.Null, DisplayManager.getCurrentScreen());
        Assert.Null(GameManager.instance);
        Assert.Null(TableControl.instance);

        TestWorld.Frames(3);
        Assert.Equal("game", Application.loadedLevelName);
        // A new GameManager is expected, checked against the one kept before leaving.
        Assert.True(GameManager.instance != null && GameManager.instance != before);
        Assert.Equal(DisplayManager.Screens.Connecting, DisplayManager.getCurrentScreen());
    }

    [Fact]
    public void OverwriteDialogConfirmsOrCancels()
    {
        TestWorld.Offline();
        // A saved game_state makes starting a generated game ask before overwriting it: the first
        // try answers no, the second yes.
        PlayerPrefs.SetString("game_state", "saved");
        TestWorld.Click("btn_single_tab");
        TestWorld.Click("btn_start_generated");
        TestWorld.Click("btn_overwrite_no");
        Assert.False(Active("overwrite_confirm"));
        Assert.Equal(DisplayManager.Screens.LobbySingle, DisplayManager.getCurrentScreen());

        TestWorld.Click("btn_start_generated");
        TestWorld.Click("btn_overwrite_yes");
        Assert.False(Active("overwrite_confirm"));
        // Confirming starts a single-player game and moves on to the Waiting screen.
        Assert.True(GameManager.instance.isSingleplayer());
        Assert.Equal(DisplayManager.Screens.Waiting, DisplayManager.getCurrentScreen());
    }

    [Fact]
    public void WonChallengeMapEarnsItsStar()
    {
        TestWorld.Offline();
        TestWorld.Click("btn_challenge_tab");
        // Hiding the tutorial lets the challenge game start after the timed wait with no tutorial
        // in the way.
        TestWorld.Click("challenge_chk_hide_tutorial");
        TestWorld.Click("challenge_map_1");
        // The returned seat picks which row of stars is checked later.
        int seat = TestWorld.SitAndReady();
        TestWorld.Seconds(3);
        Assert.Equal(110202, MapControl.instance.getMapID());

        GameManager.instance.gameWon();
        TestWorld.Seconds(5);
        Assert.Equal(DisplayManager.Screens.GameWon, DisplayManager.getCurrentScreen());
        TestWorld.Click("btn_won_back");
        TestWorld.Frames(3);
        TestWorld.Click("btn_challenge_tab");
        // The won map's star for this seat is fully opaque, while map 0, not won here, stays at
        // 0.25.
        Assert.Equal(1f, TestWorld.Find("challenge_map_1_star_" + seat).GetComponent<UISprite>().alpha);
        Assert.Equal(0.25f, TestWorld.Find("challenge_map_0_star_" + seat).GetComponent<UISprite>().alpha);
    }

    [Fact]
    public void FlagButtonSetsThePlayersFlag()
    {
        TestWorld.Offline();
        TestWorld.Find("score_info").SendMessage("showFlags");
        FlagButton[] flags = TestWorld.Find("flag_choice").GetComponentsInChildren<FlagButton>();
        // The third flag button in child order is expected to set the flag code "fr" and close the
        // choice panel.
        UICamera.Notify(flags[2].gameObject, "OnClick", null);
        Assert.Equal("fr", TNManager.player.flag);
        Assert.False(Active("flag_choice"));
    }

    [Fact]
    public void IntroPicturesFadeInAndOut()
    {
        TestWorld.Fresh();
        TestWorld.Load("intro");
        TestWorld.Seconds(2.1f);
        UIWidget kid = TestWorld.Find("intro_kid").GetComponent<UIWidget>();
        // After 2.1 seconds the picture is still fading in. It is fully visible 0.4 seconds later
        // and gone after nine more.
        Assert.True(kid.alpha < 1f);
        TestWorld.Seconds(0.4f);
        Assert.Equal(1f, kid.alpha);
        TestWorld.Seconds(9f);
        Assert.False(Active("intro_kid"));
    }

    [Fact]
    public void CreditsShowTheirFourSignsInTurn()
    {
        TestWorld.Fresh();
        TestWorld.Load("credits");
        List<string> shown = new List<string>();
        // Each pass advances one frame and records a sign's sprite name the first time it is fully
        // opaque, so the list keeps the order in which the signs appear.
        for (int i = 0; i < 26 / TestWorld.STEP; i++)
        {
            GameObject sign = GameObject.Find("credits_sign");
            string name = sign != null && sign.GetComponent<UISprite>().alpha == 1f ? sign.GetComponent<UISprite>().spriteName : null;
            if (name != null && !shown.Contains(name)) shown.Add(name);
            TestWorld.Frames(1);
        }
        Assert.Equal(new[] { "credits_game_by", "credits_artworks", "credits_music", "credits_producer" }, shown);
        // After the loop, the sign object is no longer active.
        Assert.False(Active("credits_sign"));
    }
}
