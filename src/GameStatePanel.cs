/*
 * Offers to resume a stored game and stays hidden when no "game_state" save exists.
 */
using UnityEngine;

public class GameStatePanel : MonoBehaviour {
    public Lobby lobby;

    void Start()  {
        if (PlayerPrefs.GetString("game_state", "none") == "none") {
            gameObject.SetActive(false);
        }
    }

    private void Continue() {
        string stored_data = PlayerPrefs.GetString("game_state", "none");

        if (stored_data != "none") {
            // Passes check_save false, so continuing does not trigger the overwrite prompt for the
            // very save it resumes.
            lobby.startSkirmish(-1, stored_data, false);
        }
    }
}
