/*
 * Builds a hex-grid terrain map of MapField tiles in one static call by running fixed stages in
 * order. It seeds random land and mountain ridges, grows heights over twelve double-buffered
 * passes, and corrects lakes and spikes. It then levels the ground around six capitals and places
 * port towns along the lines between them. After that come random settlements, terrain types from
 * a noise moisture field, road links between paired positions and one airport per crowded 10x10
 * block. Neighbour lookups use offset rows, so getNeighborCoords, getNeighbor and setNBSuburb all
 * pick a direction table by row parity. A shared bool suburb grid marks tiles next to settlements
 * so that later placement keeps its distance.
 */
using UnityEngine;
using System.Collections.Generic;
using SimplexNoise;

public class MapGenerator {
    // defines the neighbors for offset map row ordering
    static int[,] m_neighbor_ref_odd = new int[,] { { -1, 0 }, { 0, -1 }, { 1, -1 }, { 1, 0 }, { 1, 1 }, { 0, 1 } };
    /// <summary>
    /// Steps for even rows, with the same index order as the odd table: west, the two upper tiles,
    /// east, the two lower tiles.
    /// </summary>
    static int[,] m_neighbor_ref_even = new int[,] { { -1, 0 }, { -1, -1 }, { 0, -1 }, { 1, 0 }, { 0, 1 }, { -1, 1 } };

