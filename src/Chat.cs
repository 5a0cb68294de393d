/*
 * Shows a scrolling list of chat rows and sends and receives chat through one networked call.
 * Sending picks a target from the text's prefix: a private message to one seated nation, a help
 * text shown only locally, a message under the system name, or a broadcast. Each message that goes
 * out is delivered through receive, which inserts a ChatEntry at the top, trims the list and
 * redraws it in the small or large layout. ChatEntry takes its prefab templates from the Chat
 * instance, so that instance must have started first. Whether the local player may post is decided
 * once after each enable or successful channel join.
 */
using UnityEngine;
using System.Collections.Generic;
using TNet;

/// <summary>
/// Owns one instantiated chat row under the chat object, and shows, hides, positions and destroys
/// it.
/// </summary>
internal class ChatEntry
{
	private GameObject m_entry;

	public ChatEntry(GameObject parent, int sender, string name, string text) {
		int room_id;
		// Text starting with room: that carries a room number becomes a join row holding that
		// number. Any other text, including room: text that fails to parse, becomes a plain
		// message row.
		if (!text.StartsWith("room:") || !tryParseRoomId(text, out room_id)) {
			m_entry = ((ChatEntryObj)UnityEngine.Object.Instantiate(Chat._getChatEntryObj())).gameObject;
			m_entry.transform.parent = parent.transform;
			m_entry.transform.localScale = new Vector3(1f, 1f, 1f);
			
			ChatEntryObj co = m_entry.GetComponent<ChatEntryObj>();
			
			UISlicedSprite bg = co.background;
			// If the template lacks a background or label, the row still exists, just without
			// colour or text.
			if (bg == null) {
				return;
			}
			
			// Sender is a seat index; -1 or any out-of-range seat gets a black background.
			bg.color = ((sender < 0 || sender >= GameSetup.PARTY_COLORS.Length) ? Color.black : GameSetup.PARTY_COLORS[sender]);
			bg.depth = 110;
			
			UILabel lbl = co.label;
			if (lbl == null) {
				return;
			}
			
			lbl.text = name + ": " + text;
			lbl.depth = 120;
		} else {
			m_entry = ((ChatEntryJoinObj)UnityEngine.Object.Instantiate(Chat._getChatEntryJoinObj())).gameObject;
			m_entry.transform.parent = parent.transform;
			m_entry.transform.localScale = new Vector3(1f, 1f, 1f);
			
			ChatEntryJoinObj co = m_entry.GetComponent<ChatEntryJoinObj>();
			co.background.depth = 110;
			co.label.depth = 120;
			co.room_id = room_id;
		}
	}

	/// <summary>
	/// Reads only the part before the first '|' and parses its second ':' field, so "room:12|Join"
	/// gives 12. An empty or non-numeric field returns false.
	/// </summary>
	private static bool tryParseRoomId(string text, out int room_id) {
		string[] p = text.Split(new char[]{'|'})[0].Split(new char[]{':'});
		room_id = 0;
		return p.Length > 1 && int.TryParse(p[1], out room_id);
	}

	public void setPosition(float x, float y) {
		m_entry.transform.localPosition = new Vector3(x, y, 0f);
	}

	public void destroy() {
		UnityEngine.Object.Destroy(m_entry);
	}

	public void show() {
		m_entry.gameObject.SetActive(true);
	}

	public void hide() {
		m_entry.gameObject.SetActive(false);
	}
}

public class Chat : MonoBehaviour
{
	/// <summary>
	/// Id of the single call that carries all chat traffic; receive is bound to it.
	/// </summary>
	private const byte ChatRequest = 1;

	public ChatEntryObj chat_entry;
	public ChatEntryJoinObj chat_entry_join;
	public UIInput input;
	public GameObject background;
	private TNObject m_tno;
	private System.Collections.Generic.List<ChatEntry> m_entries;
	private bool m_large;
	private bool m_allow_post = true;
	private bool m_init = false;
	private static Chat m_instance;

	public static ChatEntryObj _getChatEntryObj() {
		return instance.chat_entry;
	}

	public static ChatEntryJoinObj _getChatEntryJoinObj() {
		return instance.chat_entry_join;
	}
	
	public static Chat instance 
	{
		get {
			return m_instance;
		}
	}
	
	void Start() {
		// The first Chat to start stays the shared instance.
		if (m_instance == null) {
			m_instance = this;
		}
		m_tno = (TNObject)GetComponent(typeof(TNObject));
		m_entries = new System.Collections.Generic.List<ChatEntry>();
		background.SetActive(false);
	}

