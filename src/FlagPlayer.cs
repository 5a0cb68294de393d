/*
 * Each frame, shows the local player's flag sprite, named by the flag in lower case.
 */
using UnityEngine;

public class FlagPlayer : MonoBehaviour {
	public UISprite flag;
	
	void Update() {
        flag.spriteName = TNManager.player.flag.ToLower();
	}
}