	/// <summary>
	/// The stages share map, map_heights_tmp, erodability, moisture, positions and suburb, and each
	/// stage reads what the previous ones wrote, so their order matters. Capital coordinates are
	/// CAPITAL_POSITIONS fractions times the map size. They must land inside the grid and at least
	/// three tiles from every edge, because the capital smoothing stage dereferences neighbour
	/// lookups without null checks.
	/// </summary>
	public static MapField[,] generate(int width, int height) {
		MapField[,] map = new MapField[width, height]; // stores the map data
		// Growth writes new heights here and reads old ones from map, so every tile in a pass sees
		// only the previous pass's heights no matter the scan order.
		float[,] map_heights_tmp = new float[width, height];
		// Per-tile factor in [0.2, 0.3) that scales how much a tile rises toward higher
		// neighbours.
		float[,] erodability = new float[width, height];
		float[,] moisture = new float[width, height];
		// Entries are later consumed in consecutive pairs as road endpoints, so the order in which
		// stages append to this list decides which places get linked.
		List<Pos> positions = new List<Pos>(); // city/road position data to avoid stupid placement

        // initialization
        for (int x = 0; x < width; x++) {
			for (int y = 0; y < height; y++) {
				map[x, y] = new MapField();
				map[x, y].type = FieldType.Grass;
				// Every tile starts deep under water at -4, so only seeded tiles and tiles grown
				// from them become land.
				map[x, y].height = -4f;
				map[x, y].map_x = x;
				map[x, y].map_y = y;

				erodability[x, y] = Random.value * 0.1f + 0.2f;
                // Noise sampled at 0.05 per tile changes slowly across about twenty tiles, so the
                // moisture thresholds used later give large coherent regions.
                moisture[x, y] = Noise.Generate(x * 0.05f, y * 0.05f);
			}
		}

		// create initial fields
		for (int i = 0; i < width * height / 200; i++) {
			// About one attempt per 200 tiles: a 100x100 map gets 50 attempts. Repeated picks
			// simply set 0.2 again.
			int rx = Random.Range(0, width);
			int ry = Random.Range(0, height);
			if (map[rx, ry].type != FieldType.Grass) continue;

			map[rx, ry].height = 0.2f;
		}

		// create mountains
		for (int i = 0; i < width * height / 200; i++) {
			// Each ridge is a peak at height 1 plus up to three tiles in each of two nearly
			// opposite directions, which is a line of up to seven tiles. For example, mrot = 0
			// gives sin 0 and cos 1, so the line runs vertically from ry-3 to ry+3.
			int rx = Random.Range(0, width);
            int ry = Random.Range(0, height);
            if (map[rx, ry].type != FieldType.Grass) continue;

			map[rx, ry].height = 1f;

			float mrot = Random.Range(0.0f, 6.28f);

			for(int j = 1; j <= 3; j++) {
				int jx = rx + Mathf.RoundToInt(Mathf.Sin(mrot)*j);
				int jy = ry + Mathf.RoundToInt(Mathf.Cos(mrot)*j);
				// Ridge tiles can fall outside the grid near edges, so each one is bounds-checked
				// before it is written.
				if(jx >= 0 && jy >= 0 && jx < width && jy < height) {
					map[jx, jy].height = 1f;
				}
                jx = rx + Mathf.RoundToInt(Mathf.Sin(mrot + 3.14f) * j);
                jy = ry + Mathf.RoundToInt(Mathf.Cos(mrot + 3.14f) * j);
                if (jx >= 0 && jy >= 0 && jx < width && jy < height) {
                    map[jx, jy].height = 1f;
                }
            }
		}

		// create capital cities
		for(int i = 0; i < 6; i++) {
			int cx = Mathf.RoundToInt(GameSetup.CAPITAL_POSITIONS[i,0]*width);
			int cy = Mathf.RoundToInt(GameSetup.CAPITAL_POSITIONS[i,1]*height);

			// The capital becomes City, so the growth and correction stages skip it and its random
			// height in [0.2, 0.75) is left alone by them.
			map[cx, cy].height = Random.Range(0.2f, 0.75f);
			map[cx, cy].type = FieldType.City;
			map[cx, cy].hasFlag = true;
			map[cx, cy].ownedByParty = i;
			positions.Add(new Pos(cx, cy));
		}

		// grow fields
		for (int s = 0; s < 12; s++) {
			// Twelve passes. In each pass every Grass tile rises toward each higher neighbour, so
			// land spreads outward from the seeds by about one ring per pass.
			for (int x = 0; x < width; x++) {
				for (int y = 0; y < height; y++) {
					// This copy must come before the type check: it is how non-Grass tiles carry
					// their height into the buffer that is committed below.
					map_heights_tmp[x, y] = map[x, y].height;
					if (map[x, y].type != FieldType.Grass) continue;

					// find highest neighbor
					float tmpHeight = 0.0f;
					bool maximum = true;
					float nbMax = 0;
                    for (int i = 0; i < 6; i++) {
                        MapField n = getNeighbor(map, x, y, i);
						if(n == null) {
							continue;
						}

						if(n.height > map[x, y].height) {
							maximum = false;

							float setHeight = 0;
							float erosion;
                            // Underwater tiles erode faster (1.35) and also get a base gain of up
                            // to 0.15 per higher neighbour, which pulls coastlines outward; land
                            // tiles use 0.9 and have no base gain.
                            if (map[x, y].height <= 0) {
								erosion = 1.35f;
								setHeight = Random.value * 0.15f;
							} else {
								erosion = 0.9f;
							}

							// Worked example: a tile at 0 next to a neighbour at 1 with
							// erodability 0.25 gains at most 0.15 + 1 × 1.35 × 0.25 = 0.4875 from
							// that neighbour. A deep tile at -4 next to 0.2 can gain up to 4.2 ×
							// 1.35 × 0.25 ≈ 1.42, so it can surface in one pass.
							setHeight += Random.value * (n.height - map[x, y].height) * erosion * erodability[x, y];
							// Counts high neighbours (above 0.75) that are within 0.2 of this
							// tile's height. Each one adds up to 0.2 below, so tiles beside
							// plateaus near mountain height keep rising together.
							if(n.height > 0.75 && Mathf.Abs(n.height - map[x, y].height) < 0.2f) {
								nbMax += 1;
							}
							tmpHeight += setHeight;
							map_heights_tmp[x, y] += setHeight;
						}
					}

					map_heights_tmp[x, y] += Random.value * nbMax * 0.2f;

					if (maximum) {
						map_heights_tmp[x, y] += Random.value * tmpHeight;
					}
				}
			}

			// Commits the pass. Tiles above ELEVATION_MOUNTAIN get jitter in [-0.4, 0.2), which
			// averages -0.1, so peaks are trimmed on average each pass.
			for (int x = 0; x < width; x++) {
				for (int y = 0; y < height; y++) {
					if (map_heights_tmp[x, y] > GameSetup.ELEVATION_MOUNTAIN) {
						map_heights_tmp[x, y] += Random.Range(-0.4f, 0.2f);
					}
					map[x, y].height = map_heights_tmp[x, y];
				}
			}
		}

		// make lakes and mountains
		for (int x = 0; x < width; x++) {
			// Reads the committed heights in map and writes corrections into map_heights_tmp.
			// Because corrections are not visible while scanning, each decision uses the
			// uncorrected neighbours.
			for (int y = 0; y < height; y++) {
				if (map[x, y].type != FieldType.Grass) continue;

				int nb_land = 0;
                int nb_higher = 0;
                float max_nb_height = 0;
				if (map[x, y].height < 0.1f) {
					// check lakes
					for (int i = 0; i < 6; i++) {
                        MapField n = getNeighbor(map, x, y, i);
                        if (n == null) {
                            continue;
                        }

                        if (n.height > 0) {
							++nb_land;
						}
					}

					// Low tiles with more than three of six neighbours on land are filled to 0.1.
					// Otherwise near-zero tiles are pushed to -0.1. For example, a tile at 0.05
					// with four land neighbours becomes 0.1, and with two it becomes -0.1.
					if (nb_land > 3) {
						map_heights_tmp[x, y] = 0.1f;
					} else if(map[x,y].height > -0.1f && map[x,y].height < 0.1f) {
						map_heights_tmp[x, y] = -0.1f;
					}
				}

                if (map[x, y].height > GameSetup.ELEVATION_MOUNTAIN) {
                    // check mountains
                    for (int i = 0; i < 6; i++) {
                        MapField n = getNeighbor(map, x, y, i);
                        if (n == null) {
                            continue;
                        }

                        if (max_nb_height < n.height) max_nb_height = n.height;

                        if (n.height >= map[x, y].height) {
                            ++nb_higher;
                        }
                    }

                    // A peak with no neighbour at least as high that also stands more than 25%
                    // above its tallest neighbour is flattened to that neighbour. A tile at 2.0
                    // beside a maximum of 1.5 (1.875 < 2.0) drops to 1.5; beside 1.7 (2.125) it is
                    // kept.
                    if (nb_higher == 0 && max_nb_height * 1.25f < map[x,y].height) {
                        map_heights_tmp[x, y] = max_nb_height;
                    }
                }

            }
        }

        for (int x = 0; x < width; x++) {
            for (int y = 0; y < height; y++) {
                if(map_heights_tmp[x,y] > GameSetup.ELEVATION_MOUNTAIN) {
                    // Spreads mountain heights around 1.75. A height of 2.0 becomes 2.0 + 0.25 ×
                    // 1.01 = 2.2525, while a mountain tile below 1.75 is lowered by the same kind
                    // of amount.
                    map_heights_tmp[x, y] += (map_heights_tmp[x, y] - 1.75f)*1.01f;
                }
                map[x, y].height = map_heights_tmp[x, y];
            }
        }

		// nicen capitals
		for (int i = 0; i < 6; i++) {
			// Sets the six ring-1 neighbours to the capital's height. Then, for each one, the
			// three ring-2 tiles beyond it in directions j-1, j and j+1 become the average of that
			// neighbour and the ring-3 tile one step further out, giving a smooth slope away from
			// the city.
			int cx = Mathf.RoundToInt(GameSetup.CAPITAL_POSITIONS[i, 0]*width);
			int cy = Mathf.RoundToInt(GameSetup.CAPITAL_POSITIONS[i, 1]*height);

			for(int j = 0; j < 6; j++) {
				int px, py, opx, opy;
				MapField n = getNeighbor(map, cx, cy, j);
				n.height = map[cx, cy].height;
				getNeighborCoords(cx, cy, j, out opx, out opy);

				for(int k = -1; k <= 1; k++) {
					int ni = j+k;
					// Wraps the direction index into 0..5, so for j = 0, k = -1 the index used is
					// 5.
					if(ni < 0) ni = 6+ni;
					if(ni >= 6) ni -= 6;
					getNeighborCoords(opx, opy, ni, out px, out py);
					getNeighbor(map, opx, opy, ni).height = (n.height + getNeighbor(map, px, py, ni).height)*0.5f;
				}
			}
		}

		// create suburbs
		bool[,] suburb = new bool[width, height];
		for (int i = 0; i < 6; ++i) {

			// Capital 5 pairs with capital 0, so the six walks form a closed loop through all
			// capitals.
			int next = (i>=5)?0:i+1;
            int cx = Mathf.RoundToInt(GameSetup.CAPITAL_POSITIONS[i,0]*width);
            int cy = Mathf.RoundToInt(GameSetup.CAPITAL_POSITIONS[i,1]*height);
            int ncx = Mathf.RoundToInt(GameSetup.CAPITAL_POSITIONS[next,0]*width);
            int ncy = Mathf.RoundToInt(GameSetup.CAPITAL_POSITIONS[next,1]*height);

			float fx = cx;
			float fy = cy;
			float dx = ncx - cx;
			float dy = ncy - cy;
			
			// Normalises the step so the major axis moves by exactly ±1 per step and the minor
			// axis by the slope ratio. From (20,30) to (80,45), dx = 60 and dy = 15 give steps of
			// 1 and 0.25.
			if (Mathf.Abs(dx) > Mathf.Abs(dy)) {
				if (dy < 0) {
					dy = -Mathf.Abs(dy/dx);
				} else {
					dy = Mathf.Abs(dy/dx);
				}
				dx = (dx < 0)? -1 : 1;
			} else {
				if (dx < 0) {
					dx = -Mathf.Abs(dx/dy);
				} else {
					dx = Mathf.Abs(dx/dy);
				}
				dy = (dy < 0)? -1 : 1;
			}
			
			while (Mathf.Round(fx) != ncx || Mathf.Round(fy) != ncy) {
				fx += dx;
				fy += dy;
				// A land tile counts as coast here when the tile one step back or one step ahead
				// on the line is water (height <= 0).
				if (map[(int)fx, (int)fy].height > 0) {
					if (map[(int)(fx - dx), (int)(fy - dy)].height <= 0 || 
						map[(int)(fx + dx), (int)(fy + dy)].height <= 0) {
						if (
                            checkMakePort(map, (int)fx, (int)fy, suburb, true)) {
							setNBSuburb(suburb, (int)fx, (int)fy, true);
							positions.Add(new Pos((int)fx, (int)fy));
						}
					}
				}
			}
		}

		for (int x = 0; x < width; x++) {
			for (int y = 0; y < height; y++) {
                // Raises or lowers every land neighbour of each City to the city's height and
                // marks the neighbours as suburb. Water neighbours are left alone, so a coastline
                // next to a city stays as it is.
                if (map[x, y].type == FieldType.City) {
					for(int i = 0; i < 6; i++) {
						MapField n = getNeighbor(map, x, y, i);
						if(n == null || n.height <= 0) continue;
						n.height = map[x, y].height;
					}
					setNBSuburb(suburb, x, y, true);
				}
			}
		}

		// create special buildings
		BetterList<MapField>[,] big_buildings = new BetterList<MapField>[(width + 9)/10, (height + 9)/10];
		// One bucket per 10x10 block, rounded up: a width of 105 gives 11 columns of buckets.
		for(int a = 0; a < (width + 9)/10; a++) {
			for(int b = 0; b < (height + 9)/10; b++) {
				big_buildings[a,b] = new BetterList<MapField>();
			}
		}

		for (int x = 0; x < width; x++) {
			for (int y = 0; y < height; y++) {
				if (map[x, y].height <= 0) continue;
				if (map[x, y].type != FieldType.Grass) continue;

				if (goodForBuildings(map, suburb, x, y)) {
					// Of the tiles that qualify, 10% are built on. Of those, 80% become City or
					// Town (City at 10% of that) and 20% become Factory, so the per-tile odds are
					// 0.8% City, 7.2% Town and 2% Factory.
					if (Random.value < 0.1f) {
						if (Random.value < 0.8) {
							if (Random.value < 0.1f) {
								map[x, y].type = FieldType.City;
							} else {
								map[x, y].type = FieldType.Town;
							}
						} else {
							map[x, y].type = FieldType.Factory;
						}
						positions.Add(new Pos(x, y));
					
						if (!map[x, y].isPortTown() && !map[x, y].hasFlag) {
							// Only placements for which isPortTown() is false and hasFlag is unset
							// become airport candidates for their 10x10 block.
							big_buildings[x/10, y/10].Add(map[x, y]);
						}
						for (int i = 0; i < 6; i++) {
							MapField n = getNeighbor(map, x, y, i);
							if (n == null) continue;
							// Settlements level only land neighbours, while a Factory also raises
							// adjacent water to its own height.
							if (n.height <= 0 && map[x, y].type != FieldType.Factory) continue;
							n.height = map[x, y].height;
						}
						// The suburb marks added here make goodForBuildings reject the tiles
						// around this placement later in the same scan.
						setNBSuburb(suburb, x, y, true);
						// Without make_town, the placement becomes a port only if its type is at
						// or above Town in FieldType order and it touches water.
						checkMakePort(map, x, y);
					}
				}
			}
		}

		// give other stuff
		for (int x = 0; x < width; x++) {
			for (int y = 0; y < height; y++) {
				if (map[x, y].type != FieldType.Grass) continue;
	
				// Field needs the tile and its neighbours within [0.1, 0.75] and low moisture.
				// Forest needs them within [0.1, ELEVATION_MOUNTAIN] and moisture below 0.2. The
				// last branch checks no height and turns tiles with moisture above 0.5 that are
				// not suburb into Snow or Sand by comparing y with width/2.
				if (goodForField(map, x, y) && moisture[x, y] < -0.3f) {
					map[x, y].type = FieldType.Field;
				} else if (goodForForest(map, x, y) && moisture[x, y] < 0.2f) {
					map[x, y].type = FieldType.Forest;
				} else {
					if(suburb[x,y] || moisture[x, y] <= 0.5f) continue;
					map[x, y].type = (y > width/2)?FieldType.Snow:FieldType.Sand;
				}
			}
		}

		// Links entries in pairs (0,1), (2,3) and so on, so the first six capitals link as 0–1,
		// 2–3 and 4–5. With an odd count the last entry gets no road, and only the first tile of a
		// pair stores the target, as byte coordinates.
		for (int i = 0; i < positions.Count - 1; i+=2) {
			Pos p = positions[i];
			Pos p2 = positions[i+1];

			if(!p.Equals(p2)) {
				map[p.x, p.y].road = true;
				map[p.x, p.y].road_to_x = (byte)p2.x;
				map[p.x, p.y].road_to_y = (byte)p2.y;
			}
		}

		for (int a = 0; a < width/10; a++) {
			for (int b = 0; b < height/10; b++) {
				// Each 10x10 block holding three or more candidates turns one random candidate
				// into an airport. A partial last block in each axis is collected but gets no
				// airport, because width/10 rounds down.
				if(big_buildings[a,b].size > 2) {
					MapField one = big_buildings[a,b][Random.Range(0,big_buildings[a,b].size)];
					one.type = FieldType.Airport;
				}
			}
		}

		return map;
	}

