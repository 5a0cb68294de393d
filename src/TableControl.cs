using System;
using System.IO;

using TNet;
using UnityEngine;

/// <summary>
/// Lobby table. A seat value of -1 means the seat is empty, -2 means a computer general, and any
/// value of 0 or more is a TNet player ID. Seat state is static so other scripts can read it.
/// </summary>
[RequireComponent(typeof(TNObject))]
public class TableControl : MonoBehaviour {

	/** Public stuff */
	public CountrySelector[] selectors;
	public UISprite flags, coat_of_arms_bg, coat_of_arms;
	public UILabel party_description, country_name, room_id, ready_label, game_info;
	public UIButton ready;

	public GameObject kickAlert;

	/** Static stuff */
	private static TNObject m_tno;
	private static bool m_game_started;
	private bool mJoinedChannel = false;
	private static int[] m_seats;
	private static string[] m_player_names;
	private static int m_local_player_seat = -1;
	private int mReadyPlayers;
	private static bool[] m_ready_clients;
	private static TableControl mInstance;
	
	/** Static methods */

	/// <summary>
	/// Reset the static game variables.
	/// </summary>
	public static void resetStuff()
	{
		// Has to be called before a new table is set up, because the static state would otherwise
		// outlive the scene.
		m_local_player_seat = -1;
		m_player_names = null;
		m_seats = null;
		m_ready_clients = null;
		m_game_started = false;
		mInstance = null;
	}

	///<summary> Gives your seat as a party (0-5) or -1 when you have no seat.</summary>
	///<return> The local player's 'seat'. </return>
	public static int getLocalPlayerSeat()
	{
		if (m_seats == null) return -1;
		// Before the game starts the cached seat is -1, so the seat is searched for live each
		// time.
		if (m_local_player_seat < 0)
		{
			for (int i = 0; i < GameSetup.MAX_PARTIES_COUNT; ++i)
				if (m_seats[i] == TNManager.playerID) return i;
		}
		return m_local_player_seat;
	}

	/// <summary>
	/// Gets the game player ID from the seat.
	/// </summary>
	/// <returns>TNet player ID.</returns>
	/// <param name="seat">Seat.</param>
	public static int getSeatedClient(int seat)
	{ return m_seats[seat]; }
	
	/// <summary>
	/// Gets the name of the player whos seated.
	/// </summary>
	/// <returns>A name without forbidden characters.</returns>
	/// <param name="seat">Seat.</param>
	public static string getPlayerName(int seat)
	{ return m_player_names == null || m_player_names[seat] == null ? "N.N." : m_player_names[seat]; }

	///<summary> Checks if a seat is occupied by a player. </summary>
	///<param name="i"> Seat to check. </param>
	public static bool isSeatOccupied(int i)
	{ return !(m_seats == null || m_seats[i] == -1); }

	/// <summary>
	/// Gets the 2 char flag.
	/// </summary>
	/// <returns>The player's flag.</returns>
	/// <param name="seat">Seat.</param>
	public static string getPlayerFlag(int seat)
	{ return TNManager.client == null || TNManager.client.GetPlayer(m_seats[seat]) == null ? "unknown" : TNManager.client.GetPlayer(m_seats[seat]).flag.ToLower(); }

	/// <summary>
	/// Check if a seat is AI controlled.
	/// </summary>
	/// <returns><c>true</c> if it's an AI seat; otherwise, <c>false</c>.</returns>
	/// <param name="seat"> Seat index.</param>
	public static bool isAI(int seat)
	{
		// Returns false for an out-of-range seat instead of throwing.
		return m_seats == null ? false : seat < 0 || seat >= GameSetup.MAX_PARTIES_COUNT ? false : m_seats[seat] == -2;
	}

