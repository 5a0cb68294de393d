/*
 * A per-party button that shows its party colour when a pact can be offered, and the light colour
 * and a disabled button otherwise.
 */
using UnityEngine;

public class PactRequestSelector : MonoBehaviour {
	public int country_id;
	public UISprite coat;
	public UIButton button;

    void Start() {
        coat.color = GameSetup.PARTY_COLORS[country_id];
    }
	
	public void deactivate() {
		coat.color = GameSetup.PARTY_COLORS_LIGHT[country_id];
		button.isEnabled = false;
	}
	
	public void activate() {
		coat.color = GameSetup.PARTY_COLORS[country_id];
		button.isEnabled = true;
	}
}
