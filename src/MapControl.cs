/*
 * Builds, runs and saves the hex map scene. initialize picks a source (a generated map from a
 * numeric id, an empty editor map, Base64 data or a saved slot) and sizes the per-chunk arrays;
 * Update then steps a six-stage build across frames. After the build, doUpdate calls raise dirty
 * flags that LateUpdate consumes chunk by chunk, and Update spawns waves and refreshes the
 * minimap. Highlight methods recolor fields for overlays, explode applies damage and craters, and
 * the serializing region writes and reads the compressed map format. getChunkByField opens the
 * current add or mod batch on each chunk it returns, and endAdd or endMod closes them all.
 */
using UnityEngine;
using TNet;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;

public class MapControl : MonoBehaviour, IMapControl
{
	/// <summary>
	/// When true, LateUpdate limits flora, road and normal rebuilds to once per second, and
	/// initialize leaves the city label panel non-static so labels can change.
	/// </summary>
	public bool editor = false;
    /// <summary>
    /// Fields per chunk side. Every per-chunk array is sized ceil(width / chunk_size) by
    /// ceil(height / chunk_size), so a 60 by 60 map with 10 gives 6 by 6 chunks, and a 45-wide map
    /// gives 5 columns with the last one half filled.
    /// </summary>
    public int chunk_size = 10;
    private int mWidth = 60;
    private int mHeight = 60;
    /// <summary>
    /// Negative values select the map source in initialize: -1 is an empty editor map, -2 is
    /// serialized channel data, and anything below -2 loads slot (-id - 2). Non-negative ids encode
    /// number, size and generator, as decoded by mapIDtoInfo.
    /// </summary>
    private int m_current_map_id = -1;
    /// <summary>
    /// Raw channel data kept for getMapData; null when the map came only from an id.
    /// </summary>
    private string m_current_map_data = null;
    /// <summary>
    /// String form of the channel data's hash code, or the value read back from a saved game state;
    /// getOriginalHash turns null into "null".
    /// </summary>
    private string m_original_hash = null;
    private string m_title = string.Empty;
    private string m_author = string.Empty;

    public int width { get { return mWidth; } set { mWidth = value; } }
    public int height { get { return mHeight; } set { mHeight = value; } }

    public GameObject city_names_container;
    public GameObject wave;
    public GameObject map_chunk;
    public GameObject map_mini_chunk;
    public GameObject explosion;
    public GameObject smoke;
    public GameObject city;
    public GameObject town;
    public GameObject factory;
    public GameObject harbour;
    public PathSpot tower;
    public GameObject caption_city_name;

    /// <summary>
    /// Yaw angles for the six hex sides, 60 degrees apart, used to turn a spawned wave toward the
    /// sea side it was found on.
    /// </summary>
    public static readonly float[] SIDE_ANGLE = { -90, -150, -210, -270, -330, -390 };

    /// <summary>
    /// Wave cap (width * height, set in initialize) and live wave count; updateWaves stops spawning
    /// once the count reaches the cap, and decWaveCnt lowers it.
    /// </summary>
    private int m_waves_max;
    private int m_waves_count;
    /// <summary>
    /// Accumulators for the 0.1 second wave tick and, in editor mode, the 1 second rebuild tick.
    /// </summary>
    private float m_event_timer;
    private float m_major_update_timer;

    private Cameraman m_camera;

    private MapData m_map;
    /// <summary>
    /// Full-detail and minimap chunks indexed by chunk coordinates. addField creates them on first
    /// use, so an entry stays null until a field in that chunk is added.
    /// </summary>
    private MapObject[,] m_chunks;
    private MapObject[,] m_chunks_mini;

    /// <summary>
    /// Dirty flags read by LateUpdate. The per-chunk arrays are cleared one chunk at a time as each
    /// is rebuilt, while the two single flags trigger a whole-map rebuild of borders or
    /// contamination.
    /// </summary>
    private bool[,] m_do_update_colors;
    private bool m_do_update_borders;
    private bool[,] m_do_update_destruction;
    private bool m_do_update_contamination;
    private bool[,] m_do_update_flora;
    private bool[,] m_do_update_roads;
    private bool[,] m_do_update_normals;

    /// <summary>
    /// Stage of the Update state machine: 0 is idle, and stages 1 to 6 alternate between starting a
    /// coroutine and stepping it. m_init turns true only after stage 6 finishes and gates all
    /// per-frame work.
    /// </summary>
    private int m_init_stage = 0;
    private bool m_init = false;
    private DisplayManager.Screens m_screen_on_complete;
    private bool m_low_detail = false;

    /// <summary>
    /// Set in Awake; the last MapControl to wake is the one the instance property returns.
    /// </summary>
    private static MapControl m_instance;

    /// <summary>
    /// Returns a string with map id and map info, such as 1S, 2M etc. Returns "Custom" if its a custom map.
    /// </summary>
    public string getCurrentMapInfo()
    {
        return mapIDtoInfo(m_current_map_id);
    }
    /// <summary>
    /// Decodes an id into number and size tag. The last four digits are the map number, the next
    /// digit picks the size, and any higher digit selects the newer generator. So 112345 gives
    /// "2345-M" and 5 gives "5-S/O"; the /O suffix marks ids below 100000, which initialize builds
    /// with generateOld.
    /// </summary>
    public static string mapIDtoInfo(int id)
    {
        if (id < 0) return "Custom";

        int map_id = id % 10000;
        string map_size = string.Empty;
        switch (id % 100000 / 10000)
        {
            case 0: map_size = "-S"; break;
            case 1: map_size = "-M"; break;
            case 3: map_size = "-Õ"; break;
            default: map_size = "-L"; break;
        }
        if (id / 100000 == 0) map_size += "/O";

        return map_id + map_size;
    }

    /// <summary>
    /// Returns id of the preset that's being played, or -1 if this is a random map.
    /// </summary>
    public int getMapID()
    {
        return m_current_map_id;
    }
    
    /// <summary>
    /// Returns the map data string for record keeping, or the map info if map is preset/random and can be restored with a seed.
    /// </summary>
    public string getMapData()
    {
        // Custom data takes priority. A generated map is described by its info string, and that is
        // enough to rebuild it because initialize derives the size, generator and random seed from
        // the id.
        if (m_current_map_data != null) return m_current_map_data;
        return getCurrentMapInfo();
    }

    /// <summary>
    /// Returns the original hash of map data, or "null" if based on a preset/seed.
    /// </summary>
    public string getOriginalHash()
    {
        if (m_original_hash == null) return "null";
        return m_original_hash;
    }

    /// <summary>
    /// Set by Serialize and when a map is read back, so after loading they hold the stored map's
    /// title and author.
    /// </summary>
    public string title
    {
        get { return m_title; }
        set { m_title = value; }
    }
    public string author
    {
        get { return m_author; }
        set { m_author = value; }
    }

	public MapData map
	{
		get { return m_map; }
	}

    /// <summary>
    /// The doUpdate methods only raise flags and the work happens later in LateUpdate, so several
    /// changes in one frame cost one rebuild per chunk.
    /// </summary>
    public void doUpdateColors(int chunk_x, int chunk_y)
    {
        m_do_update_colors[chunk_x, chunk_y] = true;
    }
    public void doUpdateBorders()
    {
        m_do_update_borders = true;
    }
    public void doUpdateDestruction(int chunk_x, int chunk_y)
    {
        m_do_update_destruction[chunk_x, chunk_y] = true;
    }
    public void doUpdateContamination()
    {
        m_do_update_contamination = true;
    }
    public void doUpdateFlora(int chunk_x, int chunk_y)
    {
        m_do_update_flora[chunk_x, chunk_y] = true;
    }
    /// <summary>
    /// Finds the field's chunk through getChunkByField, which also opens that chunk's add or mod
    /// batch if one is running.
    /// </summary>
    public void doUpdateFlora(MapField field)
    {
        MapObject chunk = getChunkByField(field.map_x, field.map_y);
        m_do_update_flora[chunk.getChunkX(), chunk.getChunkY()] = true;
    }
    /// <summary>
    /// A road links a field to its neighbors, so the chunks of all six neighbors are flagged too;
    /// this matters when the field sits on a chunk edge.
    /// </summary>
    public void doUpdateRoads(MapField field)
    {
        MapObject chunk = getChunkByField(field.map_x, field.map_y);
        m_do_update_roads[chunk.getChunkX(), chunk.getChunkY()] = true;
        for (int i = 0; i < 6; i++)
        {
            MapField neighbor = field.neighbors[i];
            chunk = getChunkByField(neighbor.map_x, neighbor.map_y);
            m_do_update_roads[chunk.getChunkX(), chunk.getChunkY()] = true;
        }
    }
    public void doUpdateRoads(int chunk_x, int chunk_y)
    {
        m_do_update_roads[chunk_x, chunk_y] = true;
    }
    /// <summary>
    /// Normals blend across neighboring fields, so the chunks of the neighbors are flagged as well
    /// as the field's own chunk.
    /// </summary>
    public void doUpdateNormals(MapField field)
    {
        MapObject chunk = getChunkByField(field.map_x, field.map_y);
        m_do_update_normals[chunk.getChunkX(), chunk.getChunkY()] = true;
        for (int i = 0; i < 6; i++)
        {
            MapField neighbor = field.neighbors[i];
            chunk = getChunkByField(neighbor.map_x, neighbor.map_y);
            m_do_update_normals[chunk.getChunkX(), chunk.getChunkY()] = true;
        }
    }
    public void doUpdateNormals(int chunk_x, int chunk_y)
    {
        m_do_update_normals[chunk_x, chunk_y] = true;
    }

    public static MapControl instance
    {
        get { return m_instance; }
    }

