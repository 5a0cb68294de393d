/*
 * Drives the map editor scene: each frame it moves a cursor onto the hovered field and shows the
 * panel for the current tool. It then checks whether that tool may act on the field, and while the
 * left mouse button is held it applies the tool. UI handlers only switch m_tool and the selected
 * nation. The painting methods change field type, height, roads, ownership, flags and armies and
 * push the result to MapControl. Height edits go through elevationSet or straight to updateField,
 * which keeps towns level with their land neighbours and redraws touched chunks. mCapitals records
 * which field holds each nation's flag and is rebuilt by OnMapUpdated after a map loads.
 */
using System;
using UnityEngine;

public class EditorManager : MonoBehaviour
{
	public enum Tools : byte
	{
		ElevationUp,
		ElevationDown,
		Desert,
		Field,
		Forest,
		Grass,
		Lowlands,
		Mountains,
		Object,
		Target,
		Remove,
		Road,
		Sea,
		Snow,
		Nation,
		Army
	}

	public Transform static_objects;

	public Transform dynamic_objects;

	public GameObject save_panel;

	public GameObject save_panel_standalone;

	public GameObject exit_confirmation;

	public GameObject city_name_tool;

	public UICheckbox random_name;

	public UILabel new_name;

	public GameObject nation_tool;

	public UIButton[] nation_buttons;

	public UIButton nation_neutral_button;

	public EditorArmySetup army_tool;

	public Army army;

	/// <summary>
	/// Set by updateInput when the current tool may not act on the hovered field; while true, no
	/// tool is applied that frame.
	/// </summary>
	private bool m_no_way;

	/// <summary>
	/// Static hovered field shared with other code through getHoveredField and setHoveredField;
	/// null means the pointer is over no field, which also hides painting and leaves the cursor
	/// where it was.
	/// </summary>
	private static MapField m_over;

	private MapField[] m_current_path;

	private GameObject m_cursor;

	private bool m_cursor_hidden;

	/// <summary>
	/// One slot per party index, holding the field that carries that party's capital flag or null
	/// when the party has none yet.
	/// </summary>
	private MapField[] mCapitals;

	private static EditorManager m_instance;

	private bool m_camera_centered;

	private bool m_map_loaded;

	private bool mSelectTarget;

	/// <summary>
	/// Field the tool was last applied to while the mouse button stayed down; most painters return
	/// early on it so holding the button over one field does not repeat the edit every frame, and
	/// it is cleared on release.
	/// </summary>
	private MapField m_last_selected;

	/// <summary>
	/// Nation index used by the Target, Nation and related tools; -1 means neutral or no nation
	/// chosen.
	/// </summary>
	private int mSelectedNation = -1;

	private EditorManager.Tools m_tool = EditorManager.Tools.Lowlands;

	/// <summary>
	/// Clears the static singleton and hovered field, since static values outlive this component
	/// when another scene is loaded.
	/// </summary>
	public static void resetStuff()
	{
		EditorManager.m_instance = null;
		EditorManager.m_over = null;
	}

	public bool isNoWay()
	{
		return this.m_no_way;
	}

	public static MapField getHoveredField()
	{
		return EditorManager.m_over;
	}

	public static void setHoveredField(MapField field)
	{
		EditorManager.m_over = field;
	}

	/// <summary>
	/// Counts party slots without a capital flag; with six parties and two flags placed, it returns
	/// 4.
	/// </summary>
	public object GetRemainingCapitalsCount()
	{
		int count = 0;
		for (int i = 0; i < GameSetup.MAX_PARTIES_COUNT; i++)
		{
			if (this.mCapitals[i] == null)
			{
				count++;
			}
		}
		return count;
	}

	public EditorManager.Tools getTool()
	{
		return this.m_tool;
	}

	public static EditorManager instance
	{
		get
		{
			return EditorManager.m_instance;
		}
	}

	/// <summary>
	/// Only the first EditorManager to start becomes the shared instance. The capital table must
	/// exist before updateMap starts loading, and all tool panels begin hidden until updateInput
	/// turns the right one on.
	/// </summary>
	private void Start()
	{
		if (EditorManager.m_instance == null)
		{
			EditorManager.m_instance = this;
		}
		this.mCapitals = new MapField[GameSetup.MAX_PARTIES_COUNT];
		this.m_cursor = GameObject.Find("Cursor");
		this.hideCursor();
		Cameraman.setEditorMode(true);
		this.save_panel.SetActive(false);
		this.save_panel_standalone.SetActive(false);
		this.exit_confirmation.SetActive(false);
		this.city_name_tool.SetActive(false);
		this.nation_tool.SetActive(false);
		this.army_tool.gameObject.SetActive(false);
		this.updateMap();
	}

