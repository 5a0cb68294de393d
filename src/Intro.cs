/*
 * Plays a timed intro as a stage machine driven by Update. Update counts m_time down by frame
 * time, and each time it reaches zero m_stage advances. The matching switch case then shows, hides
 * or fades the screen objects, may start music, and sets how long that stage lasts. Start hides
 * every object first, so each stage only turns on what it needs. After stage 18 runs out, the next
 * stage loads the "game" scene.
 */
using UnityEngine;

public class Intro : MonoBehaviour
{
	public FitToScreen title_background;
	public FitToScreen kid;
	public FitToScreen dictator;
	public FitToScreen text_momma;
	public FitToScreen text_you_can;
	public FitToScreen text_so_here;
	public FitToScreen text_just_do;
	public FitToScreen text_good;
	public FitToScreen text_killing;
	public GameObject logo;

	/// <summary>
	/// Countdown in seconds to the next stage. Start overwrites this initial 3 with 2, so 2 seconds
	/// pass before stage 0 runs.
	/// </summary>
	private float m_time = 3.0f;
	/// <summary>
	/// Starts at -1 so the first time the countdown runs out it becomes stage 0.
	/// </summary>
	private int m_stage = -1;
	// Use this for initialization
	void Start ()
	{
		m_time = 2.0f;
		// Every object starts hidden, so nothing enabled in the scene shows before the stage that
		// turns it on.
		title_background.gameObject.SetActive(false);
		kid.gameObject.SetActive(false);
		dictator.gameObject.SetActive(false);
		text_momma.gameObject.SetActive(false);
		text_you_can.gameObject.SetActive(false);
		text_so_here.gameObject.SetActive(false);
		text_just_do.gameObject.SetActive(false);
		text_good.gameObject.SetActive(false);
		text_killing.gameObject.SetActive(false);
		logo.SetActive(false);
	}
	