    /// <summary>
    /// Initializes all functionality and when it's all done, switches to the given screen
    /// </summary>
    public void initialize(DisplayManager.Screens screen_on_complete = DisplayManager.Screens.Null, int map_id = -1, string channel_data = null)
    {
        // The map is already built, so this only switches screen and broadcasts false, meaning the
        // map was reused and not created.
        if (m_init)
        {
            DisplayManager.setScreen(screen_on_complete);
            TNet.UnityTools.Broadcast("OnMapUpdated", false);
            return;
        }
        
        if (channel_data != null) // Use specific data
        {
            // Short channel data is read as a numeric map id, and empty data falls back to map_id.
            // Data of ten or more characters is treated as serialized map data and selects source
            // -2.
            if (channel_data.Length < 10) m_current_map_id = channel_data == string.Empty ? map_id : Convert.ToInt32(channel_data);
            else m_current_map_id = -2;
        }
        else if (map_id == -1) // Use channel data if connected
        {
            // When online and outside the editor scene, the channel's own data chooses the map.
            if (TNManager.isInChannel && Application.loadedLevelName != "editor")
            {
                channel_data = TNManager.channelData;
                if (channel_data.Length < 10) m_current_map_id = channel_data == string.Empty ? map_id : Convert.ToInt32(TNManager.channelData);
                else m_current_map_id = -2;
            }
            else
            {
                m_current_map_id = map_id;
            }
        }
        else m_current_map_id = map_id;
        
        // This is stored even for short numeric data, and getMapData then returns that string
        // instead of the info form.
        m_current_map_data = channel_data;
        if (channel_data != null) m_original_hash = channel_data.GetHashCode().ToString();

        DisplayManager.setScreen(DisplayManager.Screens.Waiting);

        // Seeds Unity's global random generator from the map number, so id 112345 seeds 2345. For
        // negative ids the C# remainder stays negative, so -3 seeds -3. Later UnityEngine.Random
        // calls, including those in updateWaves, follow from this seed.
        UnityEngine.Random.seed = (m_current_map_id % 100000) % 10000;

        m_map = new MapData();

        MapField[,] defaultmap;

        if (m_current_map_id >= 0)
        {
            bool equal = false;
            // The size digit must match the cases in mapIDtoInfo. Case 3 is the only size that
            // is made symmetric.
            switch (m_current_map_id % 100000 / 10000)
            {
                case 0: width = 40; height = 40; break;
                case 1: width = 50; height = 50; break;
                case 3: equal = true; width = 60; height = 60; break;
                default: width = 60; height = 60; break;
            }
            // Ids below 100000 use the old generator; this test must agree with the /O suffix in
            // mapIDtoInfo.
            defaultmap = (m_current_map_id / 100000 == 0) ? MapGenerator.generateOld(width, height) : MapGenerator.generate(width, height);

            m_map.setMapData(defaultmap, equal);
        }
		// Empty map, only used in Map Editor
        else if (m_current_map_id == -1)
        {
            defaultmap = getEmptyMap();
            m_map.setMapData(defaultmap);
        }
        //Saved map in userdata as base64
        else if (m_current_map_id == -2 && channel_data != null)
        {
            string error, data;

            // Maps from a multiplayer channel must pass Validate's capital count. Singleplayer
            // games and the editor skip that check.
            if (GameManager.instance.isSingleplayer()
            || EditorManager.instance != null
            || MapControl.Validate(channel_data, out error, out data, true))
            {
                defaultmap = Deserialize(channel_data);
                m_map.setMapData(defaultmap);
            }
            else // MP map has no capitals
            {
                // When validation fails, the client joins channel 0, shared state is reset and the
                // game scene reloads, so no map data is set here.
                TNManager.JoinChannel(0, null, GameSetup.VERSION_INT);
                BackToLobby.resetStuff();
                Application.LoadLevel("game");
            }
        }
        //Opponent's map stored directly in memory
        else if (m_current_map_id < -2)
        {
            // Ids below -2 map to saved slots: -3 reads map_slot_1 and -4 reads map_slot_2.
            defaultmap = Deserialize(-m_current_map_id - 2);
            m_map.setMapData(defaultmap);
        }

        m_camera = (Cameraman)GameObject.FindObjectOfType(typeof(Cameraman));

        // The arrays are sized from width and height as they stand now. Deserialize assigns these
        // from the stored map, so a loaded map's own size is used.
        m_chunks = new MapObject[(int)Mathf.Ceil(width / (float)chunk_size), (int)Mathf.Ceil(height / (float)chunk_size)];
        m_do_update_colors = new bool[(int)Mathf.Ceil(width / (float)chunk_size), (int)Mathf.Ceil(height / (float)chunk_size)];
        m_do_update_destruction = new bool[(int)Mathf.Ceil(width / (float)chunk_size), (int)Mathf.Ceil(height / (float)chunk_size)];
        m_do_update_flora = new bool[(int)Mathf.Ceil(width / (float)chunk_size), (int)Mathf.Ceil(height / (float)chunk_size)];
        m_do_update_roads = new bool[(int)Mathf.Ceil(width / (float)chunk_size), (int)Mathf.Ceil(height / (float)chunk_size)];
        m_do_update_normals = new bool[(int)Mathf.Ceil(width / (float)chunk_size), (int)Mathf.Ceil(height / (float)chunk_size)];
        m_chunks_mini = new MapObject[(int)Mathf.Ceil(width / (float)chunk_size), (int)Mathf.Ceil(height / (float)chunk_size)];
        // All color flags start raised, unlike the other flag arrays, which start false.
        for(int i = 0; i < m_do_update_colors.GetLength(0); i++)
        {
            for (int j = 0; j < m_do_update_colors.GetLength(1); j++)
            {
                m_do_update_colors[i, j] = true;
            }
        }

        // Allows at most one live wave per field, so a 60 by 60 map allows 3600.
        m_waves_max = width * height;

        // Arms the Update state machine. m_init is cleared so per-frame updates pause until stage
        // 6 completes.
        m_init_stage = 1;
        m_init = false;
        m_screen_on_complete = screen_on_complete;
        // Disposes an iterator left from an earlier build before stage 1 replaces it.
        if (m_current_coroutine != null) m_current_coroutine.Dispose(); //when restarting

        (city_names_container.GetComponent(typeof(UIPanel)) as UIPanel).widgetsAreStatic = !editor;
    }

    void Awake()
    {
		m_instance = this;
	}

    void Update()
    {
        // Initialization advances one step per frame so the waiting screen can redraw. Each odd
        // stage starts a phase, and each even stage advances it by one MoveNext.
        if (m_init_stage > 0)
        {
            switch (m_init_stage)
            {
                case 1: //Calculating borders/normals
                    // startAdd opens the add batch, so chunks fetched through getChunkByField
                    // while the map initializes join it. endAdd in stage 2 then closes the batch
                    // on every chunk.
                    startAdd();
                    m_current_coroutine = m_map.initializeMap(this).GetEnumerator();
                    ++m_init_stage;
                    break;
                case 2:
                    // Each phase fills one third of the bar: a yielded 0.5 shows 0.165 here, 0.495
                    // in stage 4 and 0.825 in stage 6.
                    if (!m_current_coroutine.MoveNext())
                    {
                        endAdd();
                        ++m_init_stage;
                    }
                    else WaitingScreen.setProgress(m_current_coroutine.Current * 0.33f);
                    break;
                case 3:  //Create realtime normals on each field - most cpu intensive operation
                    // startMod must take effect here, because interpolateNormals yields nothing
                    // unless the mod batch is open. The endAdd call in stage 2 cleared m_add, so
                    // it does.
                    startMod();
                    m_current_coroutine.Dispose();
                    m_current_coroutine = interpolateNormals().GetEnumerator();
                    ++m_init_stage;
                    break;
                case 4:
                    if (!m_current_coroutine.MoveNext())
                    {
                        // Closing the mod batch pushes the pending changes of every full and mini
                        // chunk.
                        endMod(false);
                        ++m_init_stage;
                    }
                    else WaitingScreen.setProgress(m_current_coroutine.Current * 0.33f + 0.33f);
                    break;
                case 5: //small details
                    m_current_coroutine.Dispose();
                    m_current_coroutine = addMapDetails().GetEnumerator();
                    ++m_init_stage;
                    break;
                 case 6:
                    if (!m_current_coroutine.MoveNext())
                    {
                        // The stage is cleared first so the state machine is not re-entered once
                        // m_init allows the runtime updates below.
                        m_init_stage = 0;

                        m_init = true;

                        // A seated player starts the game state. Otherwise the screen requested in
                        // initialize is shown, if one was given.
                        if (TableControl.getLocalPlayerSeat() >= 0)
                        {
                            TableControl.startGameState();
                        }
                        else if (m_screen_on_complete != DisplayManager.Screens.Null)
                        {
                            DisplayManager.setScreen(m_screen_on_complete);
                        }
                        
                        //Mark as initialized and update variations
                        doUpdateContamination();

                        //Broadcast with param - true - map was newly created
                        TNet.UnityTools.Broadcast("OnMapUpdated", true);
                    }
                    else WaitingScreen.setProgress(m_current_coroutine.Current * 0.33f + 0.66f);
                    break;
            }
        }
        if (!m_init)
        {
            return;
        }

        // Waves tick every 0.1 seconds. The timer resets to zero, so any leftover time is dropped.
        m_event_timer += Time.deltaTime;
        if (m_event_timer >= 0.1f)
        {
            updateWaves();
            m_event_timer = 0f;
        }
        // The minimap recolors once per second. m_to_minimap_update starts at zero, so the first
        // refresh runs on the first initialized frame.
        m_to_minimap_update -= Time.deltaTime;
        if (m_to_minimap_update <= 0)
        {
            updateMinimapColors();
            m_to_minimap_update = 1f;
        }
    }

    void LateUpdate()
    {
        if (!m_init)
        {
            return;
        }

        // Borders, destruction and contamination each check their own flags, so these calls cost
        // little when nothing changed.
        updateBorders();

        updateDestruction();

        updateContamination();

        // In editor mode, flora, roads and normals collect changes for a second, so rapid edits
        // rebuild each dirty chunk once per interval.
        if (editor)
        {
            m_major_update_timer += Time.deltaTime;
            if (m_major_update_timer > 1f)
            {
                updateFlora();
                updateRoads();
                updateNormals();
                m_major_update_timer = 0f;
            }
        }
        else
        {
            updateFlora();
            updateRoads();
            updateNormals();
        }
    }

    /// <summary>
    /// Call after MapObject is constructed, but before "field" is destroyed if that is the case 
    /// </summary>
    public void updateObject(MapField field, string name = null)
    {
        // Any existing object on the field is destroyed first, so calling this again replaces the
        // model instead of stacking a second one.
        if (field != null) field.destroyObject();

        // When no name is given, the field's stored town name is used for the label.
        if (name == null) name = field.town_name;

        GameObject model = null;

        // City, town and factory fields get a model and a label. An airport gets only a label, and
        // other types get neither.
        switch (field.type)
        {
            case FieldType.City: model = Instantiate(city) as GameObject; addPlaceName(field, name); break;
            case FieldType.Town: model = Instantiate(town) as GameObject; addPlaceName(field, name); break;
            case FieldType.Factory: model = Instantiate(factory) as GameObject; addPlaceName(field, name); break;
            case FieldType.Airport: model = null; addPlaceName(field, name); break;
        }

        if (model != null)
        {
            // Models sit at the field's absolute height; the field's x and y become world x and z.
            Vector3 pos = new Vector3(field.x, field.getAbsHeight(), field.y);
            model.transform.position = pos;

            IExplodable explodable = model.GetComponent(typeof(IExplodable)) as IExplodable;
            if (explodable != null) field.explodable = explodable;

            // Port towns add a harbour at the same position, shrunk to 0.8 for towns.
            if (field.isPortTown())
            {
                GameObject harbour_go = Instantiate(harbour) as GameObject;
                harbour_go.transform.position = pos;
                if (field.type == FieldType.Town) harbour_go.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
                field.harbour = harbour_go;
            }
        }

        if (field.tower)
        {
            // The PathSpot component is stripped from the tower copy so it is only a visual. It is
            // nudged 0.1 along z and registered with the game logic as a tower.
            GameObject tower_object = (Instantiate(tower) as PathSpot).gameObject;
            Destroy(tower_object.GetComponent(typeof(PathSpot)));
            tower_object.transform.position = new Vector3(field.x, field.getAbsHeight(), field.y + 0.1f);

            GameManager.getGameLogic().AddTower(field);

            field.tower_object = tower_object;
        }
    }