	/// <summary>
	/// The body runs once per enable. OnDisable and a successful join clear m_init, so the posting
	/// rules are worked out again.
	/// </summary>
	void Update() {
		if (m_init) {
			return;
		}
		m_init = true;
		if (TNManager.player.isGuest()) {
			// A guest with no channel, or a channel id of 0 or less, cannot post. The guard keeps
			// the notice from being rewritten.
			if (!TNManager.isInChannel || TNManager.channelID <= 0) {
				if (m_allow_post) {
					m_allow_post = false;
					input.enabled = false;
					input.text = "Guests can chat only in multiplayer rooms, please register";
				}
				return;
			}
		}
		input.text = string.Empty;
		if (!TNManager.isInChannel || TNManager.channelID <= 0) {
			input.defaultText = "Lobby Chat: Type here to chat [ENTER] - Hover to see more messages";
		} else {
			input.defaultText = "Room Chat: Type \"help:\" for additional commands";
		}
		m_allow_post = true;
		input.enabled = true;
	}

	void OnDisable() {
		m_init = false;
	}

	// A join changes who may post and which chat this is: decided again, as when shown again.
	void OnNetworkJoinChannel(bool success, string error, int slot_time, bool is_new) {
		if (success) {
			m_init = false;
		}
	}

	public void showLarge() {
		m_large = true;
		background.SetActive(true);
		for (int i = 0; i < m_entries.Count; i++) {
			// Rows fit at 21 pixels each, minus 4: a 1080-pixel screen gives 47 rows. Row 0 is the
			// newest and sits at y = 50.
			if (i < Screen.height / 21 - 4) {
				m_entries[i].show();
				m_entries[i].setPosition(10f, 50f + 21 * i);
			} else {
				m_entries[i].hide();
			}
		}
	}

	public void showSmall() {
		m_large = false;
		background.SetActive(false);
		for (int i = 0; i < m_entries.Count; i++) {
			// The small layout shows only the three newest rows.
			if (i < 3) {
				m_entries[i].show();
				m_entries[i].setPosition(10f, 50f + 21 * i);
			} else {
				m_entries[i].hide();
			}
		}
	}

	private void send(string text) {
		if (!m_allow_post) {
			return;
		}
		string name = TNManager.player.short_name;
		// Names over 7 characters become 5 plus "...", so a 9-letter name ends up 8 long.
		if (name.Length > 7) {
			name = name.Substring(0, 5) + "...";
		}
		// Execute runs the handler on this client only, so only the asker sees the help.
		if (!GameManager.instance.isSingleplayer() && (text.StartsWith ("help:") || text.StartsWith ("Help:"))) {
			m_tno.Execute(ChatRequest, TableControl.getLocalPlayerSeat(), string.Empty,
			              "[ffff00]Private messages (experimental feature):"
			);
			m_tno.Execute(ChatRequest, TableControl.getLocalPlayerSeat(), string.Empty,
			              "[ffff00]Type [first letter of nation name]:[message text]"
			);
			m_tno.Execute(ChatRequest, TableControl.getLocalPlayerSeat(), string.Empty,
			              "[ffff00]E.g. \"v:let's make a truce\" will send a message to Violetnam."
			);
		} else if (!GameManager.instance.isSingleplayer() && (text.StartsWith ("b:") || text.StartsWith ("B:"))) {
			// Letters b to t address seats 0 to 5. The text, prefix included, goes only to that
			// seat's client, and a local Execute shows the sender a copy. If the seat is not an
			// active human, nothing is sent, yet the input is still cleared.
			if (GameManager.getGameLogic().isActiveHumanPlayer(0)) {
				m_tno.Send(ChatRequest, TNManager.GetPlayer(TableControl.getSeatedClient(0)), TableControl.getLocalPlayerSeat(), name, text);
				m_tno.Execute(ChatRequest, TableControl.getLocalPlayerSeat(), name, text);
			}
		} else if (!GameManager.instance.isSingleplayer() && (text.StartsWith ("v:") || text.StartsWith ("V:"))) {
			if (GameManager.getGameLogic().isActiveHumanPlayer(1)) {
				m_tno.Send(ChatRequest, TNManager.GetPlayer(TableControl.getSeatedClient(1)), TableControl.getLocalPlayerSeat(), name, text);
				m_tno.Execute(ChatRequest, TableControl.getLocalPlayerSeat(), name, text);
			}
		} else if (!GameManager.instance.isSingleplayer() && (text.StartsWith ("r:") || text.StartsWith ("R:"))) {
			if (GameManager.getGameLogic().isActiveHumanPlayer(2)) {
				m_tno.Send(ChatRequest, TNManager.GetPlayer(TableControl.getSeatedClient(2)), TableControl.getLocalPlayerSeat(), name, text);
				m_tno.Execute(ChatRequest, TableControl.getLocalPlayerSeat(), name, text);
			}
		} else if (!GameManager.instance.isSingleplayer() && (text.StartsWith ("g:") || text.StartsWith ("G:"))) {
			if (GameManager.getGameLogic().isActiveHumanPlayer(3)) {
				m_tno.Send(ChatRequest, TNManager.GetPlayer(TableControl.getSeatedClient(3)), TableControl.getLocalPlayerSeat(), name, text);
				m_tno.Execute(ChatRequest, TableControl.getLocalPlayerSeat(), name, text);
			}
		} else if (!GameManager.instance.isSingleplayer() && (text.StartsWith ("a:") || text.StartsWith ("A:"))) {
			if (GameManager.getGameLogic().isActiveHumanPlayer(4)) {
				m_tno.Send(ChatRequest, TNManager.GetPlayer(TableControl.getSeatedClient(4)), TableControl.getLocalPlayerSeat(), name, text);
				m_tno.Execute(ChatRequest, TableControl.getLocalPlayerSeat(), name, text);
			}
		} else if (!GameManager.instance.isSingleplayer() && (text.StartsWith ("t:") || text.StartsWith ("T:"))) {
			if (GameManager.getGameLogic().isActiveHumanPlayer(5)) {
				m_tno.Send(ChatRequest, TNManager.GetPlayer(TableControl.getSeatedClient(5)), TableControl.getLocalPlayerSeat(), name, text);
				m_tno.Execute(ChatRequest, TableControl.getLocalPlayerSeat(), name, text);
			}
		} else if (text.StartsWith("skynet:") || text.StartsWith("Skynet:")) {
			// Drops the 7-character prefix and sends with sender -1 under the system name, so the
			// row is black and receive plays the message sound.
			text = text.Remove(0, 7);
			m_tno.Send(ChatRequest, Target.AllPlayers, 
			           -1, 
			           "[ffff00]Skynet", 
			           text
			);
		} else {
			// Goes to everyone including this client; in singleplayer, sender -1 gives a black
			// row.
			m_tno.Send(ChatRequest, Target.All, 
			           (GameManager.instance.isSingleplayer() ? -1 : TableControl.getLocalPlayerSeat()), 
			           name, 
			           text
			);
		}
		input.text = string.Empty;
	}

