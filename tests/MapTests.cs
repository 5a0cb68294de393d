using System;
using System.IO;
using System.Text;
using UnityEngine;
using Xunit;

/// <summary>
/// The map jobs (a map generated from an id and built into chunks, paths and army moves, saved maps)
/// and the path-finding rules they rest on.
/// </summary>
public class MapTests
{
    /// <summary>The game scene with a generated map built by MapControl, as the lobby has it built.</summary>
    static MapControl Build(int id, string data = null)
    {
        TestWorld.Offline();
        if (data != null) GameManager.instance.setSingleplayer();   // as the single player lobby starts a map of its data
        MapControl.instance.initialize(DisplayManager.Screens.Null, id, data);
        TestWorld.Until(() => GameManager.getGameLogic().map != null, "the map");   // set on OnMapUpdated
        return MapControl.instance;
    }

    /// <summary>A map of plain land of any size, written as MapControl.Serialize writes a map.</summary>
    static string Plain(int width, int height)
    {
        MemoryStream data = new MemoryStream();
        BinaryWriter w = new BinaryWriter(data);
        w.Write("hexmap");
        w.Write(2);
        w.Write("Plain");
        w.Write("me");
        w.Write(width);
        w.Write(height);
        for (int i = 0; i < width * height; i++)
        {
            w.Write(0.5f);   // height
            w.Write((byte)0);   // grass
            w.Write(-1);   // no owner
            w.Write(false);   // no army
        }
        w.Write(false);   // no game state
        return Convert.ToBase64String(Compression.Compress(data.ToArray()));
    }

    static string Terrain(MapControl map)
    {
        StringBuilder s = new StringBuilder();
        for (int x = 0; x < map.width; x++)
            for (int y = 0; y < map.height; y++)
                s.Append(map.getField(x, y).height.ToString("F3")).Append((int)map.getField(x, y).type).Append(' ');
        return s.ToString();
    }

    [Fact]
    public void MapFromIdIsGeneratedAndBuiltIntoChunks()
    {
        MapControl map = Build(100042);   // new generator, size digit 0
        Assert.Equal(40, map.width);
        string terrain = Terrain(map);

        // The chunk meshes carry the terrain: the collider gives heights and picks fields.
        MapField land = TestWorld.Field(f => !f.isSea() && f.height < 1f && f.type == FieldType.Grass && Array.TrueForAll(f.neighbors, n => n.type == FieldType.Grass && !n.isSea()));
        MapObject chunk = map.getChunkByField(land.map_x, land.map_y);
        RaycastHit hit;
        Assert.True(chunk.collider.Raycast(new Ray(new Vector3(land.x, 10, land.y), Vector3.down), out hit, 20f));
        Assert.Equal(land.height, hit.point.y, 3);
        Assert.Same(land, map.getFieldByTriangleIdx(chunk.getChunkX(), chunk.getChunkY(), hit.triangleIndex));

        Assert.Equal(terrain, Terrain(Build(100042)));
        Assert.NotEqual(terrain, Terrain(Build(42)));   // the old generator

        // Sizes that are no multiple of the chunk size, or of the generators' 10-field blocks,
        // are built and generated to their last field.
        map = Build(-1, Plain(45, 35));
        Assert.Equal(45, map.width);
        Assert.NotNull(map.getChunkByField(44, 34));
        for (int seed = 0; seed < 10; seed++)
        {
            UnityEngine.Random.seed = seed;
            Assert.Equal(45, MapGenerator.generate(45, 35).GetLength(0));
            Assert.Equal(45, MapGenerator.generateOld(45, 35).GetLength(0));
        }
    }

