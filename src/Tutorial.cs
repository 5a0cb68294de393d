/*
 * Steps through tutorial pages, showing only the current one and keeping the pause button disabled
 * while the tutorial is active. reportArmySelected advances only from page 2, and reportArmyMoved
 * only from page 3. Moving past the last page calls hide, which stores a flag in PlayerPrefs,
 * starts the game if needed, resets to page 0 and deactivates the object.
 */
using UnityEngine;

public class Tutorial : MonoBehaviour {
    public GameObject[] pages;
    public UIButton pause_button;

    int m_current_page = 0;

    static Tutorial m_instance;

    public static Tutorial instance {
        get { return m_instance; }
    }

    void Start() {
        m_instance = this;

        showPage(m_current_page);
    }

    void Update() {
        if (gameObject.activeInHierarchy) {
            pause_button.isEnabled = false;
        }
    }

    void showPage(int id) {
        for (int i = 0; i < pages.GetLength(0); i++) {
            pages[i].SetActive(i == id);
        }
    }

    void nextPage() {
        m_current_page++;
        if (m_current_page >= pages.GetLength(0)) {
            hide();
            return;
        }

        showPage(m_current_page);
    }

    void nextPageShowCapital() {
        GameManager.show_tutorial = false;
        GameManager.instance.startGame();
        nextPage();

        // Centers the camera on the local player's party flag, read after startGame and nextPage
        // have run.
        float x = GameManager.getGameLogic().getPartyFlag(TableControl.getLocalPlayerSeat()).x;
        float y = GameManager.getGameLogic().getPartyFlag(TableControl.getLocalPlayerSeat()).y;
        Cameraman.instance.setPosition(x, y);
    }

    void hide() {
        PlayerPrefs.SetInt("hide_tutorial02", 1);
        PlayerPrefs.Save();
        GameManager.show_tutorial = false;
        if (!GameManager.isGameStarted()) {
            GameManager.instance.startGame();
        }
        m_current_page = 0;
        gameObject.SetActive(false);
        pause_button.isEnabled = true;
    }

    /// <summary>
    /// Same as hide, except that nothing is written to PlayerPrefs.
    /// </summary>
    void completeTutorial() {
        GameManager.show_tutorial = false;
        if (!GameManager.isGameStarted()) {
            GameManager.instance.startGame();
        }
        m_current_page = 0;
        gameObject.SetActive(false);
        pause_button.isEnabled = true;
    }

    public void reportArmySelected() {
        if (m_current_page == 2) {
            nextPage();
        }

    }

    public void reportArmyMoved() {
        if (m_current_page == 3) {
            nextPage();
        }
    }

    /// <summary>
    /// Unlocked when the tutorial is inactive or once it is past page 1; for example, page 2
    /// returns true.
    /// </summary>
    public bool isUnlocked() {
        return !gameObject.activeInHierarchy || m_current_page > 1;
    }
}
