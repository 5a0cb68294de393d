/*
 * Runs a turn-based war match in Unity. It sets up the match once the map has loaded, turns mouse
 * input into army moves, air attacks, tower placement and factory repair, and drives the turn
 * clock. Each game action goes out through send as a TNet RFC and is applied by the matching
 * [TNet.RFC] handler on every peer; in single-player it is executed locally. This keeps state
 * changes in the same order everywhere. Most counters live in static arrays indexed by seat, and
 * instance properties read and write the local player's slot and refresh its labels. Turns
 * alternate between a paused planning phase, opened by doEndTurn, and a running phase, driven by
 * repeated updateTicks calls until the tick count reaches zero.
 */
using UnityEngine;
using System.Threading;
using System.Globalization;
using System;
using System.IO;
using System.Collections.Generic;

[RequireComponent(typeof(TNObject))]
public class GameManager : MonoBehaviour
{
	/// <summary>
	/// Message IDs shared by send calls and the [TNet.RFC] attributes below. Each value must be
	/// unique and identical on every peer, because handlers are matched by this number.
	/// </summary>
	private const byte RFC_END_TURN = 1;
	private const byte RFC_GIVE_SPEECH = 2;
	private const byte RFC_DO_PACT_REQUEST = 5;
	private const byte RFC_DO_NEW_PACT = 6;
	private const byte RFC_INTERNAL_ERROR = 7;
	private const byte RFC_RESUME_GAME = 8;
	private const byte RFC_SET_START_PATH = 9;
	private const byte RFC_UPDATE_TICKS = 10;
	private const byte RFC_DO_NUKE = 11;
	private const byte RFC_DO_PLACE_TOWER = 12;
	private const byte RFC_DO_BOMB = 13;
	private const byte RFC_DO_FIX_FACTORY = 14;

	public MovementPanel movement_panel;
	public PactRequestPanel pact_request_panel;
	public GameObject capitulation_confirm;
	public UILabel capitulation_button_label;
	
	public UIPanel seating;
	
	public UISprite screen_winning_flags;
	public UILabel screen_winning_header;
	
	public UISprite screen_losing_flags_conqueror;
	public UISprite screen_losing_flags_conquered;
	public UILabel screen_losing_header;

	public WarCry war_cry;

	public UIButton speech_button;
	public UIButton treaty_button;
	public UIButton nuke_button;
	public UIButton bomb_button;
	public UIButton tower_button;
	public UIButton fix_button;
	public UILabel label_speech;
	public UILabel label_treaty;
	public UILabel label_nuke;
	public UILabel label_bomb;
	public UILabel label_tower;
	public UILabel label_fix;

	public UILabel label_opponents_bombs;
	public UILabel label_opponents_nuke;

	public UISprite selected_nuke;
	public UISprite selected_bomb;
	public UISprite selected_tower;
	public UISprite selected_fix;

	public PactInfo pact_info;

	public PathSpot no_way;
	public PathSpot spot;
	public PathSpot nuke;
	public PathSpot bomb;
	public PathSpot tower;
	public GameObject ship;

	public Army army;

	/// <summary>
	/// Time of the previous tick as used by getTickTime. The value -1 means no tick has been timed
	/// yet, so the next call returns the nominal interval.
	/// </summary>
	private float m_last_tick_time = -1f;

	public Transform static_objects;
	public Transform dynamic_objects;
	
	/// <summary>
	/// The TNObject on this GameObject, fetched in Start. Every send and direct pact request goes
	/// through it.
	/// </summary>
	private static TNObject m_tno;
	
	/// <summary>
	/// Set by deserializeGameState so that startGame keeps the restored stocks instead of handing
	/// out the starting amounts.
	/// </summary>
	private bool m_saved_state = false;
	private bool m_paused = false;

	/// <summary>
	/// Smoothed estimate of how late ticks arrive. getTickTime updates it and subtracts it from the
	/// next interval.
	/// </summary>
	private float m_current_delay = 0f;

	private bool m_shortest_path = false;

	/// <summary>
	/// Only takes effect in single-player, because the autopause getter reports false in
	/// multiplayer.
	/// </summary>
	private bool m_autopause = false;

	/// <summary>
	/// Static fields keep their values across scene loads, so this returns the match state to its
	/// defaults. The seat-indexed arrays become null and must be reallocated by Start before any
	/// counter property, getter or handler uses them.
	/// </summary>
	public static void resetStuff()
	{
		m_game_started = false;
		m_game_over = false;

		m_ticks = 0;
		m_player_seat = -1;
		m_turn_id = 0;

		m_instance = null;

		m_tool = GameManager.Tools.Movement;
		
		m__speeches_left = null;
		m__flag_moves_left = null;
		m__pact_requests_left = null;
		m__towers_left = null;
		m__bombs_left = null;
		m__nukes_left = null;
		m__fixes_left = null;
		
		m_orders_left = null;

	}

	private static bool mEasy;
	public static bool easy
	{
		get { return mEasy; }
		set { mEasy = value; }
	}

	/// <summary>
	/// True while the local player still has flag moves. move75 reads it to decide whether the flag
	/// may travel with the army.
	/// </summary>
	public bool movableFlag
	{
		get
		{
			return GetFlagMoves() > 0;
		}
	}

	/// <summary>
	/// True during the planning phase between turns, when items can be used and orders given. False
	/// while the turn's ticks run.
	/// </summary>
	public bool pause
	{
		get
		{
			return m_paused;
		}
		set
		{
			bool was_paused = m_paused;
			m_paused = value;
			// Only the paused-to-running transition restarts the clock. Setting true, as doEndTurn
			// does, just stores the flag.
			if (was_paused == true && m_paused == false)
			{
				// Unused orders are discarded once the turn starts running, except in a
				// single-player game that is already over.
				if (!isSingleplayer() || !isGameOver())
				{
					for (int i = 0; i < GameSetup.MAX_PARTIES_COUNT; ++i)
					{
						m_orders_left[i] = 0;
					}
				}
				// Each running phase lasts CALLUP_TICKS_INTERVAL ticks. CancelInvoke drops any
				// pending resumeGame or updateTicks, so only one tick chain exists.
				m_ticks = GameSetup.CALLUP_TICKS_INTERVAL;
				CancelInvoke();
				// Passing true resets the timing, so the first tick comes after the full nominal
				// interval.
				Invoke("updateTicks", getTickTime(true));
			}
		}
	}

	/// <summary>
	/// Returns the wait before the next tick, shortened by a smoothed measure of how late the
	/// previous tick came. Example with a nominal 1.0 s and no earlier delay: a tick arriving 1.2 s
	/// after the last gives delay (0 + 1.2 - 1.0) / 2 = 0.1, so the next tick is scheduled in 0.9
	/// s. The result never drops below 0.1 s.
	/// </summary>
	private float getTickTime(bool reset =false)
	{
		float result = GameSetup.TICK_INTERVAL / GameSetup.TIME_SCALE;
		if (reset)
		{
			m_last_tick_time = -1f;
		}
		if (m_last_tick_time == -1f)
		{
			m_last_tick_time = Time.time;
			return result;
		}
		// Averages the previous delay with this tick's lateness, so one slow frame only pulls the
		// schedule halfway.
		float delay = (m_current_delay + Time.time - m_last_tick_time - result) / 2;
		m_current_delay = delay;
		m_last_tick_time = Time.time;

		result -= delay;

		if (result<0.1f)
		{
			return 0.1f;
		}

		return result;
	}

	/// <summary>
	/// Switching the routing mode immediately recomputes and redraws the path for the current
	/// selection and hover.
	/// </summary>
	public bool shortest_path
	{
		get
		{
			return m_shortest_path;
		}
		set
		{
			m_shortest_path = value;
			updatePath();
		}
	}

	public bool autopause
	{
		get
		{
			if (isSingleplayer())
			{
				return m_autopause;
			}
			else
			{
				return false;
			}
		}
		set
		{
			m_autopause = value;
		}
	}

    /// <summary>
    /// Static flag. deserializeGameState clears it whenever a saved game is loaded.
    /// </summary>
    private static bool m_show_tutorial = false;
    public static bool show_tutorial
    {
        get
        {
            return m_show_tutorial;
        }
        set
        {
            m_show_tutorial = value;
        }
    }

	/// <summary>
	/// The tool the local player is using on the map. Update dispatches input by it, and outside
	/// the planning phase forces it back to Movement.
	/// </summary>
	public enum Tools : byte
	{
		Nuke = 0,
		Movement = 1,
		Tower = 2,
		Bomb = 3,
		Fix = 4
	}

	private static bool m_offline = false;
	public static bool is_offline
	{
		get
		{
			return m_offline;
		}
	}

	
	/// <summary>
	/// Set by startGame and cleared by resetStuff. Input handling and the per-frame game work in
	/// Update wait for it.
	/// </summary>
	private static bool m_game_started = false;
	public static bool isGameStarted()
	{
		return m_game_started;
	}

	private static bool m_game_over = false;
	public static bool isGameOver()
	{
		return m_game_over;
	}
	
	private bool m_singleplayer = false;
	public bool isSingleplayer()
	{
		return m_singleplayer;
	}
	/// <summary>
	/// In single-player the capitulation button exits at once instead of asking, matching
	/// showCapitulateWindow.
	/// </summary>
	public void setSingleplayer()
	{
		m_singleplayer = true;
		capitulation_button_label.text = "Exit";
	}

	/// <summary>
	/// Ticks left in the running phase. The pause setter sets it, and doUpdateTicks counts it down
	/// and ends the turn at 0.
	/// </summary>
	private static int m_ticks = 0;
	public static float getTimeToCallup()
	{
		return m_ticks;
	}

	/// <summary>
	/// Returns to the default tool. It hides every item marker and selection sprite, drops the
	/// selection and path, and restores the default map highlighting with highlightFieldsNuke(true,
	/// true, true), the same call startGame makes.
	/// </summary>
	public void setToolMovement()
	{
		m_tool = Tools.Movement;
		nuke.gameObject.SetActive(false);
		bomb.gameObject.SetActive(false);
		tower.gameObject.SetActive(false);
		no_way.gameObject.SetActive(false);
		selected_nuke.gameObject.SetActive(false);
		selected_bomb.gameObject.SetActive(false);
		selected_tower.gameObject.SetActive(false);
		selected_fix.gameObject.SetActive(false);
		m_selected = null;
		m_new_selected = null;
		MapControl.instance.highlightFieldsMovement(false);
		MapControl.instance.highlightFieldsNuke(true, true, true);
		deletePath();
	}
	
	/// <summary>
	/// Pressing the nuke button again toggles back to movement. The exception is the frame a nuke
	/// was fired: m_nuke_used is set and Update calls this only to refresh the nuke highlights.
	/// </summary>
	private void setToolNuke()
	{
		if (m_tool == Tools.Nuke && !m_nuke_used)
		{
			setToolMovement();
			return;
		}
		tower.gameObject.SetActive(false);
		bomb.gameObject.SetActive(false);
		m_tool = Tools.Nuke;
		m_selected = null;
		m_new_selected = null;
		MapControl.instance.highlightFieldsNuke(true);
		deletePath();
	}

