/*
 * Keeps three mute flags, for music, effects and notifications, in step between the checkboxes,
 * PlayerPrefs and SoundTrack. Start reads each saved value, where 0 means muted and a missing key
 * means on. It passes the flags to SoundTrack when an instance exists and mirrors them into the
 * checkboxes. Each toggle method reads its checkbox, saves the value and updates SoundTrack. mute
 * forces all three off and saves once at the end.
 */
using UnityEngine;

public class SoundMute : MonoBehaviour {

    public UICheckbox music;
    public UICheckbox fx;
    public UICheckbox notifications;

    bool m_mute_music;
    bool m_mute_fx;
    bool m_mute_notifications;

    void Start() {
        m_mute_music = PlayerPrefs.GetInt("music_on", 1) == 0;
        m_mute_fx = PlayerPrefs.GetInt("fx_on", 1) == 0;
        m_mute_notifications = PlayerPrefs.GetInt("notifications_on", 1) == 0;

        if (SoundTrack.instance != null) {
            // Effects are routed to the background channel of SoundTrack.
            SoundTrack.instance.muteMain(m_mute_music);
            SoundTrack.instance.muteBackground(m_mute_fx);
            SoundTrack.instance.muteNotifications(m_mute_notifications);
        }

        // The checkboxes show the on state, which is the inverse of the mute flags.
        music.isChecked = !m_mute_music;
        fx.isChecked = !m_mute_fx;
        notifications.isChecked = !m_mute_notifications;
    }

    void toggleMusic() {
        // A checked box means sound on, so the mute flag is its inverse; this is stored as 1 for
        // on and 0 for muted.
        m_mute_music = !music.isChecked;
        PlayerPrefs.SetInt("music_on", m_mute_music ? 0 : 1);
        if (SoundTrack.instance != null) {
            SoundTrack.instance.muteMain(m_mute_music);
        }
        PlayerPrefs.Save();
    }

    void toggleFX() {
        m_mute_fx = !fx.isChecked;
        PlayerPrefs.SetInt("fx_on", m_mute_fx ? 0 : 1);
        if (SoundTrack.instance != null) {
            SoundTrack.instance.muteBackground(m_mute_fx);
        }
        PlayerPrefs.Save();
    }

    void toggleNotifications() {
        m_mute_notifications = !notifications.isChecked;
        PlayerPrefs.SetInt("notifications_on", m_mute_notifications ? 0 : 1);

        if (SoundTrack.instance != null) {
            SoundTrack.instance.muteNotifications(m_mute_notifications);
        }

        PlayerPrefs.Save();
    }

    /// <summary>
    /// Writes the same values the three toggle methods would store for unchecked boxes.
    /// </summary>
    void mute() {
        m_mute_music = true;
        music.isChecked = false;
        PlayerPrefs.SetInt("music_on", 0);
        if (SoundTrack.instance != null) {
            SoundTrack.instance.muteMain(true);
        }

        m_mute_fx = true;
        fx.isChecked = false;
        PlayerPrefs.SetInt("fx_on", 0);
        if (SoundTrack.instance != null) {
            SoundTrack.instance.muteBackground(true);
        }

        m_mute_notifications = true;
        notifications.isChecked = false;
        PlayerPrefs.SetInt("notifications_on", 0);
        if (SoundTrack.instance != null) {
            SoundTrack.instance.muteNotifications(true);
        }
        
        PlayerPrefs.Save();
    }
}
