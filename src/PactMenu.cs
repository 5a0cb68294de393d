/*
 * Each frame, enables pact request buttons only for parties the player could sign with.
 */
using UnityEngine;

public class PactMenu : MonoBehaviour {
	public PactRequestSelector [] selectors;

	void Update () {
	    for (int i = 0; i < selectors.Length; i++) {
            // Selector i stands for seat i. It is disabled for the player's own seat, seats
            // already in a pact, and empty seats.
            if (GameManager.getGameLogic().isInPact(i) || i == GameManager.GetPlayerSeat() || !GameManager.getGameLogic().isSeatOccupied(i)) {
                selectors[i].deactivate();
            }
            else {
                selectors[i].activate();
            }
	    }
	}
}