	private void Update()
	{
		// Centring is deferred to the first Update and done once.
		if (!this.m_camera_centered)
		{
			Cameraman.instance.center();
			this.m_camera_centered = true;
		}
		if (EditorManager.m_over != null)
		{
			// Map coordinates x and y become world x and z, and the cursor sits at the field's
			// absolute height.
			this.m_cursor.transform.position = new Vector3(EditorManager.m_over.x, EditorManager.m_over.getAbsHeight(), EditorManager.m_over.y);
			if (this.m_cursor_hidden)
			{
				this.showCursor();
			}
		}
		this.updateInput();
	}

	/// <summary>
	/// The map is built from Lobby data when it exists, with -1 as the id; otherwise it is loaded
	/// by Lobby.mapID. The equality flag returned with the size is not used here.
	/// </summary>
	public void updateMap()
	{
		bool equal;
		Vector2 size = Lobby.getEditorMapSize(out equal);
		MapControl.instance.width = (int)size.x;
		MapControl.instance.height = (int)size.y;
		if (Lobby.getData() != null)
		{
			MapControl.instance.initialize(DisplayManager.Screens.Null, -1, Lobby.getData());
		}
		else
		{
			MapControl.instance.initialize(DisplayManager.Screens.Null, Lobby.mapID, null);
		}
	}

	/// <summary>
	/// Rebuilds the capital table by scanning every field. A flagged field with an owner fills that
	/// party's slot, and if two fields claim one party the later one in column-then-row order wins.
	/// Flagged fields without an owner lose their flag. Setting m_map_loaded is what lets Save open
	/// the save panel.
	/// </summary>
	private void OnMapUpdated(bool changed)
	{
		this.mCapitals = new MapField[GameSetup.MAX_PARTIES_COUNT];
		for (int i = 0; i < MapControl.instance.width; i++)
		{
			for (int j = 0; j < MapControl.instance.height; j++)
			{
				MapField field = MapControl.instance.getField(i, j);
				if (field.hasFlag)
				{
					if (field.ownedByParty >= 0)
					{
						this.mCapitals[field.ownedByParty] = field;
					}
					else
					{
						this.RemoveTarget(field);
					}
				}
			}
		}
		this.m_map_loaded = true;
		MapControl.instance.doUpdateBorders();
	}

	/// <summary>
	/// Re-enables all nation buttons, then disables the chosen one so it shows in the red disabled
	/// colour as the selection. For -1, no button is marked.
	/// </summary>
	private void SelectNationForTarget(int nation)
	{
		for (int i = 0; i < GameSetup.MAX_PARTIES_COUNT; i++)
		{
			this.nation_buttons[i].isEnabled = true;
			this.nation_buttons[i].disabledColor = Color.red;
		}
		this.mSelectedNation = nation;
		if (nation < 0)
		{
			return;
		}
		this.nation_buttons[nation].isEnabled = false;
	}

	/// <summary>
	/// Same marking as for targets, but the neutral button takes part: it is disabled when neutral
	/// (-1) is chosen and enabled otherwise.
	/// </summary>
	private void SelectNationForLand(int nation)
	{
		for (int i = 0; i < GameSetup.MAX_PARTIES_COUNT; i++)
		{
			this.nation_buttons[i].isEnabled = true;
			this.nation_buttons[i].disabledColor = Color.red;
		}
		this.mSelectedNation = nation;
		if (nation < 0)
		{
			this.nation_neutral_button.isEnabled = false;
		}
		else
		{
			this.nation_neutral_button.isEnabled = true;
			this.nation_buttons[nation].isEnabled = false;
		}
	}

	/// <summary>
	/// Capital placement and land painting mark the selection differently, so the mode flag set by
	/// EditCapital or EditNation picks the marker.
	/// </summary>
	private void SelectNation(int nation)
	{
		if (this.mSelectTarget)
		{
			this.SelectNationForTarget(nation);
		}
		else
		{
			this.SelectNationForLand(nation);
		}
	}

	private void SelectBluegaria()
	{
		this.SelectNation(0);
	}

	private void SelectVioletnam()
	{
		this.SelectNation(1);
	}

	private void SelectRedosia()
	{
		this.SelectNation(2);
	}

	private void SelectGreenland()
	{
		this.SelectNation(3);
	}

	private void SelectAmberica()
	{
		this.SelectNation(4);
	}

	private void SelectTurquoistan()
	{
		this.SelectNation(5);
	}

	/// <summary>
	/// Neutral always goes through the land marker, since capitals need a real nation.
	/// </summary>
	private void SelectNeutral()
	{
		this.SelectNationForLand(-1);
	}

	private void EditLowlands()
	{
		this.m_tool = EditorManager.Tools.Lowlands;
	}

	private void EditMountains()
	{
		this.m_tool = EditorManager.Tools.Mountains;
	}

	private void EditSea()
	{
		this.m_tool = EditorManager.Tools.Sea;
	}

	private void EditDesert()
	{
		this.m_tool = EditorManager.Tools.Desert;
	}