	/// <summary>
	/// Same toggle as setToolNuke. A bomb fired this frame keeps the tool active so that its
	/// highlights are refreshed.
	/// </summary>
	private void setToolBomb()
	{
		if (m_tool == Tools.Bomb && !m_bomb_used)
		{
			setToolMovement();
			return;
		}
		tower.gameObject.SetActive(false);
		nuke.gameObject.SetActive(false);
		m_tool = Tools.Bomb;
		m_selected = null;
		m_new_selected = null;
		MapControl.instance.highlightFieldsBomb(true);
		deletePath();
	}

	/// <summary>
	/// The tower tool stays available with no towers in stock as long as the player has placed
	/// towers, because clicking an own tower removes and refunds it in doPlaceTower. Pressing the
	/// button while already in this tool returns to movement.
	/// </summary>
	private void setToolTower()
	{
		if ((m_towers_left <= 0 && !getGameLogic().partyHasTowers(GetPlayerSeat())) || m_tool == GameManager.Tools.Tower)
		{
			setToolMovement();
			return;
		}
		nuke.gameObject.SetActive(false);
		bomb.gameObject.SetActive(false);
		m_tool = Tools.Tower;
		m_selected = null;
		m_new_selected = null;
		MapControl.instance.highlightFieldsTowers(true);
		deletePath();
	}
	
	/// <summary>
	/// Opens the repair tool only with fixes in stock. Pressing it again returns to movement.
	/// </summary>
	private void setToolFix()
	{
		if (m_fixes_left <= 0 || m_tool == GameManager.Tools.Fix)
		{
			setToolMovement();
			return;
		}
		nuke.gameObject.SetActive(false);
		bomb.gameObject.SetActive(false);
		m_tool = Tools.Fix;
		m_selected = null;
		m_new_selected = null;
		MapControl.instance.highlightFieldsRepairableFactories(true);
		deletePath();
	}
	
	/// <summary>
	/// Static so that resetStuff can restore it between matches.
	/// </summary>
	private static Tools m_tool = Tools.Movement;
	public Tools getTool()
	{
		return m_tool;
	}

	private static int[] m__flag_moves_left = null;
	/// <summary>
	/// A negative seat means the local player. The array must already have been allocated by Start.
	/// </summary>
	public static int GetFlagMoves(int seat = -1)
	{
		if (seat<0)
		{
			seat = GetPlayerSeat();
		}
		return m__flag_moves_left[seat];
	}

	private static int[] m__pact_requests_left = null;
	/// <summary>
	/// The local player's slot of the seat array. The setter clamps negatives to 0 and refreshes
	/// the treaty label, so callers may simply decrement.
	/// </summary>
	private int m_pact_requests_left
	{
		get
		{
			return m__pact_requests_left[GetPlayerSeat()];
		}
		set
		{
			m__pact_requests_left[GetPlayerSeat()] = value;
			if (m__pact_requests_left[GetPlayerSeat()] < 0)
			{
				m__pact_requests_left[GetPlayerSeat()] = 0;
			}
			label_treaty.text = m__pact_requests_left[GetPlayerSeat()].ToString();
		}
	}
	public static int getPactRequestsLeft(int seat)
	{
		return m__pact_requests_left[seat];
	}

	private static int m_player_seat = -1;

	private static int[] m__speeches_left=null;
	/// <summary>
	/// The local player's speeches. Same clamping and label refresh as the pact request counter.
	/// </summary>
	private int m_speeches_left
	{
		get
		{
			return m__speeches_left[GetPlayerSeat()];
		}
		set
		{
			m__speeches_left[GetPlayerSeat()] = value;
			if (m__speeches_left[GetPlayerSeat()] < 0)
			{
				m__speeches_left[GetPlayerSeat()] = 0;
			}
			label_speech.text = m__speeches_left[GetPlayerSeat()].ToString();
		}
	}
	public static int getSpeechesLeft(int seat)
	{
		return m__speeches_left[seat];
	}
	/// <summary>
	/// Spends one speech for an AI seat only. Human seats are ignored, and the count never goes
	/// below 0.
	/// </summary>
	public static void takeAISpeech(int seat)
	{
		if (!TableControl.isAI(seat)) return;
		m__speeches_left[seat]--;
		if (m__speeches_left[seat] < 0)
		{
			m__speeches_left[seat] = 0;
		}
	}

	private static int[] m__nukes_left=null;
	/// <summary>
	/// Like the other counters, but reaching 0 also drops the nuke tool if it is active.
	/// </summary>
	private int m_nukes_left
	{
		get
		{
			return m__nukes_left[GetPlayerSeat()];
		}
		set
		{
			m__nukes_left[GetPlayerSeat()] = value;
			if (m__nukes_left[GetPlayerSeat()] <= 0)
			{
				m__nukes_left[GetPlayerSeat()] = 0;
				if (m_tool == Tools.Nuke)
				{
					setToolMovement();
				}
			}
			label_nuke.text = m__nukes_left[GetPlayerSeat()].ToString();
		}
	}
	public static int getNukesLeft(int seat)
	{
		return m__nukes_left[seat];
	}

	/// <summary>
	/// Set by doNuke for a local nuke, and cleared at the end of each Update after the tool code
	/// has read it.
	/// </summary>
	private bool m_nuke_used = false;

	private static int[] m__bombs_left=null;
	private int m_bombs_left
	{
		get
		{
			return m__bombs_left[GetPlayerSeat()];
		}
		set
		{
			m__bombs_left[GetPlayerSeat()] = value;
			if (m__bombs_left[GetPlayerSeat()] <= 0)
			{
				m__bombs_left[GetPlayerSeat()] = 0;
				if (m_tool == Tools.Bomb)
				{
					setToolMovement();
				}
			}
			label_bomb.text = m__bombs_left[GetPlayerSeat()].ToString();
		}
	}
	public static int getBombsLeft(int seat)
	{
		return m__bombs_left[seat];
	}
	
	private bool m_bomb_used = false;

	private static int[] m__towers_left=null;
	/// <summary>
	/// Reaching 0 only drops the tower tool when the player has no placed towers, since those can
	/// still be removed.
	/// </summary>
	private int m_towers_left
	{
		get
		{
			return m__towers_left[GetPlayerSeat()];
		}
		set
		{
			m__towers_left[GetPlayerSeat()] = value;
			if (m__towers_left[GetPlayerSeat()] <= 0)
			{
				m__towers_left[GetPlayerSeat()] = 0;
				if (m_tool == Tools.Tower && !getGameLogic().partyHasTowers(GetPlayerSeat()))
				{
					setToolMovement();
				}
			}

			label_tower.text = m__towers_left[GetPlayerSeat()].ToString();
		}
	}
	public static int getTowersLeft(int seat)
	{
		return m__towers_left[seat];
	}

	private static int[] m__fixes_left = null;
	private int m_fixes_left
	{
		get
		{
			return m__fixes_left[GetPlayerSeat()];
		}
		set
		{
			m__fixes_left[GetPlayerSeat()] = value;
			if (m__fixes_left[GetPlayerSeat()] <= 0)
			{
				m__fixes_left[GetPlayerSeat()] = 0;
				if (m_tool == Tools.Fix)
				{
					setToolMovement();
				}
			}
			label_fix.text = m__fixes_left[GetPlayerSeat()].ToString();
		}
	}
	public static int getFixesLeft(int seat)
	{
		return m__fixes_left[seat];
	}
	
	/// <summary>
	/// Orders each seat may still give this turn. Refilled in doEndTurn, spent in doSetPath and
	/// cleared when the turn starts running.
	/// </summary>
	private static int[] m_orders_left = null;
	public static int getOrdersLeft()
	{
		// Before a seat is taken (seat -1) this reports 0 instead of indexing the array.
		if (GetPlayerSeat() < 0)
		{
			return 0;
		}
		return m_orders_left[GetPlayerSeat()];
	}
	public static int getOrdersLeft(int seat)
	{
		return m_orders_left[seat];
	}
	/// <summary>
	/// Spends one order for an AI seat only, clamped at 0.
	/// </summary>
	public static void takeAIOrder(int seat)
	{
		if (!TableControl.isAI(seat)) return;
		m_orders_left[seat]--;
		if (m_orders_left[seat] < 0)
		{
			m_orders_left[seat] = 0;
		}
	}

	public static int GetPlayerSeat()
	{
		return m_player_seat;
	}

	/// <summary>
	/// Guards every RFC handler that receives a seat, since those values arrive over the network.
	/// </summary>
	private static bool isValidSeat(int seat)
	{
		return seat >= 0 && seat < GameSetup.MAX_PARTIES_COUNT;
	}

	private static GameLogic m_logic = null;
	public static GameLogic getGameLogic()
	{
		return m_logic;
	}

	/// <summary>
	/// Hover pair. setHoveredField writes m_new_over from input, and the tool handlers in Update
	/// move it into m_over only when it differs, so each hover change is processed once.
	/// </summary>
	private static MapField m_over = null;
	private static MapField m_new_over = null;
	public static MapField getHoveredField()
	{
		// Before the game starts nothing moves m_new_over into m_over, so the raw hover is
		// returned instead.
		return isGameStarted() ? m_over : m_new_over;
	}
	public static bool isPlayerFieldHovered()
	{
		if (m_over == null)
		{
			return false;
		}
		return GetPlayerSeat() >= 0 && m_over.ownedByParty == GetPlayerSeat();
	}
	public static void setHoveredField(MapField field)
	{
		m_new_over = field;
		// The field sound plays only on the game and map preview screens; elsewhere the background
		// sound stops.
		if (SoundTrack.instance != null)
		{
			if (DisplayManager.getCurrentScreen() == DisplayManager.Screens.Game ||
			    DisplayManager.getCurrentScreen() == DisplayManager.Screens.PreviewMap)
			{
				SoundTrack.instance.playFieldSound(field);
			}
			else
			{
				SoundTrack.instance.stopBackground(true);
			}
		}
	}

	/// <summary>
	/// Click pair, mirroring the hover pair. setSelectedField stores m_new_selected, and the
	/// current tool handler decides whether it becomes m_selected, triggers an action or is
	/// dropped.
	/// </summary>
	private static MapField m_selected = null;
	private static MapField m_new_selected = null;
	public static MapField getSelectedField()
	{
		return m_selected;
	}
	public static bool isPlayerFieldSelected()
	{
		if (m_selected == null)
		{
			return false;
		}
		return GetPlayerSeat() >= 0 && m_selected.ownedByParty == GetPlayerSeat();
	}
	public static void setSelectedField(MapField field)
	{
		if (!isGameStarted())
		{
			return;
		}
		// In the movement tool with nothing selected, clicks on a field not owned by the local
		// seat whose army is already moving are ignored.
		if (m_tool == Tools.Movement && m_selected == null && field.army != null && field.army.hasPath() && field.ownedByParty != GetPlayerSeat())
		{
			return;
		}
		m_new_selected = field;
	}