	public static MapField[,] generateOld(int width, int height) {
		MapField[,] map = new MapField[width, height]; // stores the map data
		float[,] map_heights_tmp = new float[width, height];
		float[,] erodability = new float[width, height];
		float[,] moisture = new float[width, height];
		List<Pos> positions = new List<Pos>(); // city/road position data to avoid stupid placement

		// initialization
		for (int x = 0; x < width; x++) {
			for (int y = 0; y < height; y++) {
				map[x, y] = new MapField();
				map[x, y].type = FieldType.Grass;
				map[x, y].height = -4f;
				map[x, y].map_x = x;
				map[x, y].map_y = y;

				// Tiles within three of the border get zero erodability, which removes the
				// slope-based gain there. Underwater border tiles can still rise by up to 0.15 per
				// higher neighbour through the base term.
				if(x < 3 || x > width-3 || y < 3 || y > height-3) {
					erodability[x, y] = 0;
				} else {
					erodability[x, y] = Random.value * 0.1f + 0.2f;
				}
				moisture[x, y] = Noise.Generate(x * 0.05f, y * 0.05f);
			}
		}

		// create initial fields
		for (int i = 0; i < width * height / 200; i++) {
			// Seeds and ridge centres are drawn from [8, size-8). Ridges reach at most three tiles
			// from the centre, so their writes below stay inside the grid without bounds checks.
			int rx = Random.Range(8, width-8);
			int ry = Random.Range(8, height-8);
			if (map[rx, ry].type != FieldType.Grass) continue;

			map[rx, ry].height = 0.2f;
		}

		// create mountains
		for (int i = 0; i < width * height / 200; i++) {
			int rx = Random.Range(8, width-8);
			int ry = Random.Range(8, height-8);
			if (map[rx, ry].type != FieldType.Grass) continue;

			map[rx, ry].height = 1f;

			float mrot = Random.Range(0.0f, 6.28f);

			for(int j = 1; j <= 3; j++) {
				int jx = rx + Mathf.RoundToInt(Mathf.Sin(mrot)*j);
				int jy = ry + Mathf.RoundToInt(Mathf.Cos(mrot)*j);
				map[jx, jy].height = 1f;

				jx = rx + Mathf.RoundToInt(Mathf.Sin(mrot + 3.14f)*j);
				jy = ry + Mathf.RoundToInt(Mathf.Cos(mrot + 3.14f)*j);
				map[jx, jy].height = 1f;
			}
		}

		// create capital cities
		for(int i = 0; i < 6; i++) {
			int cx = Mathf.RoundToInt(GameSetup.CAPITAL_POSITIONS[i,0]*width);
			int cy = Mathf.RoundToInt(GameSetup.CAPITAL_POSITIONS[i,1]*height);

			map[cx, cy].height = Random.Range(0.2f, 0.75f);
			map[cx, cy].type = FieldType.City;
			map[cx, cy].hasFlag = true;
			map[cx, cy].ownedByParty = i;
			positions.Add(new Pos(cx, cy));
		}

		// grow fields
		for (int s = 0; s < 12; s++) {
			for (int x = 0; x < width; x++) {
				for (int y = 0; y < height; y++) {
					map_heights_tmp[x, y] = map[x, y].height;
					if (map[x, y].type != FieldType.Grass) continue;

					// find highest neighbor
					float tmpHeight = 0.0f;
					bool maximum = true;
					float nbMax = 0;
					for (int i = 0; i < 6; i++) {
						MapField n = getNeighbor(map, x, y, i);
						if(n == null) {
							continue;
						}

						if(n.height > map[x, y].height) {
							maximum = false;

							float setHeight = 0;
							float erosion;
							if (map[x, y].height <= 0) {
								erosion = 1.35f;
								setHeight = UnityEngine.Random.value * 0.15f;
							} else {
								erosion = 0.9f;
							}

							setHeight += UnityEngine.Random.value * (n.height - map[x, y].height) * erosion * erodability[x,y];
							if(n.height > 0.75 && Mathf.Abs(n.height - map[x, y].height) < 0.2f) {
								nbMax += 1;
							}
							tmpHeight += setHeight;
							map_heights_tmp[x, y] += setHeight;
						}
					}

					map_heights_tmp[x, y] += Random.value * nbMax * 0.2f; // we need this for mountains

					if (maximum) {
						map_heights_tmp[x, y] += Random.value * tmpHeight;
					}
				}
			}

			for (int x = 0; x < width; x++) {
				for (int y = 0; y < height; y++) {
					if (map_heights_tmp[x, y] > GameSetup.ELEVATION_MOUNTAIN) {
						map_heights_tmp[x, y] += Random.Range(-0.4f, 0.2f);
					}
					map[x, y].height = map_heights_tmp[x, y];
				}
			}
		}

		// make lakes and mountains
		for (int x = 0; x < width; x++) {
			for (int y = 0; y < height; y++) {
				if (map[x, y].type != FieldType.Grass) continue;

				int nb_land = 0;
				int nb_higher = 0;
				float max_nb_height = 0;
				if (map[x, y].height < 0.1f) {
					// check lakes
					for (int i = 0; i < 6; i++) {
						MapField n = getNeighbor(map, x, y, i);
						if(n == null) {
							continue;
						}

						if (n.height > 0) {
							++nb_land;
						}
					}

					if (nb_land > 3) {
						map_heights_tmp[x, y] = 0.1f;
					} else if(map[x,y].height > -0.1f && map[x,y].height < 0.1f) {
						map_heights_tmp[x, y] = -0.1f;
					}
				}

				if (map[x, y].height > GameSetup.ELEVATION_MOUNTAIN) {
					// check mountains
					for (int i = 0; i < 6; i++) {
						MapField n = getNeighbor(map, x, y, i);
						if(n == null) {
							continue;
						}

						if (max_nb_height < n.height) max_nb_height = n.height;

						if (n.height >= map[x, y].height) {
							++nb_higher;
						}
					}

					if (nb_higher == 0 && max_nb_height * 1.25f < map[x,y].height) {
						map_heights_tmp[x, y] = max_nb_height;
					}
				}
			}
		}

		for (int x = 0; x < width; x++) {
			for (int y = 0; y < height; y++) {
				if(map_heights_tmp[x,y] > GameSetup.ELEVATION_MOUNTAIN) {
					map_heights_tmp[x, y] += (map_heights_tmp[x, y] - 1.75f)*1.01f;
				}
				map[x, y].height = map_heights_tmp[x, y];
			}
		}

		// nicen capitals
		for (int i = 0; i < 6; i++) {
			int cx = Mathf.RoundToInt(GameSetup.CAPITAL_POSITIONS[i, 0]*width);
			int cy = Mathf.RoundToInt(GameSetup.CAPITAL_POSITIONS[i, 1]*height);

			for(int j = 0; j < 6; j++) {
				int px, py, opx, opy;
				MapField n = getNeighbor(map, cx, cy, j);
				n.height = map[cx, cy].height;
				getNeighborCoords(cx, cy, j, out opx, out opy);

				for(int k = -1; k <= 1; k++) {
					int ni = j+k;
					if(ni < 0) ni = 6+ni;
					if(ni >= 6) ni -= 6;
					getNeighborCoords(opx, opy, ni, out px, out py);
					getNeighbor(map, opx, opy, ni).height = (n.height + getNeighbor(map, px, py, ni).height)*0.5f;
				}
			}
		}

		// create suburbs
		bool[,] suburb = new bool[width, height];
		for (int i = 0; i < 6; ++i) {

			int next = (i>=5)?0:i+1;
			int cx = Mathf.RoundToInt(GameSetup.CAPITAL_POSITIONS[i,0]*width);
			int cy = Mathf.RoundToInt(GameSetup.CAPITAL_POSITIONS[i,1]*height);
			int ncx = Mathf.RoundToInt(GameSetup.CAPITAL_POSITIONS[next,0]*width);
			int ncy = Mathf.RoundToInt(GameSetup.CAPITAL_POSITIONS[next,1]*height);

			float fx = cx;
			float fy = cy;
			float dx = ncx - cx;
			float dy = ncy - cy;
			
			if (Mathf.Abs(dx) > Mathf.Abs(dy)) {
				if (dy < 0) {
					dy = -Mathf.Abs(dy/dx);
				} else {
					dy = Mathf.Abs(dy/dx);
				}
				dx = (dx < 0)? -1 : 1;
			} else {
				if (dx < 0) {
					dx = -Mathf.Abs(dx/dy);
				} else {
					dx = Mathf.Abs(dx/dy);
				}
				dy = (dy < 0)? -1 : 1;
			}
			
			while (Mathf.Round(fx) != ncx || Mathf.Round(fy) != ncy) {
				fx += dx;
				fy += dy;
				if (map[(int)fx, (int)fy].height > 0) {
					if (map[(int)(fx - dx), (int)(fy - dy)].height <= 0 || 
						map[(int)(fx + dx), (int)(fy + dy)].height <= 0) {
						if (
                            checkMakePort(map, (int)fx, (int)fy, suburb, true)) {
							setNBSuburb(suburb, (int)fx, (int)fy, true);
							positions.Add(new Pos((int)fx, (int)fy));
						}
					}
				}
			}
		}

		for (int x = 0; x < width; x++) {
			for (int y = 0; y < height; y++) {
                if (map[x, y].type == FieldType.City) {
					for(int i = 0; i < 6; i++) {
						MapField n = getNeighbor(map, x, y, i);
						if(n == null || n.height <= 0) continue;
						n.height = map[x, y].height;
					}
					setNBSuburb(suburb, x, y, true);
				}
			}
		}

		// create special buildings
		BetterList<MapField>[,] big_buildings = new BetterList<MapField>[(width + 9)/10, (height + 9)/10];
		for(int a = 0; a < (width + 9)/10; a++) {
			for(int b = 0; b < (height + 9)/10; b++) {
				big_buildings[a,b] = new BetterList<MapField>();
			}
		}

		for (int x = 0; x < width; x++) {
			for (int y = 0; y < height; y++) {
				if (map[x, y].height <= 0) continue;
				if (map[x, y].type != FieldType.Grass) continue;

				if (goodForBuildings(map, suburb, x, y)) {
					if (Random.value < 0.1f) {
						if (Random.value < 0.8) {
							if (Random.value < 0.1f) {
								map[x, y].type = FieldType.City;
							} else {
								map[x, y].type = FieldType.Town;
							}
						} else {
							map[x, y].type = FieldType.Factory;
						}
						positions.Add(new Pos(x, y));
					
						if (!map[x, y].isPortTown() && !map[x, y].hasFlag) {
							big_buildings[x/10, y/10].Add(map[x, y]);
						}
						for (int i = 0; i < 6; i++) {
							MapField n = getNeighbor(map, x, y, i);
							if (n == null) continue;
							if (n.height <= 0 && map[x, y].type != FieldType.Factory) continue;
							n.height = map[x, y].height;
						}
						setNBSuburb(suburb, x, y, true);
						checkMakePort(map, x, y);
					}
				}
			}
		}

		// give other stuff
		for (int x = 0; x < width; x++) {
			for (int y = 0; y < height; y++) {
				if (map[x, y].type != FieldType.Grass) continue;
	
				if (goodForField(map, x, y) && moisture[x, y] < -0.3f) {
					map[x, y].type = FieldType.Field;
				} else if (goodForForest(map, x, y) && moisture[x, y] < 0.2f) {
					map[x, y].type = FieldType.Forest;
				} else {
					if(suburb[x,y] || moisture[x, y] <= 0.5f) continue;
					map[x, y].type = (y > width/2)?FieldType.Snow:FieldType.Sand;
				}
			}
		}

		for (int i = 0; i < positions.Count - 1; i+=2) {
			Pos p = positions[i];
			Pos p2 = positions[i+1];

			if(!p.Equals(p2)) {
				map[p.x, p.y].road = true;
				map[p.x, p.y].road_to_x = (byte)p2.x;
				map[p.x, p.y].road_to_y = (byte)p2.y;
			}
		}

		for (int a = 0; a < width/10; a++) {
			for (int b = 0; b < height/10; b++) {
				if(big_buildings[a,b].size > 2) {
					MapField one = big_buildings[a,b][Random.Range(0,big_buildings[a,b].size)];
					one.type = FieldType.Airport;
				}
			}
		}

		return map;
	}

