/*
 * Holds one hex cell: its world position, six neighbor links, the colors MapData computes, mesh
 * and scene-object references, and gameplay queries for output and minimap color. Several base
 * properties are hidden by versions with side effects. A change of owner can drop the flag and set
 * the friendly party. Flag and friendly changes refresh the label, and toxic or height changes can
 * trigger a contamination update. Harbour and port-town results are cached outside the editor.
 */
using UnityEngine;
using System.Collections.Generic;

public class MapField : FieldBase {
	public MapField()
		: base() {
		init();
	}

	private Army m_army;
	private GameObject mShip;

	public static int[] SERIALIZATION_TYPE_CONV = new int[] { 0, 1, 2, 3, 4, 9, 5, 6, 7, 8 };

	public float x;
	public float y;

	public bool dummy;

	public Color color;
	public Color current_color;

	public Color sea_color;
	public Color current_sea_color;

	public Color clouds_color;

	public int crosses = 0;

	public int map_vid;
	public int map_vcn;
	public int map_iid;
	public int map_icn;

	public int flora_vcn;
	public int roads_vcn;

	public int layers_vid;

	public float last_condition = 1.0f;

	public CityName label;
	public IExplodable explodable;

	public GameObject harbour;
	public GameObject tower_object;

	public Smoke smoke;

	public bool border;

	public bool[] can_nuke;
	public bool[] can_bomb;

	public bool[] air_safe;
	public int air_unreachable = 0;

	public bool claimed = false;

	public MapField[] neighbors;
	public int flora_vid = -1;
	public int roads_vid = -1;

	public int pathfinder_cost = -1;
	public int area = -1;

	public Army army {
		get {
			return m_army;
		}
		set {
			m_army = value;
		}
	}

	/// <summary>
	/// The old owner is read before assignment. Once the game has started, a flagged cell that
	/// changes owner loses its flag, and the old owner's party flag is cleared. The first owner of
	/// an unowned Town-or-above cell becomes its friendly party.
	/// </summary>
	public new int ownedByParty {
		get {
			return base.ownedByParty;
		}
		set {
			if (GameManager.isGameStarted()) {
				if (hasFlag && value != base.ownedByParty) {
					hasFlag = false;
					GameManager.getGameLogic().SetPartyFlag(base.ownedByParty, null);
				}
			}
			if (base.ownedByParty < 0 && type >= FieldType.Town) {
				friendlyParty = value;
			}
			base.ownedByParty = value;
			if (area > -1) {
				if (Ziutek.instance != null) {
					Ziutek.instance.updateAreaOfField(this);
				}
			}
		}
	}

	public new bool hasFlag {
		get {
			return base.hasFlag;
		}
		set {
			base.hasFlag = value;
			if (label != null) {
				label.updateLabel(label.getCityName());
			}
		}
	}

	public new FieldType type {
		get {
			return base.type;
		}
		set {
			base.type = value;
		}
	}

	public new int friendlyParty {
		get {
			return base.friendlyParty;
		}
		set {
			base.friendlyParty = value;
			if (label != null) {
				label.updateLabel(label.getCityName());
			}
		}
	}

	public Vector3 get3DPosition() {
		return new Vector3(x, isSea() ? 0.0f : height, y);
	}

	public GameObject ship {
		get {
			return mShip;
		}
		set {
			mShip = value;
		}
	}

	/// <summary>
	/// A cell counts as unreachable once the count reaches the number of airports.
	/// </summary>
	public bool isAirUnreachable() {
		return air_unreachable >= GameManager.getGameLogic().getAirports().size;
	}

	/// <summary>
	/// Called from the constructor; the owner and friendly assignments go through the setters
	/// above.
	/// </summary>
	public void init() {
		neighbors = new MapField[6];

		can_bomb = new bool[GameSetup.MAX_PARTIES_COUNT];
		can_nuke = new bool[GameSetup.MAX_PARTIES_COUNT];

		air_safe = new bool[GameSetup.MAX_PARTIES_COUNT];

		color = current_color = Color.black;
		sea_color = current_sea_color = Color.black;

		ownedByParty = -1;
		friendlyParty = -1;
	}

	/// <summary>
	/// The -1 height that MapData gives to filled-in cells also counts as sea.
	/// </summary>
	public bool isSea() {
		return height <= 0.0f;
	}

	public bool isMountains() {
		return height >= GameSetup.ELEVATION_MOUNTAIN;
	}

	private bool? m_is_harbour;
	/// <summary>
	/// The editor always rechecks; in play, the first result is kept.
	/// </summary>
	public bool isHarbour() {
		if (MapControl.instance.editor) {
			return checkIfHarbour();
		} else {
			if (!m_is_harbour.HasValue) {
				m_is_harbour = checkIfHarbour();
			}
			return m_is_harbour.Value;
		}
	}

	public bool checkIfHarbour() {
		if (!isSea()) {
			return false;
		}
		for (int i = 0; i < 6; ++i) {
			if (neighbors[i] != null && neighbors[i].type >= FieldType.Town) {
				return true;
			}
		}
		return false;
	}

	private bool? m_is_porttown;
	/// <summary>
	/// Unlike isHarbour, this recomputes on every call until the game has started.
	/// </summary>
	public bool isPortTown() {
		if (type < FieldType.Town) {
			return false;
		}
		if (MapControl.instance.editor) {
			return checkIfPortTown();
		} else {
			if (!m_is_porttown.HasValue || !GameManager.isGameStarted()) {
				m_is_porttown = checkIfPortTown();
			}
			return m_is_porttown.Value;
		}
	}

