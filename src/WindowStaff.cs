/*
 * Runs the sliding turn-message panel and the hint popup. Update watches
 * GameManager.instance.pause and only acts when it changes. When the game pauses it shows a "TURN
 * n" message, adding a countdown that ticks once per second through Invoke when autopause is off.
 * When the game resumes the panel is hidden. show and hide only set flags, and Update moves the
 * content between y 0 and y -110; once fully shown, the panel hides itself after at least 8 s.
 * ShowHint opens a hint, which may be pinned to a map field, and the next click closes it.
 */
using UnityEngine;
using System;

/// <summary>
/// Staff for playing windows sounds and displaying messages
/// </summary>
public class WindowStaff : MonoBehaviour {
	
	public UILabel label;
	public GameObject content;
	public UIButton pause_button;
	
	public UILabel button_label;

	//addition for ea
	public GameObject hint_panel;
	public UILabel hint_text;
	public UISprite hint_background;
	public UICheckbox hint_show;

	
	/// <summary>
	/// Last selected field
	/// </summary>
	private MapField m_last_selected_field = null;
	/// <summary>
	/// Time to hide this window
	/// </summary>
	private float m_time_to_hide = 0.0f;
	private bool m_hiding = false, m_showing = false;
	private bool m_lpause;
	private int m_timer;
	//addition for ea
	private bool mHintBtnDown;
	private static WindowStaff m_instance;
	
	#region instance
	/// <summary>
	/// Gets the instance.
	/// </summary>
	/// <value>The instance.</value>
	public static WindowStaff instance {
		// Throws until Start has stored the instance, so any access before Start fails.
		get {
			if ( m_instance == null ) {
				throw new System.ArgumentException( "WindowStaff has to be on Stage.", "original" );
			}
			return m_instance;
		}
	}
	#endregion

	// Use this for initialization
	void Start () {
		m_instance = this;

		//addition for ea
		hint_panel.SetActive( false );
		// A missing key reads as 0, so hints are on by default. A stored 1 turns them off.
		hint_show.isChecked = PlayerPrefs.GetInt( "hide_hints" ) == 1 ? false : true;
    }

	//addition for Gesture brush
	private MapField mAttach;

	// Update is called once per frame
	void Update () {
		
		//addition for ea
		if (hint_panel.activeInHierarchy) {
			// If the mouse was held when the hint opened, only a new press closes it, so releasing
			// that same click does not dismiss the hint.
			if (mHintBtnDown && Input.GetMouseButtonDown(0)
				|| !mHintBtnDown && Input.GetMouseButtonUp(0)) {
				hint_panel.SetActive( false );
			} else if (mAttach != null) {
				// While open, a pinned hint follows the field's screen position every frame, using
				// the field's x, height and y as world coordinates.
				Vector3 attachment = Camera.main.WorldToScreenPoint( new Vector3( mAttach.x, mAttach.height, mAttach.y ) );
				attachment.x -= 20 + Screen.width;
				attachment.y += 20;
				hint_panel.transform.localPosition = attachment;
			}
		}

		// m_lpause holds the last pause value seen, so this branch runs once for each change.
		if (m_lpause != GameManager.instance.pause) {

			if ( GameManager.instance.pause ) {

				// Skips a new message while one is still sliding in.
				if (!m_showing) {
					showMessage("TURN " + GameManager.turnID + (GameManager.instance.autopause ? "" : " - " + GameSetup.MULTIPLAYER_PAUSE + "s"));
					
					if (!GameManager.instance.autopause) {
                        // The countdown and the hide delay both equal the multiplayer pause
                        // length, so the panel leaves when the count reaches zero. CancelInvoke
                        // stops two tick chains from running at once.
                        m_timer = GameSetup.MULTIPLAYER_PAUSE;
						m_time_to_hide = GameSetup.MULTIPLAYER_PAUSE;
                        CancelInvoke( "timerTick" );
						Invoke("timerTick", 1f);			
					}	
				}

				button_label.text = "End turn";

			} else {
				m_time_to_hide = 0.0f;
				hide();
			}

			m_lpause = GameManager.instance.pause;
		}
		// The pause button, whose handler unpauses the game, is only offered in singleplayer while
		// paused.
		if (GameManager.instance.isSingleplayer() && GameManager.instance.pause) {
			pause_button.gameObject.SetActive(true);
		} else {
			pause_button.gameObject.SetActive(false);
		}
		
		// The delay only runs while positive; show and hide both reset it to zero.
		if ( m_time_to_hide > 0.0f ) {
			m_time_to_hide -= Time.deltaTime;
			
			if ( m_time_to_hide <= 0.0f ) {
				hide();
			}
		}
		
		if ( m_hiding ) {
			Vector3 lNew = content.transform.localPosition;
			// Moves a deltaTime fraction of the remaining distance each frame and snaps once a
			// step is under 0.01. Hiding eases five times slower than showing.
			lNew = Vector3.Lerp(lNew, new Vector3(-50, -110, 0), Time.deltaTime);
			
			if ( Mathf.Abs( (lNew - content.transform.localPosition).magnitude ) < 0.01f ) {
				content.transform.localPosition = new Vector3(-50, -110, 0);
				m_hiding = false;
			} else {
				content.transform.localPosition = lNew;
			}
		} else if ( m_showing ) {
			Vector3 lNew = content.transform.localPosition;
			lNew = Vector3.Lerp(lNew, new Vector3(-50, 0, 0), Time.deltaTime * 5.0f);
			
			if ( Mathf.Abs( (lNew - content.transform.localPosition).magnitude ) < 0.01f ) {
				content.transform.localPosition = new Vector3(-50, 0, 0);
				m_showing = false;
				
				// A longer delay already set, such as the multiplayer countdown, is kept rather
				// than shortened to 8 s.
				if ( m_time_to_hide < 8.0f ) {
					m_time_to_hide = 8.0f;
				}
			} else {
				content.transform.localPosition = lNew;
			}
		}
	}
	
