/*
 * Rule tests that each start a real offline skirmish through TestWorld.Play, which resets the
 * engine and game statics, so every fact begins from a fresh war. Each test then edits fields,
 * armies, seats or private counters and calls game code directly or by SendMessage, and checks the
 * result. The helpers pick a computer general, find free land, add armies and measure distances.
 * Siege builds a quiet capital defence that the AI tests finish with EndTurn, so those tests read
 * the general's orders after one whole turn.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Rules of play that the single-player and multiplayer jobs rest on, and the TV and tutorial.
/// </summary>
public class RuleTests
{
    /// <summary>
    /// Returns the lowest seat that TableControl marks as a computer and that holds at least one
    /// army; a war without one fails the test here.
    /// </summary>
    static int Ai(GameLogic logic)
    {
        for (int i = 0; i < GameSetup.MAX_PARTIES_COUNT; i++)
            if (TableControl.isAI(i) && logic.GetPartyArmies(i).size > 0) return i;
        throw new InvalidOperationException("no computer general");
    }

    /// <summary>An empty land field of the party, not its capital.</summary>
    static MapField Land(int party)
    {
        // TestWorld.Field scans columns from x = 1 and rows from y = 1, so this is the first match
        // in that order; it returns null when no field matches.
        return TestWorld.Field(f => f.ownedByParty == party && f.army == null && !f.isSea() && !f.isMountains() && !f.hasFlag);
    }

    /// <summary>
    /// Returns whatever army stands on the field after AddArmy, so callers get that army back
    /// rather than a separate result.
    /// </summary>
    static Army Add(MapField field, int men, int tanks)
    {
        GameManager.AddArmy(field, men, tanks, 1f);
        return field.army;
    }

    /// <summary>Notes that the map is built: MapControl broadcasts OnMapUpdated.</summary>
    class MapProbe : MonoBehaviour
    {
        /// <summary>
        /// Static, so a test sets it to false before it starts waiting on it.
        /// </summary>
        public static bool built;
        /// <summary>
        /// The method name must match the broadcast message, because Unity finds receivers by name.
        /// </summary>
        void OnMapUpdated(bool changed) { built = true; }
    }

    /// <summary>
    /// Returns the larger of the two grid differences; for (3,4) and (7,6) that is max(4,2) = 4.
    /// </summary>
    static int Range(MapField a, MapField b)
    {
        return Math.Max(Math.Abs(a.map_x - b.map_x), Math.Abs(a.map_y - b.map_y));
    }

    /// <summary>A war (see TestWorld.Play) where the computer general farthest from the player has its
    /// capital held by 1000 men with no other army within 8 fields, three small armies far away, the
    /// other generals out of the war, and the general past its opening orders, so its next order
    /// starts with the defence.</summary>
    static MapField Siege(out int ai)
    {
        GameLogic logic = TestWorld.Play();
        int me = GameManager.GetPlayerSeat();
        MapField home = logic.getPartyFlag(me);
        ai = -1;
        // Keeps the computer seat whose capital is farthest from the player's; because the
        // comparison is strict, a tie keeps the lower seat.
        for (int i = 0; i < GameSetup.MAX_PARTIES_COUNT; i++)
            if (TableControl.isAI(i) && (ai < 0 || Range(home, logic.getPartyFlag(i)) > Range(home, logic.getPartyFlag(ai))))
                ai = i;
        MapField flag = logic.getPartyFlag(ai);
        Assert.True(Range(home, flag) > 12 + 8);   // no army near it may attack the player's capital
        for (int i = 0; i < GameSetup.MAX_PARTIES_COUNT; i++)
        {
            // Only the player and the chosen general stay in the war, but armies of every seat,
            // the player's included, are cleared within 8 fields.
            if (i != ai && i != me) logic.setDefeated(i);
            // Counting down keeps the indices still to visit valid if destroy takes the army out
            // of the list.
            for (int j = logic.GetPartyArmies(i).size - 1; j >= 0; j--)
                if (Range(logic.GetPartyArmies(i)[j].field, flag) <= 8) logic.GetPartyArmies(i)[j].destroy(-1);
        }
        // The garrison that later tests read back as flag.army.
        Add(flag, 1000, 0);
        for (int i = 0; i < 3; i++)
        {
            // Each pass finds a different field, because the previous pass's field now holds an
            // army and fails the f.army == null test.
            MapField far = TestWorld.Field(f => f.army == null && !f.isSea() && !f.isMountains() && !f.hasFlag
                && Range(f, flag) > 10 && Range(f, home) > 14);
            // The field is handed to the general before its army is placed, so the army stands on
            // its own land.
            far.ownedByParty = ai;
            Add(far, 10, 0);
        }
        MemoryStream moves = new MemoryStream();
        BinaryWriter w = new BinaryWriter(moves);
        for (int i = 0; i < GameSetup.MAX_PARTIES_COUNT; i++) w.Write(GameSetup.MAX_ORDERS_PER_TURN * 4);
        // The stream is rewound so the reader starts at the first of the per-seat integers written
        // above.
        moves.Position = 0;
        Ziutek.instance.deserializeAIData(new BinaryReader(moves));
        return flag;
    }

    /// <summary>An army of the party on the capital's neighbour k (k and k+1 are neighbours too).</summary>
    static Army Beside(MapField flag, int k, int party, int men)
    {
        // The index wraps at 6, so Beside(flag, 5, …) and Beside(flag, 6, …) use neighbours 5 and
        // 0.
        MapField field = flag.neighbors[k % 6];
        Assert.True(!field.isSea() && !field.isMountains() && !field.dummy);
        // The field changes owner before the army is added, so the army stands on its party's
        // land.
        field.ownedByParty = party;
        return Add(field, men, 0);
    }

    /// <summary>A seat's count of what it has left, as GameManager keeps them.</summary>
    static int[] Left(string counts)
    {
        // Returns the private array itself, so a write through it changes GameManager's counts. A
        // misspelt name makes GetField return null and the call throw.
        return (int[])typeof(GameManager).GetField(counts, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
    }

    static void EndTurn()
    {
        // SendMessage reaches doEndTurn by name, although it is not public.
        GameManager.instance.SendMessage("doEndTurn");
    }

    [Fact]
    public void AiGeneralSpendsItsSpeeches()
    {
        GameLogic logic = TestWorld.Play();
        int ai = Ai(logic);
        int left = GameManager.getSpeechesLeft(ai);
        Assert.True(left > 0);
        // One speech is taken, so the count drops by exactly one.
        GameManager.takeAISpeech(ai);
        Assert.Equal(left - 1, GameManager.getSpeechesLeft(ai));
    }

    [Fact]
    public void DefeatIsRecordedInMultiplayer()
    {
        // Offline alone does not start a single-player game, so this checks the multiplayer path.
        TestWorld.Offline();
        Assert.False(GameManager.instance.isSingleplayer());
        GameManager.getGameLogic().setDefeated(3);
        Assert.True(GameManager.getGameLogic().isDefeated(3));
    }

    [Fact]
    public void MovedCapitalCostsMoraleAtTurnEnd()
    {
        GameLogic logic = TestWorld.Play();
        // Ends as the highest undefeated seat with armies; if there is none it stays -1 and the
        // indexing below fails.
        int last = -1;
        for (int i = 0; i < GameSetup.MAX_PARTIES_COUNT; i++)
            if (!logic.isDefeated(i) && logic.GetPartyArmies(i).size > 0) last = i;
        Army army = logic.GetPartyArmies(last)[0];
        army.morale = 1f;
        logic.SetFlagMoved(last);
        for (int i = 0; i < GameSetup.MAX_PARTIES_COUNT; i++)   // as doEndTurn does
            if (!logic.isDefeated(i)) logic.EndTurn(i);
        // The third argument compares to 3 decimal places: one turn with a moved capital takes
        // morale from 1 to 0.95.
        Assert.Equal(0.95f, army.morale, 3);
    }

    [Fact]
    public void WinnerKeepsOnlyTheKindsOfUnitsItHad()
    {
        GameLogic logic = TestWorld.Play();
        Army tanks = Add(Land(GameManager.GetPlayerSeat()), 0, 50);
        MapField target = Land(Ai(logic));
        Add(target, 10, 0);
        // 50 tanks land on 10 men. The winner keeps its own object, still with no men, and its
        // tank power drops from 50 to 40.
        logic.LandArmy(tanks, target);
        Assert.Same(tanks, target.army);
        Assert.Equal(0f, tanks.manpower);
        Assert.Equal(40f, tanks.tankpower, 3);
    }

    [Fact]
    public void ComputerGeneralRepairsItsFactory()
    {
        GameLogic logic = TestWorld.Play();
        int ai = Ai(logic);
        MapField factory = Land(ai);
        factory.type = FieldType.Factory;
        factory.condition = 0.5f;
        // Repair raises condition from 0.5 to 1 and uses one of the seat's FIXES_AMOUNT fixes.
        GameManager.instance.FixFactory(factory, ai);
        Assert.Equal(1f, factory.condition);
        Assert.Equal(GameSetup.FIXES_AMOUNT - 1, GameManager.getFixesLeft(ai));
    }

    [Fact]
    public void SeaKeepsItsOwnerWhileAShipStays()
    {
        GameLogic logic = TestWorld.Play();
        int me = GameManager.GetPlayerSeat();
        MapField coast = TestWorld.Field(f => f.army == null && !f.isSea() && !f.isMountains() && !f.hasFlag
            && Array.Exists(f.neighbors, n => n.isSea() && !n.dummy));
        // The first sea neighbour that is not dummy; the coast search above guarantees one exists.
        MapField sea = Array.Find(coast.neighbors, n => n.isSea() && !n.dummy);
        coast.ownedByParty = me;
        sea.ownedByParty = me;
        Army leaving = Add(sea, 10, 0);
        Army staying = Add(coast, 10, 0);
        // Moves staying onto the sea only on the army's side: sea.army still points at leaving
        // until LandArmy runs.
        coast.army = null;
        staying.field = sea;
        logic.LandArmy(leaving, coast);
        Assert.Same(staying, sea.army);
        Assert.Equal(me, sea.ownedByParty);
    }

    [Fact]
    public void UnseatedPartyLosesAllItsArmies()
    {
        GameLogic logic = TestWorld.Play();
        int ai = Ai(logic);
        for (int i = 0; i < 3; i++) Add(Land(ai), 10, 0);
        int[] seats = new int[GameSetup.MAX_PARTIES_COUNT];
        for (int i = 0; i < seats.Length; i++) seats[i] = TableControl.getSeatedClient(i);
        // Copies the current seating and empties only the general's seat, so startGame finds it
        // unseated.
        seats[ai] = -1;
        TableControl.instance.SendMessage("setSeats", seats);
        logic.startGame();
        Assert.Equal(0, logic.GetPartyArmies(ai).size);
    }

    [Fact]
    public void EditorObjectToolCyclesToAirportAndRemoveToolClearsIt()
    {
        TestWorld.Editor();
        MapProbe.built = false;
        // A new object carries the probe, so it can receive the map's broadcast.
        new GameObject("probe").AddComponent<MapProbe>();
        TestWorld.Until(() => MapProbe.built, "the map");
        EditorManager.instance.SendMessage("EditObject");
        MapField field = TestWorld.Field(f => !f.isSea() && !f.isMountains() && f.type < FieldType.Airport && f.map_x > 2 && f.map_y > 2
            && Array.TrueForAll(f.neighbors, n => !n.isSea()));   // inland: a port town stays a town
        Input.SetMousePosition(new Vector3(0f, 100000f, 0f));   // off the map, which would point at its own fields
        // Five clicks: four to cycle the object and one with the remove tool.
        FieldType[] seen = new FieldType[5];
        for (int i = 0; i < 5; i++)
        {
            // The fifth click removes the airport: the field becomes land.
            if (i == 4) EditorManager.instance.SendMessage("EditRemove");
            EditorManager.setHoveredField(field);
            // Press and release each get their own frame, so the editor sees the button go down
            // and come up in separate updates.
            Input.SetMouseButton(0, true);
            TestWorld.Frames(1);
            Input.SetMouseButton(0, false);
            TestWorld.Frames(1);
            seen[i] = field.type;
        }
        Assert.Equal(new[] { FieldType.Town, FieldType.City, FieldType.Factory, FieldType.Airport }, seen.Take(4).ToArray());
        Assert.True(seen[4] < FieldType.Airport);
    }

    [Fact]
    public void TvPlaysNewsInArrivalOrder()
    {
        TestWorld.Play();
        WindowTV tv = WindowTV.instance;
        tv.showNews("first story", 0, null, null, null, null, false, false, 0, 1);
        tv.showNews("second story", 2, null, null, null, null, false, false, 0, 0);
        TestWorld.Frames(2);
        // Two frames after the news arrives, the first story is showing.
        Assert.Equal("img_tv_host_sad", tv.host.spriteName);
        Assert.True(tv.tv_screen.activeSelf);
        // "first story" has 11 characters: 11 × 0.25 + 0.6 = 3.35 s, which Seconds turns into
        // ceil(3.35 × 30) = 101 frames.
        TestWorld.Seconds("first story".Length * 0.25f + 0.6f);
        Assert.Equal("img_tv_host_happy", tv.host.spriteName);
    }

    [Fact]
    public void TutorialFollowsArmySelectionAndMove()
    {
        // Play(true) returns once the tutorial appears, which may be before the war has started.
        GameLogic logic = TestWorld.Play(true);
        Tutorial tutorial = Tutorial.instance;
        tutorial.SendMessage("nextPage");
        tutorial.SendMessage("nextPageShowCapital");
        TestWorld.Frames(2);
        Assert.True(tutorial.pages[2].activeSelf);
        Army army = logic.GetPartyArmies(GameManager.GetPlayerSeat())[0];
        GameManager.setSelectedField(army.field);
        TestWorld.Frames(1);
        Assert.True(tutorial.pages[3].activeSelf);
        // Find returns null when no neighbour is plain land.
        MapField dest = Array.Find(army.field.neighbors, n => !n.isSea() && !n.isMountains() && !n.dummy);
        GameManager.setHoveredField(dest);
        TestWorld.Frames(1);
        // Hovering first and then selecting the neighbour makes it the chosen destination before
        // moveAll.
        GameManager.setSelectedField(dest);
        TestWorld.Frames(1);
        GameManager.instance.moveAll(false);
        Assert.True(tutorial.pages[4].activeSelf);
    }

    [Fact]
    public void AiAnswersALoneEnemyAtItsCapital()
    {
        MapField flag = Siege(out int ai);
        Army enemy = Beside(flag, 0, GameManager.GetPlayerSeat(), 800);
        // Neighbours 0 and 1 touch, so the guard stands beside the enemy it should attack.
        Army guard = Beside(flag, 1, ai, 2000);
        EndTurn();
        Assert.Same(enemy.field, guard.getFinalDest());
    }

    [Fact]
    public void AiSendsItsSecondGuardAtTheSecondEnemy()
    {
        MapField flag = Siege(out int ai);
        int me = GameManager.GetPlayerSeat();
        Army strong = Beside(flag, 0, me, 800);
        Army weak = Beside(flag, 2, me, 500);
        // The 3000 guard on neighbour 1 touches both enemies, on 0 and 2. The 2000 guard on
        // neighbour 3 touches only the weak one, on 2.
        Army first = Beside(flag, 1, ai, 3000);
        Army second = Beside(flag, 3, ai, 2000);
        EndTurn();
        Assert.Same(strong.field, first.getFinalDest());
        Assert.Same(weak.field, second.getFinalDest());
    }

    [Fact]
    public void AiKeepsItsCapitalBesideAStrongerEnemy()
    {
        MapField flag = Siege(out int ai);
        Beside(flag, 0, GameManager.GetPlayerSeat(), 1500);
        // Neighbour 3 lies three steps around the ring from the enemy on neighbour 0, the farthest
        // of the six.
        MapField city = flag.neighbors[3];
        city.type = FieldType.City;
        city.ownedByParty = ai;
        city.friendlyParty = ai;
        Army capital = flag.army;
        EndTurn();
        Assert.False(capital.isMoving());
    }

    [Fact]
    public void AiMovesItsCapitalAwayFromAStrongerEnemy()
    {
        MapField flag = Siege(out int ai);
        // The threat stands 5 fields east of the capital and the city 3 fields west, on the same
        // row.
        MapField threat = MapControl.instance.getField(flag.map_x + 5, flag.map_y);
        MapField city = MapControl.instance.getField(flag.map_x - 3, flag.map_y);
        for (int x = flag.map_x - 3; x <= flag.map_x + 5; x++)   // open land along the row
        {
            MapField f = MapControl.instance.getField(x, flag.map_y);
            if (f == flag) continue;
            f.type = FieldType.Grass;
            f.height = 0.5f;
            f.ownedByParty = ai;
        }
        city.type = FieldType.City;
        city.friendlyParty = ai;
        threat.ownedByParty = GameManager.GetPlayerSeat();
        Add(threat, 1500, 0);
        Army capital = flag.army;
        EndTurn();
        Assert.True(capital.isMoving());
        // The capital's destination must end more than 6 fields from the threat.
        Assert.True(Range(capital.getFinalDest(), threat) > 6);
    }

    [Fact]
    public void AiWithoutTowersPassesOverTheLandBeyondTheMapEdge()
    {
        GameLogic logic = TestWorld.Play();
        int ai = Ai(logic);
        // Land on the map's edge, as the editor paints it: the links beyond the edge copy its
        // height, and every second turn a party spreads onto them as onto any free land beside its
        // own. Roads keep the towers off the fields on the map.
        MapField edge = MapControl.instance.getField(MapControl.instance.width / 2, 0);
        MapField next = Array.Find(edge.neighbors, n => !n.dummy);
        // The loop takes the six links and the edge field itself; only non-dummy fields get a
        // road.
        foreach (MapField f in edge.neighbors.Concat(new[] { edge }))
        {
            if (f.dummy || f == edge || f == next)
            {
                f.type = FieldType.Grass;
                f.height = 0.5f;
                f.ownedByParty = ai;
            }
            f.road = !f.dummy;
        }
        Army army = Add(edge, 100, 0);
        army.waitForReinforcement = 0;
        Add(next, 10, 0);
        // No towers are left, and the order count is full, so moveArmy is not held back for lack
        // of orders.
        Left("m__towers_left")[ai] = 0;
        Left("m_orders_left")[ai] = GameSetup.MAX_ORDERS_PER_TURN;
        // moveArmy is private, so it is called by reflection with the argument types it declares.
        typeof(Ziutek).GetMethod("moveArmy", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(Ziutek.instance, new object[] { army, next, ai, 1f, false });
        Assert.False(edge.tower);
    }

    [Fact]
    public void AiSendsOutAStrongCapitalArmyInPeace()
    {
        // The garrison is raised to 5000, and no enemy stands within Siege's cleared 8 fields.
        Army capital = Siege(out _).army;
        capital.manpower = 5000;
        EndTurn();
        Assert.True(capital.isMoving());
    }
}
