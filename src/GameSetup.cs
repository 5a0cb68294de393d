using UnityEngine;

/// <summary>
/// Central table of game constants; the per-party arrays below are indexed by party number 0..5 and
/// the per-field arrays by field type.
/// </summary>
public class GameSetup
{
	/// <summary>
	/// VERSION and VERSION_INT are both derived from this value and _BUILD.
	/// </summary>
	private static readonly float _VERSION = 0.81f;
	private static readonly int _BUILD = 4;

	public static string VERSION
	{
		get {
			// Gives "0.81.004". float.ToString() uses the current culture, so some locales print a
			// comma instead of the first dot.
			return _VERSION.ToString()+"."+_BUILD.ToString("D3");
		}
	}

	/// <summary>
	/// Packs version and build into one integer: 0.81 * 100000 = 81000, plus build 4 gives 81004.
	/// </summary>
	public static int VERSION_INT
	{
		get {
			// Each 0.01 version step adds 1000, so _BUILD must stay below 1000 or it collides with
			// the next version.
			float i = _VERSION*100000;
			// The cast truncates, so a product landing just under a whole number would lose one.
			return (int)i + _BUILD;
		}
	}

	// capital positions on map (in %)
	public static readonly float[,] CAPITAL_POSITIONS = new float[,] {
		{0.35f - 0.0f, 0.2f},
		{0.65f + 0.0f, 0.2f}, 
		{0.8f + 0.0f, 0.5f}, 
		{0.65f + 0.0f, 0.8f}, 
		{0.35f - 0.0f, 0.8f}, 
		{0.2f - 0.0f, 0.5f}
	};
	
	// list of available colors
	public static readonly Color[] PARTY_COLORS_BORDERS = new Color[] {
		new Color(0.0f, 0.4f, 1.0f),
		new Color(1.0f, 0.0f, 1.0f),
		new Color(1.0f, 0.0f, 0.0f), 
		new Color(0.4f, 1.0f, 0.0f), 
		new Color(0.7f, 0.5f, 0.0f), 
		new Color(0.0f, 0.7f, 0.5f)
	};

	/// <summary>
	/// Every per-party array holds MAX_PARTIES_COUNT entries and must keep the same party order as
	/// PARTY_NAMES.
	/// </summary>
	public static readonly Color[] PARTY_COLORS = new Color[] {
		new Color(0.0f, 0.30f, 0.9f),
		new Color(0.7f, 0.0f, 0.8f),
		new Color(1.0f, 0.03f, 0.03f), 
		new Color(0.0f, 0.60f, 0.0f), 
		new Color(0.7f, 0.5f, 0.0f), 
		new Color(0.0f, 0.5f, 0.5f)
	};

	public static readonly Color[] PARTY_COLORS_DARK = new Color[] {
		new Color(0.2f, 0.2f, 1.0f),
		new Color(1.0f, 0.0f, 1.0f), 
		new Color(1.0f, 0.0f, 0.0f), 
		new Color(0.0f, 1.0f, 0.0f), 
		new Color(0.7f, 0.5f, 0.0f), 
		new Color(0.0f, 0.5f, 0.5f)
	};

	public static readonly Color[] PARTY_COLORS_LIGHT = new Color[] {
		new Color(0.3f, 0.7f, 1.0f), 
		new Color(1.0f, 0.4f, 1.0f), 
		new Color(1.0f, 0.6f, 0.6f), 
		new Color(0.5f, 0.9f, 0.5f), 
		new Color(0.8f, 0.7f, 0.5f), 
		new Color(0.4f, 0.7f, 0.7f)
	};

	// parties text colors
	public static readonly string[] PARTY_COLORS_HTML = new string[] {
		"[3333ff]",
		"[dd33ff]", 
		"[ff3333]", 
		"[33ff33]", 
		"[dd8833]", 
		"[338877]"
	};

	/// <summary>
	/// Entries are "[rrggbb]" inline colour markup and are meant to be inserted directly into UI
	/// text.
	/// </summary>
	public static readonly string[] PARTY_COLORS_HTML_DARK = new string[] {
		"[0000cc]",
		"[8800aa]", 
		"[aa0000]", 
		"[007700]", 
		"[aa2200]", 
		"[005544]"
	};

	public static readonly string[] PARTY_COLORS_HTML_LIGHT = new string[] {
		"[ddddff]", 
		"[ffccff]", 
		"[ffcccc]", 
		"[ccffcc]", 
		"[ffffcc]", 
		"[ccffdd]"
	};