	/// <summary>
	/// Gets the seated players count.
	/// </summary>
	/// <returns>How many seats are taken by players.</returns>
	public static int getSeatedPlayersCount()
	{
		int count = 0;
		// Throws if the seats have not been set up yet. Computer generals (-2) are not counted.
		for (byte i = 0; i < GameSetup.MAX_PARTIES_COUNT; ++i) if (m_seats[i] >= 0) ++count;
		return count;
	}

	/// <summary>
	/// Lookup a player by her TNPlayer.id.
	/// </summary>
	/// <returns>Seat index.</returns>
	/// <param name="player_id">Player ID.</param>
	public static int getPlayerSeat(int player_id)
	{
		for (byte i = 0; i < GameSetup.MAX_PARTIES_COUNT; ++i)
		{
			if (m_seats[i] == player_id) return i;
		}
		return -1;
	}

	/// <summary>
	/// Gets the instance.
	/// </summary>
	public static TableControl instance { get { return mInstance; } }

	/** Instance stuff */
	void Awake()
	{
		mInstance = this;
		m_tno = GetComponent(typeof(TNObject)) as TNObject;
		m_seats = new int[GameSetup.MAX_PARTIES_COUNT];
		// All seats start empty.
		for (int i = 0; i < GameSetup.MAX_PARTIES_COUNT; m_seats[i] = -1, ++i) ;
		m_ready_clients = new bool[GameSetup.MAX_PARTIES_COUNT];
		m_player_names = new string[GameSetup.MAX_PARTIES_COUNT];

		// UI
		party_description.text = string.Empty;
		country_name.text = string.Empty;
		ready.isEnabled = false;
		game_info.text = string.Empty;

		// Register
		TNManager.client.packetHandlers[(byte)Commands.Seats] = OnSeatsUpdate;
		TNManager.client.packetHandlers[(byte)Packet.RequestKick] = OnKick;
	}