	private void EditField()
	{
		this.m_tool = EditorManager.Tools.Field;
	}

	private void EditGrass()
	{
		this.m_tool = EditorManager.Tools.Grass;
	}

	private void EditForest()
	{
		this.m_tool = EditorManager.Tools.Forest;
	}

	private void EditSnow()
	{
		this.m_tool = EditorManager.Tools.Snow;
	}

	private void EditRoad()
	{
		this.m_tool = EditorManager.Tools.Road;
	}

	private void EditObject()
	{
		this.m_tool = EditorManager.Tools.Object;
	}

	/// <summary>
	/// Capitals cannot be neutral, so the neutral button is hidden and the stored nation is marked
	/// again; if it is -1, setTarget refuses until a nation is picked.
	/// </summary>
	private void EditCapital()
	{
		this.m_tool = EditorManager.Tools.Target;
		this.mSelectTarget = true;
		this.nation_neutral_button.gameObject.SetActive(false);
		this.SelectNationForTarget(this.mSelectedNation);
	}

	private void EditNation()
	{
		this.m_tool = EditorManager.Tools.Nation;
		this.mSelectTarget = false;
		this.nation_neutral_button.gameObject.SetActive(true);
		this.SelectNationForLand(this.mSelectedNation);
	}

	private void EditRemove()
	{
		this.m_tool = EditorManager.Tools.Remove;
	}

	private void EditUp()
	{
		this.m_tool = EditorManager.Tools.ElevationUp;
	}

	private void EditDown()
	{
		this.m_tool = EditorManager.Tools.ElevationDown;
	}

	private void EditArmy()
	{
		this.m_tool = EditorManager.Tools.Army;
	}

	/// <summary>
	/// Opens the save panel only once a map has loaded and while the exit confirmation is closed,
	/// so both dialogs are never open together.
	/// </summary>
	private void Save()
	{
		if (this.m_map_loaded && !this.exit_confirmation.activeInHierarchy)
		{
			this.save_panel.SetActive(true);
		}
	}

	private void Quit()
	{
		if (!this.save_panel.activeInHierarchy)
		{
			this.exit_confirmation.SetActive(true);
		}
	}

	/// <summary>
	/// Does nothing while a UI text input has focus, so typing a city name or army numbers does not
	/// paint the map. Otherwise it shows the panel of the current tool, runs the tool's placement
	/// rules on the hovered field, and applies the tool while the left button is held.
	/// </summary>
	private void updateInput()
	{
		if (UIInput.selection != null)
		{
			return;
		}
		if (this.m_tool == EditorManager.Tools.Object)
		{
			this.city_name_tool.SetActive(true);
		}
		else
		{
			this.city_name_tool.SetActive(false);
		}
		if (this.m_tool == EditorManager.Tools.Target || this.m_tool == EditorManager.Tools.Nation)
		{
			this.nation_tool.SetActive(true);
		}
		else
		{
			this.nation_tool.SetActive(false);
		}
		if (this.m_tool == EditorManager.Tools.Army)
		{
			this.army_tool.gameObject.SetActive(true);
		}
		else
		{
			this.army_tool.gameObject.SetActive(false);
		}
		if (EditorManager.m_over != null)
		{
			if (this.m_tool == EditorManager.Tools.Target)
			{
				// A capital flag needs an unflagged settlement field (type at or above Town) that
				// is neither sea nor mountains, and a nation must be selected.
				if (EditorManager.m_over.isSea() || EditorManager.m_over.isMountains() || EditorManager.m_over.type < FieldType.Town || EditorManager.m_over.hasFlag || this.mSelectedNation < 0)
				{
					this.m_no_way = true;
					return;
				}
			}
			if (this.m_tool == EditorManager.Tools.Nation && EditorManager.m_over.isSea())
			{
				this.m_no_way = true;
				return;
			}
			if (this.m_tool == EditorManager.Tools.Army && EditorManager.m_over.ownedByParty < 0)
			{
				this.m_no_way = true;
				return;
			}
			if (this.m_tool == EditorManager.Tools.Object)
			{
				if (EditorManager.m_over.isSea() || EditorManager.m_over.isMountains())
				{
					this.m_no_way = true;
					return;
				}
				// A new object needs at least two fields between it and any settlement. Each
				// neighbour, and each neighbour's neighbour other than the hovered field, must be
				// below Town. The hovered field itself may already be one, so clicking it cycles
				// or renames it.
				for (int i = 0; i < 6; i++)
				{
					MapField neighbor = EditorManager.m_over.neighbors[i];
					if (neighbor.type >= FieldType.Town)
					{
						this.m_no_way = true;
						return;
					}
					for (int j = 0; j < 6; j++)
					{
						if (neighbor.neighbors[j] != EditorManager.m_over && neighbor.neighbors[j].type >= FieldType.Town)
						{
							this.m_no_way = true;
							return;
						}
					}
				}
			}
			if (this.m_tool == EditorManager.Tools.Road && (EditorManager.m_over.isSea() || EditorManager.m_over.isMountains()))
			{
				this.m_no_way = true;
				return;
			}
		}
		this.m_no_way = false;
		// Elevation tools are not guarded by m_last_selected, so they act every frame the button
		// is held; the other painters skip repeats on the same field.
		if (Input.GetMouseButton(0) && EditorManager.m_over != null)
		{
			switch (this.m_tool)
			{
			case EditorManager.Tools.ElevationUp:
				this.elevationUp(EditorManager.m_over);
				break;
			case EditorManager.Tools.ElevationDown:
				this.elevationDown(EditorManager.m_over);
				break;
			case EditorManager.Tools.Desert:
				this.setDesert(EditorManager.m_over);
				break;
			case EditorManager.Tools.Field:
				this.setField(EditorManager.m_over);
				break;
			case EditorManager.Tools.Forest:
				this.setForest(EditorManager.m_over);
				break;
			case EditorManager.Tools.Grass:
				this.setGrass(EditorManager.m_over);
				break;
			case EditorManager.Tools.Lowlands:
				this.setLowlands(EditorManager.m_over);
				break;
			case EditorManager.Tools.Mountains:
				this.setMountains(EditorManager.m_over);
				break;
			case EditorManager.Tools.Object:
				this.setObject(EditorManager.m_over, true, null, true);
				break;
			case EditorManager.Tools.Target:
				this.setTarget(EditorManager.m_over);
				break;
			case EditorManager.Tools.Remove:
				this.removeObject(EditorManager.m_over);
				break;
			case EditorManager.Tools.Road:
				this.setRoad(EditorManager.m_over, true);
				break;
			case EditorManager.Tools.Sea:
				this.setSea(EditorManager.m_over, true);
				break;
			case EditorManager.Tools.Snow:
				this.setSnow(EditorManager.m_over);
				break;
			case EditorManager.Tools.Nation:
				this.setNation(EditorManager.m_over);
				break;
			case EditorManager.Tools.Army:
				this.setArmy(EditorManager.m_over);
				break;
			}
			this.m_last_selected = EditorManager.m_over;
		}
		else
		{
			this.m_last_selected = null;
		}
	}

