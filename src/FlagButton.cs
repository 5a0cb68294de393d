using UnityEngine;

/// <summary>
/// One flag of the flag choice grid; clicking it makes that flag the player's flag.
/// </summary>
public class FlagButton : MonoBehaviour {
    public UISprite flag;

    void OnClick() {
        TNManager.playerFlag = flag.spriteName;
        ScoreInfo.hideFlags();
    }
}
