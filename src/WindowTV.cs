/*
 * Queues news items and plays them on a TV one at a time. showNews with parameters appends an
 * item. Update takes the oldest item whenever none is current and starts the makeShow coroutine,
 * which steps through TV, small screen, text, big screen and back, with delays scaled to the text
 * length. The m_hiding flag selects the scale animation: the TV grows from 0.05 to its original
 * scale, or shrinks to zero and then has its parts switched off. m_current_news is cleared only at
 * the end of the coroutine, which keeps the next item waiting until then.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Holds one queued item. The atlas supplies all three illustration sprites, other_party indexes
/// PARTY_COLORS, and mood chooses the host sprite.
/// </summary>
class News {
	public string text;
	public int mood;
	public string illustration_0;
	public string illustration_1;
	public string illustration_2;
	public UIAtlas atlas;
	public bool show_small;
	public bool show_big;
	public int other_party;
	public int priority; // only equal or higher priority news can beat current news
	
	public News( string text, int mood, string illustration_0, string illustration_1, string illustration_2, UIAtlas atlas, bool show_small, bool show_big, int other_party, int priority ) {
		this.text = text;
		this.mood = mood;
		this.illustration_0 = illustration_0;
		this.illustration_1 = illustration_1;
		this.illustration_2 = illustration_2;
		this.atlas = atlas;
		this.show_small = show_small;
		this.show_big = show_big;
		this.other_party = other_party;
		this.priority = priority;
	}
}

/// <summary>
/// TV for showing news.
/// </summary>
public class WindowTV : MonoBehaviour {
	
	public GameObject tv_screen;
	public GameObject screens;
	public GameObject frame;
	public GameObject text_layer;
	public GameObject background;
	
	public UISprite host;
	
	public GameObject small_screen;
	public UISprite small_layer_0;
	public UISprite small_layer_1;
	public UISprite small_layer_2;
	
	public GameObject big_screen;
	public UISprite big_layer_0;
	public UISprite big_layer_1;
	public UISprite big_layer_2;
	
	public GameObject bar;
	public ScrollingText text;
	
	private static WindowTV m_instance;
	private List<News> m_news;
	private News m_current_news;
	
	private Vector3 m_orig_scale;
	private bool m_hiding = false;
	
	#region instance
	/// <summary>
	/// Gets the instance.
	/// </summary>
	/// <value>The instance.</value>
	public static WindowTV instance {
		get {
			return m_instance;
		}
	}
	#endregion
	
	// Use this for initialization
	void Start () {
		// The first instance to start keeps the slot. Before any Start the getter returns null.
		if ( m_instance == null ) {
			m_instance = this;
		}
		
		m_news = new List<News>();
		
		// Saves the scale set in the editor as the target of the grow animation.
		m_orig_scale = transform.localScale;
		
		hideNow();
	}
	
	// Update is called once per frame
	void Update () {
		// can we fetch a news?
		if ( m_current_news == null && m_news.Count > 0 ) {
			// make the news for showing
			m_current_news = m_news[0];
			// Items are played in arrival order; a non-null current item blocks any further fetch.
			m_news.RemoveAt( 0 );

			StartCoroutine( makeShow() );
		}
		
		if ( !m_hiding ) {
			// The exact Equals check only stops the animation because of the 0.05 snap below.
			if ( !transform.localScale.Equals( m_orig_scale ) ) {
				transform.localScale = Vector3.Lerp( transform.localScale, m_orig_scale, Time.deltaTime * 10.0f );
				
				if ( Vector3.Distance(transform.localScale, m_orig_scale) < 0.05f ) {
					transform.localScale = m_orig_scale;
				}
			}
		}
		
		if ( m_hiding ) {
			if ( !transform.localScale.Equals( Vector3.zero ) ) {
				transform.localScale = Vector3.Lerp( transform.localScale, Vector3.zero, Time.deltaTime * 20.0f );
				
				if ( Vector3.Distance(transform.localScale, Vector3.zero) < 0.05f ) {
					transform.localScale = Vector3.zero;
				}
			} else {
				// Once the scale reaches zero, hideNow runs every frame until showTV clears
				// m_hiding.
				hideNow();
			}
		}
	}
	
	/// <summary>
	/// Shows the news.
	/// </summary>
	private IEnumerator makeShow() {
		showTV();
		if (m_current_news.show_small) {
			showSmallScreen();
		}
		
		showNews();
		// The show takes text.Length × 0.25 s in total, split 30/50/20 across three stages; a
		// 40-character text waits 3 s, 5 s, then 2 s, plus a 0.5 s tail.
		yield return new WaitForSeconds( m_current_news.text.Length * 0.25f * 0.3f );
		if (m_current_news.show_big) {
			showBigScreen();
		}
		
		yield return new WaitForSeconds( m_current_news.text.Length * 0.25f * 0.5f );
		if (m_current_news.show_small) {
			showSmallScreen();
		} else {
			hideScreens();
		}
		
		yield return new WaitForSeconds( m_current_news.text.Length * 0.25f * 0.2f );
		hideTV();

		yield return new WaitForSeconds( 0.50f );
		
		// Clearing the current item is what lets Update take the next one.
		m_current_news = null;
	}
	
	/// <summary>
	/// Show news by parameters.
	/// </summary>
	/// <param name="text">Text.</param>
	/// <param name="mood">Mood.</param>
	/// <param name="illustration_0">Illustration_0.</param>
	/// <param name="illustration_1">Illustration_1.</param>
	/// <param name="illustration_2">Illustration_2.</param>
	/// <param name="atlas">Atlas.</param>
	/// <param name="show_small">If set to <c>true</c> show small.</param>
	/// <param name="show_big">If set to <c>true</c> show big.</param>
	/// <param name="other_party">Other party.</param>
	/// <param name="priority">Priority.</param>
	public void showNews( string text, int mood, string illustration_0, string illustration_1, string illustration_2, UIAtlas atlas, bool show_small, bool show_big, int other_party, int priority ) {
		m_news.Add( new News( text, mood, illustration_0, illustration_1, illustration_2, atlas, show_small, show_big, other_party, priority ) );
	}

	/// <summary>
	/// Show TV-stuff
	/// </summary>
	private void showTV() {
		if ( m_current_news == null ) {
			return;
		}
		
		gameObject.SetActive( true );
		
		// Only moods 0 to 2 are handled; any other value keeps the previous host sprite.
		switch ( m_current_news.mood ) {
		case 0: // bad
			host.spriteName = "img_tv_host_sad";
			break;
		case 1: // neutral
			host.spriteName = "img_tv_host_neutral";
			break;
		case 2: // good
			host.spriteName = "img_tv_host_happy";
			break;
		}
		
		small_screen.SetActive( false );
		big_screen.SetActive( false );
		
		bar.SetActive( false );
		text.gameObject.SetActive( false );
				
		tv_screen.SetActive( true );
		screens.SetActive( true );
		frame.SetActive( true );
		text_layer.SetActive( false );
		
		m_hiding = false;
		
		// Starts almost invisible so that Update, with m_hiding now false, grows it to the saved
		// scale.
		transform.localScale = new Vector3( 0.05f, 0.05f, 0.05f );
	}
	
	/// <summary>
	/// Hide TV-stuff
	/// </summary>
	private void hideTV() {
		m_hiding = true;
	}
	
	/// <summary>
	/// Hide on start
	/// </summary>
	private void hideNow() {
		// Only the child parts are switched off; showTV reactivates the object itself.
		tv_screen.SetActive( false );
		screens.SetActive( false );
		frame.SetActive( false );
		text_layer.SetActive( false );
	}
	
	/// <summary>
	/// Show news content
	/// </summary>
	private void showNews() {
		if ( m_current_news == null ) {
			return;
		}
		
		text.setText( m_current_news.text );
		
		bar.SetActive( true );
		text_layer.SetActive( true );
		text.gameObject.SetActive( true );
	}
	
	/// <summary>
	/// Hide news content
	/// </summary>
	private void hideNews() {
		bar.SetActive( false );
		text.gameObject.SetActive( false );
	}
	
	/// <summary>
	/// Show small screen
	/// </summary>
	private void showSmallScreen() {
		if ( m_current_news == null ) {
			return;
		}
		
		small_layer_0.atlas = m_current_news.atlas;
		small_layer_0.spriteName = m_current_news.illustration_0;
		
		small_layer_1.atlas = m_current_news.atlas;
		small_layer_1.spriteName = m_current_news.illustration_1;
		
		small_layer_2.atlas = m_current_news.atlas;
		small_layer_2.spriteName = m_current_news.illustration_2;
		
		if ( m_current_news.illustration_1 != null && m_current_news.illustration_2 != null ) {
			// Layer 1 is tinted with the other party's color only when both illustration 1 and
			// illustration 2 are set; otherwise it stays white.
			small_layer_1.color = GameSetup.PARTY_COLORS[m_current_news.other_party];
		} else {
			small_layer_1.color = Color.white;
		}
		
		small_screen.SetActive( true );
		// The small and big screens are never shown together.
		big_screen.SetActive( false );
	}
	
	/// <summary>
	/// Show big screen
	/// </summary>
	private void showBigScreen() {
		if ( m_current_news == null ) {
			return;
		}
		
		big_layer_0.atlas = m_current_news.atlas;
		big_layer_0.spriteName = m_current_news.illustration_0;
		
		big_layer_1.atlas = m_current_news.atlas;
		big_layer_1.spriteName = m_current_news.illustration_1;
		
		big_layer_2.atlas = m_current_news.atlas;
		big_layer_2.spriteName = m_current_news.illustration_2;
		
		if ( m_current_news.illustration_1 != null && m_current_news.illustration_2 != null ) {
			big_layer_1.color = GameSetup.PARTY_COLORS[m_current_news.other_party];
		} else {
			big_layer_1.color = Color.white;
		}
		
		big_screen.SetActive( true );
		small_screen.SetActive( false );
	}
	
	/// <summary>
	/// Hide both screens
	/// </summary>
	private void hideScreens() {
		big_screen.SetActive( false );
		small_screen.SetActive( false );
	}
}
