/*
 * Builds and maintains one chunk of a hexagonal map as a mesh. Unless the chunk is simple, it also
 * keeps flora, sea, road, border, contamination and cloud child objects that sit on it. Tiles
 * enter through addField between startAdd and endAdd, which fill the base-class add buffers and
 * the sea and cloud buffers and queue fields for trees and roads; addDetails then builds those
 * from the queues. Later edits run between startMod and endMod through updateField,
 * updateFieldVert and interpolateNormals, which rewrite vertices in place at the per-field offsets
 * recorded when each tile was added. Pointer callbacks raycast this chunk's collider to find the
 * hovered field and pass hover and selection on to GameManager and EditorManager.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent (typeof (MeshCollider))]
public class MapObject : MeshControl {

	/// <summary>
	/// When true the chunk gets no child objects, ignores hover and selection and gives each tile
	/// one simple colour; most methods below return early on it.
	/// </summary>
	public bool simple;
	
	/// <summary>
	/// Prefabs cloned by init, and again by resetFlora and resetRoads, to make this chunk's layers.
	/// </summary>
	public GameObject flora_chunk;
	public GameObject sea_chunk; 
	public GameObject roads_chunk;
	public GameObject borders_chunk;
	public GameObject contamination_chunk;
	public GameObject clouds_chunk;
	public bool main_map;
	
	// Map controller owning this chunk.
	private IMapControl m_ctrl;
	
	// Coordinates of the chunk.
	private int m_chunk_x;
	private int m_chunk_y;
	
	// References to children.
	private MapData m_map;
	/// <summary>
	/// Child layer objects, created by init only when the chunk is not simple.
	/// </summary>
	private Flora m_flora;
	private Sea m_sea;
	private Borders m_borders;
	private Toxic m_contamination;
	private Roads m_roads;
	private MeshControl m_clouds;
	
	/// <summary>
	/// Fields queued for trees and road segments by addField, or by addFlora and addRoads with
	/// register_fields; startAdd creates and empties them, so they exist only after startAdd has
	/// run on a non-simple chunk.
	/// </summary>
	private List<MapField> m_flora_to_add;
	private List<MapField> m_roads_to_add;
	
	// Tile the cursor is pointing at.
	private MapField m_over_field;
	/// <summary>
	/// Set by OnHover; Update raycasts only while it is true.
	/// </summary>
	private bool m_is_over;
	
	// Whether we may change the field we are pointing at.
	private bool m_allow_click;
	
	/// <summary>
	/// Texture atlas grid: UVs are cell offsets divided by these counts, so with 8 per row one cell
	/// is 0.125 wide.
	/// </summary>
	public float textures_per_row = 8f;
	public float textures_per_column = 4f;
	
	public int getChunkX () {
		return m_chunk_x;
	}
	
	public int getChunkY () {
		return m_chunk_y;
	}
	
	/// <summary>
	/// Null on a simple chunk, since init creates no children there.
	/// </summary>
	public MeshControl getClouds () {
		return m_clouds;
	}

	/// <summary>
	/// While hovered, casts the mouse ray against this chunk's collider alone each frame and maps
	/// the hit triangle to a field through the controller, then publishes it to both managers.
	/// </summary>
	private void Update () {
		if (!simple && m_is_over) {
			Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
			RaycastHit hit;
			if (collider.Raycast (ray, out hit, Mathf.Infinity)) {
				m_over_field = m_ctrl.getFieldByTriangleIdx (m_chunk_x, m_chunk_y, hit.triangleIndex);
				GameManager.setHoveredField (m_over_field);
				EditorManager.setHoveredField (m_over_field);
			}
		}
	}
	
	// Cursor is hovering over us.
	private void OnHover (bool isOver) {
		if (simple) {
			m_is_over = false;
			return;
		}
		
		if (isOver) {
			m_is_over = true;
		}
		else {
			m_is_over = false;
			// On leave the shared hovered field is cleared only if it is still the one this chunk
			// set, so a neighbouring chunk that has taken over the hover keeps its value.
			if (m_over_field == GameManager.getHoveredField ())
				GameManager.setHoveredField (null);
			if (m_over_field == EditorManager.getHoveredField ())
				EditorManager.setHoveredField (null);
			m_over_field = null;
		}
	}
		
	// Set tile as active.
	private void OnPress (bool isDown) {
		// Return if game is not yet intialized.
		if (GameManager.instance == null)
			return;
		
		// A held right button or a released middle button only arms m_allow_click, so the
		// following OnClick takes the deselect path.
		if (Input.GetMouseButton (1) || Input.GetMouseButtonUp (2)) {
			// Allow to deselect field by right mouse dragging or middle mouse.
			m_allow_click = true;
			return;
		}
			
		// Mouse was released.
		if (!isDown) {
			// Restore unselected fields if using movement management and no field was selected.
			if (GameManager.instance.getTool () == GameManager.Tools.Movement && GameManager.getSelectedField () == null) {
				MapControl.instance.highlightFieldsSafe (false);
			}
			return;
		}
		
		// Highlight all landcraft fields if using movement tool.
		if (GameManager.isGameStarted () && GameManager.instance.getTool () == GameManager.Tools.Movement &&
			 	GameManager.getSelectedField () == null && !Input.GetMouseButton (2)) {
			MapControl.instance.highlightFieldsSafe (true);
		}
	
		// We may not change the selected field.
		if (!simple && !Cameraman.isDrag () && GameManager.getSelectedField () == null && m_over_field != null && GameManager.instance.getTool () == GameManager.Tools.Movement) {
			// With the movement tool and nothing selected, the field is selected on press itself;
			// m_allow_click is left as it was, so the following OnClick does nothing unless an
			// earlier press armed it.
			GameManager.setSelectedField (m_over_field);
		}
		else {
			// Any other press arms OnClick.
			m_allow_click = true;
		}
	}
		
	// Activate tile under cursor.
	private void OnClick () {
		// Return if game is not yet intialized.
		if (GameManager.instance == null)
			return;
		
		// OnClick acts only after OnPress armed it and disarms at the end, so each click needs its
		// own press.
		if (!m_allow_click)
			return;
		
		// A right or middle release resets the tool to movement instead of selecting; this path
		// returns before the disarm below, so the flag stays set.
		if (Input.GetMouseButtonUp (1) || Input.GetMouseButtonUp (2)) {
			// Deselect field.
			GameManager.instance.setToolMovement ();
			return;
		}
		
		// Both branches select the hovered field: the first when a field is already selected, the
		// second when a tool other than movement is active.
		if (!simple && !Cameraman.isDrag () && GameManager.getSelectedField () != null && m_over_field != null) {
			// Switch selection without deselect.
			GameManager.setSelectedField (m_over_field);
		}
		else if (!simple && !Cameraman.isDrag () && GameManager.instance.getTool () != GameManager.Tools.Movement &&m_over_field != null) {
			// Switch selection without deselect.
			GameManager.setSelectedField (m_over_field);
		}
		
		m_allow_click = false;
	}
	
	// Intialize new chunk object.
	public void init (IMapControl ctrl, int cx, int cy, MapData map) {
		// Must run before any other method; in a simple chunk no children exist, so the methods
		// below that touch a child check simple first.
		m_map = map;
		m_ctrl = ctrl;
		m_chunk_x = cx;
		m_chunk_y = cy;

		if (!simple) {
			// Initialize children.
			m_flora = (Instantiate (flora_chunk) as GameObject).GetComponent (typeof (Flora)) as Flora;
			m_flora.setMapObject (this);
			
			// Only the sea gets the controller and chunk coordinates; flora and roads get a back
			// reference to this chunk, while borders, contamination and clouds get neither here.
			m_sea = (Instantiate (sea_chunk) as GameObject).GetComponent (typeof (Sea)) as Sea;
			m_sea.init (m_ctrl, m_chunk_x, m_chunk_y);
			
			m_roads = (Instantiate (roads_chunk) as GameObject).GetComponent (typeof (Roads)) as Roads;
			m_roads.setMapObject (this);
			
			m_borders = (Instantiate (borders_chunk) as GameObject).GetComponent (typeof (Borders)) as Borders;
			
			m_contamination = (Instantiate (contamination_chunk) as GameObject).GetComponent (typeof (Toxic)) as Toxic;
			
			m_clouds = (Instantiate (clouds_chunk) as GameObject).GetComponent (typeof (MeshControl)) as MeshControl;
		}
	}
	
	// Reset forest chunk object.
	public void resetFlora () {
		// Replaces the flora object with an empty clone and zeroes each field's flora vertex range
		// in this chunk, so no range keeps pointing into the destroyed mesh.
		if (simple)
			return;
		// Destroy old children.
		Destroy (m_flora.gameObject);
		
		// Reinitialize.
		m_flora = (Instantiate (flora_chunk) as GameObject).GetComponent (typeof (Flora)) as Flora;
		m_flora.setMapObject (this);
		
		// Reset index.
		for (int x = m_chunk_x * MapControl.instance.chunk_size; x < Mathf.Min((m_chunk_x + 1) * MapControl.instance.chunk_size, MapControl.instance.width); x++) {
			for (int y = m_chunk_y * MapControl.instance.chunk_size; y < Mathf.Min((m_chunk_y + 1) * MapControl.instance.chunk_size, MapControl.instance.height); y++) {
				MapField field = MapControl.instance.getField (x, y);
				field.flora_vcn = 0;
				field.flora_vid = 0;
			}
		}
	}
	
	// Reset roads chunk object.
	public void resetRoads () {
		if (simple)
			return;
		// Destroy old children.
		Destroy (m_roads.gameObject);
		
		// Reinitialize.
		m_roads = (Instantiate (roads_chunk) as GameObject).GetComponent (typeof (Roads)) as Roads;
		m_roads.setMapObject (this);
		
		// Reset index.
		for (int x = m_chunk_x * MapControl.instance.chunk_size; x < Mathf.Min((m_chunk_x + 1) * MapControl.instance.chunk_size, MapControl.instance.width); x++) {
			for (int y = m_chunk_y * MapControl.instance.chunk_size; y < Mathf.Min((m_chunk_y + 1) * MapControl.instance.chunk_size, MapControl.instance.height); y++) {
				MapField field = MapControl.instance.getField (x, y);
				field.roads_vcn = 0;
				// A roads_vid of -1 marks a field with no road vertices; shiftTex skips roads for
				// it.
				field.roads_vid = -1;
			}
		}
	}
	
	// Start modifying the mesh of simple map tiles.
	public override void startMod () {
		// Refuses to start while any add, mod or colour pass is open, so passes never nest; flora,
		// sea, roads and clouds are opened with the base mesh, while borders and contamination are
		// not.
		if (isAdd () || isMod () || isModColor ())
			return;
		
		base.startMod ();
		if (!simple) {
			m_flora.startMod ();
			m_sea.startMod ();
			m_roads.startMod ();
			m_clouds.startMod ();
		}
	}
	
	// Submit modified mesh of simple map tiles.
	public override void endMod () {
		// Closes only an open mod pass, together with the same four children.
		if (!isMod ())
			return;
		
		base.endMod ();
		if (!simple) {
			m_flora.endMod ();
			m_sea.endMod ();
			m_roads.endMod ();
			m_clouds.endMod ();
		}
	}
	
	// Start adding the mesh of simple map tiles.
	public override void startAdd () {
		// Flora and roads are not opened here, only their queues are emptied; addFlora and
		// addRoads open and close those meshes themselves after endAdd.
		if (isAdd () || isMod () || isModColor ())
			return;
		
		base.startAdd ();
		if (!simple) {
			if (m_flora_to_add == null) m_flora_to_add = new List<MapField> ();
			else m_flora_to_add.Clear ();
			
			if (m_roads_to_add == null) m_roads_to_add = new List<MapField> ();
			else m_roads_to_add.Clear ();
		
			m_sea.startAdd ();
			m_clouds.startAdd ();
		}
	}
	
	// Submit added mesh of simple map tiles.
	public override void endAdd () {
		if (!isAdd ())
			return;
		
		base.endAdd ();
		if (!simple) {
			m_sea.endAdd ();
			m_clouds.endAdd ();
		}
	}
	
	// Add objects on a map.
	public void addDetails () {
		// Builds from the queues addField filled, so it belongs after endAdd of all the tiles.
		addFlora (false);
		addRoads (false);
	}
	
	// Add trees on the map.
	// note: This has to run after submitting all the map tiles.
	public void addFlora (bool register_fields = false) {
		if (simple)
			return;
		
		// Sometimes fields need to be registered.
		if (register_fields) {
			// With register_fields the chunk is scanned and non-sea fields that are forest,
			// mountains with condition above 0, or carry crosses are appended to the queue.
			for (int x = m_chunk_x * MapControl.instance.chunk_size; x < Mathf.Min((m_chunk_x + 1) * MapControl.instance.chunk_size, MapControl.instance.width); x++) {
				for (int y = m_chunk_y * MapControl.instance.chunk_size; y < Mathf.Min((m_chunk_y + 1) * MapControl.instance.chunk_size, MapControl.instance.height); y++) {
					MapField field = MapControl.instance.getField (x, y);
					
					if (field.isSea ())
						continue;
					
					if (field.type == FieldType.Forest || (field.isMountains ()  && field.condition > 0f) || field.crosses > 0) {
						m_flora_to_add.Add (field);
					}
				}
			}
		}
		
		m_flora.startAdd();
		
		for (int i = 0; i < m_flora_to_add.Count; i++) {
			// Only forest gets a base stand of 60 at 0.6; a queued mountain field without crosses
			// adds nothing in this loop. Crosses are added on top with their own count at 1.0 and
			// the last flag true.
			switch (m_flora_to_add [i].type) {
			case FieldType.Forest:
				m_flora.addForest (m_flora_to_add [i], 60, 0.6f, false);
				break;
			}
			
			if (m_flora_to_add [i].crosses > 0) {
				m_flora.addForest (m_flora_to_add [i], m_flora_to_add [i].crosses, 1.0f, true );
			}			
		}
		
		m_flora.endAdd();
		// The queue is emptied after building, so another addFlora without register_fields adds
		// nothing.
		m_flora_to_add.Clear();
	}
	
	// Add roads on the map.
	// note: This has to run after submitting all the map tiles.
	public void addRoads (bool register_fields = false) {
		if (simple)
			return;
		
		// Sometimes fields need to be registered.
		if (register_fields) {
			for (int x = m_chunk_x * MapControl.instance.chunk_size; x < Mathf.Min((m_chunk_x + 1) * MapControl.instance.chunk_size, MapControl.instance.width); x++) {
				for (int y = m_chunk_y * MapControl.instance.chunk_size; y < Mathf.Min((m_chunk_y + 1) * MapControl.instance.chunk_size, MapControl.instance.height); y++) {
					MapField field = MapControl.instance.getField (x, y);
					
					// Only road fields whose type comes before Airport in the enum get segments.
					if (field.road && field.type < FieldType.Airport) {
						m_roads_to_add.Add (field);
					}
				}
			}
		}
		
		m_roads.startAdd();
		
		for (int i = 0; i < m_roads_to_add.Count; i++) {
			bool first = true;
			// One segment per side whose neighbour also has a road, so all six neighbours must
			// exist. The first segment's index becomes roads_vid and each segment adds 4 to
			// roads_vcn, so three road neighbours give a count of 12. The count is only added to
			// here; resetRoads zeroes it.
			for (int j = 0; j < 6; j++) {
				if (m_roads_to_add [i].road && m_roads_to_add [i].neighbors [j].road) {
					int idx = m_roads.addRoad (m_roads_to_add [i], j);
					if (first) m_roads_to_add [i].roads_vid = idx;
					
					m_roads_to_add [i].roads_vcn += 4;
					first = false;
				}
			}
		}
		
		m_roads.endAdd();
	}
	
	/// <summary>
	/// Smooths lighting across tile edges during a mod pass, working on the normals already in
	/// mnorm. It relies on addField's layout: a 7-vertex tile has its centre first and then six
	/// corners, while an 18-vertex tile has six centre copies and then two copies of each corner.
	/// </summary>
	public void interpolateNormals () {
		if (!isMod ())
			return;
		
		// Flatten subdivided tiles first.
		for (int x = m_chunk_x * MapControl.instance.chunk_size; x < Mathf.Min((m_chunk_x + 1) * MapControl.instance.chunk_size, MapControl.instance.width); x++) {
			for (int y = m_chunk_y * MapControl.instance.chunk_size; y < Mathf.Min((m_chunk_y + 1) * MapControl.instance.chunk_size, MapControl.instance.height); y++) {
				MapField field = m_map.getField (x, y);
				// Only 18-vertex tiles are flattened; a mountain tile is flattened only if each
				// centre normal is within 0.5 of the next one around.
				bool big = !simple && field.map_vcn == 18;
				if (big) {
					// Subdivided tile.
					bool flat = true;
					if (field.isMountains ()) {
						for (int i = 0; i < 6; i++) {
							if (Mathf.Abs ((mnorm [field.map_vid + i] - mnorm [field.map_vid + ((i + 1) % 6)]).magnitude) > 0.5f) {
								flat = false;
								break;
							}
						}
					}
					
					// The six centre copies are all replaced by their normalised sum.
					if (flat) {
						Vector3 norm = Vector3.zero;
						for (int i = 0; i < 6; i++) {
							norm += mnorm [field.map_vid + i];
						}
						norm.Normalize();
						for (int i = 0; i < 6; i++) {
							mnorm [field.map_vid + i] = norm;
						}
					}					
				}
			}
		}
		
		// Then blend border vertex normals with the neighboring tiles.
		MapField neigh1, neigh2;
		for (int x = m_chunk_x * MapControl.instance.chunk_size; x < Mathf.Min((m_chunk_x + 1) * MapControl.instance.chunk_size, MapControl.instance.width); x++) {
			for (int y = m_chunk_y * MapControl.instance.chunk_size; y < Mathf.Min((m_chunk_y + 1) * MapControl.instance.chunk_size, MapControl.instance.height); y++) {
				MapField field = m_map.getField (x, y);
				bool big = !simple && field.map_vcn == 18;
				// Walks the corner vertices: 12 on a big tile, where i/2 picks the corner so i = 4
				// and 5 both belong to corner 2, or 6 on a small tile. The +6 or +1 skips the
				// centre vertices.
				for (int i = 0; i < (big ? 12 : 6); i++) {
					m_map.getVertexNeighbors (x, y, big ? i / 2 : i, out neigh1, out neigh2);
					// Corners touching a missing or dummy tile keep their own normal.
					if (neigh1 == null || neigh2 == null || neigh1.dummy || neigh2.dummy) {
						continue;
					}
					else {
						Vector3 v = mvert [field.map_vid + i + (big ? 6 : 1)];
						// On a big tile at mountain height, a corner is left unblended when the
						// tile's centre normal differs by more than 1.0 from either neighbour's
						// centre normal, so the crease stays.
						if (big && v.y >= GameSetup.ELEVATION_MOUNTAIN &&
							(Mathf.Abs ((mnorm [field.map_vid] - MapControl.instance.getChunkByField (neigh1.map_x, neigh1.map_y).mnorm [neigh1.map_vid]).magnitude) > 1.0f ||
							Mathf.Abs ((mnorm [field.map_vid] - MapControl.instance.getChunkByField (neigh2.map_x, neigh2.map_y).mnorm [neigh2.map_vid]).magnitude) > 1.0f)) {
							continue;
						}
						
						// The corner takes the normalised sum of the three centre normals meeting
						// there, each read from its own chunk since a neighbour may lie in another
						// chunk.
						mnorm [field.map_vid + i + (big ? 6 : 1)] =
							Vector3.Normalize (mnorm [field.map_vid] + 
							        (MapControl.instance.getChunkByField (neigh1.map_x, neigh1.map_y).mnorm [neigh1.map_vid]) + 
							        (MapControl.instance.getChunkByField (neigh2.map_x, neigh2.map_y).mnorm [neigh2.map_vid]));
					}
				}
			}
		}
	}
	
	// Start modifying the color of simple map tiles.
	public override void startModColor () {
		// Unlike startMod there is no state check here; sea and flora are null-checked, which
		// covers a call before init.
		base.startModColor();
		if (!simple) {
			if (m_sea != null) {
				m_sea.startModColor();
			}
			if (m_flora != null) {
				m_flora.startModColor();
			}
		}
	}
	
	// Submit modified mesh of simple map tiles.
	public override void endModColor () {
		base.endModColor();
		if (!simple) {
			if (m_sea != null) {
				m_sea.endModColor();
			}
			if (m_flora != null) {
				m_flora.endModColor();
			}
		}
	}
	
	// Add a single field mesh.
	public void addField (int x, int y) {			
		// Appends one tile to the open add pass, centre vertex first and then the six corners.
		// When doubled, the centre is written 6 times and each corner twice, giving 18 vertices
		// instead of 7, so each side can have its own texture and normals.
		if (!isAdd ())
			return;

		MapField field = m_map.getField (x, y);

		// Start counts of base vertices, sea vertices and base indices; they offset the template
		// indices and are stored on the field as its ranges.
		int asv = avert.Count;
		int ssv = 0;
		if (!simple) {
			ssv = m_sea.avert.Count;
		}
		int asi = aind.Count;
		
		// m_tex_off holds two entries per field type: the base atlas offset and the one used on
		// sides facing a differing neighbour.
		int i = (int)field.type * 2;
		float tex_X = m_tex_off [i] / textures_per_row;
		float tex_Y = m_tex_off [i + 1] / textures_per_row;
		
		float tex_Z = 0f;
		
		// Tiles at mountain height, and every tile in the editor, are doubled.
		bool doubled = !simple && (field.height >= GameSetup.ELEVATION_MOUNTAIN || MapControl.instance.editor);
		
		bool[] alter_sides = new bool[6];
		// Check if tile has different neighbors (must be 3d and change texture).
		if (!simple && !field.isSea () && !field.isMountains () && tex_X != tex_Y) {
			for (i = 0; i < 6; i++) {
				MapField neigh = field.neighbors [i];
				
				if (field.type != neigh.type) {
					// Farmland and forest blend without a seam.
					if ((field.type != FieldType.Field || neigh.type != FieldType.Forest) &&
						(field.type != FieldType.Forest || neigh.type != FieldType.Field)) {
						doubled = true;
						alter_sides [(i + 4) % 6] = true;
					}
				}
			}
		}
		
		// Airport and the types after it, and tiles above height 1, are never flipped or rotated,
		// so their texture stays aligned between neighbours.
		bool keep_orientation = field.type >= FieldType.Airport || field.height > 1f;
		
		bool flipUV_X = keep_orientation ? false : Random.value <= 0.5f;
		bool flipUV_Y = keep_orientation ? false : Random.value <= 0.5f;
		
		// Rotation lies between 0 and 4, reaching 5 only if Random.value returns exactly 1.
		// Corners take UV entry i + rotation, wrapped past 6, so rotation 3 gives corner 5 entry
		// 2; the centre always uses entry 0.
		int randomRotation = keep_orientation ? 0 : (int)(Random.value * 5f);
		
		int coord_idx = 0;
		for (i = 0; i < 7; i++) {			
			float px = m_hex_v [i, 0] + field.x;
			float pz = m_hex_v [i, 1] + field.y;
			float py = (i == 0 ? field.height : m_map.getVInterpolatedHeight (x, y, i - 1));
			
			// Randomize mountains to look more natural.
			if (i > 0 &&  py >= 1.5f) {
				// The offset depends only on position, so a corner shared by neighbouring tiles
				// moves the same way in each, and the update methods reproduce it.
				px += Mathf.Sin (pz * 10) * 0.125f;
				pz += Mathf.Cos (px * 10) * 0.125f;
			}
			
			Color col;
			if (!simple) {
				col = (i == 0 ? field.current_color : m_map.getVInterpolatedColor (x, y, i - 1));
			} else {
				col = field.getSimpleColor ();
			}
			
			int ti;
			if (i == 0) {
				// Center vertex shouldn't be rotated.
				ti = i;
			}
			else {
				ti = i + randomRotation;
			}
			
			if (ti > 6) ti -= 6;
			int multi = doubled ? (i == 0 ? 6 : 2) : 1;
			for (int k = 0; k < multi; k++) {
				avert.Add (new Vector3 (px, py, pz));
				acolor.Add (col);
				
				float uv_X = tex_X;
				// coord_idx counts emitted vertices, and m_hex_v_doubled_sides gives the side each
				// one belongs to.
				if (doubled && alter_sides [m_hex_v_doubled_sides [coord_idx]]) {
					uv_X = tex_Y;
				}
				
				// UV is the atlas offset plus the template UV, optionally mirrored, scaled to one
				// cell: 1/8 wide and 1/4 tall with the defaults, with v starting at 0 for every
				// type.
				float uv1 = uv_X + (flipUV_X ? m_hex_uv [ti, 0] : 1.0f - m_hex_uv [ti, 0]) / textures_per_row;
				float uv2 = tex_Z + (flipUV_Y ? m_hex_uv [ti, 1]: 1.0f - m_hex_uv [ti, 1]) / textures_per_column;
				auv.Add (new Vector2 (uv1, uv2));
				++coord_idx;
			}
			
			if (!simple) {
				// Sea and cloud layers always get 7 undoubled vertices per tile. Clouds sit one
				// unit above the land height, with heights below 0 taken as 0, and are skipped in
				// the editor.
				field.layers_vid = m_sea.avert.Count;
				m_sea.avert.Add (new Vector3 (m_hex_v [i, 0] + field.x, 0, m_hex_v [i, 1] + field.y));
				m_sea.acolor.Add (i == 0 ? field.current_sea_color : m_map.getVInterpolatedSeaColor (x, y, i - 1));
				m_sea.auv.Add (new Vector2 (m_hex_v [i, 0] + field.x, m_hex_v [i, 1] + field.y));
				if (!MapControl.instance.editor) {
					m_clouds.avert.Add (new Vector3 (m_hex_v [i, 0] + field.x, (py <= 0f ? 0f : py) + 1, m_hex_v [i, 1] + field.y));
					m_clouds.acolor.Add (i == 0 ? field.clouds_color : m_map.getVInterpolatedCloudColor (x, y, i - 1));
					m_clouds.auv.Add (new Vector2 ((m_hex_v [i, 0] + field.x) * 0.075f, (m_hex_v [i, 1] + field.y) * 0.075f));
				}
			}
		}
		
		// Index the hexagon faces.
		if (doubled) {
			// Template indices are shifted by asv so they point at this tile's own vertices.
			for (i = 0; i < m_hex_i_doubled.Length; i++) {
				aind.Add (m_hex_i_doubled [i] + asv);
			}
		}
		else {
			for (i = 0; i < m_hex_i.Length; i++) {
				aind.Add (m_hex_i [i] + asv);
			}			
		}
		
		// Calculate vertex normals.
		Vector3[] norm = new Vector3[avert.Count - asv];
		// Face normals of this tile's triangles are summed per vertex and normalised, so doubled
		// vertices on different faces keep separate normals; interpolateNormals later blends them
		// with neighbours.
		for (i = asi; i < aind.Count; i += 3) {
			Vector3 v = calculateNormal (avert [aind [i]], avert [aind [i + 1]], avert [aind [i + 2]]);
			norm [aind [i] - asv] += v;
			norm [aind [i + 1] - asv] += v;
			norm [aind [i + 2] - asv] += v;
		}
			
		for (i = 0; i < norm.Length; i++) {
			norm [i].Normalize ();
			anorm.Add (norm [i]);
		}
		
		
		if (!simple) {
			for (i = 0; i < m_hex_i.Length; i++) {
				// Cloud indices reuse the sea offset ssv, which holds only while cloud and sea
				// vertex counts grow in step, as they do outside the editor.
				m_sea.aind.Add (m_hex_i [i] + ssv);
				if (!MapControl.instance.editor) {
					m_clouds.aind.Add (m_hex_i [i] + ssv);
				}
			}
			// updateField, updateFieldVert, interpolateNormals and shiftTex find the tile again
			// through these ranges; layers_vid ends as the first sea vertex, ssv.
			field.map_vid = asv;
			field.map_vcn = avert.Count - asv;
			field.map_iid = asi;
			field.map_icn = aind.Count - asi;
			field.layers_vid = ssv;
			
			m_ctrl.updateObject (field);
			
			if (!field.isSea ()) {
				// Queued for addFlora; unlike the register_fields scan, any mountain field is
				// queued whatever its condition.
				if (field.type == FieldType.Forest || field.isMountains () || field.crosses > 0) {
					m_flora_to_add.Add (field);
				}
			}
			
			if (field.road && field.type < FieldType.Airport) {
				m_roads_to_add.Add (field);
			}
		}
	}
				
	// Update a field's mesh data without recreating the mesh.
	public void updateField (MapField field) {
		// Rewrites a tile's positions, colours and UVs in place during a mod pass, along with its
		// sea and cloud vertices; dummy tiles are skipped. Flip and rotation are drawn at random
		// again, so the texture orientation can change on each update.
		if (!isMod () || field.dummy)
			return;
	
		int offset = field.map_vid;
		int soffset = field.layers_vid;
		int ioffset = field.map_iid;
		
		int i = (int)field.type * 2;
		float tex_X = m_tex_off [i] / textures_per_row;
		float tex_Y = m_tex_off [i + 1] / textures_per_row;
		float tex_Z = 0f;
		// The layout was fixed when the tile was added, so only an 18-vertex tile takes the
		// alternate side textures; a 7-vertex tile keeps to its 7 vertices.
		bool doubled = (field.map_vcn == 18);
		
		bool[] alter_sides = new bool[6];
		// Check if tile has different neighbors (must be 3d and change texture).
		if (doubled && !simple && !field.isSea () && !field.isMountains () && tex_X != tex_Y) {
			for (i = 0; i < 6; i++) {
				MapField neigh = field.neighbors [i];
				
				if (field.type != neigh.type) {
					// Farmland and forest blend without a seam.
					if ((field.type != FieldType.Field || neigh.type != FieldType.Forest) &&
						(field.type != FieldType.Forest || neigh.type != FieldType.Field)) {
						doubled = true;
						alter_sides [(i + 4) % 6] = true;
					}
				}
			}
		}
		
		bool keep_orientation = field.type >= FieldType.Airport || field.height > 1f;
		
		bool flipUV_X = keep_orientation ? false : Random.value <= 0.5f;
		bool flipUV_Y = keep_orientation ? false : Random.value <= 0.5f;
		
		int randomRotation = keep_orientation ? 0 : (int)(Random.value * 5f);
		
		int coord_idx = 0;
		for (i = 0; i < 7; i++) {
			float px = m_hex_v [i, 0] + field.x;
			float pz = m_hex_v [i, 1] + field.y;
			float py = (i == 0 ? field.height : m_map.getVInterpolatedHeight (field.map_x, field.map_y, i - 1));
			
			// Randomize mountains to look more natural.
			if (i > 0 &&  py >= 1.5f) {
				px += Mathf.Sin (pz * 10) * 0.125f;
				pz += Mathf.Cos (px * 10) * 0.125f;
			}
			Color col;
			if (!simple) {
				col = (i == 0 ? field.current_color : m_map.getVInterpolatedColor (field.map_x, field.map_y, i - 1));
			} else {
				col = field.getSimpleColor ();
			}
			
			int ti;
			if (i == 0) {
				// Center vertex shouldn't be rotated.
				ti = i;
			}
			else {
				ti = i + randomRotation;
			}
			
			if (ti > 6) ti -= 6;
			int multi = doubled ? (i == 0 ? 6 : 2) : 1;
			for (int k = 0; k < multi; k++) {
				// offset + coord_idx walks the same 7 or 18 slots addField wrote.
				mvert [offset + coord_idx] = new Vector3 (px, py, pz);
				mcolor [offset + coord_idx] = col;
					
				float uv_X = tex_X;
				if (doubled && alter_sides [m_hex_v_doubled_sides [coord_idx]]) {
					uv_X = tex_Y;
				}
				
				float uv1 = uv_X + (flipUV_X ? m_hex_uv [ti, 0] : 1.0f - m_hex_uv [ti, 0]) / textures_per_row;
				float uv2 = tex_Z + (flipUV_Y ? m_hex_uv [ti, 1]: 1.0f - m_hex_uv [ti, 1]) / textures_per_column;
				muv [offset + coord_idx] = new Vector2 (uv1, uv2);

				++coord_idx;
			}
			
			if (!simple) {
				m_sea.mvert [soffset + i] = new Vector3 (m_hex_v [i, 0] + field.x, 0, m_hex_v [i, 1] + field.y);
				m_sea.mcolor [soffset + i] = (i == 0 ? field.current_sea_color : m_map.getVInterpolatedSeaColor (field.map_x, field.map_y, i - 1));
				m_sea.muv [soffset + i] = new Vector2 (m_hex_v [i, 0] + field.x, m_hex_v [i, 1] + field.y);
				if (!MapControl.instance.editor) {
					m_clouds.mvert [soffset + i] = new Vector3 (m_hex_v [i, 0] + field.x, (py <= 0f ? 0f : py) + 1, m_hex_v [i, 1] + field.y);
					m_clouds.mcolor [soffset + i] = (i == 0 ? field.clouds_color : m_map.getVInterpolatedCloudColor (field.map_x, field.map_y, i - 1));
					m_clouds.muv [soffset + i] = new Vector2 ((m_hex_v [i, 0] + field.x) * 0.075f, (m_hex_v [i, 1] + field.y) * 0.075f);
				}
			}
		}
		
		// Calculate vertex normals.
		Vector3[] norm = new Vector3[field.map_vcn];
		// Normals come from the six triangles (18 indices) starting at map_iid; subtracting offset
		// from each index gives its slot in norm.
		for (i = ioffset; i < ioffset + 18; i += 3) {
			Vector3 v = calculateNormal (mvert [mind [i]], mvert [mind [i + 1]], mvert [mind [i + 2]]);
			norm [mind [i] - offset] += v;
			norm [mind [i + 1] - offset] += v;
			norm [mind [i + 2] - offset] += v;
		}
		
		for (i = 0; i < norm.Length; i++) {
			norm [i].Normalize ();
			mnorm [offset + i] = norm [i];
		}
	}
	
	// Update a field's vertex data without recreating the mesh.
	public void updateFieldVert (MapField field) {
		// Moves and recolours a tile's vertices without touching UVs, and moves its sea and cloud
		// vertices without recolouring them. In a simple chunk the tile is found at layers_vid
		// with 7 vertices.
		if (!isMod () || field.dummy)
			return;
		
		int offset = simple ? field.layers_vid : field.map_vid;
		int length = simple ? 7 : field.map_vcn;
		int soffset = field.layers_vid;
		int ioffset = field.map_iid;
		
		int map_x = field.map_x;
		int map_y = field.map_y;
		
		bool big = !simple && length == 18;
		int i;
		int offset_idx = 0;
		// Calculate and update vertices.
		for (i = 0; i < 7; i++) {
			int loop_len = 1;
			if (big) {
				// On a big tile each position goes to all its copies: 6 for the centre and 2 per
				// corner.
				loop_len = i == 0 ? 6 : 2;
			}
			float px = m_hex_v [i, 0] + field.x;
			float pz = m_hex_v [i, 1] + field.y;
			float py = (i == 0 ? field.height : m_map.getVInterpolatedHeight (map_x, map_y, i - 1));
			
			// Randomize mountains to look more natural.
			if (i > 0 &&  py >= 1.5f) {
				px += Mathf.Sin (pz * 10) * 0.125f;
				pz += Mathf.Cos (px * 10) * 0.125f;
			}
			Color col;
			if (!simple) {
				col = (i == 0 ? field.current_color : m_map.getVInterpolatedColor (map_x, map_y, i - 1));
			} else {
				col = field.getSimpleColor ();
			}
			
			for (int j = 0; j < loop_len; j++) {
				mvert [offset + offset_idx] = new Vector3 (px, py, pz);
				mcolor [offset + offset_idx] = col;
				++offset_idx;
				}
			if (!simple) {
				m_sea.mvert [soffset + i] = new Vector3 (m_hex_v [i, 0] + field.x, 0, m_hex_v [i, 1] + field.y);
				if (!MapControl.instance.editor) {
					m_clouds.mvert [soffset + i] = new Vector3 (m_hex_v [i, 0] + field.x, (py <= 0f ? 0f : py) + 1, m_hex_v [i, 1] + field.y);
				}
			}
		}
		
		// Calculate vertex normals.
		Vector3[] norm = new Vector3[length];
		// Same six-triangle normal pass as updateField, indexed from this tile's offset.
		for (i = ioffset; i < ioffset + 18; i += 3) {
			Vector3 v = calculateNormal (mvert [mind [i]], mvert [mind [i + 1]], mvert [mind [i + 2]]);
			norm [mind [i] - offset] += v;
			norm [mind [i + 1] - offset] += v;
			norm [mind [i + 2] - offset] += v;
		}
		
		for (i = 0; i < norm.Length; i++) {
			norm [i].Normalize ();
			mnorm [offset + i] = norm [i];
		}
	}

	// Update fields color.
	public void updateFieldCurrentColor (MapField field, bool flat) {
		// Works in either a mod or a colour pass; a non-simple chunk also recolours its flora and
		// sea layer.
		if (!isMod () && !isModColor ())
			return;
		updateHexFieldCurrentColor (m_map, field, field.current_color, flat, simple);
		if (!simple) {
			m_flora.updateFloraCurrentColor (m_map, field);
			m_sea.updateHexFieldCurrentColor (m_map, field, field.current_sea_color, flat, simple);
		}
	}
	
	// Minimap colour of a field: all 7 vertices from layers_vid get its simple colour.
	public void updateSimpleFieldColor (MapField field) {
		updateHexFieldCurrentColor (m_map, field, field.getSimpleColor (), true, true);
	}
	
	/// <summary>
	/// Borders are rebuilt in full: resetBorders empties and opens the mesh, addBorder calls fill
	/// it and submitBorders closes it.
	/// </summary>
	public void resetBorders () {
		if (simple)
			return;
		
		m_borders.reset ();
		m_borders.startAdd ();
	}
	
	public void submitBorders () {
		if (simple)
			return;
		
		m_borders.endAdd ();
	}
	
	/** Add marked border around a field.
		side is the side of the field we are in the tile to our left (shared walls).
		alpha represents starting transparency of the border wall like:
		
		----  ----
		  1\ /1
		---- ----
		
		0|     |0
		
		----+----
		  2/ \2
		-----------
	*/
	public void addBorder (int x, int y, int side, float[] alpha) {
		if (simple)
			return;
		
		m_borders.addBorder (m_map, x, y, side, alpha); 
	}
	
	/// <summary>
	/// Contamination follows the same order: reset here, then addContamination calls, then
	/// submitContamination.
	/// </summary>
	public void resetContamination () {
		if (simple)
			return;
		
		m_contamination.reset ();
		m_contamination.startAdd ();
	}
	
	public void submitContamination () {
		if (simple)
			return;
		
		m_contamination.endAdd ();
	}
	
	public void addContamination (int x, int y) {
		if (simple)
			return;
		
		m_contamination.addToxicArea (m_map, x, y);
	}
	
	// Select a field.
	public void shiftTex (MapField field, float shift) {
		// Shifts the tile's texture and, in a non-simple chunk, its flora and road ranges; a
		// roads_vid of -1 skips roads.
		shiftTex (field.map_vid, field.map_vcn, shift);
		if (!simple) {
			m_flora.shiftTex (field.flora_vid, field.flora_vcn, shift);
			if (field.roads_vid >= 0) m_roads.shiftTex (field.roads_vid, field.roads_vcn, shift);
		}
	}
	
	// Add forest crosses.
	public void addCrosses (MapField field, int count) {
		// Adds to the field's stored count, so a later addFlora with register_fields queues it,
		// and draws only the new crosses in a flora pass of their own.
		if (simple)
			return;
		
		if (field.isSea ()) {
			return;
		}
		
		field.crosses += count;
		m_flora.startAdd();
		m_flora.addForest (field, count, 1.0f, true);
		m_flora.endAdd();
	}
	
	/// <summary>
	/// Casts straight down from height 10 over 20 units, so only surface between 10 and -10 is
	/// found. Without a collider it returns 1; on a miss it asks the controller when try_more is
	/// set and otherwise returns -1.
	/// </summary>
	public float getElevation (float px, float py, bool try_more = true) {
		if (collider == null)
			return 1f;
		
		RaycastHit hit;
		if (collider.Raycast (new Ray (new Vector3 (px, 10, py), new Vector3 (0, -1, 0)), out hit, 20f)) {
			return hit.point.y;
		}
		
		if (try_more) {
			return m_ctrl.getElevation (px, py);
		}
		
		return -1;
	}
	
	// Hide borders.
	public void hideBorders () {
		if (simple)
			return;
		
		// Only the border object is toggled; its mesh is kept.
		m_borders.gameObject.SetActive (false);
	}
	
	// Show borders.
	public void showBorders () {
		if (simple)
			return;
		
		m_borders.gameObject.SetActive (true);
	}
}
