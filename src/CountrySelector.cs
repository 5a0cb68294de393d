using UnityEngine;

/// <summary>
/// A seat button of the table. The background is the dark "taken" bar, which TableControl also
/// grows in red as a kick countdown.
/// </summary>
public class CountrySelector : MonoBehaviour {
    public UIButton button;
    public UILabel button_label;
    public UISprite background;

    /// <summary>
    /// A taken seat shows the bar and cannot be clicked; TableControl enables the button again for
    /// a kick.
    /// </summary>
    public void setReserved(bool reserved) {
        button.isEnabled = !reserved;
        background.gameObject.SetActive(reserved);
    }
}
