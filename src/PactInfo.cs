/*
 * Shows which party the player has a pact with, and hides itself as soon as that pact no longer
 * exists.
 */
using UnityEngine;

public class PactInfo : MonoBehaviour {
	public UILabel text;
	public UISprite coat_of_arms;
	
	private bool m_hidden;
	private int m_seat;

	void Start () {
		hide();
	}
	
	void Update () {
        // Checked only once game logic exists, so the panel stays put before a game starts.
        if (GameManager.getGameLogic() != null && !GameManager.getGameLogic().isInPact(m_seat))  {
            hide();
        }
	}
	
	public void hide() {
        m_hidden = true;
	    gameObject.SetActive(false);
	}

    public void show(int seat) {
        if (m_hidden) {
	        m_hidden = false;
    	    gameObject.SetActive(true);
        }

        m_seat = seat;

        // Seat indexes PARTY_COLORS and PARTY_NAMES, so it must be a valid party index.
        coat_of_arms.color = GameSetup.PARTY_COLORS[seat];
        text.text = "pact with\n" + GameSetup.PARTY_NAMES[seat];
    }

    void breach() {
	}
}
