/*
 * Builds and queries a hex grid of MapField cells stored as [x, y], with odd rows shifted half a
 * cell right. After setMapData, one of the initialize methods must run. It fills empty cells, sets
 * coordinates and colors, links each cell's six neighbors (using fresh dummy cells past the
 * edges), and can rebuild the map with sixfold rotational symmetry. initializeMap also lays roads,
 * reports progress and hands every cell to an IMapControl. The corner-interpolation methods then
 * read those neighbor links.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class MapData {
	public MapData()
		: base() {
	}

	/// <summary>
	/// Set from the array by the initialize methods; updateFieldColor and the bounds checks read
	/// them, so they must be set before cells are colored.
	/// </summary>
	private int mWidth;
	private int mHeight;

	private MapField[,] mMap;
	private bool mEqual;

	/// <summary>
	/// Offsets {dx, dy} to the six neighbors, indexed alike for both row parities: 0 west, 1 and 2
	/// on row y-1, 3 east, 4 and 5 on row y+1, so k and (k+3)%6 are opposite. Odd rows use x and
	/// x+1 for the rows above and below; even rows use x-1 and x.
	/// </summary>
	private static int[,] m_neighbor_ref_odd = new int[,] { { -1, 0 }, { 0, -1 }, { 1, -1 }, { 1, 0 }, { 1, 1 }, { 0, 1 } };
	private static int[,] m_neighbor_ref_even = new int[,] { { -1, 0 }, { -1, -1 }, { 0, -1 }, { 1, 0 }, { 0, 1 }, { -1, 1 } };

	/// <summary>
	/// Corner v lies between neighbors (v+1)%6 and (v+2)%6.
	/// </summary>
	public static int[,] vertex_neighbors = new int[,] { { 1, 2 }, { 2, 3 }, { 3, 4 }, { 4, 5 }, { 5, 0 }, { 0, 1 } };

	public int getWidth() {
		return mWidth;
	}

	public int getHeight() {
		return mHeight;
	}

	public void setMapData(MapField[,] data, bool equal = false) {
		mMap = data;
		mEqual = equal;
	}

	/// <summary>
	/// Same as initializeMap without the sea blending, the roads and the IMapControl calls.
	/// </summary>
	public void initializeMapQuickly() {
		if (mMap == null) {
			return;
		}

		mWidth = mMap.GetLength(0);
		mHeight = mMap.GetLength(1);
		for (int i = 0; i < mWidth; ++i) {
			for (int j = 0; j < mHeight; ++j) {
				// Every cell is completed before linking, so no link is taken to a null cell.
				completeFieldData(mMap, i, j);
			}
		}
		for (int i = 0; i < mWidth; ++i) {
			for (int j = 0; j < mHeight; ++j) {
				for (int k = 0; k < 6; ++k) {
					int nx;
					int ny;
					if (j % 2 == 1) {
						nx = i + m_neighbor_ref_odd[k, 0];
						ny = j + m_neighbor_ref_odd[k, 1];
					} else {
						nx = i + m_neighbor_ref_even[k, 0];
						ny = j + m_neighbor_ref_even[k, 1];
					}

					MapField nfield;
					// Each missing direction gets its own dummy copying this cell's position,
					// height and color, so every cell has six non-null neighbors.
					if (nx < 0 || nx >= mWidth) {
						nfield = getNewDummy(mMap[i, j]);
					} else if (ny < 0 || ny >= mHeight) {
						nfield = getNewDummy(mMap[i, j]);
					} else {
						nfield = mMap[nx, ny];
					}
					mMap[i, j].neighbors[k] = nfield;
				}
			}
		}

		// Runs after linking, because MakeSymmetric walks the source map's links.
		if (mEqual) {
			mMap = MakeSymmetric(mMap);
		}
	}

	/// <summary>
	/// Each yielded value is progress from 0 to 1 over three phases: linking, roads, then handing
	/// cells to map_control. It ends with 1.0. For mWidth = 100, column 50 of the road phase yields
	/// 0.33/100*50 + 0.33 = 0.495.
	/// </summary>
	public IEnumerable<float> initializeMap(IMapControl map_control) {
		if (mMap == null) {
			yield break;
		}

		mWidth = mMap.GetLength(0);
		mHeight = mMap.GetLength(1);
		for (int i = 0; i < mWidth; ++i) {
			for (int j = 0; j < mHeight; ++j) {
				completeFieldData(mMap, i, j);
			}
		}
		for (int i = 0; i < mWidth; ++i) {
			for (int j = 0; j < mHeight; ++j) {
				for (int k = 0; k < 6; ++k) {
					int nx;
					int ny;
					if (j % 2 == 1) {
						nx = i + m_neighbor_ref_odd[k, 0];
						ny = j + m_neighbor_ref_odd[k, 1];
					} else {
						nx = i + m_neighbor_ref_even[k, 0];
						ny = j + m_neighbor_ref_even[k, 1];
					}

					MapField nfield;
					if (nx < 0 || nx >= mWidth) {
						nfield = getNewDummy(mMap[i, j]);
					} else if (ny < 0 || ny >= mHeight) {
						nfield = getNewDummy(mMap[i, j]);
					} else {
						nfield = mMap[nx, ny];
					}
					mMap[i, j].neighbors[k] = nfield;
				}
				// A cell off the outer ring whose sea color is still white is averaged with its
				// west neighbor, which was handled one column earlier. A run of sea east of land
				// at (0, 0.1, 0.2) goes (0.5, 0.55, 0.6), then (0.75, 0.775, 0.8), fading back to
				// white.
				if (i != 0 && j != 0 && i != mWidth - 1 && j != mHeight - 1 && mMap[i, j].sea_color == Color.white) {
					mMap[i, j].sea_color = mMap[i, j].current_sea_color = (mMap[i, j].sea_color + mMap[i, j].neighbors[0].sea_color) / 2.0f;
				}
			}
			yield return 0.33f / mWidth * i;
		}

		for (int i = 0; i < mWidth; ++i) {
			for (int j = 0; j < mHeight; ++j) {
				MapField field = mMap[i, j];
				if (field.road) {
					// A target of (0, 0) means no road, since a path starts only on a positive
					// road_to_x or road_to_y.
					if (field.road_to_x > 0 || field.road_to_y > 0) {
						MapField start_field = mMap[i, j];
						MapField finish_field = mMap[field.road_to_x, field.road_to_y];
						MapField[] path = PathFinder.findPath(start_field, finish_field, null, -1, true, false, start_field.hasFlag || finish_field.hasFlag, false, false);
						if (path == null) {
							continue;
						}

						// Walked forwards, then reversed; the second Array.Reverse restores the
						// order. Sea cells are left alone, mountains are set to 1.1, and forest
						// becomes grass.
						for (int dir = 0; dir < 2; ++dir) {
							for (int si = 0; si < path.Length; ++si) {
								if (!path[si].isSea()) {
									if (path[si].isMountains()) {
										path[si].height = 1.1f;
									}
									MapField nf;
									if (si >= path.Length - 1) {
										nf = path[si - 1];
									} else {
										nf = path[si + 1];
									}
									int nsi = 0;
									while (nsi < 6) {
										if (path[si].neighbors[nsi] == nf) {
											break;
										}
										++nsi;
									}
									path[si].road = true;
									if (path[si].type == FieldType.Forest) {
										path[si].type = FieldType.Grass;
									}
								}
							}
							Array.Reverse(path);
						}
					}
				}
			}
			yield return 0.33f / mWidth * i + 0.33f;
		}

		if (mEqual) {
			mMap = MakeSymmetric(mMap);
		}

		for (int i = 0; i < mWidth; ++i) {
			for (int j = 0; j < mHeight; ++j) {
				map_control.addField(i, j);
			}
			yield return 0.33f / mWidth * i + 0.66f;
		}

		yield return 1.0f;
		yield break;
	}

	/// <summary>
	/// Starting from the middle cell, SymNode copies outward so that each group of six positions
	/// shares one source value. Cells it never reaches become sea in completeFieldData, and the new
	/// grid is then recolored and relinked. For a width of 64, middle_x is 32.
	/// </summary>
	private MapField[,] MakeSymmetric(MapField[,] map) {
		int width = map.GetLength(0);
		int height = map.GetLength(1);
		int middle_x = Mathf.RoundToInt(width / 2.0f);
		int middle_y = Mathf.RoundToInt(height / 2.0f);
		MapField base_field = map[middle_x, middle_y];
		MapField[,] new_map = new MapField[width, height];
		MapField[] base_neighbors = new MapField[6];

		// The centre copies only height, type and road.
		new_map[middle_x, middle_y] = new MapField();
		new_map[middle_x, middle_y].height = base_field.height;
		new_map[middle_x, middle_y].type = base_field.type;
		new_map[middle_x, middle_y].road = base_field.road;
		for (int i = 0; i < 6; ++i) {
			base_neighbors[i] = map[middle_x, middle_y].neighbors[i];
		}

		SymNode(base_neighbors, map, new_map, map[middle_x, middle_y]);

		for (int i = 0; i < mWidth; ++i) {
			for (int j = 0; j < mHeight; ++j) {
				completeFieldData(new_map, i, j);
			}
		}

		for (int i = 0; i < mWidth; ++i) {
			for (int j = 0; j < mHeight; ++j) {
				for (int k = 0; k < 6; ++k) {
					int nx;
					int ny;
					if (j % 2 == 1) {
						nx = i + m_neighbor_ref_odd[k, 0];
						ny = j + m_neighbor_ref_odd[k, 1];
					} else {
						nx = i + m_neighbor_ref_even[k, 0];
						ny = j + m_neighbor_ref_even[k, 1];
					}

					MapField nfield;
					if (nx < 0 || nx >= mWidth) {
						nfield = getNewDummy(new_map[i, j]);
					} else if (ny < 0 || ny >= mHeight) {
						nfield = getNewDummy(new_map[i, j]);
					} else {
						nfield = new_map[nx, ny];
					}
					new_map[i, j].neighbors[k] = nfield;
				}
			}
		}

		return new_map;
	}

	/// <summary>
	/// Fills new_map at the six cells in fields, each copying fields[0]'s height, type, road and
	/// flag. A copied owner becomes (i+5)%6, so the six copies go to parties 5, 0, 1, 2, 3, 4. Each
	/// new cell is then smoothed against neighbors already in new_map.
	/// </summary>
	private void SymNode(MapField[] fields, MapField[,] map, MapField[,] new_map, MapField center) {
		for (int i = 0; i < 6; ++i) {
			if (fields[i] == null) {
				continue;
			}
			int x = fields[i].map_x;
			int y = fields[i].map_y;
			new_map[x, y] = new MapField();
			new_map[x, y].height = fields[0].height;
			new_map[x, y].type = fields[0].type;
			new_map[x, y].road = fields[0].road;
			new_map[x, y].hasFlag = fields[0].hasFlag;
			if (fields[0].ownedByParty >= 0) {
				new_map[x, y].ownedByParty = (i + 5) % 6;
			}

			for (int j = 0; j < 6; ++j) {
				int nx;
				int ny;
				if (y % 2 == 1) {
					nx = x + m_neighbor_ref_odd[j, 0];
					ny = y + m_neighbor_ref_odd[j, 1];
				} else {
					nx = x + m_neighbor_ref_even[j, 0];
					ny = y + m_neighbor_ref_even[j, 1];
				}

				MapField nfield;
				if (nx < 0 || nx >= mWidth) {
					nfield = getNewDummy(new_map[x, y]);
				} else if (ny < 0 || ny >= mHeight) {
					nfield = getNewDummy(new_map[x, y]);
				} else {
					nfield = new_map[nx, ny];
				}
				// Neighbors not yet placed are skipped, so smoothing sees only earlier cells and
				// edge dummies.
				if (nfield == null) {
					continue;
				}
				// A type beyond Snow takes a land neighbor's height, and becomes grass if that
				// neighbor is also beyond Snow and this cell has no flag.
				if (new_map[x, y].type > FieldType.Snow && !nfield.isSea()) {
					if (nfield.type > FieldType.Snow && !new_map[x, y].hasFlag) {
						new_map[x, y].type = FieldType.Grass;
					}
					new_map[x, y].height = nfield.height;
				}
				if (nfield.isSea() && !new_map[x, y].isSea()) {
					new_map[x, y].height = 0.1f;
				}
				if ((!nfield.isSea() && !new_map[x, y].isSea() && !nfield.isMountains() && !new_map[x, y].isMountains()
				     && Mathf.Abs(nfield.height - new_map[x, y].height) > 0.5f) ||
				    (nfield.isSea() && new_map[x, y].isSea())) {
					// Moves height one third toward the neighbor. Own 0.2 and neighbor 1.0 differ
					// by 0.8, so the result is (1.0 + 0.4) / 3 ≈ 0.467.
					new_map[x, y].height = (nfield.height + 2.0f * new_map[x, y].height) / 3.0f;
				}
			}
		}

		// This uses integer division and the world distance from getFieldPosition; a width of 64
		// stops past 21.
		if (fields[0].distance(center) > mWidth / 3 || fields[0].distance(center) > mHeight / 3) {
			return;
		}

		// Only directions 0 and 1 are followed. An already filled target is skipped, which, with
		// the distance check, ends the recursion.
		for (int i = 0; i < 2; ++i) {
			if (fields[0].neighbors[i] == null) {
				continue;
			}
			MapField f = fields[0].neighbors[i];
			if (new_map[f.map_x, f.map_y] != null) {
				continue;
			}

			MapField[] nfields = new MapField[6];
			for (int j = 0; j < 6; ++j) {
				if (fields[j] == null) {
					continue;
				}
				// The j-th copy steps in direction i rotated by j, keeping the six next cells in
				// matching rotated places.
				nfields[j] = fields[j].neighbors[(i + j) % 6];
			}

			SymNode(nfields, map, new_map, center);
		}

	}

	/// <summary>
	/// A missing cell becomes grass at height -1, which isSea counts as sea. Coordinates come first
	/// because updateFieldColor reads map_x and map_y.
	/// </summary>
	private void completeFieldData(MapField[,] data, int x, int y) {
		MapField field = data[x, y];
		if (field == null) {
			field = new MapField();
			field.type = FieldType.Grass;
			field.height = -1;
			data[x, y] = field;
		}
		completeFieldCoords(field, x, y);
		updateFieldColor(field);
	}

	public static void completeFieldCoords(MapField field, int x, int y) {
		field.map_x = x;
		field.map_y = y;
		Vector2 pos = getFieldPosition(x, y);
		field.x = pos.x;
		field.y = pos.y;
	}

	/// <summary>
	/// The two outer rings are black; the outermost also gets black sea and clouds, the second
	/// white ones. Inside, land gets a dark sea tint and sea gets white. The color is jittered
	/// randomly, so a repeat call gives a slightly different shade.
	/// </summary>
	public void updateFieldColor(MapField field) {
		int mx = field.map_x;
		int my = field.map_y;
		int wdt = mWidth;
		int hgt = mHeight;
		if (mx <= 1 || my <= 1 || mx >= wdt - 2 || my >= hgt - 2) {
			field.color = field.current_color = Color.black;
			if (mx == 0 || my == 0 || mx == wdt - 1 || my == hgt - 1) {
				field.clouds_color = field.sea_color = field.current_sea_color = Color.black;
			} else {
				field.clouds_color = field.sea_color = field.current_sea_color = Color.white;
			}
		} else {
			field.clouds_color = Color.white;
			if (!field.isSea()) {
				field.sea_color = field.current_sea_color = new Color(0.0f, 0.1f, 0.2f, 1.0f);
			} else {
				field.sea_color = field.current_sea_color = Color.white;
			}
			switch (field.type) {
			case FieldType.City:
				field.color = field.current_color = new Color(UnityEngine.Random.Range(0.28f, 0.32f), UnityEngine.Random.Range(0.28f, 0.32f), UnityEngine.Random.Range(0.46f, 0.54f), 1.0f);
				break;
			case FieldType.Town:
				field.color = field.current_color = new Color(UnityEngine.Random.Range(0.48f, 0.42f), UnityEngine.Random.Range(0.46f, 0.54f), UnityEngine.Random.Range(0.56f, 0.64f), 1.0f);
				break;
			case FieldType.Factory:
				field.color = field.current_color = new Color(UnityEngine.Random.Range(0.33f, 0.37f), UnityEngine.Random.Range(0.33f, 0.37f), UnityEngine.Random.Range(0.33f, 0.37f), 1.0f);
				break;
			case FieldType.Forest:
				field.color = field.current_color = new Color(UnityEngine.Random.Range(0.33f, 0.37f), UnityEngine.Random.Range(0.33f, 0.37f), UnityEngine.Random.Range(0.33f, 0.37f), 1.0f);
				break;
			case FieldType.Grass:
			case FieldType.Sand:
			case FieldType.Field:
			case FieldType.Airport:
			{
				// A random x offset from 0 to 999 samples a different part of the noise each call.
				// Each channel is 0.8 plus 0.2 times noise, with offsets 0, 100 and 200.
				int rand = UnityEngine.Random.Range(0, 1000);
				float noiser = 0.8f + SimplexNoise.Noise.Generate(mx * 0.75f + rand, my * 0.75f) * 0.2f;
				float noiseg = 0.8f + SimplexNoise.Noise.Generate(mx * 0.75f + rand + 100.0f, my * 0.75f) * 0.2f;
				float noiseb = 0.8f + SimplexNoise.Noise.Generate(mx * 0.75f + rand + 200.0f, my * 0.75f) * 0.2f;
				if (field.isMountains()) {
					field.color = field.current_color = getSnowColor(mx, my);
				} else {
					field.color = field.current_color = new Color(noiser, noiseb, noiseg, 1.0f);
				}
				break;
			}
			case FieldType.Snow:
				field.color = field.current_color = getSnowColor(mx, my);
				break;
			}
		}
	}

	/// <summary>
	/// Has no random offset, so a cell always gets the same grey.
	/// </summary>
	private Color getSnowColor(int x, int y) {
		float noiseb = 0.8f + SimplexNoise.Noise.Generate(x * 0.5f, y * 0.5f) * 0.3f;
		return new Color(noiseb, noiseb, noiseb);
	}

	/// <summary>
	/// Pixels with x or y of 120 or more are transparent, inside that lies a white frame, and the
	/// rest sample cell mWidth/120 times x. For mWidth = 60, x = 50 gives cell 25.
	/// </summary>
	public Texture2D createThumbnail() {
		Texture2D res = new Texture2D(128, 128, TextureFormat.ARGB32, false);
		Color32[] color = new Color32[128 * 128];
		for (int x = 0; x < 128; ++x) {
			for (int y = 0; y < 128; ++y) {
				if (x >= 120 || y >= 120) {
					color[y * 128 + x] = new Color32(1, 1, 1, 0);
				} else if (x < 1 || y < 2 || x >= 119 || y >= 118) { //draw border
					color[y * 128 + x] = Color.white;
				} else {
					int mx = (int)(mWidth / 120.0f * x);
					int my = (int)(mHeight / 120.0f * y);
					color[y * 128 + x] = mMap[mx, my].getSimpleColor();
				}
			}
		}
		res.SetPixels32(color);
		res.Apply();
		return res;
	}

	/// <summary>
	/// Bounds come from the array itself, so this works before mWidth and mHeight are set.
	/// </summary>
	public MapField getField(int x, int y) {
		if (x < 0 || y < 0 || x >= mMap.GetLength(0) || y >= mMap.GetLength(1)) {
			return null;
		}
		return mMap[x, y];
	}

	/// <summary>
	/// Each call makes a separate object. Its neighbors stay null, and its sea color stays black
	/// from init.
	/// </summary>
	public MapField getNewDummy(MapField field) {
		return new MapField() {
			map_x = field.map_x,
			map_y = field.map_y,
			x = field.x,
			y = field.y,
			height = field.height,
			color = field.color,
			dummy = true
		};
	}

	/// <summary>
	/// Gives 0 for a bad index. An airport on the cell or either corner neighbor returns its own
	/// height, so airport corners are flat. Otherwise the three heights are averaged, with a dummy
	/// counting as the cell's height, so 0.3, 0.6 and a dummy give 0.4.
	/// </summary>
	public float getVInterpolatedHeight(int x, int y, int v) {
		if (x < 0 || x >= mWidth) {
			return 0;
		}
		if (y < 0 || y >= mHeight) {
			return 0;
		}
		if (v < 0 || v >= 6) {
			return 0;
		}

		if (mMap[x, y].type == FieldType.Airport) {
			return mMap[x, y].height;
		}

		float val0 = mMap[x, y].height;
		MapField f1 = mMap[x, y].neighbors[vertex_neighbors[v, 0]];
		if (f1.type == FieldType.Airport) {
			return f1.height;
		}
		float val1 = (f1.dummy ? val0 : f1.height);
		MapField f2 = mMap[x, y].neighbors[vertex_neighbors[v, 1]];
		if (f2.type == FieldType.Airport) {
			return f2.height;
		}
		float val2 = (f2.dummy ? val0 : f2.height);

		return (val0 + val1 + val2) / 3;
	}

	/// <summary>
	/// Town, city and factory cells keep their flat color at corners, checked on the cell first and
	/// then on each neighbor; bad indices give white.
	/// </summary>
	public Color getVInterpolatedColor(int x, int y, int v) {
		if (x < 0 || x >= mWidth) {
			return new Color(1.0f, 1.0f, 1.0f, 1.0f);
		}
		if (y < 0 || y >= mHeight) {
			return new Color(1.0f, 1.0f, 1.0f, 1.0f);
		}
		if (v < 0 || v >= 6) {
			return new Color(1.0f, 1.0f, 1.0f, 1.0f);
		}

		if (mMap[x, y].type == FieldType.Town || mMap[x, y].type == FieldType.City || mMap[x, y].type == FieldType.Factory) {
			return mMap[x, y].color;
		}

		MapField f1 = mMap[x, y].neighbors[vertex_neighbors[v, 0]];
		MapField f2 = mMap[x, y].neighbors[vertex_neighbors[v, 1]];
		if (f1.type == FieldType.Town || f1.type == FieldType.City || f1.type == FieldType.Factory) {
			return f1.color;
		}
		if (f2.type == FieldType.Town || f2.type == FieldType.City || f2.type == FieldType.Factory) {
			return f2.color;
		}
		Color val0 = mMap[x, y].color;
		Color val1 = f1.color;
		Color val2 = f2.color;

		return (val0 + val1 + val2) / 3;
	}

	/// <summary>
	/// A plain average, in which dummies add black.
	/// </summary>
	public Color getVInterpolatedSeaColor(int x, int y, int v) {
		if (x < 0 || x >= mWidth) {
			return Color.white;
		}
		if (y < 0 || y >= mHeight) {
			return Color.white;
		}
		if (v < 0 || v >= 6) {
			return Color.white;
		}

		MapField f1 = mMap[x, y].neighbors[vertex_neighbors[v, 0]];
		MapField f2 = mMap[x, y].neighbors[vertex_neighbors[v, 1]];
		Color val0 = mMap[x, y].sea_color;
		Color val1 = f1.sea_color;
		Color val2 = f2.sea_color;

		return (val0 + val1 + val2) / 3;
	}

	public Color getVInterpolatedCloudColor(int x, int y, int v) {
		if (x < 0 || x >= mWidth) {
			return new Color(1.0f, 1.0f, 1.0f, 1.0f);
		}
		if (y < 0 || y >= mHeight) {
			return new Color(1.0f, 1.0f, 1.0f, 1.0f);
		}
		if (v < 0 || v >= 6) {
			return new Color(1.0f, 1.0f, 1.0f, 1.0f);
		}

		MapField f1 = mMap[x, y].neighbors[vertex_neighbors[v, 0]];
		MapField f2 = mMap[x, y].neighbors[vertex_neighbors[v, 1]];
		Color val0 = mMap[x, y].clouds_color;
		Color val1 = f1.clouds_color;
		Color val2 = f2.clouds_color;

		return (val0 + val1 + val2) / 3;
	}

	/// <summary>
	/// Both outputs are null for a bad index.
	/// </summary>
	public void getVertexNeighbors(int x, int y, int v, out MapField left_field, out MapField right_field) {
		left_field = null;
		right_field = null;
		if (x < 0 || x >= mWidth) {
			return;
		}
		if (y < 0 || y >= mHeight) {
			return;
		}
		if (v < 0 || v >= 6) {
			return;
		}

		left_field = mMap[x, y].neighbors[vertex_neighbors[v, 0]];
		right_field = mMap[x, y].neighbors[vertex_neighbors[v, 1]];
	}

	/// <summary>
	/// Rows are 0.75 apart and odd rows shift by 0.5, so (3, 1) maps to (3.5, 0.75) and (2, 2) to
	/// (2, 1.5).
	/// </summary>
	public static Vector2 getFieldPosition(int mx, int my) {
		return new Vector2(mx + (my % 2 == 0 ? 0.0f : 0.5f), my * 0.75f);
	}
}
