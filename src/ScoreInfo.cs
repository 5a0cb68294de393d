/*
 * Drives a score panel every frame from the local TNManager player. A score other than -1,
 * including 0, is shown as text; otherwise a guest sees a register button and a non-guest sees a
 * prompt to play multiplayer. Start stores the instance for the static hideFlags, hides the flags
 * object, and shows the visit button only when the page URL matches neither of two hosts. Register
 * and Visit redirect the parent browser window through ExternalEval.
 */
using UnityEngine;

public class ScoreInfo : MonoBehaviour {
    public GameObject flags;
    public UILabel text;
    public GameObject register;
    public UILabel register_label;
    public GameObject visit;

    static ScoreInfo m_instance;
	
	void Start () {
        m_instance = this;
        flags.SetActive(false);

        // is host?
        if (Application.absoluteURL.Contains("game-portal.example") || Application.absoluteURL.Contains("game-portal-mirror.example"))
        {
            visit.SetActive(false);
        }
        else {
            visit.SetActive(true);
        }
	}

    void Update() {
        // -1 is the only value read as having no score.
        if (TNManager.player.score != -1) {
            register.SetActive(false);
            text.gameObject.SetActive(true);
            text.text = "" + TNManager.player.score;
            return;
        }
        if (TNManager.player.isGuest())
        {
            register.SetActive(true);
            text.gameObject.SetActive(false);
            register_label.text = "Register";

        }
        else {
            register.SetActive(false);
            text.gameObject.SetActive(true);
            text.text = "None, play multiplayer!";
        }
    }

    void showFlags() {
        flags.SetActive(true);
    }

    public static void hideFlags() {
        m_instance.flags.SetActive(false);
    }

    void Register() {
        Application.ExternalEval("window.parent.location.href= 'http://game-portal.example/register/';");
    }

    void Visit() {
        Application.ExternalEval("window.parent.location.href= 'http://game-portal.example';");
    }
}