    /// <summary>
    /// Creates a label from the caption prefab with no parent, at scale 0.45, half a unit above the
    /// field and 0.75 units toward negative z. The field and the label then reference each other.
    /// </summary>
    private void addPlaceName(MapField field, string name = null)
    {
        GameObject name_go = NGUITools.AddChild(null, caption_city_name);
        name_go.transform.localScale = new Vector3(0.45f, 0.45f, 0.45f);
        name_go.transform.position = new Vector3(field.x, field.getAbsHeight() + 0.5f, field.y - 0.75f);

        CityName label = name_go.GetComponent(typeof(CityName)) as CityName;
        label.setField(field);
        field.label = label;

        field.label.updateLabel(name);
    }

    /// <summary>
    /// Helper method for visualizing movement options
    /// </summary>
    public void highlightFieldsMovement(bool doit, Army army = null)
    {
        // Without an army, the call only restores colors.
        if (army == null) doit = false;

        Color c = new Color(0.25f, 0.25f, 0.3f);

        if (doit)
        {
            // Every field is first dimmed, with mountains painted blue, and its pathfinder_cost is
            // reset to -1. The flood fill from the army's field then restores the reachable
            // fields.
            for (int i = 0; i < m_map.getWidth(); i++)
            {
                for (int j = 0; j < m_map.getHeight(); j++)
                {
                    MapField field = m_map.getField(i, j);
                    field.pathfinder_cost = -1;

                    if (field.isMountains())
                    {
                        field.current_color = Color.blue;
                        field.current_sea_color = Color.blue;
                    }
                    else
                    {
                        field.current_color = c;
                        field.current_sea_color = c;
                    }
                }
            }
            // The flood starts at the army's own field with over false, so the start field shows
            // its normal color.
            highlightNeighborsMovement(army.field, army.field, army.getParty(), false);
        }

        // Pushes current colors chunk by chunk. The second argument of updateFieldCurrentColor
        // tells the chunk whether the field's shown color differs from its base color.
        // startModColor is called for every field, and endModColor once per chunk.
        for (int i = 0; i < m_do_update_colors.GetLength(0); i++)
        {
            for (int j = 0; j < m_do_update_colors.GetLength(1); j++)
            {
                for (int i1 = i * chunk_size; i1 < Mathf.Min((i + 1) * chunk_size, m_map.getWidth()); i1++)
                {
                    for (int j1 = j * chunk_size; j1 < Mathf.Min((j + 1) * chunk_size, m_map.getHeight()); j1++)
                    {
                        MapField field = m_map.getField(i1, j1);
                        if (!doit)
                        {
                            field.current_color = field.color;
                            field.current_sea_color = field.sea_color;
                        }
                        m_chunks[i, j].startModColor();
                        m_chunks[i, j].updateFieldCurrentColor(field, field.current_color != field.color);
                    }
                }
                m_chunks[i, j].endModColor();
            }
        }
    }

