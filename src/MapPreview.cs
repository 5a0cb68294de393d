/*
 * Switches to the map preview screen, points the camera at the local player's flag or at a default
 * spot on the map, and zooms fully out. back returns to the previous screen.
 */
using UnityEngine;

public class MapPreview : MonoBehaviour {

	void preview() {
        DisplayManager.setScreen(DisplayManager.Screens.PreviewMap);
        // This path needs a seat and a flag for it. The flag's x and y become the camera's world x
        // and z.
        if (TableControl.getLocalPlayerSeat() >= 0 && GameManager.getGameLogic().getPartyFlag(TableControl.getLocalPlayerSeat()) != null)  {

            Cameraman cameraman = Cameraman.instance;
            Vector3 pos = cameraman.transform.position;
            pos.x = GameManager.getGameLogic().getPartyFlag(TableControl.getLocalPlayerSeat()).x;
            pos.y = 0;
            pos.z = GameManager.getGameLogic().getPartyFlag(TableControl.getLocalPlayerSeat()).y;
            cameraman.transform.position = pos;
        }
        else {
            Cameraman cameraman = Cameraman.instance;
            Vector3 pos = cameraman.transform.position;
            // The fallback is horizontally centred and 3/8 of the way along the map's height. For
            // example, a 60x60 map gives x 30, z 22.5.
            pos.x = MapControl.instance.width  * 0.5f;
            pos.y = 0;
            pos.z = MapControl.instance.height * 0.375f;
            cameraman.transform.position = pos;
        }

        Cameraman.instance.zoomMax();
	}
	
	void back() {
        DisplayManager.backToPrevious();
	}
}
