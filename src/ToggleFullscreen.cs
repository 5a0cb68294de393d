/*
 * Switches between a 900 by 600 window and fullscreen at the display's current resolution.
 */
using UnityEngine;

public class ToggleFullscreen : MonoBehaviour {
    void toggle() {
        if (Screen.fullScreen) {
            Screen.SetResolution(900, 600, false);
        } else {
            Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, true);
        }
    }
}