    /// <summary>
    /// Helper method for visualizing movement options
    /// </summary>
    private void highlightNeighborsMovement(MapField field, MapField start, int party, bool over)
    {
        // With over false, the field gets its true colors back, meaning it is reachable within the
        // path limit. With over true, it is painted magenta, meaning a path exists but is longer
        // than the limit and was followed through the party's own fields.
        if (!over)
        {
            field.current_color = field.color;
            field.current_sea_color = field.sea_color;
        }
        else
        {
            field.current_color = Color.magenta;
            field.current_sea_color = Color.magenta;
        }

        // A party's airport gets a second pass whose neighbors are all of that party's airports,
        // so reach can jump between them. The pass is skipped when the party has no airports.
        for (int j = 0; j < ((party < 0 || field.type != FieldType.Airport) ? 1 : 2); j++)
        {
			if (j > 0 && (GameManager.getGameLogic().getPartyAirports(party) == null || GameManager.getGameLogic().getPartyAirports(party).size < 1)) continue;

            foreach (MapField neighbor in ((j == 0) ? field.neighbors : GameManager.getGameLogic().getPartyAirports(party).ToArray()))
            {
                if (neighbor == null) continue;

                // The check that current_color differs from color also serves as the not-visited
                // test, so a field already restored is not entered again. Magenta fields are
                // guarded separately by the checks below.
                if (neighbor.current_color != neighbor.color && PathFinder.canWalk(field, neighbor, false, null, party))
                {
                    bool recursive = false;
                    if (!over)
                    {
                        MapField[] path = GameManager.instance.getPlayerPath(start, neighbor);
                        if (path != null && PathFinder.getPathTime(path) <= GameSetup.MAX_PATH_LENGTH)
                        {
                            highlightNeighborsMovement(neighbor, start, party, false);
                        }
                        else if (neighbor.ownedByParty == party || field.ownedByParty == party)
                        {
                            if (neighbor.current_color != Color.magenta) recursive = true;
                        }
                    }
                    else
                    {
                        if (neighbor.ownedByParty == party)
                        {
                            if (neighbor.current_color != Color.magenta) recursive = true;
                        }
                    }

                    if (recursive)
                    {
                        if (over || PathFinder.findPath(start, neighbor, null, party) != null)
                        {
                            highlightNeighborsMovement(neighbor, start, party, true);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Helper method for visualizing best locations for new towers
    /// </summary>
    public void highlightFieldsTowers(bool doit)
    {
        // Recomputes air_safe for every field without repainting, so the tests below see the
        // current airport coverage.
        highlightFieldsNuke(true, true, true);

        int playerSeat = GameManager.GetPlayerSeat();

        Color c = new Color(0.25f, 0.25f, 0.3f);
        // c2 is magenta at half brightness; c is the dim tint used across the overlays.
        Color c2 = new Color(0.5f * Color.magenta.r, 0.5f * Color.magenta.g, 0.5f * Color.magenta.b);

        for (int i = 0; i < m_do_update_colors.GetLength(0); i++)
        {
            for (int j = 0; j < m_do_update_colors.GetLength(1); j++)
            {
                for (int i1 = i * chunk_size; i1 < Mathf.Min((i + 1) * chunk_size, m_map.getWidth()); i1++)
                {
                    for (int j1 = j * chunk_size; j1 < Mathf.Min((j + 1) * chunk_size, m_map.getHeight()); j1++)
                    {
                        MapField field = m_map.getField(i1, j1);
                        if (!doit)
                        {
                            field.current_color = field.color;
                            field.current_sea_color = field.sea_color;
                        }
                        else if ((GameManager.getTowersLeft(GameManager.GetPlayerSeat()) > 0 && GameManager.getGameLogic().towerPlacable(field)) || (field.tower && field.ownedByParty == GameManager.GetPlayerSeat()))
                        {
                            // A field that can take a tower, or that holds the player's own tower,
                            // is magenta when air_safe for the player and normal otherwise. All
                            // other fields get half magenta or the dim tint by the same air_safe
                            // test.
                            if (field.air_safe[playerSeat])
                            {
                                field.current_color = Color.magenta;
                                field.current_sea_color = Color.magenta;
                            }
                            else
                            {
                                field.current_color = field.color;
                                field.current_sea_color = field.sea_color;
                            }
                        }
                        else
                        {
                            if (field.air_safe[playerSeat])
                            {
                                field.current_color = c2;
                                field.current_sea_color = c2;
                            }
                            else
                            {
                                field.current_color = c;
                                field.current_sea_color = c;
                            }
                        }
                        m_chunks[i, j].startModColor();
                        m_chunks[i, j].updateFieldCurrentColor(field, field.current_color != field.color);
                    }
                }
                m_chunks[i, j].endModColor();
            }
        }
    }

    /// <summary>
    /// Helper method for visualizing  repairable factories
    /// </summary>
    public void highlightFieldsRepairableFactories(bool doit)
    {
        // Only fields the game logic reports as repairable factories keep their colors. Everything
        // else stays dimmed until the method is called with false.
        Color c = new Color(0.25f, 0.25f, 0.3f);

        for (int i = 0; i < m_do_update_colors.GetLength(0); i++)
        {
            for (int j = 0; j < m_do_update_colors.GetLength(1); j++)
            {
                for (int i1 = i * chunk_size; i1 < Mathf.Min((i + 1) * chunk_size, m_map.getWidth()); i1++)
                {
                    for (int j1 = j * chunk_size; j1 < Mathf.Min((j + 1) * chunk_size, m_map.getHeight()); j1++)
                    {
                        MapField field = m_map.getField(i1, j1);
                        if (!doit)
                        {
                            field.current_color = field.color;
                            field.current_sea_color = field.sea_color;
                        }
                        else if (GameManager.getGameLogic().IsRepairableFactory(field))
                        {
                            field.current_color = field.color;
                            field.current_sea_color = field.sea_color;
                        }
                        else
                        {
                            field.current_color = c;
                            field.current_sea_color = c;
                        }
                        m_chunks[i, j].startModColor();
                        m_chunks[i, j].updateFieldCurrentColor(field, field.current_color != field.color);
                    }
                }
                m_chunks[i, j].endModColor();
            }
        }
    }

    /// <summary>
    /// Helper method for visualizing towers influence
    /// </summary>
    public void highlightFieldsSafe(bool doit)
    {
        // Recomputes air_safe and the reachability data without repainting, for the same reason as
        // in highlightFieldsTowers.
        highlightFieldsNuke(true, true, true);

        Color c = new Color(0.25f, 0.25f, 0.3f);
        for (int i = 0; i < m_do_update_colors.GetLength(0); i++)
        {
            for (int j = 0; j < m_do_update_colors.GetLength(1); j++)
            {
                for (int i1 = i * chunk_size; i1 < Mathf.Min((i + 1) * chunk_size, m_map.getWidth()); i1++)
                {
                    for (int j1 = j * chunk_size; j1 < Mathf.Min((j + 1) * chunk_size, m_map.getHeight()); j1++)
                    {
                        MapField field = m_map.getField(i1, j1);
                        if (!doit)
                        {
                            field.current_color = field.color;
                            field.current_sea_color = field.sea_color;
                        }
                        else if (field.isAirUnreachable())
                        {
                            // Fields that isAirUnreachable reports are dimmed. Fields not air_safe
                            // for the player keep their normal color, and air_safe fields turn
                            // magenta.
                            field.current_color = c;
                            field.current_sea_color = c;
                        }
                        else if (!field.air_safe[GameManager.GetPlayerSeat()])
                        {
                            field.current_color = field.color;
                            field.current_sea_color = field.sea_color;
                        }
                        else
                        {
                            field.current_color = Color.magenta;
                            field.current_sea_color = Color.magenta;
                        }
                        m_chunks[i, j].startModColor();
                        m_chunks[i, j].updateFieldCurrentColor(field, field.current_color != field.color);
                    }
                }
                m_chunks[i, j].endModColor();
            }
        }
    }

    /// <summary>
    /// Helper method for visualizing locations for airports from which nukes can be launched
    /// </summary>
    public void highlightFieldsNuke(bool doit, bool no_margin = false, bool calc_only = false)
    {
        // Computes three results per field. can_nuke[p] is set when an airport of p lies within
        // AIRPORT_RANGE. air_safe[p] is cleared when a non-allied airport lies within
        // AIRPORT_RANGE + 2. air_unreachable counts the airports farther away than that. With
        // calc_only, the flags are computed and nothing is repainted.
        Color c = new Color(0.25f, 0.25f, 0.3f);

        if (doit)
        {
            for (int i = 0; i < m_map.getWidth(); i++)
            {
                for (int j = 0; j < m_map.getHeight(); j++)
                {
                    MapField field = m_map.getField(i, j);

                    int owner1 = field.ownedByParty;
                    field.current_color = field.color;
                    field.current_sea_color = field.sea_color;
                    field.air_unreachable = 0;
                    for (int enemy = 0; enemy < GameSetup.MAX_PARTIES_COUNT; enemy++)
                    {
                        field.can_nuke[enemy] = false;
                        field.air_safe[enemy] = true;
                    }

                    BetterList<MapField> airports = GameManager.getGameLogic().getAirports();
                    // With no airports, every field keeps the reset values: nothing is nukable and
                    // everything is air_safe.
                    if (airports == null || airports.size < 1) continue;

                    foreach (MapField airport in airports)
                    {
                        if (airport == field) continue;

                        int owner2 = airport.ownedByParty;
                        // An airport can target a field only if the airport is owned, the field
                        // has a different owner, and the two owners are not in a pact.
                        if (owner2 >= 0 && field.ownedByParty != owner2 && !GameManager.getGameLogic().isPact(owner2, owner1))
                        {
                            if (airport.distance(field) <= GameSetup.AIRPORT_RANGE) field.can_nuke[owner2] = true;
                        }

                        for (int p = 0; p < GameSetup.MAX_PARTIES_COUNT; p++)
                        {
                            if (owner2 != p && !GameManager.getGameLogic().isPact(p, owner2))
                            {
                                // air_safe[p] is lost for each party p that is neither the
                                // airport's owner nor in a pact with it.
                                if (airport.distance(field) <= GameSetup.AIRPORT_RANGE + 2) field.air_safe[p] = false;
                            }
                        }

                        // A field that every airport misses ends with air_unreachable equal to the
                        // number of airports, minus one when the field is itself an airport.
                        if (airport.distance(field) > GameSetup.AIRPORT_RANGE + 2) field.air_unreachable++;
                    }

                }
            }

            // Capitals and towers then carve out safe areas. Every field within 2 steps, or 4
            // steps without no_margin, becomes air_safe and unnukable for every party.
            for (int p = 0; p < GameSetup.MAX_PARTIES_COUNT; p++)
            {
                MapField capital = GameManager.getGameLogic().getPartyFlag(p);
                if (capital == null) continue;

                createNukeSafeArea(capital, no_margin ? 2 : 4);
            }

            BetterList<MapField> towers = GameManager.getGameLogic().getTowers();
            for (int i = 0; i < towers.size; i++)
            {
                createNukeSafeArea(towers[i], no_margin ? 2 : 4);
            }

            // For a player in a pact, the partner's fields are protected as well. Border fields
            // get a 2-step margin, or 0 with no_margin, and interior fields protect only
            // themselves. UpdatePartiesFields runs before GetPartyFields is read.
            if (GameManager.getGameLogic().isInPact(GameManager.GetPlayerSeat()))
            {
                GameManager.getGameLogic().UpdatePartiesFields();
                BetterList<MapField> fields = GameManager.getGameLogic().GetPartyFields(GameManager.getGameLogic().getPactor(GameManager.GetPlayerSeat()));
                for (int i = 0; i < fields.size; i++)
                {
                    if(fields[i].border)
                    {
                        createNukeSafeArea(fields[i], no_margin ? 0 : 2);
                    }
                    else
                    {
                        createNukeSafeArea(fields[i], 0);
                    }
                }
            }
        }
        // calc_only stops here before recoloring; the tower and safety overlays rely on this to
        // reuse the pass.
        if (calc_only) return;
        for (int i = 0; i < m_do_update_colors.GetLength(0); i++)
        {
            for (int j = 0; j < m_do_update_colors.GetLength(1); j++)
            {
                for (int i1 = i * chunk_size; i1 < Mathf.Min((i + 1) * chunk_size, m_map.getWidth()); i1++)
                {
                    for (int j1 = j * chunk_size; j1 < Mathf.Min((j + 1) * chunk_size, m_map.getHeight()); j1++)
                    {
                        MapField field = m_map.getField(i1, j1);
                        if (!doit)
                        {
                            field.current_color = field.color;
                            field.current_sea_color = field.sea_color;
                        }
                        else if (field.can_nuke[GameManager.GetPlayerSeat()])
                        {
                            // Fields the player can nuke keep their colors, and the rest are
                            // dimmed.
                            field.current_color = field.color;
                            field.current_sea_color = field.sea_color;
                        }
                        else
                        {
                            field.current_color = c;
                            field.current_sea_color = c;
                        }
                        m_chunks[i, j].startModColor();
                        m_chunks[i, j].updateFieldCurrentColor(field, field.current_color != field.color);
                    }
                }
                m_chunks[i, j].endModColor();
            }
        }
    }

    /// <summary>
    /// Helper method for visualizing locations for bombs
    /// </summary>
    public void highlightFieldsBomb(bool doit, bool calc_only = false)
    {
        // Works like the nuke pass but sets only can_bomb. Owned airports within AIRPORT_RANGE of
        // a non-allied field mark it bombable, and safe areas then clear that mark.
        Color c = new Color(0.25f, 0.25f, 0.3f);

        if (doit)
        {
            for (int i = 0; i < m_map.getWidth(); i++)
            {
                for (int j = 0; j < m_map.getHeight(); j++)
                {
                    MapField field = m_map.getField(i, j);

                    int owner1 = field.ownedByParty;
                    field.current_color = field.color;
                    field.current_sea_color = field.sea_color;
                    for (int enemy = 0; enemy < GameSetup.MAX_PARTIES_COUNT; enemy++)
                    {
                        field.can_bomb[enemy] = false;
                    }

                    BetterList<MapField> airports = GameManager.getGameLogic().getAirports();
                    if (airports == null || airports.size < 1) continue;

                    foreach (MapField airport in airports)
                    {
                        if (airport == field) continue;

                        int owner2 = airport.ownedByParty;
                        if (owner2 >= 0 && field.ownedByParty != owner2 && !GameManager.getGameLogic().isPact(owner2, owner1))
                        {
                            if (airport.distance(field) <= GameSetup.AIRPORT_RANGE) field.can_bomb[owner2] = true;
                        }
                    }

                }
            }

            for (int i = 0; i < GameSetup.MAX_PARTIES_COUNT; i++)
            {
                MapField capital = GameManager.getGameLogic().getPartyFlag(i);
                // Bomb cover comes only from capitals that still hold their flag, with a 3-step
                // radius. Towers also cover 3 steps, and a pact partner's fields cover 1 step at
                // borders and 0 inside.
                if (capital == null || !capital.hasFlag) continue;

                createBombSafeArea(capital, 3);
            }

            BetterList<MapField> towers = GameManager.getGameLogic().getTowers();
            for (int i = 0; i < towers.size; i++)
            {
                createBombSafeArea(towers[i], 3);
            }

            if (GameManager.getGameLogic().isInPact(GameManager.GetPlayerSeat()))
            {
                GameManager.getGameLogic().UpdatePartiesFields();
                BetterList<MapField> fields = GameManager.getGameLogic().GetPartyFields(GameManager.getGameLogic().getPactor(GameManager.GetPlayerSeat()));
                for (int i = 0; i < fields.size; i++)
                {
                    if (fields[i].border)
                    {
                        createBombSafeArea(fields[i], 1);
                    }
                    else
                    {
                        createBombSafeArea(fields[i], 0);
                    }
                }
            }
        }

        if (calc_only) return;

        for (int i = 0; i < m_do_update_colors.GetLength(0); i++)
        {
            for (int j = 0; j < m_do_update_colors.GetLength(1); j++)
            {
                for (int i1 = i * chunk_size; i1 < Mathf.Min((i + 1) * chunk_size, m_map.getWidth()); i1++)
                {
                    for (int j1 = j * chunk_size; j1 < Mathf.Min((j + 1) * chunk_size, m_map.getHeight()); j1++)
                    {
                        MapField field = m_map.getField(i1, j1);
                        if (!doit)
                        {
                            field.current_color = field.color;
                            field.current_sea_color = field.sea_color;
                        }
                        else if (field.can_bomb[GameManager.GetPlayerSeat()])
                        {
                            field.current_color = field.color;
                            field.current_sea_color = field.sea_color;
                        }
                        else
                        {
                            field.current_color = c;
                            field.current_sea_color = c;
                        }
                        m_chunks[i, j].startModColor();
                        m_chunks[i, j].updateFieldCurrentColor(field, field.current_color != field.color);
                    }
                }
                m_chunks[i, j].endModColor();
            }
        }
    }

    /// <summary>
    /// Fills rings recursively, with levels as the remaining steps, so levels 2 covers the field,
    /// its six neighbors and their neighbors. Fields reached along several routes are visited more
    /// than once, which only repeats the same assignments.
    /// </summary>
    private void createNukeSafeArea(MapField field, int levels)
    {
        for (int enemy = 0; enemy < GameSetup.MAX_PARTIES_COUNT; enemy++)
        {
            field.air_safe[enemy] = true;
            field.can_nuke[enemy] = false;
        }

        if (levels > 0)
        {
            for (int i = 0; i < 6; i++)
            {
                MapField neighbor = field.neighbors[i];
                if (neighbor == null) continue;
                createNukeSafeArea(neighbor, levels - 1);
            }
        }
    }

    /// <summary>
    /// Same walk as createNukeSafeArea, but it clears only can_bomb; levels 0 touches just the
    /// field itself.
    /// </summary>
    private void createBombSafeArea(MapField field, int levels)
    {
        for (int enemy = 0; enemy < GameSetup.MAX_PARTIES_COUNT; enemy++)
        {
            field.can_bomb[enemy] = false;
        }

        if (levels > 0)
        {
            for (int i = 0; i < 6; i++)
            {
                MapField neighbor = field.neighbors[i];
                if (neighbor == null) continue;
                createBombSafeArea(neighbor, levels - 1);
            }
        }
    }

    /// <summary>
    /// Counts down in Update. When it reaches zero, the minimap recolors and the timer resets to
    /// one second.
    /// </summary>
    private float m_to_minimap_update;
    private void updateMinimapColors()
    {
        // Each mini chunk gets its fields' simple colors inside one startModColor/endModColor
        // pair, with the loops clipped at the map edges for partial chunks.
        for (int i = 0; i < m_chunks_mini.GetLength(0); i++)
        {
            for (int j = 0; j < m_chunks_mini.GetLength(1); j++)
            {
                m_chunks_mini[i, j].startModColor();
                for (int i1 = i * chunk_size; i1 < Mathf.Min((i + 1) * chunk_size, m_map.getWidth()); i1++)
                {
                    for (int j1 = j * chunk_size; j1 < Mathf.Min((j + 1) * chunk_size, m_map.getHeight()); j1++)
                    {
                        m_chunks_mini[i, j].updateSimpleFieldColor(m_map.getField(i1, j1));
                    }
                }
                m_chunks_mini[i, j].endModColor();
            }
        }
    }

    /// <summary>
    /// When flagged, rebuilds every chunk's borders from scratch in three passes: reset all chunks,
    /// add pieces for each owned land field, then submit.
    /// </summary>
    private void updateBorders()
    {
        if (!m_do_update_borders) return;
        m_do_update_borders = false;

        int i, j;
        for (i = 0; i < m_chunks.GetLength(0); i++)
        {
            for (j = 0; j < m_chunks.GetLength(1); j++)
            {
                if (m_chunks[i, j] != null) m_chunks[i, j].resetBorders();
            }
        }

        for (i = 0; i < width; i++)
        {
            for (j = 0; j < height; j++)
            {
                MapField field = m_map.getField(i, j);
                // Sea and unowned fields draw no borders and keep whatever border flag they had
                // before.
                if (field.isSea() || field.ownedByParty < 0) continue;

                bool border = false;
                for (int n = 0; n < 6; n++)
                {
                    if (field.neighbors[n] == null) continue;

                    // Side n needs a piece when that neighbor, or either adjacent neighbor, has
                    // another owner or is sea. The three results set the piece's alpha values.
                    bool border_here = field.ownedByParty != field.neighbors[n].ownedByParty || field.neighbors[n].isSea();
                    bool border_next = field.ownedByParty != field.neighbors[(n + 1) % 6].ownedByParty || field.neighbors[(n + 1) % 6].isSea();
                    bool border_prev = field.ownedByParty != field.neighbors[(6 + n - 1) % 6].ownedByParty || field.neighbors[(6 + n - 1) % 6].isSea();
                    if (border_here || border_prev || border_next)
                    {
						float[] c;
						// Neighbor index n maps to mesh side (n + 4) % 6, so neighbor 0 draws on
						// side 4 and neighbor 2 draws on side 0.
						int side = (n+4)%6;
						border = true;
                        // When both adjacent sides border but this side does not, two pieces are
                        // added, one with alpha {0,1,0} and one with {0,0,1}, instead of a single
                        // full {0,1,1}.
                        if (border_next && border_prev && !border_here)
                        {
                            c = new float[] { 0, 1, 0 };
                            addBorder(i, j, side, c);
                            c = new float[] { 0, 0, 1 };
                            addBorder(i, j, side, c);
                        }
                        else
                        {
                            c = new float[] { 0, border_next ? 1 : 0, border_prev ? 1 : 0 };
                            // A side that borders itself always uses the full alpha {0,1,1}.
                            if (field.ownedByParty != field.neighbors[n].ownedByParty || field.neighbors[n].isSea()) { c[1] = c[2] = 1; }
                            addBorder(i, j, side, c);
                        }
                    }
                }
                // The border flag is read by the nuke and bomb passes to widen the margin around a
                // pact partner's fields.
                field.border = border;
            }
        }

        for (i = 0; i < m_chunks.GetLength(0); i++)
        {
            for (j = 0; j < m_chunks.GetLength(1); j++)
            {
                if (m_chunks[i, j] != null) m_chunks[i, j].submitBorders();
            }
        }
    }

    /// <summary>
    /// Consumes the destruction flags chunk by chunk, clearing each flag before its chunk is
    /// rebuilt.
    /// </summary>
    private void updateDestruction()
    {
        int i;
        for (i = 0; i < m_do_update_destruction.GetLength(0); i++)
        {
            for (int j = 0; j < m_do_update_destruction.GetLength(1); j++)
            {
                if (m_do_update_destruction[i, j])
                {
                    m_do_update_destruction[i, j] = false;
                    updateDestruction(i, j);
                }
            }
        }
    }

    /// <summary>
    /// Handles each field in the chunk whose condition changed since the last pass. The chunk's mod
    /// or color batch is opened only when needed, and each is closed once at the end.
    /// </summary>
    private void updateDestruction(int cx, int cy)
    {
        bool mod = false;
        bool modcolor = false;

        for (int i = cx * chunk_size; i < Mathf.Min((cx + 1) * chunk_size, m_map.getWidth()); i++)
        {
            for (int j = cy * chunk_size; j < Mathf.Min((cy + 1) * chunk_size, m_map.getHeight()); j++)
            {
                MapField field = m_map.getField(i, j);
                if (field.last_condition != field.condition)
                {
                    mod = true;
                    m_chunks[cx, cy].startMod();

                    float before, after;
                    // Texture level from condition: 1 gives 0, from 0.5 up to below 1 gives 0.25,
                    // above 0 and below 0.5 gives 0.5, and 0 or less gives 0.75. after applies the
                    // same steps to getCCondition. shiftTex moves by the difference, so going from
                    // 1 to 0.4 shifts by 0.5.
                    if (field.last_condition <= 0f)
                    {
                        before = 0.75f;
                    }
                    else
                    {
                        before = 0.25f * Mathf.Ceil((1f - field.last_condition) * 2f);
                    }

                    if (field.condition <= 0f)
                    {
                        after = 0.75f;
                    }
                    else
                    {
                        after = 0.25f * Mathf.Ceil((1f - field.getCCondition()) * 2f);
                    }

                    m_chunks[cx, cy].shiftTex(field, after - before);

                    if (field.explodable != null && field.condition > 0f)
                    {
                        // The model's destruction level spreads the same damage over
                        // MAX_DEST_LEVEL_FOR_OBJECTS - 1 steps, rounded up.
                        float pr = Mathf.Ceil((1f - field.getCCondition()) * (GameSetup.MAX_DEST_LEVEL_FOR_OBJECTS - 1));
                        field.explodable.setDestructionLevel((int)pr);
                    }

                    // A destroyed field is clamped to condition 0 and loses its road, object and
                    // tower. It is painted light gray on the seven color entries starting at
                    // map_vid.
                    if (field.condition <= 0f)
                    {
                        field.condition = 0f;
                        if (field.road)
                        {
                            field.road = false;
                            doUpdateRoads(field);
                        }
                        field.destroyObject();
                        if (field.tower)
                        {
                            if (field.tower_object != null) Destroy(field.tower_object);
                            GameManager.getGameLogic().RemoveTower(field);
                            field.tower = false;
                        }

                        modcolor = true;
                        m_chunks[cx, cy].startModColor();
                        field.current_color = field.color = new Color(0.75f, 0.75f, 0.75f);
                        for (int cv = 0; cv < 7; cv++)
                        {
                            m_chunks[cx, cy].mcolor[field.map_vid + cv] = field.current_color;
                        }

                        if (field.type == FieldType.Forest)
                        {
                            field.type = FieldType.Grass;
                            doUpdateFlora(field);
                        }
                        // Types from Airport upward count as structures throughout this class;
                        // once destroyed, they fall back to grass.
                        if (field.type >= FieldType.Airport) field.type = FieldType.Grass;
                    }
                    else if (field.condition == 1f && field.smoke != null)
                    {
                        // Smoke is removed only when the field is back at full condition 1.
                        Destroy(field.smoke);
                        field.smoke = null;
                    }
                    // Recording the condition makes later passes skip this field until its
                    // condition changes again.
                    field.last_condition = field.condition;
                }
            }
        }

        if (mod) m_chunks[cx, cy].endMod();
        if (modcolor) m_chunks[cx, cy].endModColor();
    }

    /// <summary>
    /// A full rebuild like updateBorders: reset every chunk, add each toxic field, then submit.
    /// doUpdateContamination at the end of initialization makes the first build happen.
    /// </summary>
    private void updateContamination()
    {
        if (!m_do_update_contamination) return;
        m_do_update_contamination = false;

        int i, j;
        for (i = 0; i < m_chunks.GetLength(0); i++)
        {
            for (j = 0; j < m_chunks.GetLength(1); j++)
            {
                if (m_chunks[i, j] != null) m_chunks[i, j].resetContamination();
            }
        }

        for (i = 0; i < width; i++)
        {
            for (j = 0; j < height; j++)
            {
                MapField field = m_map.getField(i, j);
                if (field.toxic) { addContamination(i, j); }
            }
        }

        for (i = 0; i < m_chunks.GetLength(0); i++)
        {
            for (j = 0; j < m_chunks.GetLength(1); j++)
            {
                if (m_chunks[i, j] != null) m_chunks[i, j].submitContamination();
            }
        }
    }

    /// <summary>
    /// Each flagged chunk clears its flora and grows it again.
    /// </summary>
    private void updateFlora()
    {
        int i, j;
        for (i = 0; i < m_do_update_flora.GetLength(0); i++)
        {
            for (j = 0; j < m_do_update_flora.GetLength(1); j++)
            {
                if (m_do_update_flora[i, j])
                {
                    m_do_update_flora[i, j] = false;
                    MapObject chunk = getChunk(i, j);
                    chunk.resetFlora();
                    chunk.addFlora();
                }
            }
        }
    }

    /// <summary>
    /// Public, so callers can rebuild dirty road chunks at once instead of waiting for LateUpdate;
    /// the flags it clears are the same ones LateUpdate reads.
    /// </summary>
    public void updateRoads()
    {
        int i, j;
        for (i = 0; i < m_do_update_roads.GetLength(0); i++)
        {
            for (j = 0; j < m_do_update_roads.GetLength(1); j++)
            {
                if (m_do_update_roads[i, j])
                {
                    m_do_update_roads[i, j] = false;
                    MapObject chunk = getChunk(i, j);
                    chunk.resetRoads();
                    chunk.addRoads();
                }
            }
        }
    }

    /// <summary>
    /// For each flagged chunk, the chunk is closed once, then reopened to interpolate normals and
    /// closed again. Its mini chunk only gets a plain open and close.
    /// </summary>
    private void updateNormals()
    {
        int i, j;
        for (i = 0; i < m_do_update_normals.GetLength(0); i++)
        {
            for (j = 0; j < m_do_update_normals.GetLength(1); j++)
            {
                if (m_do_update_normals[i, j])
                {
                    m_do_update_normals[i, j] = false;
                    MapObject chunk = getChunk(i, j);
                    chunk.startMod();
                    chunk.endMod();
                    chunk.startMod();
                    chunk.interpolateNormals();
                    chunk.endMod();
					chunk = m_chunks_mini[i, j];
					if(chunk != null)
					{
						chunk.startMod();
						chunk.endMod();
					}
                }
            }
        }
    }

    /// <summary>
    /// Recolors and rebuilds one field, and optionally its six neighbors, in both the full and mini
    /// chunks, then flags those chunks' normals. It opens the mod batch and leaves it open; explode
    /// closes it with endMod.
    /// </summary>
    public void updateField(MapField field, bool neighbors = true, bool vert_only = false)
    {
        startMod();

        MapObject chunk = getChunkByField(field.map_x, field.map_y);
        if (chunk == null) return;

        MapObject[] n_chunks = null;
        // Chunks come from the batch-aware getters, so each chunk touched here is put into mod
        // mode.
        MapObject chunk_mini = getMiniChunkByField(field.map_x, field.map_y);
        MapObject[] n_chunks_mini = null;
        map.updateFieldColor(field);
        if (neighbors)
        {
            n_chunks = new MapObject[6];
            n_chunks_mini = new MapObject[6];
            for (int i = 0; i < 6; i++)
            {
                if (field.neighbors[i] != null)
                {
                    n_chunks[i] = getChunkByField(field.neighbors[i].map_x, field.neighbors[i].map_y);
                    n_chunks_mini[i] = getMiniChunkByField(field.neighbors[i].map_x, field.neighbors[i].map_y);
                    if (n_chunks[i] != null) map.updateFieldColor(field.neighbors[i]);
                }
            }
        }

        // vert_only limits the rebuild to vertex data; explode uses it for height changes.
        if (vert_only)
        {
            chunk.updateFieldVert(field);
        }
        else
        {
            chunk.updateField(field);
        }
        chunk_mini.updateFieldVert(field);

        if (neighbors)
        {
            for (int i = 0; i < 6; i++)
            {
                if (n_chunks[i] == null || field.neighbors[i] == null) continue;
                if (vert_only)
                {
                    n_chunks[i].updateFieldVert(field.neighbors[i]);
                }
                else
                {
                    n_chunks[i].updateField(field.neighbors[i]);
                }
                if (n_chunks_mini[i] != null) n_chunks_mini[i].updateFieldVert(field.neighbors[i]);
            }
        }

        // Normals are flagged for LateUpdate instead of being recomputed here.
        doUpdateNormals(chunk.getChunkX(), chunk.getChunkY());
        if (neighbors)
        {
            for (int i = 0; i < 6; i++)
            {
                if (n_chunks[i] == null) continue;
                doUpdateNormals(n_chunks[i].getChunkX(), n_chunks[i].getChunkY());
            }
        }
    }

    /// <summary>
    /// Tries up to 200 random fields per tick. A wave spawns on a land field when its randomly
    /// chosen side faces sea, it has at least four land neighbors, and the vertex neighbor n1 on
    /// that side is sea too.
    /// </summary>
    private void updateWaves()
    {
        if (m_waves_max <= m_waves_count) return;

        for (int i = 0; i < 200; i++)
        {
            int x = UnityEngine.Random.Range(0, width);
            int y = UnityEngine.Random.Range(0, height);

            MapField field = getField(x, y);
            if (field == null) continue;
            if (field.isSea()) continue;

            // The upper bound of Range is exclusive for ints, so 6 picks any of the six sides.
            int side = UnityEngine.Random.Range(0, 6);
            if (field.neighbors[side].isSea())
            {
                //Compare fields
                int land_neighbors = 0;
                for (int c = 0; c < 6; c++)
                {
                    if (!field.neighbors[c].isSea()) land_neighbors++;
                }
                if (land_neighbors < 4) continue;

                MapField n1, n2;
                m_map.getVertexNeighbors(x, y, side, out n1, out n2);
                if (!n1.isSea()) continue;

                //spawn wave
                GameObject waveo = Instantiate(wave) as GameObject;
                waveo.transform.position = new Vector3(field.x, 0, field.y);
                // The wave faces the chosen side's angle, jittered by an integer from -15 to 14
                // degrees, because the int overload of Range excludes its upper bound.
                waveo.transform.Rotate(new Vector3(0, SIDE_ANGLE[side] + UnityEngine.Random.Range(-15, 15), 0f));
                m_waves_count++;
            }
        }
    }

    /// <summary>
    /// Lowers the live count so updateWaves can spawn again once the count is below the cap.
    /// </summary>
    public void decWaveCnt()
    {
        m_waves_count--;
    }

    #region Adding and Modding

    /// <summary>
    /// Adds a field to both its full and its mini chunk. Fields whose chunk falls outside the grid
    /// are ignored, and startAdd is called on both chunks for every field.
    /// </summary>
    public void addField(int x, int y)
    {
        int cx = x / chunk_size;
        int cy = y / chunk_size;
        if (cx < 0 || cx >= (int)Mathf.Ceil(width / (float)chunk_size)) return;
        if (cy < 0 || cy >= (int)Mathf.Ceil(height / (float)chunk_size)) return;

        // Each chunk is created from its prefab on first use and bound to this controller, its
        // grid cell and the map data.
        if (m_chunks[cx, cy] == null)
        {
            GameObject go = Instantiate(map_chunk) as GameObject;
            m_chunks[cx, cy] = (MapObject)go.GetComponent(typeof(MapObject));
            m_chunks[cx, cy].init(this, cx, cy, m_map);
        }
        m_chunks[cx, cy].startAdd();
        m_chunks[cx, cy].addField(x, y);

        if (m_chunks_mini[cx, cy] == null)
        {
            GameObject go = Instantiate(map_mini_chunk) as GameObject;
            m_chunks_mini[cx, cy] = (MapObject)go.GetComponent(typeof(MapObject));
            m_chunks_mini[cx, cy].init(this, cx, cy, m_map);
        }
        m_chunks_mini[cx, cy].startAdd();
        m_chunks_mini[cx, cy].addField(x, y);
    }

    /// <summary>
    /// Routes a border piece to the field's chunk; if that chunk has not been created yet, the
    /// piece is dropped.
    /// </summary>
    public void addBorder(int x, int y, int side, float[] alpha)
    {
        int cx = x / chunk_size;
        int cy = y / chunk_size;
        if (cx < 0 || cx >= (int)Mathf.Ceil(width / (float)chunk_size)) return;
        if (cy < 0 || cy >= (int)Mathf.Ceil(height / (float)chunk_size)) return;

        if (m_chunks[cx, cy] == null) return;
        m_chunks[cx, cy].addBorder(x, y, side, alpha);
    }

    /// <summary>
    /// Routes a toxic field to its chunk, following the same rules as addBorder.
    /// </summary>
    public void addContamination(int x, int y)
    {
        int cx = x / chunk_size;
        int cy = y / chunk_size;
        if (cx < 0 || cx >= (int)Mathf.Ceil(width / (float)chunk_size)) return;
        if (cy < 0 || cy >= (int)Mathf.Ceil(height / (float)chunk_size)) return;

        if (m_chunks[cx, cy] == null) return;
        m_chunks[cx, cy].addContamination(x, y);
    }

    /// <summary>
    /// Batch flags. At most one of add or mod is open at a time, because each start call does
    /// nothing while either flag is set.
    /// </summary>
    private bool m_mod = false;

    private bool m_add = false;

    public bool isMod()
    {
        return m_mod;
    }

    public bool isAdd()
    {
        return m_add;
    }

    public virtual void startMod()
    {
        // Starting does not nest: a second startMod, or a startMod during an add, changes nothing.
        if (m_add || m_mod) return;

        m_mod = true;
    }

    public virtual void endMod(bool recalculate_normals)
    {
        // Closing clears the flag and calls endMod on every created full and mini chunk, whether
        // or not that chunk was opened.
        if (!m_mod) return;
        m_mod = false;
        for (int i = 0; i < m_chunks.GetLength(0); i++)
        {
            for (int j = 0; j < m_chunks.GetLength(1); j++)
            {
                if (m_chunks[i, j] != null) m_chunks[i, j].endMod();
                if (m_chunks_mini[i, j] != null) m_chunks_mini[i, j].endMod();
            }
        }
    }

    public virtual void startAdd()
    {
        if (m_add || m_mod) return;
        m_add = true;
    }

    public virtual void endAdd()
    {
        if (!m_add) return;
        m_add = false;
        for (int i = 0; i < m_chunks.GetLength(0); i++)
        {
            for (int j = 0; j < m_chunks.GetLength(1); j++)
            {
                if (m_chunks[i, j] != null) m_chunks[i, j].endAdd();
                if (m_chunks_mini[i, j] != null) m_chunks_mini[i, j].endAdd();
            }
        }

    }

    #endregion

    /// <summary>
    /// Maps field coordinates to a chunk by integer division. Returns null outside the grid or
    /// before initialize, and a returned chunk joins whichever batch is open.
    /// </summary>
    public MapObject getChunkByField(int x, int y)
    {
        if (m_chunks == null) return null;

        // With chunk size 10, field (37, 12) lands in chunk (3, 1). C# division truncates toward
        // zero, so x from -9 to -1 also gives chunk 0 and passes the range check.
        int cx = x / chunk_size;
        int cy = y / chunk_size;

        if (cx < 0 || cx >= (int)Mathf.Ceil(width / (float)chunk_size)) return null;
        if (cy < 0 || cy >= (int)Mathf.Ceil(height / (float)chunk_size)) return null;

        MapObject item = m_chunks[cx, cy];
        if (m_add) item.startAdd();
        else if (m_mod) item.startMod();
        return item;
    }
    /// <summary>
    /// Same mapping for mini chunks, but without the null check on the array, so initialize must
    /// have run first.
    /// </summary>
    public MapObject getMiniChunkByField(int x, int y)
    {
        int cx = x / chunk_size;
        int cy = y / chunk_size;

        if (cx < 0 || cx >= (int)Mathf.Ceil(width / (float)chunk_size)) return null;
        if (cy < 0 || cy >= (int)Mathf.Ceil(height / (float)chunk_size)) return null;

        MapObject item = m_chunks_mini[cx, cy];
        if (m_add) item.startAdd();
        else if (m_mod) item.startMod();
        return item;
    }

    /// <summary>
    /// Takes chunk coordinates, not field coordinates, and does no batch handling.
    /// </summary>
    public MapObject getChunk(int x, int y)
    {
        if (x < 0 || y < 0 || x >= m_chunks.GetLength(0) || y >= m_chunks.GetLength(1)) { return null; }
        return m_chunks[x, y];
    }

    /// <summary>
    /// Warning: SEARCHES ENTIRE CHUNK IN A LOOP! Use sparely!
    /// </summary>
    public MapField getFieldByTriangleIdx(int chunk_x, int chunk_y, int idx)
    {
        // The triangle index times three is matched against each field's range from map_iid up to
        // map_iid + map_icn, so triangle 5 becomes 15.
        idx *= 3;
        for (int i = chunk_x * chunk_size; i < Mathf.Min((chunk_x + 1) * chunk_size, m_map.getWidth()); i++)
        {
            for (int j = chunk_y * chunk_size; j < Mathf.Min((chunk_y + 1) * chunk_size, m_map.getHeight()); j++)
            {
                MapField field = m_map.getField(i, j);
                if (idx >= field.map_iid && idx < field.map_iid + field.map_icn) return field;
            }
        }

        return null;
    }

    public MapField getField(int x, int y)
    {
        return m_map.getField(x, y);
    }

    /// <summary>
    /// The iterator the init state machine steps; each float it yields is the current phase's
    /// progress from 0 to 1.
    /// </summary>
    private IEnumerator<float> m_current_coroutine;

    private enum CoroutineState
    {
        Incomplete,
        Complete
    }

    /// <summary>
    /// Yields one progress value per chunk, so on a 6 by 6 grid, chunk (2, 3) yields 15/36. It does
    /// nothing unless the mod batch is open.
    /// </summary>
    private IEnumerable<float> interpolateNormals()
    {
        if (!isMod())
        {
            yield break;
        }
        int cw = (int)Mathf.Ceil(m_map.getWidth() / (float)chunk_size);
        int ch = (int)Mathf.Ceil(m_map.getHeight() / (float)chunk_size);

        for (int x = 0; x < cw; x++)
        {
            for (int y = 0; y < ch; y++)
            {
                MapObject chunk = getChunk(x, y);
                chunk.startMod();
                chunk.interpolateNormals();
                yield return (float)(x * ch + y) / (cw * ch);
            }
        }
        yield return 1f;
    }

    /// <summary>
    /// Adds details to each created chunk and applies its initial destruction state. Progress
    /// advances by column only, so every chunk in column 2 of 6 reports 2/6.
    /// </summary>
    private IEnumerable<float> addMapDetails()
    {
        for (int cx = 0; cx < m_chunks.GetLength(0); cx++)
        {
            for (int cy = 0; cy < m_chunks.GetLength(1); cy++)
            {
                if (m_chunks[cx, cy] != null)
                {
                    m_chunks[cx, cy].addDetails();
                    updateDestruction(cx, cy);
                }
                yield return (1f / m_chunks.GetLength(0)) * cx;
            }
        }
        yield return 1f;
    }

    /// <summary>
    /// Asks each chunk in turn and returns the first answer other than -1; it returns -1 when no
    /// chunk gives one.
    /// </summary>
    public float getElevation(float x, float y)
    {
        for (int i = 0; i < m_chunks.GetLength(0); i++)
        {
            for (int j = 0; j < m_chunks.GetLength(1); j++)
            {
                float res = m_chunks[i, j].getElevation(x, y, false);
                if (res != -1) return res;
            }
        }
        return -1;
    }

    /// <summary>
    /// Damages a field and, unless affect_neighbors is false, its six neighbors at half power, with
    /// no casualties, fire or further spread. Fire spawns an explosion scaled by power (power 1
    /// gives 3.5) and smoke on land.
    /// </summary>
    public void explode(MapField field, float power, int casualties, bool affect_neighbors = true, bool fire = true, bool nuke = false)
    {
        if (fire)
        {
            GameObject exploded = Instantiate(explosion) as GameObject;
            exploded.transform.position = new Vector3(field.x, field.getAbsHeight() + 1, field.y);
            exploded.transform.localScale = new Vector3(power * 1.5f + 2f, power * 1.5f + 2f, power * 1.5f + 2f);

            if (!field.isSea() && power > 0)
            {
                GameObject smoke_inst = Instantiate(smoke) as GameObject;
                Smoke smoked = smoke_inst.GetComponent(typeof(Smoke)) as Smoke;
                smoked.field = field;
                field.smoke = smoked;
            }
        }

        if (!field.isSea())
        {
            field.condition -= power;
            // Flagged fields never drop below condition 0.25 here, and neither do structures of
            // type Airport and up unless the blast is a nuke.
            if (field.hasFlag || ((!nuke) && field.type >= FieldType.Airport))
            {
                if (field.condition < 0.25f) field.condition = 0.25f;
            }
            // Damaged land turns gray, from 0.6 at zero condition up to 0.8 at full condition.
            float color_lvl = 0.6f + field.getCCondition() * 0.2f;
            field.color = new Color(color_lvl, color_lvl, color_lvl);
        }

        // The destruction and color rebuilds are queued, so the changes appear in LateUpdate.
        int chunk_x = field.map_x/chunk_size, chunk_y = field.map_y/chunk_size;
        doUpdateDestruction(chunk_x, chunk_y);
        doUpdateColors(chunk_x, chunk_y);
        getChunk(chunk_x, chunk_y).addCrosses(field, casualties);
        
        // The neighbor calls pass affect_neighbors and fire as false, so the recursion stops after
        // one ring.
        if (affect_neighbors) { for (int i = 0; i < 6; i++) explode(field.neighbors[i], power * 0.5f, 0, false, false, nuke); }

        // A destroyed field hit with fire becomes a crater. Its height drops to half a unit below
        // the lowest of itself and its non-structure neighbors, but never below 0.1, so height 1.2
        // next to a 0.8 neighbor becomes 0.3.
        if (field.condition <= 0f && fire)
        {
            float minh = field.height;
            if (affect_neighbors)
            {
                for (int i = 0; i < 6; i++)
                {
                    MapField n = field.neighbors[i];
                    if (n.condition > 0f && n.type >= FieldType.Airport) continue;
                    if (n.height < minh) minh = n.height;
                }
            }
            if (field.height > 0.1f)
            {
                field.height = minh - 0.5f;
                if (field.height < 0.1f) field.height = 0.1f;
                updateField(field, true, true);
                doUpdateBorders();
            }
            if (affect_neighbors)
            {
                for (int i = 0; i < 6; i++)
                {
                    MapField n = field.neighbors[i];
                    if (n.condition > 0f && n.type >= FieldType.Airport) continue;
                    if (n.height > 0.1f && n.condition <= 0f)
                    {
                        n.height = minh - 0.5f;
                        if (n.height < 0.1f) n.height = 0.1f;
                        updateField(n, true, true);
                        doUpdateBorders();
                        doUpdateRoads(n);
                    }

                    // Around each destroyed neighbor, two fields of the next ring (offsets i and i
                    // + 1) are raised by 0.5 to pile up a rim. The rise is capped just under
                    // mountain elevation, or at the lowest intact structure beside them. Sea
                    // fields are skipped, and so are intact fields that are not mountains, sand,
                    // grass or field.
                    if (n.condition <= 0f)
                    {
                        for (int j = 0; j < 2; j++)
                        {
                            MapField n2 = n.neighbors[(j + i) % 6];
                            if (n2.isSea() || (!n2.isMountains() && n2.type != FieldType.Sand && n2.type != FieldType.Grass && n2.type != FieldType.Field && n2.condition > 0f)) continue;
                            float minh2 = GameSetup.ELEVATION_MOUNTAIN - 0.1f;
                            for (int k = 0; k < 6; k++)
                            {
                                MapField n3 = n2.neighbors[k];
                                if (n3.condition > 0f && n3.type >= FieldType.Airport && n3.height < minh2) minh2 = n3.height;
                            }
                            if (n2.height < minh2)
                            {
                                n2.height += 0.5f;
                                if (n2.height > minh2) n2.height = minh2;
                                updateField(n2, true, true);
                                doUpdateBorders();
                                doUpdateRoads(n2);
                            }
                        }
                    }
                }
            }
            // Closes the mod batch that updateField opened, pushing all height changes to the
            // chunk meshes.
            endMod(true);
        }
    }

    #region Serializing

    /// <summary>
    /// Game states share a single PlayerPrefs key, so each save replaces the last; maps go to
    /// map_slot_ plus the slot number. PlayerPrefs.Save writes to disk at once.
    /// </summary>
    public void SaveToSlot(int slot, string title, string author, bool game_state = false)
    {
        string base64data = Serialize(title, author, game_state);

        if (game_state) PlayerPrefs.SetString("game_state", base64data);
        else PlayerPrefs.SetString("map_slot_" + slot, base64data);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Layout: the tag "hexmap", format number 2, title, author, width, height, then one record per
    /// field (x outer, y inner), a game_state flag and, when that flag is set, the state block. The
    /// result is compressed and Base64-encoded, and title and author are also stored on this
    /// instance.
    /// </summary>
    public string Serialize(string title, string author, bool game_state = false)
    {
        m_title = title;
        m_author = author;

        MemoryStream ms = new MemoryStream();
        BinaryWriter sw = new BinaryWriter(ms);
        sw.Write("hexmap");
        sw.Write(2);
        sw.Write(title);
        sw.Write(author);
        sw.Write(width);
        sw.Write(height);
        for (int i = 0; i < width; i++)
        {
            for (int j = 0; j < height; j++)
            {
                MapField field = getField(i, j);
                int convType = MapField.SERIALIZATION_TYPE_CONV[(int)field.type];
                sw.Write(field.height);
                // Type byte: the converted type code plus 64 for a road and 128 for a flag, so
                // code 3 with both a road and a flag is written as 195.
                byte type_compressed = (byte)(convType + (field.road ? 64 : 0) + (field.hasFlag ? 128 : 0));
                sw.Write(type_compressed);
                // Only types from Airport up carry a name; readers must apply the same test to
                // stay aligned with the stream.
                if (field.type >= FieldType.Airport) sw.Write(field.getCityName());
                sw.Write(field.ownedByParty);

                // Armies are written inline only for plain maps; a game state writes them per
                // party at the end instead.
                if (field.army != null && !game_state)
                {
                    sw.Write(true);
                    field.army.serialize(sw, false);
                }
                else
                {
                    sw.Write(false);
                }
            }
        }
        sw.Write(game_state);

        if (game_state)
        {
            sw.Write(getMapID());
            sw.Write(getOriginalHash());

            sw.Write(GameManager.turnID);
            sw.Write(GameManager.GetPlayerSeat());
            // Option bits: 1 is autopause and 2 is easy.
            byte flags = 0;
            if(GameManager.instance.autopause) flags++;
            if(GameManager.easy) flags += 2;
            sw.Write(flags);

            Ziutek.instance.serializeAIData(sw);

            GameManager.getGameLogic().serializePacts(sw);
            
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    MapField field = getField(i, j);
                    sw.Write(field.condition);
                    sw.Write((sbyte)field.friendlyParty);
                    sw.Write((byte)field.crosses);
                    flags = 0;
                    // Per-field bits: 1 toxic, 2 tower, and 4 a ship on a field with power 0.
                    if(field.toxic) flags++;
                    if(field.tower) flags +=2;
                    if(field.power == 0 && field.ship != null) flags += 4;
                    sw.Write(flags);
                }
            }

            for (int p = 0; p < GameSetup.MAX_PARTIES_COUNT; p++)
            {
                sw.Write(GameManager.getSpeechesLeft(p));
                sw.Write(GameManager.getPactRequestsLeft(p));

                sw.Write(GameManager.getNukesLeft(p));
                sw.Write(GameManager.getBombsLeft(p));
                sw.Write(GameManager.getTowersLeft(p));

                // Each party writes its counters, then an army count followed by the armies; 0 is
                // written when it has none.
                BetterList<Army> team = GameManager.getGameLogic().GetPartyArmies(p);
                if (team == null || team.size < 1)
                {
                    sw.Write(0);
                    continue;
                }
                sw.Write(team.size);
                for (int i = 0; i < team.size; i++)
                {
                    team[i].serialize(sw, true);
                }
            }
        }
        sw.Close();
        byte[] rawdata = Compression.Compress(ms.GetBuffer());

        return Convert.ToBase64String (rawdata);
    }

    /// <summary>
    /// Reads map_slot_ plus the slot number. A missing key gives the PlayerPrefs default empty
    /// string, so the result is null.
    /// </summary>
    public MapField[,] Deserialize(int slot)
    {
        return Deserialize(PlayerPrefs.GetString("map_slot_" + slot));
    }

    public MapField[,] Deserialize(string data)
    {
        // Null or empty data returns null.
        if (data == null || data == string.Empty) return null;

        byte[] rawdata = Convert.FromBase64String(data);
        MemoryStream ms = new MemoryStream(Compression.Decompress(rawdata));

        BinaryReader sr = new BinaryReader(ms);
        string version = sr.ReadString();
        // Legacy tags go to LegacyDeserialize, and any other unknown tag returns null.
        if (version == "hemap1.0" || version == "hestate1.0" || version == "hestate1.1" || version == "hemap1.1")
        {
            return LegacyDeserialize(sr, version);
        }
        else if (version != "hexmap")
        {
            sr.Close();
            return null;
        }

        // Format number, passed to the army and game-state readers along with the stream.
        int saved_version = sr.ReadInt32();

        m_title = sr.ReadString();
        m_author = sr.ReadString();

        int map_width = sr.ReadInt32();
        int map_height = sr.ReadInt32();
        // Before allocating, checks that the stream can hold width * height records of at least 10
        // bytes each; this rejects negative sizes and sizes too large for the data.
        if (!fieldsFitInStream(sr, map_width, map_height, 10))
        {
            sr.Close();
            return null;
        }
        // A loaded map sets this instance's width and height, which initialize then uses to size
        // the chunk arrays.
        width = map_width;
        height = map_height;

        MapField[,] ret = new MapField[width, height];
        for (int i = 0; i < width; i++)
        {
            for (int j = 0; j < height; j++)
            {
                ret[i, j] = new MapField();
                ret[i, j].height = sr.ReadSingle();
                byte type_compressed = sr.ReadByte();
                
                // The road and flag bits are stripped before the type code is looked up.
                if ((type_compressed & 64) == 64)
                {
                    ret[i, j].road = true;
                    type_compressed -= 64;
                }
                if ((type_compressed & 128) == 128)
                {
                    ret[i, j].hasFlag = true;
                    type_compressed -= 128;
                }
                ret[i, j].type = FieldType.Grass;

                // Reverse lookup in the conversion table. A code that is not found leaves the
                // field as grass, and when several entries match, the last one wins.
                for (int k = 0; k < MapField.SERIALIZATION_TYPE_CONV.Length; k++)
                {
                    if (MapField.SERIALIZATION_TYPE_CONV[k] == type_compressed)
                    {
                        ret[i, j].type = (FieldType)k;
                    }
                }

                if (ret[i, j].type >= FieldType.Airport) ret[i, j].town_name = sr.ReadString();
                ret[i, j].ownedByParty = sr.ReadInt32();

                if (sr.ReadBoolean())
                {
                    // Each stored army is instantiated from the game manager's army prefab and
                    // reads its own record, given the field grid being built.
                    Army inst_army = Instantiate(GameManager.instance.army) as Army;
                    inst_army.deserialize(sr, ret, false, saved_version);
                }
            }
        }

        // A trailing true marks a game state: the map id and hash are restored, then the game
        // manager reads the rest of the stream.
        if (sr.ReadBoolean())
        {
            m_current_map_id = sr.ReadInt32();
            m_original_hash = sr.ReadString();
            GameManager.instance.deserializeGameState(sr, ret, width, height, saved_version);
        }
        sr.Close();
        return ret;
    }

    /// <summary>
    /// Older formats have no format number and no flag bit, so any byte of 64 or more is a road.
    /// Names are stored from Town upward, and fields carry no owner or army.
    /// </summary>
    public MapField[,] LegacyDeserialize(BinaryReader sr, string version)
    {
        m_title = sr.ReadString();
        m_author = sr.ReadString();

        int map_width = sr.ReadInt32();
        int map_height = sr.ReadInt32();
        if (!fieldsFitInStream(sr, map_width, map_height, 5))
        {
            sr.Close();
            return null;
        }
        width = map_width;
        height = map_height;

        MapField[,] ret = new MapField[width, height];
        int i_party = 0;
        for (int i = 0; i < width; i++)
        {
            for (int j = 0; j < height; j++)
            {
                ret[i, j] = new MapField();
                ret[i, j].height = sr.ReadSingle();
                byte type_compressed = sr.ReadByte();

                if (type_compressed >= 64)
                {
                    ret[i, j].road = true;
                    type_compressed -= 64;
                }
                ret[i, j].type = FieldType.Grass;

                for (int k = 0; k < MapField.SERIALIZATION_TYPE_CONV.Length; k++)
                {
                    if (MapField.SERIALIZATION_TYPE_CONV[k] == type_compressed)
                    {
                        ret[i, j].type = (FieldType)k;
                    }
                }

                if (ret[i, j].type >= FieldType.Town) ret[i, j].town_name = sr.ReadString();

                // Legacy capitals become flagged cities owned by parties numbered in scan order (x
                // outer, y inner), so the first capital found gets party 0.
                if (ret[i, j].type == FieldType.Capital)
                {
                    ret[i, j].type = FieldType.City;
					ret[i,j].hasFlag = true;
                    ret[i, j].ownedByParty = i_party;
                    ++i_party;
                }
            }
        }

        // Only the state versions carry a map id and a game-state block after the fields.
        if (version == "hestate1.0" || version == "hestate1.1")
        {
            m_current_map_id = sr.ReadInt32();
            if (version == "hestate1.1") m_original_hash = sr.ReadString();//hestate110925 no hash, hestate111029 with hash
            GameManager.instance.deserializeGameState(sr, ret, width, height, 0);
        }
        sr.Close();
        return ret;
    }

    public static bool Validate(int slot, out string title, out string author, bool check_for_multiplayer)
    {
        return Validate(PlayerPrefs.GetString("map_slot_" + slot.ToString()), out title, out author, check_for_multiplayer);
    }

    /// <summary>
    /// Walks the same layout as Deserialize without building fields and reports title and author.
    /// Any exception, such as bad Base64 or a truncated stream, returns false.
    /// </summary>
    public static bool Validate(string data, out string title, out string author, bool check_for_multiplayer)
    {
        title = "Empty";
        author = "???";

        try
        {
            byte[] rawdata = Convert.FromBase64String(data);
            MemoryStream ms = new MemoryStream(Compression.Decompress(rawdata));
            BinaryReader sr = new BinaryReader(ms);
            
            string version = sr.ReadString();
            if (version == "hemap1.0" || version == "hestate1.0" || version == "hestate1.1" || version == "hemap1.1")
            {
                return LegacyValidate(sr, version, out title, out author, check_for_multiplayer);
            }
            else if (version != "hexmap")
            {
                sr.Close();
                return false;
            }

            int saved_version = sr.ReadInt32();

            title = sr.ReadString();
            author = sr.ReadString();

            int wid = sr.ReadInt32();
            int hei = sr.ReadInt32();
            if (!fieldsFitInStream(sr, wid, hei, 10))
            {
                sr.Close();
                return false;
            }

            int capitals_cnt = 0;
            for (int i = 0; i < wid; i++)
            {
                for (int j = 0; j < hei; j++)
                {
                    sr.ReadSingle();
                    byte type_compressed = sr.ReadByte();
                    if ((type_compressed & 64) == 64)
                    {
                        type_compressed -= 64;
                    }
                    bool capital = false;
                    if ((type_compressed & 128) == 128)
                    {
                        capital = true;
                        type_compressed -= 128;
                    }
                    FieldType ft = FieldType.Grass;

                    for (int k = 0; k < MapField.SERIALIZATION_TYPE_CONV.Length; k++)
                    {
                        if (MapField.SERIALIZATION_TYPE_CONV[k] == type_compressed)
                        {
                            ft = (FieldType)k;
                        }
                    }

                    if (ft >= FieldType.Airport) sr.ReadString();
                    sr.ReadInt32();

                    // For multiplayer, only flagged cities count as capitals; otherwise any
                    // flagged field counts. A multiplayer map needs MAX_PARTIES_COUNT of them.
                    if (capital)
                    {
                        if (check_for_multiplayer)
                        {
                            if (ft == FieldType.City)
                            {
                                capitals_cnt++;
                            }
                        }
                        else
                        {
                            capitals_cnt++;
                        }
                    }

                    // Skips an army record as x, y, men, tanks (saves above version 1) and one
                    // float. This must match the size Army.serialize writes in non-state mode.
                    if (sr.ReadBoolean())
                    {
                        sr.ReadInt32();
                        sr.ReadInt32();
                        sr.ReadInt32();
                        if (saved_version > 1) sr.ReadInt32();
                        sr.ReadSingle();
                    }
                }
            }

            bool game_state = sr.ReadBoolean();

            sr.Close();
            // When there are too few capitals, the reported title is replaced by the rejection
            // text.
            if (check_for_multiplayer && capitals_cnt < GameSetup.MAX_PARTIES_COUNT)
            {
                title = "Not a multiplayer map";
                return false;
            }
        }
        catch
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Legacy check: capitals are fields whose type is Capital. Saved states skip the count, and
    /// passing check_capitals as false turns it off.
    /// </summary>
    public static bool LegacyValidate(BinaryReader sr, string version, out string title, out string author, bool check_capitals = true)
    {
        author = "???";
        title = "Empty";

        try
        {
            title = sr.ReadString();
            author = sr.ReadString();
            int wid = sr.ReadInt32();
            int hei = sr.ReadInt32();
            if (!fieldsFitInStream(sr, wid, hei, 5))
            {
                sr.Close();
                return false;
            }

            int capitals_cnt = 0;
            for (int i = 0; i < wid; i++)
            {
                for (int j = 0; j < hei; j++)
                {
                    sr.ReadSingle();
                    byte type_compressed = sr.ReadByte();
                    if (type_compressed >= 64)
                    {
                        type_compressed -= 64;
                    }
                    FieldType ft = FieldType.Grass;

                    for (int k = 0; k < MapField.SERIALIZATION_TYPE_CONV.Length; k++)
                    {
                        if (MapField.SERIALIZATION_TYPE_CONV[k] == type_compressed)
                        {
                            ft = (FieldType)k;
                        }
                    }

                    if (ft >= FieldType.Town) sr.ReadString();
                    if (ft == FieldType.Capital)
                    {
                        capitals_cnt++;
                    }
                }
            }
            sr.Close();
            // The count is required only for legacy map versions, not for legacy saved states.
            if (version != "hestate1.0" && version != "hestate1.1" && check_capitals && capitals_cnt < GameSetup.MAX_PARTIES_COUNT)
            {
                title = "Not enough capitals";
                return false;
            }
        }
        catch
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Rejects negative sizes and any grid whose records, at min_field_size bytes each, would
    /// exceed the bytes left; 60 by 60 at 10 bytes needs 36000. A zero side counts as one, and the
    /// product is taken as a long so large sizes cannot overflow.
    /// </summary>
    private static bool fieldsFitInStream(BinaryReader sr, int wid, int hei, int min_field_size)
    {
        if (wid < 0 || hei < 0) return false;
        long remaining = sr.BaseStream.Length - sr.BaseStream.Position;
        return (long)Math.Max(wid, 1) * Math.Max(hei, 1) <= remaining / min_field_size;
    }

    #endregion

    /// <summary>
    /// The editor's blank map: every field is grass at height -1.
    /// </summary>
    private MapField[,] getEmptyMap()
    {
        MapField[,] ret = new MapField[width, height];
        for (int i = 0; i < width; i++)
        {
            for (int j = 0; j < height; j++)
            {
                ret[i, j] = new MapField();
                ret[i, j].height = -1f;
                ret[i, j].type = FieldType.Grass;
            }
        }
        return ret;
    }
}