    [Fact]
    public void RedrawnTilesAndRoadsKeepToTheirOwnVertices()
    {
        MapControl map = Build(42);
        // A plain tile redrawn after its neighbour changed: no vertex of the chunk moves.
        MapField tile = TestWorld.Field(f => f.map_vcn == 7 && !f.isSea() && f.type == FieldType.Grass
            && Array.TrueForAll(f.neighbors, n => n.type == FieldType.Grass && !n.dummy && map.getChunkByField(n.map_x, n.map_y) == map.getChunkByField(f.map_x, f.map_y)));
        MeshFilter mesh = map.getChunkByField(tile.map_x, tile.map_y).mesh_filter;
        Vector3[] before = mesh.mesh.vertices;
        tile.neighbors[0].type = FieldType.Sand;
        map.updateField(tile.neighbors[0]);
        map.endMod(true);
        Assert.Equal(before, mesh.mesh.vertices);

        // A road redrawn counts each of its segments once.
        MapField road = TestWorld.Field(f => f.road && f.roads_vcn > 0);
        int vertices = road.roads_vcn;
        map.doUpdateRoads(road);
        TestWorld.Frames(2);
        Assert.Equal(vertices, road.roads_vcn);
    }

    [Fact]
    public void ArmyMovesAlongTheFoundPath()
    {
        GameLogic logic = TestWorld.Play();
        Army army = logic.GetPartyArmies(GameManager.GetPlayerSeat())[0];
        MapField start = army.field;
        MapField dest = null;
        foreach (MapField n in start.neighbors)
            foreach (MapField m in n.neighbors)
                if (dest == null && (m.ownedByParty < 0 || m.ownedByParty == army.getParty()) && m.army == null && !m.isSea() && !m.isMountains() && !m.dummy && m != start && Array.IndexOf(start.neighbors, m) < 0)
                    dest = m;
        MapField[] path = GameManager.instance.getPlayerPath(start, dest);
        Assert.Same(start, path[0]);
        Assert.Same(dest, path[path.Length - 1]);

        GameManager.instance.setPath(army, dest, (int)army.manpower, (int)army.tankpower, false);
        GameManager.instance.SendMessage("resumeGame");
        TestWorld.Seconds(PathFinder.getPathTime(path) * GameSetup.TICK_INTERVAL / GameSetup.TIME_SCALE + 2f);
        Assert.Same(dest, army.field);
    }

    [Fact]
    public void MapWithArmiesIsSavedValidatedAndLoaded()
    {
        MapControl map = Build(42);
        MapField field = TestWorld.Field(f => f.ownedByParty >= 0 && f.army == null && !f.isSea());
        GameManager.AddArmy(field, 30, 7, 1f);
        // An army left on land that no nation owns any more is dropped when the map is loaded.
        MapField lost = TestWorld.Field(f => f.ownedByParty >= 0 && f.army == null && !f.isSea());
        GameManager.AddArmy(lost, 10, 0, 1f);
        lost.ownedByParty = -1;
        map.SaveToSlot(2, "Islands", "me");

        string title, author;
        Assert.True(MapControl.Validate(2, out title, out author, false));
        Assert.Equal("Islands", title);
        MapField[,] loaded = map.Deserialize(2);
        Army army = loaded[field.map_x, field.map_y].army;
        Assert.Equal(7f, army.tankpower);
        Assert.Equal(field.height, loaded[field.map_x, field.map_y].height);
        TestWorld.Frames(1);
        Assert.True(loaded[lost.map_x, lost.map_y].army == null);
        Assert.False(MapControl.Validate("bm90IGRlZmxhdGU=", out title, out author, false));
    }

    /// <summary>
    /// A hand-drawn map in the game scene, one string per row (odd rows sit half a field right):
    /// '.' grass, 's' sand, 'r' road, 'M' mountains, '~' sea, 'T' town, 'A' airport of party 0.
    /// </summary>
    static MapField[,] Grid(params string[] rows)
    {
        TestWorld.Offline();
        MapField[,] grid = new MapField[rows[0].Length, rows.Length];
        for (int y = 0; y < rows.Length; y++)
            for (int x = 0; x < rows[y].Length; x++)
            {
                char c = rows[y][x];
                MapField f = grid[x, y] = new MapField();
                f.height = c == 'M' ? 1.5f : c == '~' ? -0.5f : 0.5f;
                f.type = c == 's' ? FieldType.Sand : c == 'T' ? FieldType.Town : c == 'A' ? FieldType.Airport : FieldType.Grass;
                f.road = c == 'r';
                if (c == 'A') f.ownedByParty = 0;
            }
        MapData map = new MapData();
        map.setMapData(grid);
        map.initializeMapQuickly();
        GameManager.getGameLogic().initialize(map);
        GameManager.getGameLogic().UpdatePartiesFields();
        return grid;
    }

