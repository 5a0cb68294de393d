/*
 * Shows the save button only while MapControl holds map data longer than 10 characters, and moves
 * the settings button and resizes the background when that changes. SaveMap opens the save panel
 * when map data exists.
 */
using UnityEngine;

public class SystemMenu : MonoBehaviour {
    public UIButton settings;
    public UIButton save;
    public UISprite background;
    public SavePanel savePanel;
    public SavePanelStandalone savePanelStandalone;

    bool mSaveShown = false;
	
	void Update () {
        if (MapControl.instance != null && 
            MapControl.instance.getMapData() != null &&
            MapControl.instance.getMapData().Length > 10)
        {
            // mSaveShown makes the layout change run once per transition rather than every frame.
            if (!mSaveShown) {
                mSaveShown = true;
                save.gameObject.SetActive(true);
                // Moving settings down by 44 units and growing the background from 100 to 144
                // makes room for the save button.
                settings.transform.localPosition = new Vector3(-22.5f, -111.0f, 0.0f);
                background.transform.localScale = new Vector3(55.0f, 144.0f, 1.0f);
            }
        }
        else {
            if (mSaveShown) {
                mSaveShown = false;
                save.gameObject.SetActive(false);
                settings.transform.localPosition = new Vector3(-22.5f, -67.0f, 0.0f);
                background.transform.localScale = new Vector3(55.0f, 100.0f, 1.0f);
            }
        }
	}

    void SaveMap() {
        if (MapControl.instance == null || MapControl.instance.getMapData() == null) {
            return;
        }

        savePanel.gameObject.SetActive(true);
    }
}
