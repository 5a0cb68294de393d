using UnityEngine;
using TNet;

public class Credits : MonoBehaviour {

	public FitToScreen screen;
	public UISprite sign;
	/// <summary>
	/// The first sign starts after one second.
	/// </summary>
	private float m_time = 1f;
	private int m_stage = -1;

	void Start() {
		m_time = 1f;
		// Hidden until the first fade-in.
		screen.gameObject.SetActive(false);
	}
	
	void Update() {
		m_time -= Time.deltaTime;
		if (m_time <= 0f) {
			m_stage++;
			// Even stages fade a sign in and hold it for 4 seconds. Odd stages fade it out over 2
			// seconds. After stage 7, no case matches, m_time is never reset, and later frames do
			// nothing.
			switch (m_stage) {
			case 0:
				m_time = 4f;	// wait in case the system cannot update in time
				screen.gameObject.SetActive(true);
				screen.fadeIn(2f);	
				sign.spriteName = "credits_game_by";
				break;
			case 1:
				m_time = 2f;
				screen.fadeOut(2f);
				break;
			case 2:
				m_time = 4f;	// wait in case the system cannot update in time
				screen.gameObject.SetActive(true);
				screen.fadeIn(2f);	
				sign.spriteName = "credits_artworks";
				break;
			case 3:
				m_time = 2f;
				screen.fadeOut(2f);
				break;
			case 4:
				m_time = 4f;	// wait in case the system cannot update in time
				screen.gameObject.SetActive(true);
				screen.fadeIn(2f);	
				sign.spriteName = "credits_music";
				break;
			case 5:
				m_time = 2f;
				screen.fadeOut(2f);
				break;
			case 6:
				m_time = 4f;	// wait in case the system cannot update in time
				screen.gameObject.SetActive(true);
				screen.fadeIn(2f);	
				sign.spriteName = "credits_producer";
				break;
			case 7:
				m_time = 2f;
				screen.fadeOut(2f);
				break;
			}
		}
	}
}