    static string Route(MapField[] path)
    {
        if (path == null) return "none";
        StringBuilder s = new StringBuilder();
        foreach (MapField f in path) s.Append(f.map_x).Append(',').Append(f.map_y).Append(' ');
        return s.ToString().Trim();
    }

    static string Find(MapField[,] g, int x0, int y0, int x1, int y1, bool shortest = false, int party = 0)
    {
        return Route(PathFinder.findPath(g[x0, y0], g[x1, y1], null, party, false, false, false, shortest));
    }

    [Fact]
    public void MountainsAreImpassable()
    {
        MapField[,] g = Grid(
            "..M..",
            "..M..",
            "..M..");
        Assert.Equal("none", Find(g, 0, 1, 4, 1));
        Assert.False(PathFinder.canWalk(g[1, 1], g[2, 1], false, null, 0));
        g = Grid(
            "..M..",
            "..M..",
            ".....");
        MapField[] path = PathFinder.findPath(g[0, 1], g[4, 1], null, 0);
        Assert.Equal(6, path.Length);
        Assert.DoesNotContain(path, f => f.isMountains());
    }

    [Fact]
    public void SeaIsEnteredOnlyFromAPortOrOntoAShip()
    {
        Assert.Equal("none", Find(Grid(".~."), 0, 0, 2, 0));
        Assert.Equal("0,0 1,0 2,0", Find(Grid("T~."), 0, 0, 2, 0));
        MapField[,] g = Grid(".~~.");
        g[1, 0].ship = new GameObject("ship");
        Assert.Equal("0,0 1,0 2,0 3,0", Find(g, 0, 0, 3, 0));
    }

    [Fact]
    public void FastestPathTakesTheRoadShortestTheFewestSteps()
    {
        MapField[,] g = Grid(
            "rrrrrrrr",
            "r..s..r.");
        Assert.Equal("0,1 1,0 2,0 3,0 4,0 5,0 6,0 6,1", Find(g, 0, 1, 6, 1));
        Assert.Equal("0,1 1,1 2,1 3,1 4,1 5,1 6,1", Find(g, 0, 1, 6, 1, true));
        Assert.True(PathFinder.moveCost(g[1, 0], g[2, 0]) < PathFinder.moveCost(g[1, 1], g[2, 1]));
        Assert.True(PathFinder.moveCost(g[1, 1], g[2, 1]) < PathFinder.moveCost(g[2, 1], g[3, 1]));
    }

    [Fact]
    public void ArmiesFlyOnlyBetweenTheirPartysWorkingAirports()
    {
        MapField[,] g = Grid("A~~~~~~A");
        Assert.Equal("0,0 7,0", Find(g, 0, 0, 7, 0));
        Assert.Equal("none", Find(g, 0, 0, 7, 0, false, 1));
        g[7, 0].condition = 0f;
        GameManager.getGameLogic().UpdatePartiesFields();
        Assert.Equal("none", Find(g, 0, 0, 7, 0));
    }

    [Fact]
    public void LimitedPathIsThePartWithinOneTurn()
    {
        MapField[,] g = Grid("..........");
        MapField[] path = PathFinder.findPath(g[0, 0], g[9, 0], null, 0, false, false, false, false, true);
        Assert.True(PathFinder.getPathTime(path) <= GameSetup.MAX_PATH_LENGTH);
        Assert.True(PathFinder.getPathTime(path) + PathFinder.moveCost(path[path.Length - 1], g[path.Length, 0]) > GameSetup.MAX_PATH_LENGTH);
        Assert.StartsWith(Route(path), Find(g, 0, 0, 9, 0));
    }

    [Fact]
    public void EqualMapsGiveEqualPaths()
    {
        string[] open = { ".......", ".......", ".......", "......." };
        string first = Find(Grid(open), 0, 0, 6, 3);
        Assert.Equal(first, Find(Grid(open), 0, 0, 6, 3));
    }
}
