using UnityEngine;

/// <summary>
/// A full-screen picture of the intro and the credits that fades its widget's alpha in or out.
/// </summary>
public class FitToScreen : MonoBehaviour {
    /// <summary>
    /// Alpha change per second: positive fades in, negative fades out, zero stands still.
    /// </summary>
    private float m_speed;

    UIWidget widget {
        get { return (UIWidget)GetComponent(typeof(UIWidget)); }
    }

    /// <summary>
    /// Starts from transparent; the caller activates the object first.
    /// </summary>
    public void fadeIn(float seconds) {
        widget.alpha = 0f;
        m_speed = 1f / seconds;
    }

    /// <summary>
    /// Fades from the current alpha and deactivates the object once transparent.
    /// </summary>
    public void fadeOut(float seconds) {
        m_speed = -1f / seconds;
    }

    void Update() {
        if (m_speed == 0f) {
            return;
        }

        float alpha = Mathf.Clamp01(widget.alpha + m_speed * Time.deltaTime);
        widget.alpha = alpha;

        if (alpha == 1f) {
            m_speed = 0f;
        }
        else if (alpha == 0f) {
            m_speed = 0f;
            gameObject.SetActive(false);
        }
    }
}