	/// <summary>
	/// Raises height at two units per second of holding, capped at 3: at height 2.9 with a 0.1 s
	/// frame it becomes 3.1 and is clamped to 3. The previous land and mountain state is captured
	/// first so updateField can detect transitions.
	/// </summary>
	private void elevationUp(MapField field)
	{
		bool wland = !field.isSea();
		bool wmountains = field.isMountains();
		field.height += Time.deltaTime * 2f;
		if (field.height > 3f)
		{
			field.height = 3f;
		}
		this.updateField(field, wland, wmountains, true, true, false);
		MapControl.instance.endMod(true);
	}

	/// <summary>
	/// Lowers height at two units per second, down to -3.
	/// </summary>
	private void elevationDown(MapField field)
	{
		bool wland = !field.isSea();
		bool wmountains = field.isMountains();
		field.height -= Time.deltaTime * 2f;
		if (field.height < -3f)
		{
			field.height = -3f;
		}
		this.updateField(field, wland, wmountains, true, true, false);
		// Once the field dips below zero, neighboring towns without a harbour lose their capital
		// flag and are rebuilt through setObject with change kept true, keeping their names.
		if (field.height < 0f)
		{
			for (int i = 0; i < 6; i++)
			{
				MapField neighbor = field.neighbors[i];
				if (neighbor.type >= FieldType.Town && neighbor.harbour == null)
				{
					this.RemoveTarget(neighbor);
					this.setObject(neighbor, false, neighbor.getCityName(), true);
				}
			}
		}
		MapControl.instance.endMod(true);
	}

	/// <summary>
	/// Sea fields are first turned into lowlands so the land type can apply. With change_objects
	/// false, settlement fields keep their type; setObject and removeObject pass true so the type
	/// they chose is written and fully redrawn.
	/// </summary>
	private bool setLand(MapField field, FieldType type, bool change_objects = false)
	{
		bool flag = false;
		if (field.isSea())
		{
			this.setLowlands(field);
		}
		if (field.isSea())
		{
			this.setLowlands(field);
		}
		if (!change_objects && field.type >= FieldType.Town)
		{
			return flag;
		}
		bool wland = !field.isSea();
		bool wmountains = field.isMountains();
		field.type = type;
		this.updateField(field, wland, wmountains, true, true, true);
		return flag;
	}

