/*
 * Scrolls a label leftward from screen_end until its text has fully passed screen_start, then
 * wraps it back to screen_end; setText restarts the scroll and measures the new text.
 */
using UnityEngine;

public class ScrollingText : MonoBehaviour {
    public UILabel label;
    public float speed = 1.0f;
    public float screen_start;
    public float screen_end;

    Vector3 m_text_size;
  
	void Update () {
        float screen_width = screen_end - screen_start;
        float width = screen_width + m_text_size.x;
        float time = label.text.Length * 0.25f;
        // One full pass takes a quarter second per character: a 400-unit track, 100-unit text and
        // 20 characters give mul = 500 / 5 = 100 units per second.
        float mul = width / time;
        label.transform.localPosition = new Vector3(label.transform.localPosition.x - mul * Time.deltaTime, label.transform.localPosition.y, label.transform.localPosition.z);

        if(label.transform.localPosition.x < screen_start - m_text_size.x)
            label.transform.localPosition = new Vector3(screen_end, label.transform.localPosition.y, label.transform.localPosition.z);
	}

    public void setText(string text) {
        label.text = text;
        label.transform.localPosition = new Vector3(screen_end, label.transform.localPosition.y, label.transform.localPosition.z);
        // The printed size is multiplied by the font size before it is used against localPosition.
        m_text_size = label.font.CalculatePrintedSize(text, false, UIFont.SymbolStyle.None) * label.font.size;
    }
}
