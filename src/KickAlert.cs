/*
 * While the local player's kick countdown is positive, or no player exists yet, pulses both
 * backgrounds red and sounds an alarm once per second. It resets itself once the countdown ends.
 */
using UnityEngine;

public class KickAlert : MonoBehaviour {
    public UISprite background;
    public UISprite background2;

    private float mTimeToSound;

	void Start () {

	}
	
	void Update () {
        if (TNManager.player != null && TNManager.player.kickCountDown <= 0)  {
            mTimeToSound = 0;
            gameObject.SetActive(false);
            // The panel is already inactive by this point, so this only leaves background2 dark
            // grey for the next time the panel is shown.
            background2.color = new Color(.125f, .125f, .125f, .9f);
            return;
        }

        // The red channel falls from 1 to 0.65 over each second and then jumps back to 1. For
        // example, at t=3.5 it is 0.825.
        Color color = new Color(1f - (Time.time % 1f) * .35f, 0, 0);
        background.color = color;
        background2.color = color;

        // mTimeToSound starts at 0, so the alarm plays on the first visible frame and then every
        // second.
        mTimeToSound -= Time.deltaTime;

        if (mTimeToSound <= 0)
        {
            SoundTrack.instance.playAlarm();
            mTimeToSound = 1;
        }
	}
}