	public static readonly string[] PARTY_DESCRIPTION = new string[] {
		"Here in Bluegaria we\ntreasure the freedom\nmore than anything else.\nHence we find it our duty\nto liberate all the world's\noppressed resources.", 
		"We, Violetnamians,\ndon't really want to bother\nanyone, but come on,\njust look at them spoiling\nthe landscape with their\nugly faces, yuck!", 
		"Oh sunny Redosia,\nour beloved land!\nBless your jolly folk!\nFor we love wine,\nwomen, song and\ndancing on the graves\nof our enemies.", 
		"We strongly believe that\none day all of the people\nin the world will live\ntogether in peace and\nharmony as slaves to\nour great nation.", 
		"This is an economic\nimperative to adjust the current\ngeopolitical balance in favor\nof a more prospective entity.\nWe suggest what we consider\nthe most optimal solution:\nyou move somewhere else;\nwe take your stuff.", 
		"We are genuinely sorry\nfor the other nations\nnot being us.\nThis must suck big time."
	};

	// random party setup name string
	public static readonly string[] SYMBOLS = new string[] {"Ô ", "Ó ", "Ò "};

	// party names
	public static readonly string[] PARTY_NAMES = new string[] {
		"Bluegaria", 
		"Violetnam", 
		"Redosia", 
		"Greenland", 
		"Amberica", 
		"Turquoistan"
	};
	
	// party generals
	public static readonly string[] GENERALS = new string[] {
		"Adi", 
		"Joseph", 
		"Kim", 
		"Benito", 
		"Hideki", 
		"Paco"
	};

	// field names
	public static readonly string[] FIELD_TYPE_NAMES = new string[] {
		"Grassland",
		"Desert",
		"Farmland",
		"Forest",
		"Winter Wonderland",
		"Airport",
		"Factory",
		"Town",
		"City",
	};
	/// <summary>
	/// There is no range check: a type outside 0..8 throws IndexOutOfRangeException.
	/// </summary>
	public static string getFieldTypeName(int type) {
		return FIELD_TYPE_NAMES[type];
	}

	// field worths
	public static readonly int[] FIELD_WORTH = new int[] {
		10, // "Grassland",
		0, // "Desert",
		50, // "Farmland",
		20, // "Forest",
		0, // "Winter Wonderland",
		0, // "Airport",
		100, // "Factory",
		100, // "Town",
		200, // "City"
	};

	// field manpower
	public static readonly int[] FIELD_MANPOWER = new int[] {
		0, // "Grassland",
		0, // "Desert",
		0, // "Farmland",
		0, // "Forest",
		0, // "Winter Wonderland",
		0, // "Airport",
		0, // "Factory",
		50, // "Town",
		100, // "City"
	};

	// field tanks
	public static readonly int[] FIELD_TANKPOWER = new int[] {
		0, // "Grassland",
		0, // "Desert",
		0, // "Farmland",
		0, // "Forest",
		0, // "Winter Wonderland",
		0, // "Airport",
		150, // "Factory",
		0, // "Town",
		0, // "City"
	};

	// max count of parties
	public static readonly int MAX_PARTIES_COUNT  = 6;

	// tick interval
	public static readonly float TICK_INTERVAL = 1;

	// callup ticks interval
	public static readonly int CALLUP_TICKS_INTERVAL = 12; // 12 ticks

	// time scale
	public static readonly float TIME_SCALE = 2;

	// maximum level on which buildings and other objects may exist
	public static readonly int MAX_DEST_LEVEL_FOR_OBJECTS = 3;

	// count of magic flag moves per party per game
	public static readonly int FLAG_MOVES = 3;

	// count of dictator speeches per party per game
	public static readonly int SPEECHES_AMOUNT = 1;

	/// <summary>
	/// Count of pact requests per party per game.
	/// </summary>
	public static readonly int PACT_REQUEST_AMOUNT = 2;

	// count of nukes to use per party per game
	public static readonly int NUKES_AMOUNT = 1;

	// count of bombs to use per party per game
	public static readonly int BOMBS_AMOUNT = 3;

	// count of towers to build per party per game
	public static readonly int TOWERS_AMOUNT = 5;

	// count of fixes per party per game
	public static readonly int FIXES_AMOUNT = 5;

	// max orders per turn
	public static readonly int MAX_ORDERS_PER_TURN = 4;

	// maximum length of path
	public static readonly int MAX_PATH_LENGTH = 12;

	// maximum range of airport (in ticks)
	public static readonly int AIRPORT_RANGE = 100;

	// turn from which air attacks are allowed
	public static readonly int AIR_ATTACKS_START_TURN = 4;

	// multiplayer pause
	public static readonly int MULTIPLAYER_PAUSE = 40;

	// elevation level
	public static readonly float ELEVATION_MOUNTAIN = 1.2f;
	/// <summary>
	/// Elevation level for ports, paired with ELEVATION_MOUNTAIN above.
	/// </summary>
	public static readonly float ELEVATION_PORT = 0.1f;

	// morale levels
	public static readonly float MIN_MORALE = 0.25f;

	// capacity multiplier
	public static readonly int MAX_CAPACITY_MULTIPLIER = 15;

	// how many saves are supported
	public static readonly int SAVE_SLOTS_COUNT = 10;
}