	/// <summary>
	/// Grid coordinate pair stored in positions. Equals compares both coordinates.
	/// </summary>
	private class Pos {
		public int x;
		public int y;

		public Pos(int sx, int sy) {
			x = sx;
			y = sy;
		}

		/// <summary>
		/// Returns the sum of absolute axis differences: (2,3) to (5,1) gives 3 + 2 = 5.
		/// </summary>
		public int sqrDistTo(Pos pos) {
			return (Mathf.Abs(x - pos.x)+Mathf.Abs(y-pos.y));
		}

		public bool Equals(Pos pos) {
			return (x == pos.x && y == pos.y);
		}
	}

    /// <summary>
    /// Turns a coastal tile into a port Town at ELEVATION_PORT and lifts its land neighbours to the
    /// same height; water neighbours are left unchanged. It returns true only when the conversion
    /// happened. When a suburb grid is given, a suburb-marked neighbour blocks the conversion
    /// unless the tile is a City.
    /// </summary>
    static private bool checkMakePort(MapField[,] map, int mx, int my, bool[,] suburb = null, bool make_town = false) {
        if (!make_town && map[mx, my].type < FieldType.Town) {
            return false;
        }

        bool toWater = false;
		bool isSuburb = false;
        for (int i = 0; i < 6; i++) {
            bool isSub = false;
            MapField n = (suburb != null) ? getNeighbor(map, mx, my, i, suburb, out isSub) : getNeighbor(map, mx, my, i);
            if (n == null) {
                continue;
            }

            if (isSub) {
                isSuburb = true;
            }

            if (n.height <= 0)
            {
                toWater = true;
                break;
            }
        }

        if (isSuburb && map[mx, my].type != FieldType.City) {
            return false;
        }

        if (toWater) {
            map[mx, my].type = FieldType.Town;
            map[mx, my].height = GameSetup.ELEVATION_PORT;

			for(int i = 0; i < 6; i++) {
				MapField n = getNeighbor(map, mx, my, i);
				if (n == null) continue;
				if (n.height > 0) {
					n.height = GameSetup.ELEVATION_PORT;
				}
			}

			return true;
        }

        return false;
    }

