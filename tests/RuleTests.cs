using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Rules of play that the single-player and multiplayer jobs rest on, and the TV and tutorial.
/// </summary>
public class RuleTests
{
    /// <summary>The game scene, reached offline as the login's "play offline" does.</summary>
    static void Offline()
    {
        TestWorld.Fresh();
        TestWorld.Load("login");
        ((Login)UnityEngine.Object.FindObjectOfType(typeof(Login))).SendMessage("StartOffline");
        TestWorld.Frames(3);
    }

    /// <summary>A single-player war on a small generated map: the player on the first nation with a
    /// capital, computer generals on the others; the first turn is planned and waits (autopause).</summary>
    static GameLogic Play(bool tutorial = false)
    {
        Offline();
        TestWorld.Click("btn_single_tab");
        Lobby lobby = (Lobby)TestWorld.Find("lobby_single").GetComponent(typeof(Lobby));
        lobby.tutorial.isChecked = !tutorial;
        lobby.startSkirmish(1234, null, false);
        GameLogic logic = GameManager.getGameLogic();
        int seat = -1;
        for (int i = 0; i < 600 && seat < 0; i++)
        {
            TestWorld.Frames(1);
            for (int p = GameSetup.MAX_PARTIES_COUNT - 1; p >= 0; p--)
                if (logic.getPartyFlag(p) != null) seat = p;
        }
        TableControl.instance.takeSeat(seat);
        TableControl.instance.SendMessage("switchReady");
        for (int i = 0; i < 300 && !GameManager.isGameStarted() && Tutorial.instance == null; i++)
            TestWorld.Frames(1);
        return logic;
    }

    static int Ai(GameLogic logic)
    {
        for (int i = 0; i < GameSetup.MAX_PARTIES_COUNT; i++)
            if (TableControl.isAI(i) && logic.GetPartyArmies(i).size > 0) return i;
        throw new InvalidOperationException("no computer general");
    }

    static MapField Find(Predicate<MapField> match)
    {
        for (int x = 0; x < MapControl.instance.width; x++)
            for (int y = 0; y < MapControl.instance.height; y++)
            {
                MapField f = MapControl.instance.getField(x, y);
                if (f != null && match(f)) return f;
            }
        return null;
    }

    /// <summary>An empty land field of the party, away from its capital.</summary>
    static MapField Land(int party)
    {
        return Find(f => f.ownedByParty == party && f.army == null && !f.isSea() && !f.isMountains() && !f.hasFlag);
    }

    static Army Add(MapField field, int men, int tanks)
    {
        GameManager.AddArmy(field, men, tanks, 1f);
        return field.army;
    }

    /// <summary>Notes that the map is built: MapControl broadcasts OnMapUpdated.</summary>
    class MapProbe : MonoBehaviour
    {
        public static bool built;
        void OnMapUpdated(bool changed) { built = true; }
    }

    [Fact]
    public void AiGeneralSpendsItsSpeeches()
    {
        GameLogic logic = Play();
        int ai = Ai(logic);
        int left = GameManager.getSpeechesLeft(ai);
        Assert.True(left > 0);
        GameManager.takeAISpeech(ai);
        Assert.Equal(left - 1, GameManager.getSpeechesLeft(ai));
    }

    [Fact]
    public void DefeatIsRecordedInMultiplayer()
    {
        Offline();
        Assert.False(GameManager.instance.isSingleplayer());
        GameManager.getGameLogic().setDefeated(3);
        Assert.True(GameManager.getGameLogic().isDefeated(3));
    }

    [Fact]
    public void MovedCapitalCostsMoraleAtTurnEnd()
    {
        GameLogic logic = Play();
        int last = -1;
        for (int i = 0; i < GameSetup.MAX_PARTIES_COUNT; i++)
            if (!logic.isDefeated(i) && logic.GetPartyArmies(i).size > 0) last = i;
        Army army = logic.GetPartyArmies(last)[0];
        army.morale = 1f;
        logic.SetFlagMoved(last);
        for (int i = 0; i < GameSetup.MAX_PARTIES_COUNT; i++)   // as doEndTurn does
            if (!logic.isDefeated(i)) logic.EndTurn(i);
        Assert.Equal(0.95f, army.morale, 3);
    }

    [Fact]
    public void WinnerKeepsOnlyTheKindsOfUnitsItHad()
    {
        GameLogic logic = Play();
        Army tanks = Add(Land(GameManager.GetPlayerSeat()), 0, 50);
        MapField target = Land(Ai(logic));
        Add(target, 10, 0);
        logic.LandArmy(tanks, target);
        Assert.Same(tanks, target.army);
        Assert.Equal(0f, tanks.manpower);
        Assert.Equal(40f, tanks.tankpower, 3);
    }