	public bool checkIfPortTown() {
		if (type < FieldType.Town) {
			return false;
		}
		for (int i = 0; i < 6; ++i) {
			if (neighbors[i] != null && neighbors[i].isSea()) {
				return true;
			}
		}
		return false;
	}

	public int power {
		get {
			if (army != null) {
				return army.power;
			}
			return 0;
		}
	}

	public int manpower {
		get {
			if (army != null) {
				return (int)army.manpower;
			}
			return 0;
		}
	}

	public int tankpower {
		get {
			if (army != null) {
				return (int)army.tankpower;
			}
			return 0;
		}
	}

	public float morale {
		get {
			if (army != null) {
				return army.morale;
			}
			return 0;
		}
	}

	public float getAbsHeight() {
		return height <= 0 ? 0 : height;
	}

	/// <summary>
	/// Gives 0 for toxic, sea or mountain cells. Otherwise it is worth times condition, rounded up,
	/// so worth 3 at condition 0.5 gives 2.
	/// </summary>
	public int getCapacity() {
		if (toxic || isSea() || isMountains()) {
			return 0;
		}
		return Mathf.CeilToInt(GameSetup.FIELD_WORTH[(int)type] * condition);
	}

	/// <summary>
	/// The value is doubled for the friendly party's seat: a base of 2 at condition 0.4 gives 1, or
	/// 2 for that seat.
	/// </summary>
	public int getManpowerPerTurn(int seat) {
		if (toxic || isSea() || isMountains()) {
			return 0;
		}
		int man = Mathf.CeilToInt(GameSetup.FIELD_MANPOWER[(int)type] * condition);
		if (friendlyParty == seat) {
			man *= 2;
		}
		return man;
	}

	public int getTankpowerPerTurn(int seat) {
		if (toxic || isSea() || isMountains()) {
			return 0;
		}
		int atk = Mathf.CeilToInt(GameSetup.FIELD_TANKPOWER[(int)type] * condition);
		if (friendlyParty == seat) {
			atk *= 2;
		}
		return atk;
	}

	public string getCityName() {
		if (label == null) {
			return string.Empty;
		}
		return label.getCityName();
	}

	/// <summary>
	/// Checked in priority order: a flag shows its owner's color; a type beyond Snow is brown; an
	/// army shows its party's color on sea and black on land. After that come sea, owned land (full
	/// color on borders, light elsewhere), mountains, roads and terrain type.
	/// </summary>
	public Color getSimpleColor() {
		if (hasFlag) {
			return GameSetup.PARTY_COLORS[ownedByParty];
		}
		if (type > FieldType.Snow) {
			return new Color(0.4f, 0.2f, 0.2f);
		}
		if (power > 0) {
			if (isSea()) {
				return GameSetup.PARTY_COLORS[army.getParty()];
			}
			return new Color(0, 0, 0);
		}
		if (isSea()) {
			return new Color(0.1f, 0.2f, 0.3f, 0.85f);
		}
		if (ownedByParty >= 0) {
			return border ? GameSetup.PARTY_COLORS[ownedByParty] : GameSetup.PARTY_COLORS_LIGHT[ownedByParty];
		}
		if (isMountains()) {
			return new Color(0.6f, 0.6f, 0.6f, 0.95f);
		}
		if (road) {
			return new Color(0.3f, 0.3f, 0.4f, 0.95f);
		}
		Color c = new Color(0.4f, 0.2f, 0.2f, 0.95f);
		switch (type) {
		case FieldType.Snow:
			c = new Color(1.0f, 1.0f, 1.0f);
			break;
		case FieldType.Sand:
			c = new Color(0.8f, 0.8f, 0.4f, 0.95f);
			break;
		case FieldType.Grass:
			c = new Color(0.5f, 0.7f, 0.3f, 0.95f);
			break;
		case FieldType.Forest:
			c = new Color(0.2f, 0.4f, 0.2f, 0.95f);
			break;
		case FieldType.Field:
			c = new Color(1.0f, 0.6f, 0.2f, 0.95f);
			break;
		}
		return c;
	}

	/// <summary>
	/// Destroys each attached object and clears its reference; a tower cell also leaves the game's
	/// tower list.
	/// </summary>
	public void destroyObject() {
		if (explodable != null) {
			GameObject.Destroy(explodable.getObject().gameObject);
			explodable = null;
		}
		if (tower_object != null) {
			GameObject.Destroy(tower_object);
			tower_object = null;
		}
		if (harbour != null) {
			GameObject.Destroy(harbour);
			harbour = null;
		}
		if (label != null) {
			GameObject.Destroy(label.gameObject);
			label = null;
		}
		if (tower) {
			GameManager.getGameLogic().getTowers().Remove(this);
		}
	}

	public new bool toxic {
		get {
			return base.toxic;
		}
		set {
			// The refresh runs only on an actual change, before the new value is stored.
			if (base.toxic != value) {
				MapControl.instance.doUpdateContamination();
			}
			base.toxic = value;
		}
	}

	public new float height {
		get {
			return base.height;
		}
		set {
			// Height changes trigger a refresh only on toxic cells.
			if (base.height != value) {
				if (toxic) {
					MapControl.instance.doUpdateContamination();
				}
			}
			base.height = value;
		}
	}

	public float getCCondition() {
		return Mathf.Clamp01(condition);
	}

	/// <summary>
	/// Measured in world x/y units, not grid steps.
	/// </summary>
	public float distance(MapField b) {
		float xx = Mathf.Pow(x - b.x, 2.0f);
		float yy = Mathf.Pow(y - b.y, 2.0f);
		return Mathf.Sqrt(xx + yy);
	}
}