    /// <summary>
    /// Off-map neighbours are skipped, so edge tiles are judged on fewer neighbours.
    /// </summary>
    static private bool goodForField(MapField[,] map, int mx, int my) {
		if (map[mx, my].height < 0.1f || map[mx, my].height > 0.75f) return false;

        for (int i = 0; i < 6; i++) {
            MapField n = getNeighbor(map, mx, my, i);
            if (n == null) {
                continue;
            }

            if (n.height < 0.1f || n.height > 0.75f)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Same test as goodForField, with the upper bound raised to ELEVATION_MOUNTAIN.
    /// </summary>
    static private bool goodForForest(MapField[,] map, int mx, int my) {
		if (map[mx, my].height < 0.1f || map[mx, my].height > GameSetup.ELEVATION_MOUNTAIN) return false;

        for (int i = 0; i < 6; i++) {
            MapField n = getNeighbor(map, mx, my, i);
            if (n == null) {
                continue;
            }

            if (n.height < 0.1f || n.height > GameSetup.ELEVATION_MOUNTAIN)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Requires a two-tile margin from every edge and a height in [0.1, ELEVATION_MOUNTAIN - 0.2].
    /// It rejects the tile if any neighbour is a mountain, a settlement or airport, or marked
    /// suburb; the tile's own suburb flag is not checked.
    /// </summary>
    static private bool goodForBuildings(MapField[,] map, bool[,] suburb, int mx, int my) {
        if (mx < 2 || my < 2 || mx >= map.GetLength(0)-2 || my >= map.GetLength(1)-2)
        {
            return false;
        }
		if (map[mx, my].height < 0.1f || map[mx, my].height > GameSetup.ELEVATION_MOUNTAIN-0.2f) return false;

        for (int i = 0; i < 6; i++) {
			bool is_suburb;
            MapField n = getNeighbor(map, mx, my, i, suburb, out is_suburb); // considered special
            if (n == null) {
                continue;
            }

            if (n.height > GameSetup.ELEVATION_MOUNTAIN) {
                return false;
            }
            
            if (n.type == FieldType.Town || n.type == FieldType.City || n.type == FieldType.Factory ||
				n.type == FieldType.Airport || is_suburb)
            {
                return false;
            }
        }

        return true;
    }

    // little helper function to get a neighbouring tile
    static public MapField getNeighbor(MapField[,] map, int mx, int my, int idx) {
		bool is_suburb;
		return getNeighbor(map, mx, my, idx, null, out is_suburb);
    }

	/// <summary>
	/// Picks the direction table by row parity and adds the step. It does no bounds check, so the
	/// result may lie outside the grid.
	/// </summary>
	static void getNeighborCoords(int mx, int my, int idx, out int nx, out int ny) {
		if(my % 2 == 1) {
            nx = mx + m_neighbor_ref_odd[idx, 0];
            ny = my + m_neighbor_ref_odd[idx, 1];
        } else {
            nx = mx + m_neighbor_ref_even[idx, 0];
            ny = my + m_neighbor_ref_even[idx, 1];
        }
	}
		
    /// <summary>
    /// Off-grid neighbours return null with is_suburb false. is_suburb is also false when no suburb
    /// grid is passed.
    /// </summary>
    static MapField getNeighbor(MapField[,] map, int mx, int my, int idx, bool[,] suburb, out bool is_suburb) {
        is_suburb = false;

        int other_mx, other_my;
		getNeighborCoords(mx, my, idx, out other_mx, out other_my);
        if (other_mx < 0 || other_mx >= map.GetLength(0) || other_my < 0 || other_my >= map.GetLength(1)) {
            return null;
        }

		if (suburb != null) {
			is_suburb = suburb[other_mx, other_my];
		}

        return map[other_mx, other_my];
    }

    /// <summary>
    /// Marks the six neighbours but not the tile itself, skipping any outside the grid. For (0,0),
    /// an even row, only (1,0) and (0,1) are marked.
    /// </summary>
    static void setNBSuburb(bool[,] suburb, int mx, int my, bool val) {
        int NBMX, NBMY;
        for (int i = 0; i < 6; i++) {
            if (my % 2 == 1) {
                NBMX = mx + m_neighbor_ref_odd[i, 0];
                NBMY = my + m_neighbor_ref_odd[i, 1];
            } else {
                NBMX = mx + m_neighbor_ref_even[i, 0];
                NBMY = my + m_neighbor_ref_even[i, 1];
            }

            if (NBMX < 0 || NBMX >= suburb.GetLength(0) || NBMY < 0 || NBMY >= suburb.GetLength(1)) {
                continue;
            }

			suburb[NBMX, NBMY] = val;
        }
    }
}