	public void sendSystemMessage(string text, bool to_lobby = false) {
		// Only the host, or a client in channel 0, may post system messages.
		if (!TNManager.isHosting && TNManager.channelID != 0) {
			return;
		}

		// to_lobby uses a saved call so players who join later still receive it; otherwise only
		// the other clients get it.
		m_tno.Send(ChatRequest, 
		           to_lobby ? Target.AllSaved : Target.Others, 
		           -1, 
		           "[ffff00]Skynet[-]", 
		           text
		);
	}

	public void showMessage(string text) {
		// Adds a system row on this client only, with no network traffic.
		m_tno.Execute(ChatRequest, -1, "[ffff00]Skynet[-]", text);
	}

	[RFC(ChatRequest)]
	void receive(int sender, string name, string text) {
		// Arrives as "room:<id>|<text>". The text after the first '|' becomes a plain row. Once a
		// game has started, the whole text is added as well, which ChatEntry can turn into a join
		// row above it.
		if (text.StartsWith("room:")) {
			string[] p = text.Split(new char[]{'|'});
			if (p.Length < 2) {
				return;
			}
			m_entries.Insert(0, new ChatEntry(gameObject, sender, name, p[1]));
			// add to game chat as well
			if (GameManager.isGameStarted()) {
				m_entries.Insert(0, new ChatEntry(gameObject, sender, name, text));
			}
		} else {
			m_entries.Insert(0, new ChatEntry(gameObject, sender, name, text));
		}
		// Entries beyond what the large chat shows are never shown again.
		while (m_entries.Count > Screen.height / 21 - 4) {
			// Removing from the end drops the oldest rows and destroys their objects.
			m_entries[m_entries.Count - 1].destroy();
			m_entries.RemoveAt(m_entries.Count - 1);
		}
		// The match leaves out the closing colour tag, so both system name forms play the sound.
		if (name.StartsWith("[ffff00]Skynet")) {
			SoundTrack.instance.playMessage();
		}
		// Redraws in the current layout so new and shifted rows are placed at once.
		if (m_large) {
			showLarge();
		} else {
			showSmall();
		}
	}
}