	/// <summary>
	/// The new sea height is the mean of the field and its neighbours, capped at -0.1 and then
	/// lowered by a random 0.1 to 0.25: a mean of 0.5 becomes -0.1 and ends between -0.35 and -0.2.
	/// </summary>
	private void setSea(MapField field, bool main = true)
	{
		if (main && field == this.m_last_selected)
		{
			return;
		}
		this.RemoveTarget(field);
		field.type = FieldType.Grass;
		float height = this.getInterpolatedHeight(field);
		if (height > -0.1f)
		{
			height = -0.1f;
		}
		height -= UnityEngine.Random.Range(0.1f, 0.25f);
		this.elevationSet(field, height, false, false);
		// Land neighbours that are settlements without a harbour lose their flag and are rebuilt
		// under their current name. Sea neighbours are smoothed to their own mean, kept at -0.1 or
		// lower.
		for (int i = 0; i < 6; i++)
		{
			MapField neighbor = field.neighbors[i];
			if (!neighbor.isSea())
			{
				if (neighbor.type >= FieldType.Town && neighbor.harbour == null)
				{
					this.RemoveTarget(neighbor);
					this.setObject(neighbor, false, neighbor.getCityName(), true);
				}
			}
			else
			{
				float neighbor_height = this.getInterpolatedHeight(neighbor);
				if (neighbor_height > -0.1f)
				{
					neighbor_height = -0.1f;
				}
				this.elevationSet(neighbor, neighbor_height, false, false);
			}
		}
		if (main)
		{
			MapControl.instance.endMod(true);
		}
	}

	/// <summary>
	/// A settlement on the field reverts to grass. The height starts from the neighbourhood mean
	/// and is lifted to at least ELEVATION_MOUNTAIN. A random 0.1 to 1 is then added below 2.5 and
	/// subtracted from 2.5 upward, so a mean of 2.7 lands between 1.7 and 2.6.
	/// </summary>
	private void setMountains(MapField field)
	{
		if (field == this.m_last_selected)
		{
			return;
		}
		if (field.type >= FieldType.Town)
		{
			field.type = FieldType.Grass;
		}
		float height = this.getInterpolatedHeight(field);
		if (height < GameSetup.ELEVATION_MOUNTAIN)
		{
			height = GameSetup.ELEVATION_MOUNTAIN;
		}
		if (height < 2.5f)
		{
			height += UnityEngine.Random.Range(0.1f, 1f);
		}
		else
		{
			height -= UnityEngine.Random.Range(0.1f, 1f);
		}
		this.elevationSet(field, height, false, false);
		// Non-dummy, non-mountain neighbours lose any settlement object and are smoothed toward
		// the new peak; sea neighbours stay at -0.1 or lower.
		for (int i = 0; i < 6; i++)
		{
			MapField neighbor = field.neighbors[i];
			if (!neighbor.dummy && !neighbor.isMountains())
			{
				if (neighbor.type >= FieldType.Town)
				{
					neighbor.type = FieldType.Grass;
					neighbor.destroyObject();
					this.updateField(neighbor, true, false, false, false, true);
				}
				float neighbor_height = this.getInterpolatedHeight(neighbor);
				if (neighbor.isSea() && neighbor_height > -0.1f)
				{
					neighbor_height = -0.1f;
				}
				this.elevationSet(neighbor, neighbor_height, false, false);
			}
		}
		MapControl.instance.endMod(true);
	}

	private void setLowlands(MapField field)
	{
		if (field == this.m_last_selected)
		{
			return;
		}
		if (field.type >= FieldType.Town)
		{
			field.type = FieldType.Grass;
		}
		// Mean height plus a random half unit, kept between 0.1 and just under mountain height.
		float height = this.getInterpolatedHeight(field);
		height += UnityEngine.Random.Range(-0.5f, 0.5f);
		if (height >= GameSetup.ELEVATION_MOUNTAIN - 0.1f)
		{
			height = GameSetup.ELEVATION_MOUNTAIN - 0.2f;
		}
		else if (height < 0.1f)
		{
			height = 0.1f;
		}
		this.elevationSet(field, height, false, false);
		for (int i = 0; i < 6; i++)
		{
			MapField neighbor = field.neighbors[i];
			if (!neighbor.dummy && !neighbor.isMountains())
			{
				// Plain towns next to the edit are refreshed under their name without changing
				// type.
				if (neighbor.type == FieldType.Town)
				{
					this.setObject(neighbor, false, neighbor.getCityName(), false);
				}
				// Neighbour heights are smoothed but kept in their class: sea between -0.5 and
				// -0.1, land at 0.1 or more, and non-mountains below mountain height.
				float neighbor_height = this.getInterpolatedHeight(neighbor);
				if (neighbor.isSea() && neighbor_height > -0.1f)
				{
					neighbor_height = -0.1f;
				}
				if (neighbor.isSea() && neighbor_height < -0.5f)
				{
					neighbor_height = -0.5f;
				}
				if (!neighbor.isSea() && neighbor_height < 0.1f)
				{
					neighbor_height = 0.1f;
				}
				if (!neighbor.isMountains() && neighbor_height >= GameSetup.ELEVATION_MOUNTAIN)
				{
					neighbor_height = GameSetup.ELEVATION_MOUNTAIN - 0.2f;
				}
				this.elevationSet(neighbor, neighbor_height, false, false);
			}
		}
		MapControl.instance.endMod(true);
	}