	/// <summary>
	/// Update is called once per frame.
	/// </summary>
	void Update ()
	{
		// Local forced disconnect
		if (TNManager.isConnected)
		{
			// Having been in a channel but no longer being in one means a forced disconnect, so
			// the player is sent back to the lobby scene.
			if (mJoinedChannel && !TNManager.isInChannel)
			{
				TNManager.JoinChannel(0, null, GameSetup.VERSION_INT);
				BackToLobby.resetStuff();
				Application.LoadLevel("game");
			}
		}

		// If the game has not started yet
		if (m_game_started) return;

		// Make sure the seats are initialized
		if (m_seats == null) return;

		// Update titlebar
		if (GameManager.instance.isSingleplayer())
		{
			game_info.text = "Select your nation and press the [I'm ready] button.\n[ffff00]HINT: Singleplayer games are auto-\nmatically saved, anytime you can take a break and continue later.[-]\n";
		}
		else
		{
			game_info.text = "The game starts when the table is full or all seated players are ready to play.";
		}
		
		// Put the room id in the lower right corner
		room_id.text = string.Empty;
		if (!GameManager.instance.isSingleplayer()) room_id.text += "Room " + TNManager.channelID.ToString();
		room_id.text += " " + MapControl.instance.getCurrentMapInfo();

		bool table_full = true;
		bool all_parties_ready = true;
		int players = 0;
		mReadyPlayers = 0;

		for (int i = 0; i < GameSetup.MAX_PARTIES_COUNT; ++i)
		{
			// A party with no flag is not used on this map, so its button stays disabled.
			if (GameManager.getGameLogic().getPartyFlag(i) == null)
			{
				selectors[i].button.isEnabled = false;
				continue;
			}

			if (m_seats[i] >= 0) // Player_ID >= 0
			{
				selectors[i].setReserved(true);
				
				if (m_seats[i] == TNManager.playerID)
				{
					// There is flag icons in the corners, only show the flag of the local party.
					flags.gameObject.SetActive(true);
					flags.color = GameSetup.PARTY_COLORS[i];
					coat_of_arms.color = GameSetup.PARTY_COLORS[i];
					party_description.text = GameSetup.PARTY_DESCRIPTION[i];
					country_name.text = GameSetup.PARTY_NAMES[i];
					coat_of_arms_bg.gameObject.SetActive(true);
					coat_of_arms.gameObject.SetActive(true);

					// You cannot start the game alone unles its singleplayer
					if (GameManager.instance.isSingleplayer() || (getSeatedPlayersCount() > 1 && (!TNManager.player.wasKicked || TNManager.player.kickCountDown > 0)))
					{
						ready.isEnabled = true;
					}
					else
					{
						ready.isEnabled = false;
					}
				}

				if (!m_ready_clients[i])
				{
					all_parties_ready = false;
					selectors[i].button_label.text = "Select";
					
					if (m_seats[i] == TNManager.playerID) ready_label.text = "I'm ready!";

					TNet.Player thisPlayer = TNManager.GetPlayer(m_seats[i]);
					if (thisPlayer != null && thisPlayer.kickCountDown > 0)
					{
						thisPlayer.kickCountDown -= Time.deltaTime;
						selectors[i].background.gameObject.SetActive(true);
						// The bar grows from 0 to 110 as the 60 second countdown runs out. With 30
						// seconds left it is 55 wide.
						selectors[i].background.transform.localScale = new Vector3(110 - 110 * thisPlayer.kickCountDown / 60f, 65, 0f);
						selectors[i].background.color = thisPlayer == TNManager.player ? Color.black : Color.red;

						// Only the host sends the final kick, so it is sent once rather than by
						// every client. It keeps sending each frame while the countdown is at or
						// below zero.
						if (TNManager.isHosting && thisPlayer.kickCountDown <= 0)
						{
							var writer = TNManager.client.BeginSend(Packet.RequestKick);
							writer.Write(m_seats[i]);
							TNManager.client.EndSend();
						}
					}
				}
				else
				{
					selectors[i].button_label.text = "[00ff00]Ready!";
					if (m_seats[i] == TNManager.playerID) ready_label.text = "Not ready";
					++mReadyPlayers;
				}
				++players;
			}
			else // Nobody is seated here
			{
				selectors[i].button_label.text = "Select";
				selectors[i].setReserved(false);
				// Any empty seat means the table is not full, so the game starts either with a
				// full table or with everyone seated ready.
				table_full = false;
			}
		}

		// Online needs at least two ready players and at least two seated. Single player needs
		// just the local player.
		if ((mReadyPlayers >= 2 && players > 1) || (GameManager.instance.isSingleplayer()  && players > 0))
			if (table_full || all_parties_ready)
		{
			// See what seat is assigned to this client
			m_local_player_seat = -1;
			for (int i = 0; i < GameSetup.MAX_PARTIES_COUNT; ++i)
			{
				if (m_seats[i] == TNManager.playerID)
				{
					m_local_player_seat = i;
					break;
				}
			}
			
			// A client with no seat when the game starts goes back to the lobby.
			if (m_local_player_seat == -1)
			{
				// this player is not playing, return him to lobby
				TNManager.JoinChannel(0, null, GameSetup.VERSION_INT);
				BackToLobby.resetStuff();
				Application.LoadLevel("game");
			}
			else startGame();
			return;
		}

		// Show kick buttons
		if (mReadyPlayers >= 2 && getLocalPlayerSeat() >= 0 && m_ready_clients[getLocalPlayerSeat()])
		{
			for (int i = 0; i < GameSetup.MAX_PARTIES_COUNT; ++i)
			{
				if (!m_ready_clients[i] && m_seats[i] >= 0)
				{
					if (TNManager.GetPlayer(m_seats[i]) != null && TNManager.GetPlayer(m_seats[i]).kickCountDown <= 0)
					{
						selectors[i].button_label.text = "Kick!";
						selectors[i].button.isEnabled = true;
					}
					else
					{
						selectors[i].button_label.text = "Kicked!";
						selectors[i].button.isEnabled = false;
					}
				}
			}
		}
		else
		{
			for (int i = 0; i < GameSetup.MAX_PARTIES_COUNT; ++i)
			{
				if (TNManager.GetPlayer(m_seats[i]) != null && TNManager.GetPlayer(m_seats[i]).kickCountDown > 0)
				{
					selectors[i].button_label.text = "Kicked!";
					selectors[i].button.isEnabled = false;
				}
			}
		}
	}