	/// <summary>
	/// The path shown for the selected army. Its last field is the destination the move methods
	/// send.
	/// </summary>
	private MapField[] m_current_path;

	private static GameObject m_cursor;
	
	private bool m_cursor_hidden = false;
	
	/// <summary>
	/// The first GameManager to run Start becomes the instance. resetStuff clears it for the next
	/// scene.
	/// </summary>
	private static GameManager m_instance = null;
	public static GameManager instance
	{
		get
		{
			return m_instance;
		}
	}
	
	private static int m_turn_id = 0;
	public static int turnID
	{
		get
		{
			return m_turn_id;
		}
		set
		{
			m_turn_id = value;
		}
	}
	
	private void Awake()
	{
		// Forces an English UI culture on this thread.
		Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US", false);
		m_offline = false;
	}
	
	/// <summary>
	/// Allocates one slot per possible party for each counter. The counter properties, Update and
	/// every RFC handler depend on these arrays existing.
	/// </summary>
	private void Start()
	{
		m__pact_requests_left = new int[GameSetup.MAX_PARTIES_COUNT];
		m__flag_moves_left = new int[GameSetup.MAX_PARTIES_COUNT];
		m__speeches_left = new int[GameSetup.MAX_PARTIES_COUNT];
		m__nukes_left = new int[GameSetup.MAX_PARTIES_COUNT];
		m__bombs_left = new int[GameSetup.MAX_PARTIES_COUNT];
		m__towers_left = new int[GameSetup.MAX_PARTIES_COUNT];
		m__fixes_left = new int[GameSetup.MAX_PARTIES_COUNT];

		m_orders_left = new int[GameSetup.MAX_PARTIES_COUNT];
		for (int i = 0; i < GameSetup.MAX_PARTIES_COUNT; ++i)
		{
			m_orders_left[i] = 0;
		}

		// Cached in a static field, so send uses the TNObject of whichever GameManager ran Start
		// last.
		m_tno = ((TNObject)GetComponent(typeof(TNObject)));

		if (m_instance == null)
		{
			m_instance = this;
		}

		m_cursor = GameObject.Find("Cursor");

		movement_panel.hide();
		pact_request_panel.hide();

		capitulation_confirm.SetActive(false);

		no_way.gameObject.SetActive(false);

		Cameraman.setEditorMode(false);

        if (SoundTrack.instance != null)
        {
            SoundTrack.instance.cutToMenu();
            SoundTrack.instance.mainVolumeFade(0.5f);
        }

        // A new GameLogic for each scene. OnMapUpdated initializes it with the loaded map.
        m_logic = new GameLogic();

        // If already connected, this goes straight to a lobby. Otherwise OnNetworkJoinChannel does
        // so once the join succeeds.
        if (NetManager.isConnected())
        {
            showLobby();
        }
        else
        {
            DisplayManager.setScreen(DisplayManager.Screens.Connecting);
        }
	}

	/// <summary>
	/// The lobby of a connected player: the challenges when offline or unable to play full
	/// multiplayer, the multiplayer lobby otherwise.
	/// </summary>
	private static void showLobby()
	{
		if (NetManager.isOffline() || !NetManager.canFullMultiplayer())
		{
			DisplayManager.setScreen(DisplayManager.Screens.LobbyChallenge);
		}
		else
		{
			DisplayManager.setScreen(DisplayManager.Screens.LobbyMulti);
		}
	}

	/// <summary>
	/// The lobby join of a connection made after the scene started leaves the Connecting screen.
	/// </summary>
	private void OnNetworkJoinChannel(bool success, string error, int slot_time, bool is_new)
	{
		// Only a successful join of channel 0 while the Connecting screen is up leads to the
		// lobby.
		if (success && TNManager.channelID == 0 && DisplayManager.getCurrentScreen() == DisplayManager.Screens.Connecting)
		{
			showLobby();
		}
	}

	/// <summary>
	/// Per-frame loop. It first reconciles the active tool with the phase and the stocks. Once
	/// OnMapUpdated has finished and the game has started, it blinks dynamic objects, moves the
	/// cursor, disables exhausted buttons and totals opponents' stocks. It then passes pending
	/// hover and click input to the current tool, shows queued pact requests and updates all
	/// armies.
	/// </summary>
	private void Update()
	{
		if (pause)
		{
			switch (m_tool)
			{
				// While paused, an item tool stays active only while stock remains. If the item
				// was just used this frame, re-entering the tool refreshes its highlights.
				case Tools.Nuke:
					if( m_nukes_left <= 0)
					{
						setToolMovement();
					}
					else
					{
						if (m_nuke_used)
						{
							setToolNuke ();
						}
						selected_bomb.gameObject.SetActive(false);
						selected_nuke.gameObject.SetActive(true);
						selected_tower.gameObject.SetActive(false);
						selected_fix.gameObject.SetActive(false);
					}
					break;

				case Tools.Bomb:
					if(m_bombs_left<=0)
					{
						setToolMovement();
					}
					else
					{
						if (m_bomb_used)
						{
							setToolBomb();
						}
						selected_bomb.gameObject.SetActive(true);
						selected_nuke.gameObject.SetActive(false);
						selected_tower.gameObject.SetActive(false);
						selected_fix.gameObject.SetActive(false);
					}
					break;
				
				case Tools.Tower:
					if (m_towers_left <= 0 && !getGameLogic().partyHasTowers(GetPlayerSeat()))
					{
						setToolMovement();
					}
					else
					{
						selected_bomb.gameObject.SetActive(false);
						selected_nuke.gameObject.SetActive(false);
						selected_tower.gameObject.SetActive(true);
						selected_fix.gameObject.SetActive(false);
					}
					break;
				
				case Tools.Fix:
					if(m_fixes_left<=0)
					{
						setToolMovement();
					}
					else
					{
						selected_bomb.gameObject.SetActive(false);
						selected_nuke.gameObject.SetActive(false);
						selected_tower.gameObject.SetActive(false);
						selected_fix.gameObject.SetActive(true);
					}
					break;
				case Tools.Movement:
					selected_bomb.gameObject.SetActive(false);
					selected_nuke.gameObject.SetActive(false);
					selected_tower.gameObject.SetActive(false);
					selected_fix.gameObject.SetActive(false);
					break;
			}
		}
		else
		{
			// While the turn runs, items can't be used, so the tool returns to movement and the
			// item buttons are disabled.
			if (m_tool != Tools.Movement)
			{
				setToolMovement();
			}
			nuke_button.isEnabled = false;
			bomb_button.isEnabled = false;
			tower_button.isEnabled = false;
			fix_button.isEnabled = false;
		}

		// The used flags last one frame, so the refresh above happens once per use.
		m_nuke_used = false;
		m_bomb_used = false;

		// Nothing below runs until OnMapUpdated has finished setting up the game.
		if (!m_stage_one_complete)
		{
			return;
		}

		if (war_cry.gameObject.activeInHierarchy)
		{
			war_cry.hide();
		}

		if (!isGameStarted())
		{
			return;
		}

		if (pause)
		{
			// Blinks dynamic objects during planning. Time.time * 2 changes its integer part every
			// 0.5 s: at 1.3 s it is 2 (shown), at 1.6 s it is 3 (hidden).
			dynamic_objects.gameObject.SetActive((int)(Time.time*2f) % 2 == 0);
		}
		else
		{
			dynamic_objects.gameObject.SetActive(true);
		}

		if (m_over != null)
		{
			// The cursor sits on the hovered field. Map y becomes world z throughout this class.
			m_cursor.transform.position = new Vector3 (m_over.x, m_over.getAbsHeight(), m_over.y);
			if (m_cursor_hidden)
			{
				showCursor ();
			}
		}
		else if (!m_cursor_hidden)
		{
			hideCursor ();
		}

		// Buttons are only disabled here; doEndTurn is where they are enabled again.
		if (m_logic.isInPact(GetPlayerSeat()) || !m_logic.newPactsPossible () || m_pact_requests_left <= 0)
		{
			treaty_button.isEnabled = false;
		}

		// Assigning through the property also refreshes the label and drops an exhausted tool.
		if (m_nukes_left <= 0)
		{
			m_nukes_left = 0;
			nuke_button.isEnabled = false;
		}
		if (m_bombs_left <= 0)
		{
			m_bombs_left = 0;
			bomb_button.isEnabled = false;
		}
		if (m_towers_left <= 0&&!getGameLogic().partyHasTowers(GetPlayerSeat()))
		{
			m_towers_left = 0;
			tower_button.isEnabled = false;
		}
		if (m_fixes_left <= 0)
		{
			m_fixes_left = 0;
			fix_button.isEnabled = false;
		}

		// Totals of the nukes and bombs held by every other seat, shown as the opponents' stock.
		int nukecount = 0;
		int bombcount = 0;
		for (int i = 0; i < GameSetup.MAX_PARTIES_COUNT; ++i)
		{
			if (i == GetPlayerSeat())
			{
				continue;
			}
			nukecount += m__nukes_left[i];
			bombcount += m__bombs_left[i];
		}

		label_opponents_nuke.text = nukecount.ToString();
		label_opponents_bombs.text = bombcount.ToString();

		switch (m_tool)
		{
			case Tools.Movement:
			{
				// With no selection, the path display is cleared unless the pointer is on an own
				// field holding an army.
				if (m_selected == null)
				{
					if (m_over == null || (m_over != null && (m_over.ownedByParty != GetPlayerSeat() ||
					                                          m_over.army == null)))
					{
						updatePathDisplay(null);
					}
				}
				updateMovementInput();
				break;
			}
			case Tools.Nuke:
				updateNukeInput();
				break;
			
			case Tools.Tower:
				updateTowerInput();
				break;
			
			case Tools.Bomb:
				updateBombInput();
				break;
			
			case Tools.Fix:
				updateFixInput();
				break;
		}

		updatePactRequests();

		updateArmies();
	}

	public void updateMap(DisplayManager.Screens screen)
	{
		MapControl.instance.initialize(screen, -1, null);
	}

	bool m_continue_starting = false;
	bool m_stage_one_complete = false;
	/// <summary>
	/// First step of starting. It marks that OnMapUpdated should continue into game setup, then
	/// reloads the map for the game screen. Ignored once the game has started.
	/// </summary>
	public void stageOne()
	{
		if (isGameStarted())
		{
			return;
		}
		m_continue_starting = true;
		updateMap(DisplayManager.Screens.Game);
	}