	private void setDesert(MapField field)
	{
		if (field == this.m_last_selected)
		{
			return;
		}
		MapControl.instance.endMod(this.setLand(field, FieldType.Sand, false));
	}

	private void setGrass(MapField field)
	{
		if (field == this.m_last_selected)
		{
			return;
		}
		MapControl.instance.endMod(this.setLand(field, FieldType.Grass, false));
	}

	private void setField(MapField field)
	{
		if (field == this.m_last_selected)
		{
			return;
		}
		MapControl.instance.endMod(this.setLand(field, FieldType.Field, false));
	}

	/// <summary>
	/// Forest is not painted over roads.
	/// </summary>
	private void setForest(MapField field)
	{
		if (field == this.m_last_selected)
		{
			return;
		}
		if (field.road)
		{
			return;
		}
		MapControl.instance.endMod(this.setLand(field, FieldType.Forest, false));
	}

	private void setSnow(MapField field)
	{
		if (field == this.m_last_selected)
		{
			return;
		}
		MapControl.instance.endMod(this.setLand(field, FieldType.Snow, false));
	}

	/// <summary>
	/// main marks a direct click, which respects m_last_selected; callers repairing neighbours pass
	/// false. With change true, the type cycles Town, City, Factory, Airport, back to Town for
	/// non-port fields at or above Airport. Any other field, and every port town, becomes a Town,
	/// with port towns set to ELEVATION_PORT.
	/// </summary>
	private void setObject(MapField field, bool main = true, string name = null, bool change = true)
	{
		if (main && field == this.m_last_selected)
		{
			return;
		}
		if (field.isSea() || field.isMountains())
		{
			return;
		}
		if (change)
		{
			// The type only changes if the field is at most a Town, random names are on, or the
			// typed name already matches the field's name; otherwise a click just renames the
			// object.
			if (field.type <= FieldType.Town || this.random_name.isChecked || field.getCityName() == this.new_name.text)
			{
				if (!field.isPortTown() && field.type >= FieldType.Airport)
				{
					if (field.type == FieldType.Town)
					{
						field.type = FieldType.City;
					}
					else if (field.type == FieldType.City)
					{
						field.type = FieldType.Factory;
					}
					else if (field.type == FieldType.Factory)
					{
						field.type = FieldType.Airport;
					}
					else
					{
						field.type = FieldType.Town;
					}
					this.elevationSet(field, field.height, true, main);
				}
				else
				{
					field.type = FieldType.Town;
					if (field.isPortTown())
					{
						this.elevationSet(field, GameSetup.ELEVATION_PORT, true, main);
					}
					else
					{
						this.elevationSet(field, field.height, true, main);
					}
				}
				this.setLand(field, field.type, true);
			}
		}
		if (name == null)
		{
			// With random names checked, null is passed on to updateObject instead of the typed
			// text.
			name = ((!this.random_name.isChecked) ? this.new_name.text : null);
		}
		MapControl.instance.updateObject(field, name);
	}

	private void setRoad(MapField field, bool set = true)
	{
		if (this.m_last_selected == field)
		{
			return;
		}
		if (field.isSea() || field.isMountains())
		{
			return;
		}
		field.road = set;
		// Chunk index is map coordinate divided by chunk size, so map_x 37 with chunk size 16 is
		// chunk 2. Neighbouring land chunks are refreshed too because a neighbour across a chunk
		// border may connect to this road.
		int chunk_x = field.map_x / MapControl.instance.chunk_size;
		int chunk_y = field.map_y / MapControl.instance.chunk_size;
		MapControl.instance.doUpdateRoads(chunk_x, chunk_y);
		for (int i = 0; i < 6; i++)
		{
			MapField neighbor = field.neighbors[i];
			if (!neighbor.isSea() && !neighbor.isMountains())
			{
				chunk_x = neighbor.map_x / MapControl.instance.chunk_size;
				chunk_y = neighbor.map_y / MapControl.instance.chunk_size;
				MapControl.instance.doUpdateRoads(chunk_x, chunk_y);
			}
		}
		MapControl.instance.updateRoads();
		// A road clears forest from its field, matching setForest's refusal to plant on roads.
		MapControl.instance.endMod(this.setLand(field, (field.type != FieldType.Forest) ? field.type : FieldType.Grass, false));
	}