	/// <summary>
	/// A shortcut for sending network updates. If it's a local game, just process the script. Otherwise we send a network update.
	/// </summary>
	private static void send(byte rfcID, params object[] objs)
	{
		// Single player runs the RFC locally; online it goes to every client.
		if (GameManager.instance.isSingleplayer()) m_tno.Execute(rfcID, objs);
		else m_tno.Send(rfcID, Target.All, objs);
	}

	/// <summary>
	/// Handles the OnNetworkPlayerLeave event.
	/// </summary>
	void OnNetworkPlayerLeave(TNet.Player p)
	{
		// Channel 0 is the lobby, where there is no table.
		if (TNManager.channelID == 0) return;

		// Player who left the game
		if (GameManager.isGameStarted() && ! GameManager.isGameOver())
		{
			int player_seat = getPlayerSeat(p.id);
			// A player who leaves a running game forfeits their country.
			GameManager.getGameLogic().capitulateCountry(player_seat);
			MapControl.instance.doUpdateBorders();
		}
		removePlayer(p);

		if (TNManager.isHosting && ! GameManager.instance.isSingleplayer())
		{
			if (! GameManager.isGameStarted())
				send(2, m_seats);

			if (Chat.instance != null)
			{
				string short_name = p.name;
				if (short_name.Length > 7)
					short_name = short_name.Substring(0, 5) + "...";
				
				// TNet's player list leaves out the local player, hence the +1.
				Chat.instance.sendSystemMessage("[ffff00]" + short_name + "[-] [ff0000]left[-] - players: [ffff00]" + (TNManager.players.size+1) + "[-] seated: [ffff00]" + getSeatedPlayersCount().ToString() + "[-]", false);
			}
		}
	}

	/// <summary>
	/// Handles the OnNetworkJoinChannel event.
	/// </summary>
	void OnNetworkJoinChannel(bool success, string error, int slot_time,  bool is_new)
	{
		if (success) mJoinedChannel = true;
	}

	/// <summary>
	/// Handles the OnNetworkPlayerJoin event.
	/// </summary>
	void OnNetworkPlayerJoin(TNet.Player p)
	{
		if (TNManager.channelID == 0) return;

		// Re-send seats
		if (TNManager.isHosting && Chat.instance != null)
		{
			// A new player gets the full table from the host.
			send(2, m_seats);
			send(1, m_ready_clients);

			string short_name = p.name;
			if (short_name.Length > 7)
				short_name = short_name.Substring(0, 5) + "...";

			Chat.instance.sendSystemMessage("[ffff00]" + short_name + "[-] [00ff00]joined[-] - players: [ffff00]" + (TNManager.players.size+1) + "[-] seated: [ffff00]" + getSeatedPlayersCount().ToString() + "[-]", false);
		}

		// Play sound
		SoundTrack.instance.playDoorbell();
	}

	/// <summary>
	/// Handles the seats update packet.
	/// </summary>
	void OnSeatsUpdate(Packet response, BinaryReader reader, System.Net.IPEndPoint source)
	{
		int channel = reader.ReadInt32();
		if (TNManager.channelID == channel)
		{
			int[] seats = new int[GameSetup.MAX_PARTIES_COUNT];
			for (int i = 0; i < GameSetup.MAX_PARTIES_COUNT; ++i)
			{
				seats[i] = reader.ReadInt32();
				// The packet interleaves an int seat and a bool ready flag for each party.
				m_ready_clients[i] = reader.ReadBoolean();
				if (seats[i] >= 0)
				{
					TNet.Player player = TNManager.GetPlayer(seats[i]);
					// Cancel kick/ban if the player is kicked out and has switched to ready mode before timeouts
					if (player != null && player.kickCountDown > 0 && m_ready_clients[i])
					{
						player.kickCountDown = 0;
						selectors[i].background.transform.localScale = new Vector3(110, 65, 0f);
						selectors[i].background.color = Color.black;
					}
				}
			}
			setSeats(seats);
		}
	}