	/// <summary>
	/// Second step, run after OnMapUpdated has set the local seat and started the logic. Unless a
	/// saved state was loaded, each occupied seat receives its starting stock. The local seat goes
	/// through the properties, so its labels update too.
	/// </summary>
	public void startGame()
	{
		if (!m_saved_state)
		{
			for (int i = 0; i < GameSetup.MAX_PARTIES_COUNT; ++i)
			{
				if (TableControl.getSeatedClient(i) == -1)
				{
					continue;
				}
				m__flag_moves_left[i] = GameSetup.FLAG_MOVES;
				if (i == GetPlayerSeat())
				{
					m_speeches_left = GameSetup.SPEECHES_AMOUNT;
					m_pact_requests_left = GameSetup.PACT_REQUEST_AMOUNT;
					m_nukes_left = GameSetup.NUKES_AMOUNT;
					m_bombs_left = GameSetup.BOMBS_AMOUNT;
					m_towers_left = GameSetup.TOWERS_AMOUNT;
					m_fixes_left = GameSetup.FIXES_AMOUNT;
				}
				else
				{
					m__speeches_left[i] = GameSetup.SPEECHES_AMOUNT;
					m__pact_requests_left[i] = GameSetup.PACT_REQUEST_AMOUNT;
					// In easy single-player the other seats start weaker: no nukes, one bomb and
					// one tower.
					m__nukes_left[i] = isSingleplayer() && easy ? 0 : GameSetup.NUKES_AMOUNT;
					m__bombs_left[i] = (isSingleplayer() && easy ? 1 : GameSetup.BOMBS_AMOUNT);
					m__towers_left[i] = (isSingleplayer() && easy ? 1 : GameSetup.TOWERS_AMOUNT);
					m__fixes_left[i] = GameSetup.FIXES_AMOUNT;
				}
			}
		}

        m_game_started = true;

		// Only the host, or single-player, sends the first end-turn, which opens turn 1 in the
		// planning phase on every peer.
		if (TNManager.isHosting || isSingleplayer())
		{
			send(RFC_END_TURN);
		}

		WindowStaff.instance.ShowHint("[ff0000]This is your capital[-], it's a town or a city marked with\nthe flag symbol before it's name.\n[ff0000]Defend your capital and capture enemy capitals to win![-]\n[ff0000]IF YOU LOSE YOUR CAPITAL, YOU LOSE THE WAR![-]\n\nLook, there's an army waiting for your orders. Click it!", getGameLogic().getPartyFlag(GetPlayerSeat()));
		MapControl.instance.highlightFieldsNuke(true, true, true);
	}

	/// <summary>
	/// Reacts to a map update. An unchanged map in a running game is ignored; otherwise the logic
	/// is rebuilt from the map. Unless stageOne asked to continue, it stops there. Otherwise it
	/// takes the local seat, centres the camera on the player's flag field, disables the action
	/// buttons until the first turn enables them, starts the logic and opens the gate in Update.
	/// </summary>
	private void OnMapUpdated(bool changed)
	{
		if (!changed && m_logic != null && isGameStarted())
		{
			return;
		}
		
		m_logic.initialize(MapControl.instance.map);
        if (!m_continue_starting)
        {
            return;
		}
		if (SoundTrack.instance != null)
		{
			SoundTrack.instance.stopMain(false);
		}

		// The seat must be set here before startGame runs, because its counter properties index by
		// it.
		m_player_seat = TableControl.getLocalPlayerSeat();

		if (m_logic.getPartyFlag(GetPlayerSeat()) != null)
		{
            Cameraman cam = (Cameraman)FindObjectOfType(typeof(Cameraman));
            Vector3 old_pos = cam.transform.position;
            // The camera moves over the flag field: field x to world x, field y to world z, with
            // height set to 0 before zoomMid.
            old_pos.x = m_logic.getPartyFlag(GetPlayerSeat()).x;
            old_pos.y = 0;
            old_pos.z = m_logic.getPartyFlag(GetPlayerSeat()).y;
            cam.transform.position = old_pos;
			cam.zoomMid();
		}		

		speech_button.isEnabled = false;
		treaty_button.isEnabled = false;
		nuke_button.isEnabled = false;
		bomb_button.isEnabled = false;
		tower_button.isEnabled = false;
		fix_button.isEnabled = false;

		m_logic.startGame();
		m_continue_starting = false;

		m_stage_one_complete = true;
	}

	/// <summary>
	/// Handles input for the movement tool and does nothing while the movement panel is open. A
	/// hover change with a selection recomputes the path and shows a hint for the hovered field. A
	/// click then deselects, opens the movement panel, stops a moving own army or selects an army.
	/// </summary>
	private void updateMovementInput()
	{
		if (!movement_panel.isHidden())
		{
			return;
		}

		if (Input.GetKeyDown(KeyCode.LeftControl))
		{
			// Left Control flips between the two routing modes and refreshes the reachable-field
			// highlight for the selected army.
			shortest_path = !shortest_path;
			if (m_selected != null && m_selected.army != null)
			{
				MapControl.instance.highlightFieldsMovement(true,m_selected.army);
			}
		}

		// With no orders left a selection is pointless, so it is dropped along with its path.
		if (getOrdersLeft()<=0)
		{
			m_new_selected = null;
			m_selected = null;
			if (m_current_path != null)
			{
				deletePath();
			}
		}

		if (m_new_over != null)
		{
			if (m_over == m_new_over)
			{
				m_new_over = null;
			}
			else
			{
				m_over = m_new_over;
				m_new_over = null;
				if (m_selected != null)
				{
					// The path is recomputed before the hint is built so the hint can report an
					// unreachable field.
					bool path_ok = updatePath();

					string hint ="";
					if (m_selected == m_over)
					{
						hint=  "[ff0000]Click to cancel movement[-]";
					}
					else
					{
						hint = "[ff0000]Choose a destination for the army.[-]";
					}

					if (!path_ok)
					{
						hint+="\n[ff0000]This field is too far to move.[-]";
					}
					
					// The hint cases are tried in this order and the first match wins. For
					// example, a damaged enemy town holding an army shows the battle text.
					if (m_over.army != null && m_over.ownedByParty != GetPlayerSeat() &&
					    !(m_over.type >= FieldType.Town && m_over.hasFlag))
					{
						hint +="\nIf you move your army to a field occupied by\nan enemy army, battle will ensue. More powerful\narmy will always win!";
					}
					else if (m_over.type >= FieldType.Town && m_over.hasFlag)
					{
						if (m_over.ownedByParty == GetPlayerSeat())
						{
							hint += "\nThis is your capital, defend it from\nthe pesky enemies!\n[ff0000]If you lose capital, you lose the war![-]";
						}
						else
						{
							hint += "\nThis is enemy capital. Capture all\nthe enemy capitals to win the war!";
						}
					}
					else if (m_over.condition < 1f &&
					         m_over.type != FieldType.Sand &&
					         m_over.type != FieldType.Snow)
					{
						hint += "\nThis field is damaged as a result of a batthe\nor and air attack. All its perks are diminished.";
					}
					else if (m_over.friendlyParty == GetPlayerSeat())
					{
						hint +="\nWhen you take over an unaligned city or\ntown it's becomes friendly.\nFriendly towns and cities produce twice\nas much troops as regular ones. Also you\ncan move your capital here.";
					}
					else if (m_over.type >= FieldType.Town)
					{
						if (m_over.isPortTown())
						{
							hint +="\nPorts allow to travel through the sea. \nOther than that they are regular towns.";
						}
						else
						{
							hint+="\nTowns and cities give you fresh new\ntroops every turn. Unfortunately troops\nare affected by morale.\n[ff0000]You lose morale when you lose land and\ngain morale when you acquire land.[-]";
						}
					}
					else if (m_over.type == FieldType.Factory)
					{
						hint +="\nFactories produce tanks. Tanks are NOT\naffected by morale. Raw power!";
					}
					else if (m_over.type == FieldType.Airport)
					{
						hint +="\nYou can move your armies quickly between\nairports within your borders! Also you need\nat least one airport to carry out air attacks.";
					}
					else if (m_over.road)
					{
						hint +="\nRoads allow faster armies movement.";
					}
					else if (m_over.isSea())
					{
						hint+="\nYou need a port or a ship to move\nthrough the sea.";
					}
					else if (m_over.isMountains())
					{
						hint+="\nYou can't move through the mountains. Sorry!";
					}
					else if (m_over.type == FieldType.Sand || m_over.type == FieldType.Snow)
					{
						hint +="\nThis kind of field is a dead loss.\nIt only slows down movement";
					}
					else
					{
						hint+="\nMost overland fields will give you\nadditional capacity. If your total power\nexceeds your total capacity you won't\nget any new troops and tanks.";
					}
					
					WindowStaff.instance.ShowHint(hint);
				}
			}
		}
		if (m_new_selected != null)
		{
			// Deselects in three cases: the click is not on an own field with power while no path
			// is shown; the selected field is clicked again; or the no-way marker is visible. The
			// && binds first, so the path test only applies to the first case.
			if ((m_new_selected.power <= 0 || m_new_selected.ownedByParty != GetPlayerSeat()) &&
			    (m_current_path == null || m_current_path.Length <= 0) ||
			    m_selected == m_new_selected ||
			    no_way.gameObject.activeInHierarchy)
			{
				if (m_selected != null && m_selected.army != null)
				{
					m_selected.army.show();
				}

				m_selected = null;
				m_new_selected = null;

				// The movement highlight stays while the mouse button is still held.
				if (!Input.GetMouseButton(0))
				{
					MapControl.instance.highlightFieldsMovement(false);
				}

				no_way.gameObject.SetActive(false);

				deletePath();
			}
			else if (m_selected != null && m_selected.ownedByParty == GetPlayerSeat () &&
			         m_selected.power >= 0 &&
			         m_selected.army != null &&
			         m_current_path != null && m_current_path.Length > 0)
			{
				if (getOrdersLeft()<=0)
				{
					m_selected = null;
					m_new_selected = null;
					MapControl.instance.highlightFieldsMovement(false);
					deletePath();
				}
				else
				{
					movement_panel.show(m_selected.army, m_new_selected);
				}
			}
			else if (m_new_selected.army != null && m_new_selected.ownedByParty == GetPlayerSeat() && m_new_selected.army.hasPath())
			{
				m_new_selected.army.stopMovement();
				m_new_selected = null;
				MapControl.instance.highlightFieldsMovement(false);
			}
			else if (m_new_selected.army != null)
			{
				m_selected = m_new_selected;
				m_new_selected = null;
				if (Tutorial.instance != null)
					Tutorial.instance.reportArmySelected();
				MapControl.instance.highlightFieldsMovement (true, m_selected.army);
				WindowStaff.instance.ShowHint("[ff0000]Choose a destination for the army.[-]");
			}
			else
			{
				m_new_selected = null;
			}
		}
		else
		{
			m_new_selected = null;
		}
	}

