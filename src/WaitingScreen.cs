/*
 * Shows a loading screen whose state lives in static fields, so setProgress and randomText work
 * without an instance and Update copies that state to the UI each frame. The progress bar and its
 * background split the screen width by m_progress. A bomb sprite steps through eight frames once
 * progress passes 0.2.
 */
using UnityEngine;

public class WaitingScreen : MonoBehaviour {
    public UILabel text;
    public GameObject progress_bar;
    public GameObject progress_bar_bg;
    public UISprite bomb;

    static int[] m_random;

    static int m_current_text_id;
    static string[] m_texts = { "What wonderful weather!", "Love is in the air", "Look, four-leaf clover!", "It's such a perfect day, I'm glad to spend it with you...", "Let the sunshine in" };
    static string m_label;
    static float m_progress = 0.0f;


    void Update() {
        if (!text.text.Equals(m_label))
            text.text = m_label;

        progress_bar.transform.localScale = new Vector3(Screen.width * m_progress, 5.0f, 1.0f);
        // The background gets a negative x scale; at 0.25 progress on an 800-pixel screen, the bar
        // is 200 wide and the background -600.
        progress_bar_bg.transform.localScale = new Vector3(-Screen.width * (1.0f - m_progress), 5.0f, 1.0f);

        // Below 0.2 there is no bomb; each later band picks the next frame, and 0.8 or more shows
        // the last.
        if (m_progress < 0.2f) {
            bomb.gameObject.SetActive(false);
        }
        else if (m_progress < 0.25f) {
            bomb.gameObject.SetActive(true);
            bomb.spriteName = "img_landscape_b1";
        }
        else if (m_progress < 0.3) {
            bomb.gameObject.SetActive(true);
            bomb.spriteName = "img_landscape_b2";
        }
        else if (m_progress < 0.4) {
            bomb.gameObject.SetActive(true);
            bomb.spriteName = "img_landscape_b3";
            // Called on every frame that progress stays between 0.3 and 0.4.
            if (SoundTrack.instance != null) { 
                SoundTrack.instance.playNuke();
            }
        }
        else if (m_progress < 0.5) {
            bomb.gameObject.SetActive(true);
            bomb.spriteName = "img_landscape_b4";
        }
        else if (m_progress < 0.6) {
            bomb.gameObject.SetActive(true);
            bomb.spriteName = "img_landscape_b5";
        }
        else if (m_progress < 0.7) {
            bomb.gameObject.SetActive(true);
            bomb.spriteName = "img_landscape_b6";
        }
        else if (m_progress < 0.8) {
            bomb.gameObject.SetActive(true);
            bomb.spriteName = "img_landscape_b7";
        }
        else {
            bomb.gameObject.SetActive(true);
            bomb.spriteName = "img_landscape_b8";
        } 
    }

    public static void setProgress(float progress) {
        m_progress = progress;
    }

    public static void randomText() {
        m_label = m_texts[Random.Range(0, m_texts.Length)];
    }
}