	/// <summary>
	/// Handles the OnKick event.
	/// </summary>
	void OnKick(Packet response, BinaryReader reader, System.Net.IPEndPoint source)
	{
		string name = reader.ReadString();
		int id = reader.ReadInt32();
		TNet.Player player = TNManager.GetPlayer(id);
		// Only a seated player who is not ready can be put on the kick countdown.
		if (player != null && getPlayerSeat(id) >= 0 && !m_ready_clients[getPlayerSeat(id)])
		{
			player.kickCountDown = 60f;
			player.wasKicked = true;
			if (player == TNManager.player)
				kickAlert.SetActive(true);
			Chat.instance.showMessage(name + " kicked " + player.name);
		}
	}

	/// <summary>
	/// Takes a seat.
	/// </summary>
	/// <param name="seat">Seat.</param>
	public void takeSeat(int seat)
	{
		selectors[seat].background.transform.localScale = new Vector3(110,65,0f);
		selectors[seat].background.color = Color.black;

		if (GameManager.instance.isSingleplayer())
		{
			takeSeat(TNManager.playerID, seat);
		}
		else
		{
			var writer = TNManager.client.BeginSend(Packet.RequestTakeSeat);
			writer.Write(TNManager.channelID);
			writer.Write(seat);
			// false asks to sit down not ready; switchReady sends the same request with the
			// flipped flag.
			writer.Write(false);
			TNManager.client.EndSend();
		}
	}

	/// <summary>
	/// Takes a seat.
	/// </summary>
	/// <param name="id">Client player ID</param>
	/// <param name="seat">Seat.</param>
	void takeSeat(int id, int seat)
	{
		// Cannot take a seat that is held by a player or a general.
		if (m_seats[seat] != -1) return;

		// Check if the player is seated and unseat him.
		for (byte i = 0; i < GameSetup.MAX_PARTIES_COUNT; ++i)
		{
		  if (m_seats[i] == id)
		  {
			m_seats[i] = -1;
			m_player_names[i] = null;
		  }
		}

		// Seat the player.
		m_seats[seat] = id;
		m_player_names[seat] = TNManager.client.GetPlayer(id).name;
	}

	/// <summary>
	/// Reseives an update about the current table state from the host.
	/// </summary>
	/// <param name="seats">The current seating arangement.</param>
	[RFC(2)]
	void setSeats(int[] seats)
	{
		// Takes over the received array instead of copying it.
		m_seats = seats;
		// Make up a list of known player names
		for (int i = 0; i < m_seats.Length; ++i)
		{
			if (m_seats[i] >= 0)
			{
				// In single player the only human seat is the local one, so any other ID is
				// treated as an empty seat.
				if (GameManager.instance.isSingleplayer() && m_seats[i] != TNManager.playerID)
				{
					// At a single player game there must be no other human players sitting
					m_seats[i] = -1;
				}
				else
				{
					// We store the player names only for holding the seats after a player leaves.
					m_player_names[i] = TNManager.client.GetPlayer(m_seats[i]).name;
				}
			}
			else
			{
				m_player_names[i] = null;
			}
		}
	}

	/// <summary>
	/// If a player gets disconnected or leaves the room, we unseat him and unready.
	/// </summary>
	/// <param name="player">the removed player object.</param>
	void removePlayer(TNet.Player player)
	{
		for (int i = 0; i < GameSetup.MAX_PARTIES_COUNT; ++i)
		{
			if (m_seats[i] == player.id)
			{
				m_seats[i] = -1;
				m_ready_clients[i] = false;
			}
		}
	}

