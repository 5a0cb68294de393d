using UnityEngine;

/// <summary>
/// Switches the game scene between its screens: shows the chosen screen's panel and hides the
/// others'. The state is static so the game's classes switch without a reference.
/// </summary>
public class DisplayManager : MonoBehaviour {
    public enum Screens {
        Null,
        Connecting,
        Waiting,
        LobbyMulti,
        LobbySingle,
        LobbyEditor,
        LobbyChallenge,
        Seating,
        Game,
        PreviewMap,
        Speech,
        Pact,
        GameWon,
        GameLost
    }

    public GameObject connecting;
    public GameObject waiting;
    public GameObject seating;
    public GameObject game;
    public GameObject preview;
    public GameObject speech;
    public GameObject pact;
    public GameObject game_won;
    public GameObject game_lost;
    public GameObject tutorial;
    public GameObject war_cry;
    /// <summary>
    /// The chat checks who may post when it is shown, so it is hidden while connecting and while
    /// a map is built between the lobby and a room.
    /// </summary>
    public GameObject chat;
    /// <summary>
    /// The tab bar; its lobby panels are shown from here too.
    /// </summary>
    public LobbyTabs lobby_tabs;

    private static DisplayManager m_instance;
    private static Screens m_current = Screens.Null;
    private static Screens m_previous = Screens.Null;

    public static void resetStuff() {
        m_instance = null;
        m_current = Screens.Null;
        m_previous = Screens.Null;
    }

    void Awake() {
        m_instance = this;
    }

    public static Screens getCurrentScreen() {
        return m_current;
    }

    /// <summary>
    /// Null keeps the current screen. Without a DisplayManager (the editor) only the state changes.
    /// </summary>
    public static void setScreen(Screens screen) {
        if (screen == Screens.Null) {
            return;
        }

        if (screen != m_current) {
            m_previous = m_current;
            m_current = screen;
        }

        if (m_instance != null) {
            m_instance.show(screen);
        }
    }

    /// <summary>
    /// Returns to the screen shown before, e.g. from the map preview to the table or the game.
    /// </summary>
    public static void backToPrevious() {
        setScreen(m_previous);
    }

    void show(Screens screen) {
        connecting.SetActive(screen == Screens.Connecting);
        waiting.SetActive(screen == Screens.Waiting);
        seating.SetActive(screen == Screens.Seating);
        game.SetActive(screen == Screens.Game);
        preview.SetActive(screen == Screens.PreviewMap);
        speech.SetActive(screen == Screens.Speech);
        pact.SetActive(screen == Screens.Pact);
        game_won.SetActive(screen == Screens.GameWon);
        game_lost.SetActive(screen == Screens.GameLost);
        chat.SetActive(screen != Screens.Connecting && screen != Screens.Waiting);

        bool lobby = screen == Screens.LobbyMulti || screen == Screens.LobbySingle || screen == Screens.LobbyEditor || screen == Screens.LobbyChallenge;
        lobby_tabs.gameObject.SetActive(lobby || screen == Screens.Connecting);
        // Players who cannot play full multiplayer get the free variant of the multiplayer lobby.
        lobby_tabs.lobby_multi.SetActive(screen == Screens.LobbyMulti && NetManager.canFullMultiplayer());
        lobby_tabs.lobby_multi_free.SetActive(screen == Screens.LobbyMulti && !NetManager.canFullMultiplayer());
        lobby_tabs.lobby_single.SetActive(screen == Screens.LobbySingle);
        lobby_tabs.lobby_editor.SetActive(screen == Screens.LobbyEditor);
        lobby_tabs.lobby_challenge.SetActive(screen == Screens.LobbyChallenge);

        if (screen == Screens.Game && !GameManager.isGameStarted()) {
            // The tutorial or the war cry starts the game (GameManager.Update hides the war cry);
            // later switches back to the game show neither, and they hide themselves.
            tutorial.SetActive(GameManager.show_tutorial);
            war_cry.SetActive(!GameManager.show_tutorial);
        }

        if (screen == Screens.Waiting) {
            WaitingScreen.randomText();
        }
    }
}