	/// <summary>
	/// Handles input for the nuke tool. On a hover change it shows the nuke marker where can_nuke
	/// allows the local seat, or the no-way marker otherwise. A click on an allowed field sends the
	/// attack. The hidden marker is moved as well, so it appears in place when shown later.
	/// </summary>
	private void updateNukeInput()
	{
		if (m_nukes_left<=0)
		{
			setToolMovement();
			return;
		}
		if (m_new_over != null)
		{
			if (m_over == m_new_over)
			{
				m_new_over = null;
			}
			else
			{
				m_over = m_new_over;
				m_new_over = null;
				if (m_over.can_nuke[GetPlayerSeat()])
				{
					no_way.gameObject.SetActive(false);
					no_way.gameObject.transform.localPosition = new Vector3(m_over.x, m_over.getAbsHeight(), m_over.y + 0.1f);
					nuke.gameObject.SetActive(true);
					nuke.setPosition(new Vector3(m_over.x, m_over.getAbsHeight(), m_over.y + 0.1f));
				}
				else
				{
					nuke.gameObject.SetActive(false);
					nuke.gameObject.transform.localPosition = new Vector3(m_over.x, m_over.getAbsHeight(), m_over.y + 0.1f);
					no_way.gameObject.SetActive(true);
					no_way.setPosition(new Vector3(m_over.x, m_over.getAbsHeight(), m_over.y + 0.1f));
				}
			}
		}
		if (m_new_selected != null && m_new_selected.can_nuke[GetPlayerSeat()])
		{
			nukeAttack (m_new_selected, GetPlayerSeat());
			m_new_selected = null;
		}
	}
	
	/// <summary>
	/// Goes through send, so the turn gate, stock check and effect all happen in doNuke on every
	/// peer.
	/// </summary>
	public void nukeAttack(MapField target, int seat)
	{
		send(RFC_DO_NUKE, target.map_x, target.map_y, seat);
	}

	/// <summary>
	/// Bomb counterpart of updateNukeInput, using can_bomb and doBomb.
	/// </summary>
	private void updateBombInput()
	{
		if (m_bombs_left<=0)
		{
			setToolMovement();
			return;
		}
		if (m_new_over != null)
		{
			if (m_over == m_new_over)
			{
				m_new_over = null;
			}
			else
			{
				m_over = m_new_over;
				m_new_over = null;
				if (m_over.can_bomb[GetPlayerSeat()])
				{
					no_way.gameObject.SetActive(false);
					no_way.gameObject.transform.localPosition = new Vector3(m_over.x, m_over.getAbsHeight(), m_over.y + 0.1f);
					bomb.gameObject.SetActive(true);
					bomb.setPosition(new Vector3(m_over.x, m_over.getAbsHeight(), m_over.y + 0.1f));
				}
				else
				{
					bomb.gameObject.SetActive(false);
					bomb.gameObject.transform.localPosition = new Vector3(m_over.x, m_over.getAbsHeight(), m_over.y + 0.1f);
					no_way.gameObject.SetActive(true);
					no_way.setPosition(new Vector3(m_over.x, m_over.getAbsHeight(), m_over.y + 0.1f));
				}
			}
		}
		if (m_new_selected != null && m_new_selected.can_bomb[GetPlayerSeat()])
		{
			bombAttack (m_new_selected, GetPlayerSeat());
			m_new_selected = null;
		}
	}
	
	public void bombAttack(MapField target, int seat)
	{
		send(RFC_DO_BOMB, target.map_x, target.map_y, seat);
	}

	/// <summary>
	/// Handles input for the tower tool. A placeable field without a tower shows the tower marker.
	/// A placeable field that already has one shows neither marker, because clicking it removes
	/// that tower.
	/// </summary>
	private void updateTowerInput()
	{
		if (m_towers_left<=0&&!getGameLogic().partyHasTowers(GetPlayerSeat()))
		{
			setToolMovement();
			return;
		}
		if (m_new_over != null)
		{
			if (m_over == m_new_over)
			{
				m_new_over = null;
			}
			else
			{
				m_over = m_new_over;
				m_new_over = null;
				if (GameManager.getGameLogic().towerPlacable(m_over))
				{
					if (!m_over.tower)
					{
						no_way.gameObject.SetActive(false);
						tower.gameObject.SetActive(true);
						tower.setPosition(new Vector3(m_over.x, m_over.getAbsHeight(), m_over.y + 0.1f));
					}
					else
					{
						no_way.gameObject.SetActive(false);
						tower.gameObject.SetActive(false);
					}
				}
				else
				{
					tower.gameObject.SetActive(false);
					no_way.gameObject.SetActive(true);
					no_way.setPosition(new Vector3(m_over.x, m_over.getAbsHeight(), m_over.y + 0.1f));
				}
			}
		}
		if (m_new_selected != null && GameManager.getGameLogic().towerPlacable(m_new_selected))
		{
			placeTower (m_new_selected, GetPlayerSeat());
			m_new_selected = null;
			// Clearing m_over makes the next hover re-evaluate the marker, since the clicked
			// field's tower state is about to change.
			m_over = null;
		}
	}

	public void placeTower(MapField target, int seat)
	{
		send(RFC_DO_PLACE_TOWER, target.map_x, target.map_y, seat);
	}

	/// <summary>
	/// Handles input for the repair tool. Hovering a field that is not a repairable factory shows
	/// the no-way marker; clicking a repairable one sends the repair.
	/// </summary>
	private void updateFixInput()
	{
		if (m_fixes_left<=0)
		{
			setToolMovement();
			return;
		}
		if (m_new_over != null)
		{
			if (m_over == m_new_over)
			{
				m_new_over = null;
			}
			else
			{
				m_over = m_new_over;
				m_new_over = null;
				if (GameManager.getGameLogic().IsRepairableFactory(m_over))
				{
					no_way.gameObject.SetActive(false);
				}
				else
				{
					no_way.gameObject.SetActive(true);
					no_way.setPosition(new Vector3(m_over.x, m_over.getAbsHeight(), m_over.y + 0.1f));
				}
			}
		}
		if (m_new_selected != null && GameManager.getGameLogic().IsRepairableFactory(m_new_selected))
		{
			FixFactory (m_new_selected, GetPlayerSeat());
			m_new_selected = null;
		}
	}
	
	public void FixFactory(MapField target, int seat)
	{
		send (RFC_DO_FIX_FACTORY, target.map_x, target.map_y, seat);
	}

	public void resetInput()
	{
		m_new_selected = null;
		m_selected = null;
		deletePath();
	}

	/// <summary>
	/// Empties a party's items and pact requests. For the local seat the properties also refresh
	/// the labels and drop item tools.
	/// </summary>
	public void deleteItems(int party)
	{
		if (party == GetPlayerSeat())
		{
			m_bombs_left = 0;
			m_nukes_left = 0;
			m_towers_left = 0;
			m_fixes_left = 0;
			m_pact_requests_left = 0;
		}
		else
		{
			m__bombs_left[party] = 0;
			m__nukes_left[party] = 0;
			m__towers_left[party] = 0;
			m__fixes_left[party] = 0;
			m__pact_requests_left[party] = 0;
		}
	}

	/// <summary>
	/// Calls update on every army of each undefeated party, iterating over a copied array so that
	/// changes to the party's army list during update don't disturb the loop.
	/// </summary>
	private void updateArmies()
	{
		for (int i = 0; i < GameSetup.MAX_PARTIES_COUNT; ++i)
		{
			if (m_logic.isDefeated(i))
			{
				continue;
			}

			Army[] armies = m_logic.GetPartyArmies(i).ToArray();
			if (armies == null)
			{
				continue;
			}

			Army[] group = new Army[armies.Length];
			armies.CopyTo(group, 0);
			foreach (Army member in group)
			{
				member.update();
			}
		}
	}

	/// <summary>
	/// Tick callback scheduled with Invoke. Only the host, or single-player, sends the tick, so all
	/// peers advance together through doUpdateTicks.
	/// </summary>
	private void updateTicks()
	{
		if (TNManager.isHosting || isSingleplayer())
		{
			send(RFC_UPDATE_TICKS);
		}
	}

	private void cancelMovement()
	{
		m_selected = null;
		m_new_selected = null;
		deletePath();
		movement_panel.hide();
		MapControl.instance.highlightFieldsMovement(false);
	}

	/// <summary>
	/// Movement panel action that sends the whole selected army to the path's last field, rounding
	/// power up: manpower 10.4 becomes 11. The selection and path are cleared whether or not an
	/// order was left.
	/// </summary>
	public void moveAll(bool moveFlag)
	{
		MapControl.instance.highlightFieldsMovement(false);
		if (m_selected == null || m_selected.army == null)
		{
			m_selected = null;
			m_new_selected = null;
			deletePath();
			movement_panel.hide();
			return;
		}
		if (getOrdersLeft() > 0)
		{
			setPath(m_selected.army, m_current_path[m_current_path.Length - 1],
			        Mathf.CeilToInt(m_selected.army.manpower),
			        Mathf.CeilToInt(m_selected.army.tankpower),
			        moveFlag, m_shortest_path);
		}
		m_selected = null;
		m_new_selected = null;
		deletePath();
		movement_panel.hide();
	}

	public void move75(bool moveFlag)
	{
		// The flag only goes along if the army or its field carries it and flag moves remain.
		if ((!m_selected.army.hasFlag && !m_selected.hasFlag) || !instance.movableFlag)
		{
			moveFlag = false;
		}
		MapControl.instance.highlightFieldsMovement(false);
		if (getOrdersLeft() > 0)
		{
			// Three quarters, truncated: manpower 10.4 gives (int)7.8 = 7.
			setPath(m_selected.army, m_current_path[m_current_path.Length - 1],
			        (int)(m_selected.army.manpower * 0.75f),
			        (int)(m_selected.army.tankpower * 0.75f),
			        moveFlag, m_shortest_path);
		}
		m_selected = null;
		m_new_selected = null;
		deletePath();
		movement_panel.hide();
	}

	/// <summary>
	/// Sends half, truncated: 10.4 gives 5. Unlike move75, the flag choice is passed on unchecked
	/// and doSetPath validates it.
	/// </summary>
	public void moveHalf(bool moveFlag)
	{
		MapControl.instance.highlightFieldsMovement(false);
		if (getOrdersLeft() > 0)
		{
			setPath(m_selected.army, m_current_path[m_current_path.Length - 1],
			        (int)(m_selected.army.manpower * 0.5f),
			        (int)(m_selected.army.tankpower * 0.5f),
			        moveFlag, m_shortest_path);
		}
		m_selected = null;
		m_new_selected = null;
		deletePath();
		movement_panel.hide();
	}

	/// <summary>
	/// Sends a quarter, truncated: 10.4 gives (int)2.6 = 2.
	/// </summary>
	public void moveQuarter(bool moveFlag)
	{
		MapControl.instance.highlightFieldsMovement(false);
		if (getOrdersLeft() > 0)
		{
			setPath(m_selected.army, m_current_path[m_current_path.Length - 1],
			        (int)(m_selected.army.manpower * 0.25f),
			        (int)(m_selected.army.tankpower * 0.25f),
			        moveFlag, m_shortest_path);
		}
		m_selected = null;
		m_new_selected = null;
		deletePath();
		movement_panel.hide();
	}