	private void removeObject(MapField field)
	{
		if (field == this.m_last_selected)
		{
			return;
		}
		// A flagged field only loses its flag on this click; the object underneath stays until the
		// button is released and the field clicked again.
		if (field.hasFlag)
		{
			this.RemoveTarget(field);
			return;
		}
		field.destroyObject();
		field.tower = false;
		if (field.type >= FieldType.Airport)
		{
			// Land left behind takes the type of a random neighbour, and keeps a road only if at
			// least two neighbours have roads: with three road neighbours the road stays, with one
			// it goes.
			this.setLand(field, field.neighbors[UnityEngine.Random.Range(0, 6)].type, true);
			int road_neighbors = 0;
			for (int i = 0; i < 6; i++)
			{
				MapField neighbor = field.neighbors[i];
				if (neighbor.road)
				{
					road_neighbors++;
				}
			}
			this.setRoad(field, road_neighbors >= 2);
		}
		else if (field.road)
		{
			this.setRoad(field, false);
		}
	}

	/// <summary>
	/// Each nation has one capital, so its previous flag is removed before the new field is flagged
	/// and given to that nation.
	/// </summary>
	private void setTarget(MapField field)
	{
		if (field == this.m_last_selected || this.mSelectedNation < 0)
		{
			return;
		}
		if (field.isSea() || field.isMountains() || field.type < FieldType.Town || field.hasFlag)
		{
			return;
		}
		if (this.mCapitals[this.mSelectedNation] != null)
		{
			this.RemoveTarget(this.mCapitals[this.mSelectedNation]);
		}
		field.hasFlag = true;
		this.mCapitals[this.mSelectedNation] = field;
		field.ownedByParty = this.mSelectedNation;
		this.elevationSet(field, field.height, true, false);
		MapControl.instance.updateObject(field, field.getCityName());
		MapControl.instance.doUpdateBorders();
	}

	/// <summary>
	/// Frees the owner's capital slot. The field stays owned if any neighbour belongs to the same
	/// party, otherwise it becomes neutral (-1) and borders are redrawn. The object is refreshed
	/// under its name in every case where a flag was cleared.
	/// </summary>
	private void RemoveTarget(MapField field)
	{
		if (field.hasFlag)
		{
			field.hasFlag = false;
			if (field.ownedByParty >= 0)
			{
				this.mCapitals[field.ownedByParty] = null;
				bool owner_next_door = false;
				for (int i = 0; i < 6; i++)
				{
					if (field.neighbors[i].ownedByParty == field.ownedByParty)
					{
						owner_next_door = true;
						break;
					}
				}
				if (!owner_next_door)
				{
					field.ownedByParty = -1;
					MapControl.instance.doUpdateBorders();
				}
			}
			MapControl.instance.updateObject(field, field.getCityName());
		}
	}

	private void setNation(MapField field)
	{
		if (field == this.m_last_selected)
		{
			return;
		}
		if (field.isSea())
		{
			return;
		}
		// A flag belonging to another nation is removed before the field changes hands, so
		// capitals never sit on foreign land.
		if (field.hasFlag && field.ownedByParty != this.mSelectedNation)
		{
			this.RemoveTarget(field);
		}
		field.ownedByParty = this.mSelectedNation;
		MapControl.instance.doUpdateBorders();
	}

	private void setArmy(MapField field)
	{
		if (field == this.m_last_selected)
		{
			return;
		}
		if (field.isSea() || field.ownedByParty < 0)
		{
			return;
		}
		// The three army panel texts must parse as integers, or Convert.ToInt32 throws a
		// FormatException; morale is entered as a percentage, so 75 becomes 0.75.
		int manpower = Convert.ToInt32(this.army_tool.men.text);
		int tankpower = Convert.ToInt32(this.army_tool.tanks.text);
		float morale = Convert.ToInt32(this.army_tool.morale.text) / 100f;
		// With no men and no tanks, or the remove box checked, an existing army is destroyed;
		// otherwise the army on the field is updated or a new copy of the army prefab is created
		// there.
		if ((manpower < 1 && tankpower < 1) || this.army_tool.remove.isChecked)
		{
			if (field.army != null)
			{
				field.army.destroy(-1);
			}
		}
		else if (field.army != null)
		{
			field.army.manpower = manpower;
			field.army.tankpower = tankpower;
			field.army.morale = morale;
			field.army.update();
		}
		else
		{
			field.army = (UnityEngine.Object.Instantiate(this.army) as Army);
			field.army.initialize(field, manpower, tankpower, morale);
		}
	}

	/// <summary>
	/// Captures whether the field was land and mountains before setting the height, so updateField
	/// can tell if it crossed into sea or mountains. main false defers endMod to the caller.
	/// </summary>
	private void elevationSet(MapField field, float value, bool level_objects = true, bool main = true)
	{
		bool wland = !field.isSea();
		bool wmountains = field.isMountains();
		field.height = value;
		this.updateField(field, wland, wmountains, true, level_objects, false);
		if (main)
		{
			MapControl.instance.endMod(true);
		}
	}