	/// <summary>
	/// Toggles the pause
	/// </summary>
	private void pause_toggle() {
		if ( GameManager.instance.isSingleplayer() ) {
			GameManager.instance.pause = false;
		}
	}
	
	/// <summary>
	/// Timers the tick
	/// </summary>
	private void timerTick() {
		// Reschedules itself until the count reaches zero; a start of 30 shows 29 down to 0 over
		// 30 seconds.
		m_timer--;
		
		label.text = "TURN " + GameManager.turnID + " - " + m_timer + "s";
		
		if ( m_timer > 0 ) {
			Invoke( "timerTick", 1f );
		}
	}
	
	
	/// <summary>
	/// Shows the message.
	/// </summary>
	/// <param name="message">Message.</param>
	private void showMessage( string message ) {
		label.text = message;
		
		show();
	}
	
	/// <summary>
	/// Hide message panel.
	/// </summary>
	private void hide() {
		m_showing = false;
		m_time_to_hide = 0.0f;
		
		// A panel already at or below -110 needs no slide.
		if ( content.transform.localPosition.y > -110 ) {
			m_hiding = true;
		}
	}
	
	/// <summary>
	/// Show message panel.
	/// </summary>
	private void show() {	
		m_hiding = false;
		m_time_to_hide = 0.0f;
		m_showing = true;
	}

	//addition for ea
	public void ShowHint( string text, MapField attach=null ) {
		if (!hint_show.isChecked) {
			hint_panel.SetActive( false );
			return;
		}
		
		mHintBtnDown = Input.GetMouseButton( 0 );
		
		hint_panel.SetActive( true );
		hint_text.text = text;
		
		Vector2 size = hint_text.font.CalculatePrintedSize( text, true, UIFont.SymbolStyle.None );
		// The background adds 30 units of padding. The text is placed left of the panel origin by
		// its scaled width plus 15, so the hint grows leftward.
		hint_background.transform.localScale = new Vector3( size.x * hint_text.transform.localScale.x + 30, size.y * hint_text.transform.localScale.y + 30 , 0.0f );
		hint_text.transform.localPosition = new Vector3( -size.x * hint_text.transform.localScale.x - 15, 14, 0 );

		mAttach = attach;
		
		hint_panel.transform.localPosition = new Vector3( -112, 72, 0 );	
	}

	private void ToggleHints( bool is_checked ) {
		// Stored inverted relative to the checkbox: checked writes 0 and unchecked writes 1.
		PlayerPrefs.SetInt( "hide_hints", is_checked ? 0 : 1 );
	}
}