	/// <summary>
	/// Recomputes and displays the path from the selected field to the hovered one. Returns false
	/// when no path exists, nothing is selected or hovered, or the panel is open. A route whose
	/// time exceeds MAX_PATH_LENGTH is searched again with findPath's last argument set, the same
	/// retry doSetPath applies, so the shown path matches the executed one.
	/// </summary>
	private bool updatePath()
	{
		if (!movement_panel.isHidden())
		{
			return false;
		}
		if (m_selected == null || m_over == null)
		{
			return false;
		}

		MapField[] path = getPlayerPath(m_selected, m_over, m_shortest_path, GetPlayerSeat());
		MapField to = path == null ? null : path[path.Length - 1];

		if (path != null && PathFinder.getPathTime(path, 0) > GameSetup.MAX_PATH_LENGTH)
		{
			path = PathFinder.findPath(path[0], to, null, GetPlayerSeat(), false, false, false, shortest_path, true);
		}

		updatePathDisplay(path);
		return path != null;
	}

	/// <summary>
	/// Runs on every peer. It repairs a factory during planning if the seat has fixes and the logic
	/// allows that seat to repair the field.
	/// </summary>
	[TNet.RFC(RFC_DO_FIX_FACTORY)]
	private void DoFixFactory(int field_x, int field_y, int party)
	{
		MapField field = MapControl.instance.getField(field_x, field_y);
		if (field == null)
		{
			return;
		}
		if (!pause)
		{
			return;
		}
		if (!isValidSeat(party) || m__fixes_left[party] < 1)
		{
			return;
		}
		
		if (!m_logic.IsRepairableFactory(field, party))
		{
			return;
		}
		
		field.condition = 1f;
		
		// Destruction visuals are refreshed per chunk: map_x 37 with chunk_size 16 gives chunk 2.
		int chunk_x = field.map_x / MapControl.instance.chunk_size;
		int chunk_y = field.map_y / MapControl.instance.chunk_size;
		
		MapControl.instance.doUpdateDestruction(chunk_x, chunk_y);
		
		// The local seat goes through the property, refreshing its label. Highlights are redrawn
		// for further repairs.
		if (party == GetPlayerSeat())
		{
			--m_fixes_left;
			if (m_fixes_left <= 0)
			{
				setToolMovement();
			}
			else
			{
				MapControl.instance.highlightFieldsRepairableFactories(true);
			}
		}
		else
		{
			--m__fixes_left[party];
		}
	}

	/// <summary>
	/// Runs on every peer. The request is ignored before AIR_ATTACKS_START_TURN, outside planning,
	/// for an invalid seat or without bombs.
	/// </summary>
	[TNet.RFC(RFC_DO_BOMB)]
	private void doBomb(int field_x, int field_y, int party)
	{
		MapField field = MapControl.instance.getField(field_x, field_y);

		if (m_turn_id<GameSetup.AIR_ATTACKS_START_TURN)
		{
			return;
		}

		if (field == null)
		{
			return;
		}
		if (!pause)
		{
			return;
		}
		if (!isValidSeat(party) || m__bombs_left[party] < 1)
		{
			return;
		}
		
		m_logic.bombAttack (field);
		
		if (party == GetPlayerSeat())
		{
			--m_bombs_left;
			// Makes Update re-enter the bomb tool this frame so the highlights reflect the new
			// map.
			m_bomb_used = true;
			if (m_bombs_left <= 0)
			{
				setToolMovement();
			}
			else
			{
				MapControl.instance.highlightFieldsBomb(true);
			}
		}
		else
		{
			--m__bombs_left[party];
		}
	}
	/// <summary>
	/// Runs on every peer and toggles a tower. A party's own tower on the field is removed and
	/// refunded; otherwise, with stock left, a new tower is built there.
	/// </summary>
	[TNet.RFC(RFC_DO_PLACE_TOWER)]
	private void doPlaceTower(int field_x, int field_y, int party)
	{
		MapField field = MapControl.instance.getField(field_x, field_y);
		if (field == null)
		{
			return;
		}
		if (!pause)
		{
			return;
		}
		if (!isValidSeat(party))
		{
			return;
		}

		if (field.tower && field.ownedByParty == party)
		{
			field.tower = false;
			if (field.tower_object != null)
			{
				Destroy(field.tower_object);
			}
			if (party == GetPlayerSeat())
			{
				m_towers_left++;
			}
			else
			{
				m__towers_left[party]++;
			}
			getGameLogic().RemoveTower(field);
			if (party == GetPlayerSeat())
			{
				MapControl.instance.highlightFieldsTowers(true);
			}
			else
			{
				MapControl.instance.highlightFieldsNuke(true, true, true);
			}
			return;
		}

		if (m__towers_left[party] < 1)
		{
			return;
		}
		field.tower = true;
		
		// The tower object is a copy of the tower marker prefab, with its PathSpot component
		// removed and its Tower component bound to the field.
		GameObject new_tower = ((PathSpot)Instantiate(tower)).gameObject;
		Destroy(new_tower.GetComponent(typeof(PathSpot)));
		((Tower)new_tower.GetComponent(typeof(Tower))).field = field;
		new_tower.transform.position = new Vector3(field.x, field.getAbsHeight(), field.y + 0.1f);
		new_tower.SetActive(true);

		m_logic.AddTower(field);
		field.tower_object = new_tower;

		if (party == GetPlayerSeat())
		{
			--m_towers_left;
			if (m_towers_left <= 0 && !getGameLogic().partyHasTowers(GetPlayerSeat()))
			{
				setToolMovement();
			}
			else
			{
				MapControl.instance.highlightFieldsTowers(true);
			}
		}
		else
		{
			// A remote placement refreshes the default highlighting on this peer.
			MapControl.instance.highlightFieldsNuke(true, true, true);
			--m__towers_left[party];
		}
	}

	/// <summary>
	/// Runs on every peer with the same gates as doBomb, checked against nuke stock.
	/// </summary>
	[TNet.RFC(RFC_DO_NUKE)]
	private void doNuke(int field_x, int field_y, int party)
	{
		MapField field = MapControl.instance.getField(field_x, field_y);

		if (m_turn_id < GameSetup.AIR_ATTACKS_START_TURN)
		{
			return;
		}

		if (field == null)
		{
			return;
		}
		if (!pause)
		{
			return;
		}
		if (!isValidSeat(party) || m__nukes_left[party] < 1)
		{
			return;
		}

		m_logic.nukeAttack (field);

		if (party == GetPlayerSeat())
		{
			--m_nukes_left;
			m_nuke_used = true;
			if (m_nukes_left <= 0)
			{
				setToolMovement();
			}
			else
			{
				MapControl.instance.highlightFieldsNuke(true);
			}
		}
		else
		{
			--m__nukes_left[party];
		}
	}

	/// <summary>
	/// One tick on every peer. Each undefeated party's armies check whether their moves have ended,
	/// then the count goes down. Every peer schedules the next updateTicks, but only the host sends
	/// it, and at 0 the host ends the turn. With m_ticks already at 0, nothing is scheduled.
	/// </summary>
	[TNet.RFC(RFC_UPDATE_TICKS)]
	private void doUpdateTicks()
	{
		if (m_ticks <= 0)
		{
			return;
		}
		for (int i = 0; i < GameSetup.MAX_PARTIES_COUNT; ++i)
		{
			if (m_logic.isDefeated(i))
			{
				continue;
			}

			Army[] armies = m_logic.GetPartyArmies(i).ToArray();

			if (armies == null)
			{
				continue;
			}
			if (armies.Length<1)
			{
				continue;
			}
			Army[] group = new Army[armies.Length];
			armies.CopyTo(group,0);
			for (int g=0; g<group.Length; ++g)
			{
				group[g].checkEndMove();
			}
		}

		m_ticks--;

		if (m_ticks>0)
		{
			Invoke("updateTicks",getTickTime());
		}
		else
		{
			if (TNManager.isHosting || isSingleplayer())
			{
				send(RFC_END_TURN);
			}
		}
	}

	/// <summary>
	/// Runs on every peer for one move order. The party's order count is spent first, even when the
	/// order is then rejected.
	/// </summary>
	[TNet.RFC(RFC_SET_START_PATH)]
	private void doSetPath(int army_id, int dest_x, int dest_y, int men, int tanks, bool moveFlag, bool shortest)
	{
		Army army = getGameLogic().getArmyByID(army_id,0,-1);
		if (army == null)
		{
			return;
		}

		--m_orders_left[army.getParty()];

		// Moving the flag needs a flag move left; without one, the whole order is dropped after
		// the order was spent. If no flag is present, the flag request is ignored.
		if (moveFlag && (army.hasFlag || army.field.hasFlag))
		{
			if(GetFlagMoves(army.getParty())>0)
			{
				m__flag_moves_left[army.getParty()]--;
			}
			else
			{
				return;
			}
		}
		else
		{
			moveFlag = false;
		}

		// An order counted into negative is not carried out. With 1 order left the count becomes 0
		// and the move applies; with 0 it becomes -1 and is skipped.
		if (m_orders_left[army.getParty()]>=0)
		{
			MapField[] path = getPlayerPath(army.field,
		                                  MapControl.instance.getField(dest_x, dest_y),
		                                  shortest,
		                                  army.getParty());

			MapField to = path == null ? null : path[path.Length-1];

			if (path != null&&PathFinder.getPathTime(path, 0)> GameSetup.MAX_PATH_LENGTH)
			{
				MapField[] new_path =
					PathFinder.findPath(path[0], to, null, army.getParty(), false, false, false, shortest, true);
				if (new_path != null)
				{
					path = new_path;
				}
				else
				{
					path = null;
				}
			}

			if (path != null)
			{
				army.setPath(path, men, tanks, moveFlag, true);
			}
		}

		// During planning, once every seat has used its orders (in single-player, the local seat),
		// the host cancels the timed resume and starts the turn at once.
		if (TNManager.isHosting || isSingleplayer())
		{
			if (pause)
			{
                if (!isSingleplayer())
                {
                    for (int i = 0; i < GameSetup.MAX_PARTIES_COUNT; ++i)
                    {
                        if (m_orders_left[i] > 0)
                        {
                            return;
                        }
                    }
                }
                else
                {
                    if(m_orders_left[GetPlayerSeat()]>0)
                    {
                        return;
                    }
                }
                CancelInvoke("resumeGame");
				resumeGame();
			}
		}
	}

