/*
 * Lights or dims each star sprite and its frame every frame, using a saved PlayerPrefs win flag
 * keyed by this channel's map and the star index.
 */
using UnityEngine;

public class Stars : MonoBehaviour {
    public ChannelListElement entry;
    public UISprite[] stars;
    public UISprite[] stars_frames;


    void Update() {
        for (int i = 0; i < stars.Length; i++) {
            // Map data of 10 or more characters is keyed as custom, and the key also carries the
            // hash of the full data, giving m_won_<map>_<hash>_<i>.
            string map = entry.map_data.Length < 10 ? entry.map_data : "custom";
            string hash = entry.map_data.GetHashCode().ToString();

            string trophy = "m_won_" + map + "_" + hash + "_" + i;
            if (PlayerPrefs.GetInt(trophy, 0) == 1) {
                stars[i].alpha = 1f;
                stars_frames[i].alpha = 1f;
            } else {
                stars[i].alpha = 0.25f;
                stars_frames[i].alpha = 0.25f;
            }
        }
    }
}
