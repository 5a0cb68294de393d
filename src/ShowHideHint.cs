/*
 * Shows the hint object while hovered, and hides it and the optional single object when disabled.
 */
using UnityEngine;

public class ShowHideHint : MonoBehaviour {
    public GameObject hint;
    public GameObject single;

    void OnDisable() {
        hint.SetActive(false);
        if (single != null) {
            single.SetActive(false);
        }
    }

    void OnHover(bool isOver) {
        hint.SetActive(isOver);
    }
}