    [Fact]
    public void ComputerGeneralRepairsItsFactory()
    {
        GameLogic logic = Play();
        int ai = Ai(logic);
        MapField factory = Land(ai);
        factory.type = FieldType.Factory;
        factory.condition = 0.5f;
        GameManager.instance.FixFactory(factory, ai);
        Assert.Equal(1f, factory.condition);
        Assert.Equal(GameSetup.FIXES_AMOUNT - 1, GameManager.getFixesLeft(ai));
    }

    [Fact]
    public void SeaKeepsItsOwnerWhileAShipStays()
    {
        GameLogic logic = Play();
        int me = GameManager.GetPlayerSeat();
        MapField coast = Find(f => f.army == null && !f.isSea() && !f.isMountains() && !f.hasFlag
            && Array.Exists(f.neighbors, n => n.isSea() && !n.dummy));
        MapField sea = Array.Find(coast.neighbors, n => n.isSea() && !n.dummy);
        coast.ownedByParty = me;
        sea.ownedByParty = me;
        Army leaving = Add(sea, 10, 0);
        Army staying = Add(coast, 10, 0);
        coast.army = null;
        staying.field = sea;
        logic.LandArmy(leaving, coast);
        Assert.Same(staying, sea.army);
        Assert.Equal(me, sea.ownedByParty);
    }

    [Fact]
    public void UnseatedPartyLosesAllItsArmies()
    {
        GameLogic logic = Play();
        int ai = Ai(logic);
        for (int i = 0; i < 3; i++) Add(Land(ai), 10, 0);
        int[] seats = new int[GameSetup.MAX_PARTIES_COUNT];
        for (int i = 0; i < seats.Length; i++) seats[i] = TableControl.getSeatedClient(i);
        seats[ai] = -1;
        TableControl.instance.SendMessage("setSeats", seats);
        logic.startGame();
        Assert.Equal(0, logic.GetPartyArmies(ai).size);
    }

    [Fact]
    public void EditorObjectToolCyclesToAirport()
    {
        TestWorld.Fresh();
        TestWorld.Load("editor");
        MapProbe.built = false;
        new GameObject("probe").AddComponent<MapProbe>();
        for (int i = 0; i < 900 && !MapProbe.built; i++)
            TestWorld.Frames(1);
        EditorManager.instance.SendMessage("EditObject");
        MapField field = Find(f => !f.isSea() && !f.isMountains() && f.type < FieldType.Airport && f.map_x > 2 && f.map_y > 2
            && Array.TrueForAll(f.neighbors, n => !n.isSea()));   // inland: a port town stays a town
        FieldType[] seen = new FieldType[4];
        for (int i = 0; i < 4; i++)
        {
            EditorManager.setHoveredField(field);
            Input.SetMouseButton(0, true);
            TestWorld.Frames(1);
            Input.SetMouseButton(0, false);
            TestWorld.Frames(1);
            seen[i] = field.type;
        }
        Assert.Equal(new[] { FieldType.Town, FieldType.City, FieldType.Factory, FieldType.Airport }, seen);
    }

    [Fact]
    public void TvPlaysNewsInArrivalOrder()
    {
        Play();
        WindowTV tv = WindowTV.instance;
        tv.showNews("first story", 0, null, null, null, null, false, false, 0, 1);
        tv.showNews("second story", 2, null, null, null, null, false, false, 0, 0);
        TestWorld.Frames(2);
        Assert.Equal("img_tv_host_sad", tv.host.spriteName);
        Assert.True(tv.tv_screen.activeSelf);
        TestWorld.Seconds("first story".Length * 0.25f + 0.6f);
        Assert.Equal("img_tv_host_happy", tv.host.spriteName);
    }

    [Fact]
    public void TutorialFollowsArmySelectionAndMove()
    {
        GameLogic logic = Play(true);
        Tutorial tutorial = Tutorial.instance;
        tutorial.SendMessage("nextPage");
        tutorial.SendMessage("nextPageShowCapital");
        TestWorld.Frames(2);
        Assert.True(tutorial.pages[2].activeSelf);
        Army army = logic.GetPartyArmies(GameManager.GetPlayerSeat())[0];
        GameManager.setSelectedField(army.field);
        TestWorld.Frames(1);
        Assert.True(tutorial.pages[3].activeSelf);
        MapField dest = Array.Find(army.field.neighbors, n => !n.isSea() && !n.isMountains() && !n.dummy);
        GameManager.setHoveredField(dest);
        TestWorld.Frames(1);
        GameManager.setSelectedField(dest);
        TestWorld.Frames(1);
        GameManager.instance.moveAll(false);
        Assert.False(tutorial.pages[3].activeSelf);
    }
}