	/// <summary>
	/// Clamps settlement heights, keeps towns level with land neighbours, moves the object and
	/// label, and marks flora and road chunks for refresh. Fields that have just become sea or
	/// mountains are cleared, and direct neighbours are redrawn one level deep.
	/// </summary>
	private void updateField(MapField field, bool wland, bool wmountains, bool update_neighbors = true, bool level_objects = true, bool force_full = false)
	{
		if (field.type >= FieldType.Town)
		{
			// Port towns are pinned to ELEVATION_PORT. Other settlements are held from
			// ELEVATION_PORT up to just under mountain height.
			if (field.isPortTown())
			{
				field.height = GameSetup.ELEVATION_PORT;
			}
			else if (field.height < GameSetup.ELEVATION_PORT)
			{
				field.height = GameSetup.ELEVATION_PORT;
			}
			else if (field.height >= GameSetup.ELEVATION_MOUNTAIN - 0.1f)
			{
				field.height = GameSetup.ELEVATION_MOUNTAIN - 0.1f;
			}
		}
		if (level_objects)
		{
			if (field.type >= FieldType.Town)
			{
				// A settlement pulls every land neighbour to its own height, with levelling off so
				// those calls do not recurse.
				for (int i = 0; i < 6; i++)
				{
					MapField neighbor = field.neighbors[i];
					if (!neighbor.isSea())
					{
						this.elevationSet(neighbor, field.height, false, false);
					}
				}
			}
			else
			{
				// A non-settlement whose height differs from a land settlement next to it drags
				// that settlement to its height. The settlement's own levelling then sets this
				// field again and redraws it, so this call stops there.
				bool town_relevelled = false;
				for (int j = 0; j < 6; j++)
				{
					MapField neighbor = field.neighbors[j];
					if (neighbor.height != field.height && !neighbor.isSea())
					{
						if (neighbor.type >= FieldType.Town)
						{
							this.elevationSet(neighbor, field.height, true, false);
							town_relevelled = true;
						}
					}
				}
				if (town_relevelled)
				{
					return;
				}
			}
		}
		if (field.explodable != null && field.explodable.getObject() != null)
		{
			Vector3 position = field.explodable.getObject().transform.position;
			position.y = field.height;
			field.explodable.getObject().transform.position = position;
			if (field.label != null)
			{
				// The label floats half a unit above the object and three quarters of a unit back
				// along z.
				position.y += 0.5f;
				position.z -= 0.75f;
				field.label.transform.position = position;
			}
		}
		int chunk_x = field.map_x / MapControl.instance.chunk_size;
		int chunk_y = field.map_y / MapControl.instance.chunk_size;
		MapControl.instance.doUpdateFlora(chunk_x, chunk_y);
		if (field.road)
		{
			MapControl.instance.doUpdateRoads(chunk_x, chunk_y);
		}
		// Turning into sea from land or into mountains from non-mountains wipes the field: forest
		// and higher types become grass, and its flag, object, road and tower are removed before a
		// full redraw.
		if ((field.isSea() && !wland) || (field.isMountains() && !wmountains))
		{
			if (field.type >= FieldType.Forest)
			{
				field.type = FieldType.Grass;
			}
			this.RemoveTarget(field);
			field.destroyObject();
			field.road = false;
			field.tower = false;
			MapControl.instance.updateField(field, true, false);
		}
		else if (!field.isMountains() && wmountains)
		{
			MapControl.instance.updateField(field, true, false);
		}
		else
		{
			MapControl.instance.updateField(field, true, !force_full);
		}
		if (update_neighbors)
		{
			for (int k = 0; k < 6; k++)
			{
				MapField neighbor = field.neighbors[k];
				// Neighbours are redrawn with neighbour updates and levelling off, which stops the
				// recursion after one ring.
				this.updateField(neighbor, !neighbor.isSea(), neighbor.isMountains(), false, false, false);
			}
		}
	}

	/// <summary>
	/// Mean of the field and its six neighbours, with 0 for dummy fields: height 1 with neighbours
	/// all 0.3 gives (1 + 1.8) / 7 = 0.4.
	/// </summary>
	private float getInterpolatedHeight(MapField field)
	{
		if (field.dummy)
		{
			return 0f;
		}
		float sum = field.height;
		for (int i = 0; i < 6; i++)
		{
			sum += field.neighbors[i].height;
		}
		return sum / 7f;
	}

	public void hideCursor()
	{
		this.m_cursor_hidden = true;
		if (this.m_cursor != null)
		{
			this.m_cursor.SetActive(false);
		}
	}

	public void showCursor()
	{
		this.m_cursor_hidden = false;
		if (this.m_cursor != null)
		{
			this.m_cursor.SetActive(true);
		}
	}

	private void cancelQuit()
	{
		this.exit_confirmation.SetActive(false);
	}

	/// <summary>
	/// Static state of the lobby is reset before the game scene is loaded again.
	/// </summary>
	private void quit()
	{
		BackToLobby.resetStuff();
		UnityEngine.Application.LoadLevel("game");
	}
}
