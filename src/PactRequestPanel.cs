/*
 * Shows an incoming pact offer from a party. Decline hides it, and accept asks GameManager to form
 * a pact with the stored seat.
 */
using UnityEngine;

public class PactRequestPanel : MonoBehaviour {
	public UILabel text;
	public UISprite coat_of_arms;
	
	private bool m_hidden;
	private int m_seat;

    public void hide() {
        m_hidden = true;
        gameObject.SetActive(false);
    }

    public void show(int seat) {
        if (m_hidden) {
            m_hidden = false;
            gameObject.SetActive(true);
        }

        // Stored so that accept() knows which party to sign with.
        m_seat = seat;
        
        coat_of_arms.color = GameSetup.PARTY_COLORS[seat];
        text.text = GameSetup.PARTY_NAMES[seat] + " wants to sign up\na non-aggression pact with you.";
    }
    
    public bool isHidden() {
        return m_hidden;
    }

    public void decline() {
        hide();
    }

    public void accept() {
        // Forms the pact but does not hide the panel itself.
        GameManager.instance.newPact(m_seat);
    }
}