	/// <summary>
	/// Updates the 'ready' state.
	/// </summary>
	/// <param name="ready">Ready states.</param>
	[RFC(1)]
	void setReady(bool[] ready)
	{
		// Make sure the ready flag is set (server should call this method properly).
		m_ready_clients = ready;
	}

	/// <summary>
	/// Called when the local player changes the ready state.
	/// </summary>
	void switchReady()
	{
		int local_seat = getLocalPlayerSeat();
		if (local_seat < 0) return;
		
		if (GameManager.instance.isSingleplayer())
		{
			m_ready_clients[local_seat] = !m_ready_clients[local_seat];
		}
		else
		{
			var writer = TNManager.client.BeginSend(Packet.RequestTakeSeat);
			writer.Write(TNManager.channelID);
			writer.Write(local_seat);
			writer.Write(!m_ready_clients[local_seat]);
			TNManager.client.EndSend();
		}
	}


	/// <summary>
	/// Start the game state machine and let initializations run.
	/// </summary>
	public static void startGameState()
	{
		// Unlike startGame, this fills every empty seat, including parties the map does not use.
		if (GameManager.instance.isSingleplayer())
		for (int i = 0; i < GameSetup.MAX_PARTIES_COUNT; ++i)
		{
			if (m_seats[i] == -1)
			{
				// Pretend to be AI in single player games.
				m_seats[i] = -2;
				m_player_names[i] = GameSetup.GENERALS[i];
			}
		}
		
		GameManager.instance.stageOne();
		m_game_started = true;
	}

	/// <summary>
	/// Starts the game and closes the channel.
	/// </summary>
	private void startGame()
	{
		if (GameManager.instance.isSingleplayer())
		{
			for (int i = 0; i < GameSetup.MAX_PARTIES_COUNT; ++i)
			{
				// Only parties the map uses get a general.
				if (m_seats[i] == -1 && GameManager.getGameLogic().getPartyFlag(i) != null)
				{
					// Pretend to be AI in single player games.
					m_seats[i] = -2;
					m_player_names[i] = GameSetup.GENERALS[i];
				}
			}
		}

		SoundTrack.instance.playGong();

		if (!GameManager.instance.isSingleplayer())
		{
			// Closing the channel stops new players from joining once the game has started.
			TNManager.CloseChannel();

			// If we are the host then lock the channel on the server too
			if (TNManager.isHosting) TNManager.reportGameStarted(TNManager.playerID, m_seats, getSeatedPlayersCount());
		}

		GameManager.instance.stageOne();
		m_game_started = true;
	}

	/*** Selection buttons - proxy methods to SelectNation(int) */
	private void selectBluegaria() { SelectNation((int)Party.BLUEGARIA); }
	private void selectVioletnam() { SelectNation((int)Party.VIOLETNAM); }
	private void selectRedosia() { SelectNation((int)Party.REDOSIA); }
	private void selectGreenland() { SelectNation((int)Party.GREENLAND); }
	private void selectBrownei() { SelectNation((int)Party.BROWNEI); }
	private void selectTurquoistan() { SelectNation((int)Party.TURQUOISTAN); }

	/// <summary>
	/// Sets the party.
	/// </summary>
	/// <param name="nation">Clicked button 0-5.</param>
	private void SelectNation(int nation)
	{
		// Start kick
		if (!GameManager.instance.isSingleplayer() && !m_ready_clients[nation] && m_seats[nation] >= 0 && mReadyPlayers >= 2 && getLocalPlayerSeat() >= 0 && m_ready_clients[getLocalPlayerSeat()])
		{
			var writer = TNManager.client.BeginSend(Packet.RequestStartKick);
			writer.Write(m_seats[nation]);
			TNManager.client.EndSend();
		}
		else
		// Sit in this seat
		{
			takeSeat(nation);
		}
	}
}