	/// <summary>
	/// Starts a planning phase on every peer. It autosaves in single-player and schedules the
	/// automatic resume after MULTIPLAYER_PAUSE unless autopause is on. It then refills orders,
	/// advances the turn, lets the logic end the turn for each undefeated party, enables the
	/// buttons the stocks allow, and pauses.
	/// </summary>
	[TNet.RFC(RFC_END_TURN)]
	private void doEndTurn()
	{
		if (isSingleplayer() && !isGameOver())
		{
			MapControl.instance.SaveToSlot(0, "game", "state", true);
		}

		// With autopause, planning lasts until all orders are used, through the early resume in
		// doSetPath.
		if (!autopause)
		{
			Invoke("resumeGame", GameSetup.MULTIPLAYER_PAUSE);
		}
		
		for (int i = 0; i < GameSetup.MAX_PARTIES_COUNT; ++i)
		{
			if (!m_logic.isDefeated(i) && TableControl.isSeatOccupied(i))
			{
				m_orders_left[i]=GameSetup.MAX_ORDERS_PER_TURN;
			}
		}

		++m_turn_id;
		for (int i = 0; i < GameSetup.MAX_PARTIES_COUNT; ++i)
		{
			if (!m_logic.isDefeated(i))
			{
				m_logic.EndTurn(i);
			}
		}

		if (m_turn_id >= 1)
		{
			if (m_speeches_left > 0)
			{
				speech_button.isEnabled = true;
			}
			if (!m_logic.isInPact(GetPlayerSeat()) && m_logic.newPactsPossible())
			{
				treaty_button.isEnabled = true;
			}
			else
			{
				treaty_button.isEnabled = false;
			}
		}
		// Air attacks also need at least one airport owned by the local seat.
		if (m_turn_id >= GameSetup.AIR_ATTACKS_START_TURN)
		{
			if (getGameLogic().getPartyAirports(GetPlayerSeat()) !=null &&
			    getGameLogic().getPartyAirports(GetPlayerSeat()).size > 0)
			{
				if (m_nukes_left > 0)
				{
					nuke_button.isEnabled = true;
				}
				if (m_bombs_left > 0)
				{
					bomb_button.isEnabled = true;
				}
			}
		}
		if (m_towers_left > 0 || getGameLogic().partyHasTowers(GetPlayerSeat()))
		{
			tower_button.isEnabled = true;
		}
		if (m_fixes_left > 0)
		{
			fix_button.isEnabled = true;
		}

		pause = true;

		Ziutek.instance.newTurn();

		setToolMovement();
	}

	/// <summary>
	/// Applies a speech for a valid, undefeated seat on every peer.
	/// </summary>
	[TNet.RFC(RFC_GIVE_SPEECH)]
	private void doGiveSpeech(int seat)
	{
		if (!isValidSeat(seat) || m_logic.isDefeated(seat))
		{
			return;
		}
		m_logic.giveSpeech(seat);
	}

	/// <summary>
	/// Applied only on this peer; unlike the RFC handlers it doesn't go through send.
	/// </summary>
	public void doMakeMove(int army_id, int x, int y, int manpower, int tankpower)
	{
		Army army = getGameLogic().getArmyByID(army_id,0,-1);
		
		m_logic.makeMove (army, MapControl.instance.getField (x, y), manpower, tankpower);
	}
	
	public void doLandArmy(int army_id, bool will_move)
	{
		Army army = m_logic.getArmyByID(army_id,0,-1);
		if (army == null)
		{
			return;
		}
		if (m_logic.isDefeated(army.getParty()))
		{
			return;
		}
		
		m_logic.armyLandArmy (army, will_move);
	}

	[TNet.RFC(RFC_INTERNAL_ERROR)]
	private void doInternalError(string error)
	{
		Debug.LogError(error);
		NetManager.showError(error);
	}

	[TNet.RFC(RFC_RESUME_GAME)]
	private void doResumeGame()
	{
		MapControl.instance.highlightFieldsMovement(false);
		setToolMovement();
		pause = false;
	}

	/// <summary>
	/// Restores a saved game, reading in the writer's exact order. First the turn, the seat and a
	/// flags byte (bit 0 autopause, bit 1 easy), then AI data and pacts. Then, per field with x
	/// outer and y inner: condition, friendlyParty only when version &gt; 1, crosses, and a flags
	/// byte (bit 0 toxic, bit 1 tower, bit 2 ship). Finally, per seat, five Int32 counters and its
	/// armies.
	/// </summary>
	public void deserializeGameState(BinaryReader buffer, MapField[,] map, int width, int height, int version)
	{
		m_saved_state = true;

		turnID = buffer.ReadInt32();
		TableControl.instance.takeSeat(buffer.ReadInt32());
		m_player_seat = TableControl.getLocalPlayerSeat();
		byte flags = buffer.ReadByte();
		autopause = (flags & 1) == 0 ? false : true;
		easy = (flags & 2) == 0 ? false : true;
		show_tutorial = false;

		Ziutek.instance.deserializeAIData(buffer);

		m_logic.deserializePacts(buffer);

		int[] field_count = new int[GameSetup.MAX_PARTIES_COUNT];

		for (int x = 0; x < width; ++x)
		{
			for (int y = 0; y<height; ++y)
			{
				// Counts owned land from the already loaded ownership. A seat with no non-sea
				// field is marked defeated below.
				if (map[x,y].ownedByParty >= 0 && !map[x, y].isSea())
				{
					++field_count[map[x,y].ownedByParty];
				}
				map[x, y].condition = buffer.ReadSingle();
				if (version > 1)
				{
					map[x, y].friendlyParty = buffer.ReadSByte();
				}
				map[x, y].crosses = buffer.ReadByte();
				flags = buffer.ReadByte();
				map[x, y].toxic = (flags & 1) == 0 ? false : true;
				if ((flags & 2) != 0)
				{
					MapData.completeFieldCoords(map[x,y],x, y);
					map[x, y].tower = true;
				}
				if ((flags & 4) != 0)
				{
					MapData.completeFieldCoords(map[x, y], x, y);
					map[x, y].ship = (GameObject)Instantiate(ship);
					map[x, y].ship.transform.position = new Vector3(map[x, y].x, 0, map[x, y].y);
				}
			}
		}

		for (int i = 0; i < GameSetup.MAX_PARTIES_COUNT; ++i)
		{
			if (field_count[i] < 1)
			{
				m_logic.setDefeated(i);
			}

			if (i == GetPlayerSeat())
			{
				m_speeches_left = buffer.ReadInt32();
				m_pact_requests_left = buffer.ReadInt32();
				m_nukes_left = buffer.ReadInt32();
				m_bombs_left = buffer.ReadInt32();
				m_towers_left = buffer.ReadInt32();
			}
			else
			{
				m__speeches_left[i] = buffer.ReadInt32();
				m__pact_requests_left[i] = buffer.ReadInt32();
				m__nukes_left[i] = buffer.ReadInt32();
				m__bombs_left[i] = buffer.ReadInt32();
				m__towers_left[i] = buffer.ReadInt32();
			}

			int num_armies = buffer.ReadInt32();
			for (int p = 0; p < num_armies; ++p)
			{
				Army new_army = (Army)Instantiate(instance.army);
				new_army.deserialize(buffer, map, true, version);
			}

		}
	}

	//PactRequests
	
	private void pactRequestBluegaria()
	{
		// Each of these six handlers forwards a fixed seat, 0 through 5, to sendPactRequest.
		sendPactRequest(0);
	}
	
	private void pactRequestVioletnam()
	{
		sendPactRequest(1);
	}
	
	private void pactRequestRedosia()
	{
		sendPactRequest(2);
	}
	
	private void pactRequestGreenland()
	{
		sendPactRequest(3);
	}
	
	private void pactRequestBrownei()
	{
		sendPactRequest(4);
	}
	
	private void pactRequestTurquoistan()
	{
		sendPactRequest(5);
	}
	
	/// <summary>
	/// Asks another seat for a pact if requests remain and neither side is already in a pact. In
	/// multiplayer the request goes only to the receiver: an AI seat's to the host, a human seat's
	/// to that client.
	/// </summary>
	private void sendPactRequest(int to_seat)
	{
		if (to_seat == GetPlayerSeat () ||
		    m_pact_requests_left <= 0 ||
		    m_logic.isInPact(GetPlayerSeat ()) ||
		    m_logic.isInPact(to_seat))
		{
			return;
		}
		if (!isSingleplayer())
		{
			TNet.Player dest_player;
			if (TableControl.isAI(to_seat))
			{
				dest_player = TNManager.GetPlayer(TNManager.hostID);
			}
			else
			{
				dest_player = TNManager.GetPlayer(TableControl.getSeatedClient(to_seat));
			}

			m_tno.Send(RFC_DO_PACT_REQUEST, dest_player, GetPlayerSeat(), to_seat);
		}
		else
		{
			send(RFC_DO_PACT_REQUEST, GetPlayerSeat(), to_seat);
		}
		// The request is spent when sent, whatever the answer.
		m_pact_requests_left--;
		hidePact();
	}
	
	/// <summary>
	/// Handles a received pact request. A peer that isn't the target only acts when it decides for
	/// the target (host, single-player or an AI target) and then accepts at once through newPact.
	/// The local target queues the request for updatePactRequests.
	/// </summary>
	[TNet.RFC(RFC_DO_PACT_REQUEST)]
	private void pactRequest(int seat, int target)
	{
		if (!isValidSeat(seat) || !isValidSeat(target))
		{
			return;
		}
		if (target != GetPlayerSeat())
		{
			if (TNManager.isHosting || isSingleplayer() || TableControl.isAI(target))
			{
				newPact(seat, target);
			}
			return;
		}

		if (m_logic.isInPact(GetPlayerSeat()) ||
		    m_logic.isInPact(seat))
		{
			return;
		}
		if (m_pact_requests == null)
		{
			m_pact_requests = new List<int>();
		}
		m_pact_requests.Add(seat);
	}
	
	private List<int> m_pact_requests;
	
	/// <summary>
	/// Shows the oldest queued request, one at a time, only when no path, movement panel or pact
	/// panel is open and new pacts are possible.
	/// </summary>
	private void updatePactRequests()
	{
		if (m_pact_requests == null || m_pact_requests.Count <= 0)
		{
			return;
		}
		if (m_logic.isInPact(GetPlayerSeat()))
		{
			return;
		}
		if (m_current_path != null)
		{
			return;
		}
		if (!movement_panel.isHidden())
		{
			return;
		}
		if (!pact_request_panel.isHidden())
		{
			return;
		}
		if (!m_logic.newPactsPossible())
		{
			return;
		}
		

		pact_request_panel.show(m_pact_requests[0]);
		m_pact_requests.RemoveAt(0);
	}
	
	/// <summary>
	/// With a target, accepts on that seat's behalf, which only the host, single-player or an AI
	/// target may do. Without one, the local player accepts seat_b, which clears the queue and
	/// closes the panel. Both cases send the pact to every peer.
	/// </summary>
	public void newPact(int seat_b, int target = -1)
	{
		if (target != -1)
		{
			if (!TNManager.isHosting && !isSingleplayer() && !TableControl.isAI(target))
			{
				return;
			}

			if (m_logic.isInPact(target))
			{
				return;
			}

			if (m_logic.isInPact(seat_b))
			{
				return;
			}
			send(RFC_DO_NEW_PACT, target, seat_b);
		}
		else
		{
			if (m_logic.isInPact(GetPlayerSeat()))
			{
				return;
			}

			if (m_logic.isInPact(seat_b))
			{
				return;
			}
			
			send(RFC_DO_NEW_PACT, GetPlayerSeat(), seat_b);

			m_pact_requests.Clear();
			pact_request_panel.hide();
		}
	}
	