	// Update is called once per frame
	void Update ()
	{
		// m_time is set to a fixed value rather than added to, so any overshoot from a long frame
		// is dropped and each stage's time counts from the frame that starts it. The first 2
		// seconds plus the times set in stages 0 to 18 add up to about 43.2 seconds before stage
		// 19 loads the game.
		m_time -= Time.deltaTime;
		if(m_time <= 0.0f) {
			m_stage++;
			switch (m_stage) {
			// Stage 0 starts the intro track once. Like most cases, it also disables objects that
			// are already off, which leaves them unchanged.
			case 0:
				SoundTrack.instance.playIntro();
				m_time = 3.0f;
				title_background.gameObject.SetActive(false);
				kid.gameObject.SetActive(true);
				kid.fadeIn(0.3f);
				dictator.gameObject.SetActive(false);
				text_momma.gameObject.SetActive(true);
				text_momma.fadeIn(1.0f);
				text_you_can.gameObject.SetActive(false);
				text_so_here.gameObject.SetActive(false);
				text_just_do.gameObject.SetActive(false);
				text_good.gameObject.SetActive(false);
				text_killing.gameObject.SetActive(false);
				logo.SetActive(false);
				break;
			case 1:
				m_time = 1.0f;
				dictator.gameObject.SetActive(false);
				text_momma.fadeOut(2.0f);
				text_you_can.gameObject.SetActive(false);
				text_so_here.gameObject.SetActive(false);
				text_just_do.gameObject.SetActive(false);
				text_good.gameObject.SetActive(false);
				text_killing.gameObject.SetActive(false);
				break;
			case 2:
				m_time = 3.0f;
				dictator.gameObject.SetActive(false);
				text_you_can.gameObject.SetActive(true);
				text_you_can.fadeIn(0.5f);
				text_so_here.gameObject.SetActive(false);
				text_just_do.gameObject.SetActive(false);
				text_good.gameObject.SetActive(false);
				text_killing.gameObject.SetActive(false);
				break;
			case 3:
				m_time = 1.5f;
				dictator.gameObject.SetActive(false);
				text_you_can.gameObject.SetActive(true);
				text_you_can.fadeOut(1.0f);
				text_so_here.gameObject.SetActive(false);
				text_just_do.gameObject.SetActive(false);
				text_good.gameObject.SetActive(false);
				text_killing.gameObject.SetActive(false);
				break;
			// Only the kid is faded here; it stays active, and no later stage touches it again.
			case 4:
				m_time = 0.5f;
				kid.fadeOut(0.6f);
				break;
			case 5:
				m_time = 3.0f;
				dictator.gameObject.SetActive(true);
				dictator.fadeIn(0.2f);
				text_momma.gameObject.SetActive(false);
				text_you_can.gameObject.SetActive(false);
				text_so_here.gameObject.SetActive(false);
				text_just_do.gameObject.SetActive(false);
				text_good.gameObject.SetActive(false);
				text_killing.gameObject.SetActive(false);
				break;
			case 6:
				m_time = 4.0f;
				dictator.gameObject.SetActive(true);
				text_momma.gameObject.SetActive(false);
				text_you_can.gameObject.SetActive(false);
				text_so_here.gameObject.SetActive(true);
				text_so_here.fadeIn(1.0f);
				text_just_do.gameObject.SetActive(false);
				text_good.gameObject.SetActive(false);
				text_killing.gameObject.SetActive(false);
				break;
			case 7:
				m_time = 1.0f;
				dictator.gameObject.SetActive(true);
				text_momma.gameObject.SetActive(false);
				text_you_can.gameObject.SetActive(false);
				text_so_here.gameObject.SetActive(false);
				text_just_do.gameObject.SetActive(false);
				text_good.gameObject.SetActive(false);
				text_killing.gameObject.SetActive(false);
				break;
			case 8:
				m_time = 3.0f;
				text_momma.gameObject.SetActive(true);
				text_momma.fadeIn(0.5f);
				text_you_can.gameObject.SetActive(false);
				text_so_here.gameObject.SetActive(false);
				text_just_do.gameObject.SetActive(false);
				text_good.gameObject.SetActive(false);
				text_killing.gameObject.SetActive(false);
				break;
			case 9:
				m_time = 1.0f;
				dictator.gameObject.SetActive(true);
				text_momma.fadeOut(2.0f);
				text_you_can.gameObject.SetActive(false);
				text_so_here.gameObject.SetActive(false);
				text_just_do.gameObject.SetActive(false);
				text_good.gameObject.SetActive(false);
				text_killing.gameObject.SetActive(false);
				break;
			case 10:
				m_time = 2.0f;
				text_momma.gameObject.SetActive(false);
				text_you_can.gameObject.SetActive(false);
				text_so_here.gameObject.SetActive(false);
				text_just_do.gameObject.SetActive(true);
				text_just_do.fadeIn(0.5f);
				text_good.gameObject.SetActive(false);
				text_killing.gameObject.SetActive(false);
				break;
			// The dictator is faded here, but stage 12 sets it active again.
			case 11:
				m_time = 4.0f;
				dictator.fadeOut(0.75f);
				break;
			case 12:
				m_time = 1.0f;
				dictator.gameObject.SetActive(true);
				text_momma.gameObject.SetActive(false);
				text_you_can.gameObject.SetActive(false);
				text_so_here.gameObject.SetActive(false);
				text_just_do.gameObject.SetActive(false);
				text_good.gameObject.SetActive(false);
				text_killing.gameObject.SetActive(false);
				break;
			case 13:
				m_time = 2.5f;
				text_momma.gameObject.SetActive(false);
				text_you_can.gameObject.SetActive(false);
				text_so_here.gameObject.SetActive(false);
				text_just_do.gameObject.SetActive(false);
				text_good.gameObject.SetActive(true);
				text_good.fadeIn(1.0f);
				text_killing.gameObject.SetActive(false);
				break;
			case 14:
				m_time = 1.8f;
				dictator.gameObject.SetActive(true);
				text_momma.gameObject.SetActive(false);
				text_you_can.gameObject.SetActive(false);
				text_so_here.gameObject.SetActive(false);
				text_just_do.gameObject.SetActive(false);
				text_good.fadeOut(1.5f);
				text_killing.gameObject.SetActive(false);
				break;
			// The menu track is handed to SoundTrack while the last text is on screen, before
			// stage 16 brings in the title background.
			case 15:
				m_time = 0.9f;
				dictator.gameObject.SetActive(true);
				text_momma.gameObject.SetActive(false);
				text_you_can.gameObject.SetActive(false);
				text_so_here.gameObject.SetActive(false);
				text_just_do.gameObject.SetActive(false);
				text_killing.gameObject.SetActive(true);
				SoundTrack.instance.enqueueMenu();
				break;
			case 16:
				m_time = 2.0f;
				title_background.gameObject.SetActive(true);
				title_background.fadeIn(1.0f);
				dictator.gameObject.SetActive(true);
				text_momma.gameObject.SetActive(false);
				text_you_can.gameObject.SetActive(false);
				text_so_here.gameObject.SetActive(false);
				text_just_do.gameObject.SetActive(false);
				break;
			// Stage 17 only starts fading the last text; stage 18 then shows the logo for 3
			// seconds.
			case 17:
				text_killing.fadeOut(2.0f);
				m_time = 3.0f;
				break;
			case 18:
				m_time = 3.0f;
				logo.SetActive(true);
				break;
			// No new m_time is set here, so if frames keep running before the scene changes,
			// m_stage goes past 19 and no case matches.
			case 19:
				startGame();
				break;
			}
		}
	}


	/// <summary>
	/// Replaces the current scene with the scene named "game".
	/// </summary>
	void startGame() {
		Application.LoadLevel("game");
	}
}