	/// <summary>
	/// Adds the pact on every peer unless either seat already has one, and shows pact info when one
	/// side is the local player.
	/// </summary>
	[TNet.RFC(RFC_DO_NEW_PACT)]
	private void doNewPact(int seat_a, int seat_b)
	{
		if (!isValidSeat(seat_a) || !isValidSeat(seat_b))
		{
			return;
		}
		if (m_logic.isInPact(seat_a))
		{
			return;
		}
		
		if (m_logic.isInPact(seat_b))
		{
			return;
		}

		m_logic.addPact(seat_a, seat_b);
		int partner_seat = -1;

		if (seat_a == GetPlayerSeat())
		{
			partner_seat = seat_b;
		}
		if (seat_b == GetPlayerSeat())
		{
			partner_seat = seat_a;
		}

		if (partner_seat >= 0)
		{
			pact_info.show (partner_seat);
		}
	}
	
	public static void internalError(string error)
	{
	}
	
	/// <summary>
	/// Only the host, or single-player, may start the running phase for everyone.
	/// </summary>
	private void resumeGame()
	{
		if (!TNManager.isHosting && !isSingleplayer())
		{
			return;
		}
		
		send(RFC_RESUME_GAME);
	}
	
	/// <summary>
	/// Sends a move order. Clients may only order their own armies; the host and single-player also
	/// send orders for other seats.
	/// </summary>
	public void setPath(Army army, MapField dest, int men, int tanks, bool moveFlag, bool shortest = false)
	{
		if (!TNManager.isHosting && !isSingleplayer())
		{
			if (army.getParty()!=GetPlayerSeat())
			{
				return;
			}
		}
		if (army.getParty() == GetPlayerSeat() && Tutorial.instance != null)
			Tutorial.instance.reportArmyMoved();
		send(RFC_SET_START_PATH,army.getArmyID (),dest.map_x, dest.map_y, men, tanks, moveFlag, shortest);
	}
	
	/// <summary>
	/// Single-player executes the RFC locally at once; otherwise it is sent to TNet.Target.All, so
	/// each handler runs on every peer.
	/// </summary>
	public void send(byte rfcID, params object[] objs)
	{
		if (isSingleplayer())
		{
			m_tno.Execute(rfcID, objs);
		}
		else
		{
			m_tno.Send(rfcID, TNet.Target.All,objs);
		}
	}
	
	private List<PathSpot> m_highlights;

	public MapField[] getPlayerPath(MapField a, MapField b, bool shortest, int seat)
	{
		return PathFinder.findPath (a, b, null, seat, false, false, false, shortest);
	}

	public MapField[] getPlayerPath(MapField a, MapField b)
	{
		return getPlayerPath (a, b, m_shortest_path, GetPlayerSeat());
	}
	
	/// <summary>
	/// Draws the path using a pool of PathSpot markers, destroying extras and creating missing
	/// ones. A null path with a selection and a hovered field shows the no-way marker and hides the
	/// selected army; an empty path only clears. hide_last hides the final marker.
	/// </summary>
	public void updatePathDisplay(MapField[] path, bool hide_last=false)
	{
		if (m_highlights == null)
		{
			m_highlights = new List<PathSpot> ();
		}
		m_current_path = path;
		
		if (m_current_path == null || m_current_path.Length <= 0)
		{
			deletePath();
			if (m_selected != null && m_current_path == null && m_over != null)
			{
				no_way.setPosition(new Vector3(m_over.x,
				                               m_over.getAbsHeight(),
				                               m_over.y + 0.1f));
				no_way.gameObject.SetActive(true);
				if (m_selected.army != null)
				{
					m_selected.army.hide();
				}
			}
			else
			{
				no_way.gameObject.SetActive(false);
				if (m_selected != null && m_selected.army != null)
				{
					m_selected.army.show();
				}
			}
			return;
		}
		no_way.gameObject.SetActive(false);
		if (m_selected != null && m_selected.army != null)
		{
			m_selected.army.show();
		}
		if (m_current_path.Length < m_highlights.Count)
		{
			for (int i = m_highlights.Count-1; i >= m_current_path.Length; --i)
			{
				Destroy(m_highlights[i].gameObject);
				m_highlights.RemoveAt(i);
			}
		}
		if (m_current_path.Length > m_highlights.Count)
		{
			for (int i = m_highlights.Count; i < m_current_path.Length; ++i)
			{
				PathSpot new_spot = (PathSpot)Instantiate(spot);
				m_highlights.Add(new_spot);
			}
		}
		for (int i=0; i<m_current_path.Length; ++i)
		{
			if (hide_last && i == m_current_path.Length-1)
			{
				m_highlights[i].gameObject.SetActive(false);
			}
			else
			{
				// Each marker is placed on the field looked up again from MapControl by its map
				// coordinates.
				MapField field =
					MapControl.instance.getField(m_current_path[i].map_x, m_current_path[i].map_y);
				m_highlights[i].setPosition(new Vector3(field.x,
				                                        field.getAbsHeight(),
				                                        field.y));

				m_highlights[i].gameObject.SetActive(true);
			}
		}
	}
	private void deletePath()
	{
		if (m_highlights == null)
		{
			return;
		}
		foreach (PathSpot p in m_highlights)
		{
			Destroy(p.gameObject);
		}
		m_highlights.Clear();
		m_current_path = null;
	}
	
	/// <summary>
	/// Unowned fields get no army.
	/// </summary>
	public static void AddArmy(MapField field, int manpower, int tankpower, float morale)
	{
		if(field.ownedByParty<0)
		{
			return;
		}

		field.army = (Army)Instantiate(instance.army);
		field.army.initialize (field, manpower, tankpower, morale);
	}
	
	public void hideCursor()
	{
		m_cursor_hidden = true;
		if (m_cursor != null)
		{
			m_cursor.SetActive(false);
		}
	}
	
	public void showCursor()
	{
		m_cursor_hidden = false;
		if (m_cursor != null)
		{
			m_cursor.SetActive(true);
		}
	}

	/// <summary>
	/// In single-player this exits at once by rejoining channel 0, resetting and reloading the game
	/// scene. In multiplayer it asks for confirmation.
	/// </summary>
	private void showCapitulateWindow()
	{
		if (isSingleplayer())
		{
			TNManager.JoinChannel(0, null, GameSetup.VERSION_INT);
			BackToLobby.resetStuff();
            UnityEngine.Application.LoadLevel("game");
		}
		else
		{
			capitulation_confirm.SetActive(true);
		}
	}

	private void hideCapitulateWindow()
	{
		capitulation_confirm.SetActive(false);
	}

	
	/// <summary>
	/// Marks the game over, drops the single-player save key and, after a 4 second delay, shows the
	/// lost screen in the local and conqueror colors.
	/// </summary>
	public void gameOver(int conqueror)
	{
		m_game_over = true;

		if (isSingleplayer())
		{
			PlayerPrefs.DeleteKey("game_state");
		}
		StartCoroutine(doGameOver(conqueror));
	}

	System.Collections.IEnumerator doGameOver (int conqueror)
	{
		yield return new WaitForSeconds (4);
		if (SoundTrack.instance != null)
		{
			SoundTrack.instance.stopBackground(false);
			SoundTrack.instance.cutToMenu();
		}
		DisplayManager.setScreen(DisplayManager.Screens.GameLost);
		screen_losing_flags_conquered.color = GameSetup.PARTY_COLORS[GetPlayerSeat()];

		if (conqueror >= 0)
		{
			screen_losing_flags_conqueror.gameObject.SetActive (true);
			screen_losing_flags_conqueror.color = GameSetup.PARTY_COLORS[conqueror];
		}
		else
		{
			screen_losing_flags_conqueror.gameObject.SetActive (false);
			Debug.LogError("No conqueror");
		}
		screen_losing_header.text = "Congratulations! "+"You were defeated in " + m_turn_id + " turns";
	}
	
	/// <summary>
	/// Marks the game won. In single-player on normal difficulty it records the win under a key
	/// built from the map id (or custom), the map hash and the seat; map 3, hash abc and seat 0
	/// give m_won_3_abc_0. When that flag is set, two stats are also submitted through
	/// Application.ExternalCall.
	/// </summary>
	public void gameWon()
	{
		m_game_over = true;
		if (isSingleplayer())
		{
			PlayerPrefs.DeleteKey("game_state");
		}

		StartCoroutine(doGameWon());
		if (isSingleplayer() && !easy)
		{
			string map_key = MapControl.instance.getMapID() >= 0 ? MapControl.instance.getMapID().ToString() : "custom";
			string hash = MapControl.instance.getOriginalHash();
			
			string key = "m_won_" + map_key + "_" + hash + "_" + GetPlayerSeat ();
            PlayerPrefs.SetInt(key, 1);
            PlayerPrefs.Save();
			if (Kongregate.is_kongregate && isSingleplayer())
			{
				Application.ExternalCall ("kongregate.stats.submit", "WarWon", 1);
				Application.ExternalCall ("kongregate.stats.submit", "Blitzkrieg", m_turn_id);
			}

		}
	}
	
	public System.Collections.IEnumerator doGameWon()
	{
		yield return new WaitForSeconds (4);
		if (SoundTrack.instance != null)
		{
			SoundTrack.instance.stopBackground(false);
			SoundTrack.instance.cutToMenu();
		}
		screen_winning_header.text = "You conquered all the world in " + m_turn_id + " turns!";
		DisplayManager.setScreen(DisplayManager.Screens.GameWon);
	}
	
	private void showSpeech()
	{
		if(m_speeches_left<=0)
		{
			return;
		}
		DisplayManager.setScreen(DisplayManager.Screens.Speech);
	}
	
	private void hideSpeech()
	{
		DisplayManager.setScreen(DisplayManager.Screens.Game);
	}
	
	private void showPact()
	{
		DisplayManager.setScreen(DisplayManager.Screens.Pact);
	}
	
	private void hidePact()
	{
		DisplayManager.setScreen(DisplayManager.Screens.Game);
	}
	
	/// <summary>
	/// Local speech. It returns to the game screen, spends one speech, disables the button at 0 and
	/// broadcasts; the effect happens in doGiveSpeech.
	/// </summary>
	private void giveSpeech()
	{
		hideSpeech();
		if (m_speeches_left <= 0)
		{
			return;
		}
		--m_speeches_left;
		if (m_speeches_left <= 0 )
		{
			speech_button.isEnabled = false;
		}

	   send(RFC_GIVE_SPEECH, GetPlayerSeat());
	}
	/// <summary>
	/// Speech for another seat. Only the host, single-player or an AI seat may send it.
	/// </summary>
	public void giveSpeech(int seat)
	{
		if (!TNManager.isHosting && !isSingleplayer() && !TableControl.isAI(seat))
		{
			return;
		}

		send(RFC_GIVE_SPEECH, seat);
	}
}
