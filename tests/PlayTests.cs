/*
 * Offline single-player tests run a war through TestWorld and set up positions by editing the map
 * directly. They then drive the rules through HUD buttons or GameManager calls. War starts a game
 * and waits two frames. Open, Land, Add and Besieger pick or prepare fields and armies. Order and
 * Target copy the mouse's select and hover sequence, and AirWar moves the turn counter so that one
 * end of turn reaches the first air-attack turn. Most tests end the turn and poll with
 * TestWorld.Until until the outcome appears.
 */
using System;
using UnityEngine;
using Xunit;

/// <summary>
/// The offline single-player jobs played through the game scene's buttons: starting on a saved slot,
/// continuing the saved game, split and flag moves, the path switch, battles and captures, the air
/// attacks, towers, repairs, speeches, pacts and losing; and the rules of orders, call-up and map ids.
/// </summary>
public class PlayTests
{
    /// <summary>
    /// The seat is read again on every use; tests that compare across a reload copy it into a local
    /// first.
    /// </summary>
    static int Me { get { return GameManager.GetPlayerSeat(); } }

    /// <summary>A war (TestWorld.Play) in the planning pause of its first turn, the HUD shown.</summary>
    static GameLogic War()
    {
        GameLogic logic = TestWorld.Play();
        TestWorld.Frames(2);
        return logic;
    }

    static int Ai(GameLogic logic)
    {
        // Returns the lowest AI seat still in the war, and throws if none is left.
        for (int i = 0; i < GameSetup.MAX_PARTIES_COUNT; i++)
            if (TableControl.isAI(i) && !logic.isDefeated(i)) return i;
        throw new InvalidOperationException("no computer general");
    }

    static bool Open(MapField f)
    {
        // Field types are compared by enum order, so any type from Airport onward is excluded
        // along with sea, mountains, dummies, occupied fields and flag fields.
        return !f.isSea() && !f.isMountains() && !f.dummy && f.army == null && !f.hasFlag && f.type < FieldType.Airport;
    }

    /// <summary>An empty open land field of the party with an open neighbour.</summary>
    static MapField Land(int party)
    {
        // Requiring an open neighbour gives the tests a place to move or attack next to the
        // returned field.
        return TestWorld.Field(f => f.ownedByParty == party && Open(f) && Array.Exists(f.neighbors, Open));
    }

    static Army Add(MapField field, int men)
    {
        GameManager.AddArmy(field, men, 0, 1f);
        // The new army is read back from the field, so callers get the object AddArmy placed
        // there.
        return field.army;
    }

    /// <summary>An overwhelming army of the party on a land field beside the capital.</summary>
    static Army Besieger(MapField capital, int party)
    {
        // The first land neighbour of the capital is cleared of any army and handed to the party.
        // Then 100000 men are placed on it, enough to take the capital.
        MapField from = Array.Find(capital.neighbors, f => !f.isSea() && !f.isMountains() && !f.dummy);
        if (from.army != null) from.army.destroy(-1);
        from.ownedByParty = party;
        return Add(from, 100000);
    }

    /// <summary>Selects the army on from and points at to, as the mouse does, then clicks the buttons.</summary>
    static void Order(MapField from, MapField to, params string[] clicks)
    {
        // Select the source, hover the target, then select the target, with one frame between each
        // so the movement panel opens. Only then are the buttons clicked.
        GameManager.setSelectedField(from);
        TestWorld.Frames(1);
        GameManager.setHoveredField(to);
        TestWorld.Frames(1);
        GameManager.setSelectedField(to);
        TestWorld.Frames(1);
        foreach (string click in clicks) TestWorld.Click(click);
    }

    /// <summary>Points at the field with the chosen tool and clicks it.</summary>
    static void Target(MapField field)
    {
        // The tool chosen before this call acts on the field when it is selected after hovering.
        GameManager.setHoveredField(field);
        TestWorld.Frames(1);
        GameManager.setSelectedField(field);
        TestWorld.Frames(1);
    }

    /// <summary>A war (TestWorld.Play) in the planning pause of turn 4, when air attacks open, with
    /// an airport of the player's.</summary>
    static GameLogic AirWar()
    {
        GameLogic logic = War();
        // The party fields are refreshed so the new airport counts. Setting turnID one below the
        // start turn and ending the turn brings the war to the first air-attack turn.
        Land(Me).type = FieldType.Airport;
        logic.UpdatePartiesFields();
        GameManager.turnID = GameSetup.AIR_ATTACKS_START_TURN - 1;
        GameManager.instance.SendMessage("doEndTurn");
        TestWorld.Frames(1);
        return logic;
    }

    static bool Enabled(string button)
    {
        return TestWorld.Find(button).GetComponent<UIButton>().isEnabled;
    }

    [Fact]
    public void GameStartsOnASavedMapSlot()
    {
        TestWorld.Offline();
        TestWorld.Click("btn_single_tab");
        TestWorld.Click("chk_map_small");   // 40 fields; the lobby's own size is 50
        TestWorld.Click("chk_hide_tutorial");
        TestWorld.Click("btn_start_generated");
        TestWorld.Until(() => DisplayManager.getCurrentScreen() == DisplayManager.Screens.Seating, "the table");
        // Slot 2 is written while the generated map is on the table, so the single player tab has
        // a saved map to start.
        MapControl.instance.SaveToSlot(2, "Mine", "me");
        TestWorld.Click("btn_leave_table");
        TestWorld.Frames(3);

        TestWorld.Click("btn_single_tab");
        TestWorld.Frames(1);
        TestWorld.Click("btn_slot_next");
        // The loaded-start button is enabled once the saved slot is shown.
        Assert.True(Enabled("btn_start_loaded"));
        TestWorld.Click("btn_start_loaded");
        TestWorld.SitAndReady();
        TestWorld.Until(() => GameManager.isGameStarted(), "the war");
        Assert.Equal(40, MapControl.instance.width);
        // A map loaded from a slot reports "Custom" as its info, not a generated id.
        Assert.Equal("Custom", MapControl.instance.getCurrentMapInfo());
    }

    [Fact]
    public void AutoSavedGameContinues()
    {
        GameLogic logic = War();
        int me = Me;
        // The extra 777 men change the party's power, so the comparison after continuing means
        // something.
        Add(Land(me), 777);
        TestWorld.Click("btn_end_turn");
        TestWorld.Until(() => GameManager.turnID == 2, "the second turn");
        // Power is measured at turn 2, the state the auto-save must restore.
        int power = logic.GetPartyTotalPower(me);

        TestWorld.Click("btn_capitulate");   // "Exit" in single player: back to the lobby
        TestWorld.Frames(3);
        TestWorld.Click("btn_single_tab");
        TestWorld.Click("btn_continue");
        TestWorld.Until(() => GameManager.isGameStarted(), "the continued war");
        Assert.Equal(me, Me);
        Assert.Equal(2, GameManager.turnID);
        Assert.Equal(power, GameManager.getGameLogic().GetPartyTotalPower(me));
    }

    [Theory]
    [InlineData("btn_move_75", 75)]
    [InlineData("btn_move_half", 50)]
    [InlineData("btn_move_quarter", 25)]
    public void SplitMoveLeavesTheRestBehind(string button, int moved)
    {
        War();
        MapField from = Land(Me);
        MapField to = Array.Find(from.neighbors, Open);
        Army army = Add(from, 100);
        // The army is first put on 100 men. The chosen share moves, for example 75 for
        // btn_move_75, and the rest stays behind as a new army on the source field, here 25.
        Order(from, to, button);
        Assert.Same(to, army.getDestination());
        Assert.Equal((float)moved, army.manpower);
        Assert.NotSame(army, from.army);
        Assert.Equal(100f - moved, from.army.manpower);
    }

    [Fact]
    public void OwnMovingArmyStopsWhenClicked()
    {
        War();
        MapField from = Land(Me);
        MapField mid = Array.Find(from.neighbors, Open);
        // The destination neighbours mid but not from, so the path takes two steps and the army
        // still has a path after ordering.
        MapField to = Array.Find(mid.neighbors, f => Open(f) && f != from && Array.IndexOf(from.neighbors, f) < 0);
        Army army = Add(from, 100);
        Order(from, to, "btn_move_all");
        Assert.True(army.hasPath());
        // Selecting the field of one's own moving army clears its path.
        GameManager.setSelectedField(from);
        TestWorld.Frames(1);
        Assert.False(army.hasPath());
        TestWorld.Click("btn_end_turn");
        TestWorld.Until(() => GameManager.turnID == 2, "the second turn");
        // The army stopped, so after a turn it is either still at home or on the first step.
        Assert.True(army.field == from || army.field == mid);
    }

    [Fact]
    public void FlagMovesWithItsArmy()
    {
        GameLogic logic = War();
        MapField capital = logic.getPartyFlag(Me);
        MapField town = Array.Find(capital.neighbors, f => !f.isSea() && !f.isMountains() && !f.dummy && f.army == null);
        // The neighbour becomes an owned, friendly city, so the flag may move there.
        town.ownedByParty = Me;
        town.friendlyParty = Me;
        town.type = FieldType.City;
        Order(capital, town, "chk_move_flag", "btn_move_all");
        // Ordering with the flag box checked uses up one of the FLAG_MOVES.
        Assert.Equal(GameSetup.FLAG_MOVES - 1, GameManager.GetFlagMoves());
        TestWorld.Click("btn_end_turn");
        TestWorld.Until(() => logic.getPartyFlag(Me) == town, "the flag in the town");
        Assert.True(town.hasFlag && !capital.hasFlag);
    }

    static string Route(MapField[] path)
    {
        string s = "";
        // Each field becomes "x,y " so whole paths can be compared as strings.
        foreach (MapField f in path) s += f.map_x + "," + f.map_y + " ";
        return s;
    }

    static bool Adjacent(MapField a, MapField b)
    {
        return Array.IndexOf(a.neighbors, b) >= 0;
    }

    /// <summary>Open fields from, a, b, to: a walk of three steps where to is two steps from from.</summary>
    static MapField[] Detour(MapField from)
    {
        // Finds a three-step walk from, a, b, to, where to is not next to from or a. Some open
        // neighbour of from must also touch to, which gives a two-step shortcut. Returns null if
        // no such walk starts at from.
        foreach (MapField a in from.neighbors)
            foreach (MapField b in a.neighbors)
                foreach (MapField to in b.neighbors)
                    if (Open(from) && Open(a) && Open(b) && Open(to) && b != from && !Adjacent(from, b) && to != a && !Adjacent(a, to)
                        && to != from && !Adjacent(from, to) && Array.Exists(from.neighbors, m => Adjacent(m, to) && Open(m)))
                        return new[] { from, a, b, to };
        return null;
    }

    [Fact]
    public void PathSwitchTakesTheShortestPath()
    {
        War();
        // A road around, sand on the way between.
        MapField[] road = Detour(TestWorld.Field(f => f.ownedByParty == Me && Detour(f) != null));
        MapField from = road[0], dest = road[3];
        foreach (MapField f in road) f.road = true;
        foreach (MapField m in from.neighbors)
            if (Adjacent(m, dest) && !m.isSea() && !m.isMountains()) m.type = FieldType.Sand;
        Army army = Add(from, 10);
        MapField[] shortest = GameManager.instance.getPlayerPath(from, dest, true, Me);
        Assert.Equal(Route(road), Route(GameManager.instance.getPlayerPath(from, dest, false, Me)));
        Assert.Equal(3, shortest.Length);

        TestWorld.Click("btn_pathfinder");
        Assert.True(GameManager.instance.shortest_path);
        Order(from, dest, "btn_move_all");
        TestWorld.Click("btn_end_turn");
        string taken = Route(new[] { from });
        TestWorld.Until(() =>
        {
            // A field is appended only when the army stands somewhere new, so the recorded route
            // lists each step once.
            if (!taken.EndsWith(Route(new[] { army.field }))) taken += Route(new[] { army.field });
            return army.field == dest;
        }, "the army at its destination");
        Assert.Equal(Route(shortest), taken);
    }

    [Fact]
    public void StrongerArmyWinsAndTakesTheField()
    {
        GameLogic logic = War();
        MapField from = Land(Me);
        MapField enemy = Array.Find(from.neighbors, Open);
        enemy.ownedByParty = Ai(logic);
        Add(enemy, 10);
        Army army = Add(from, 500);
        Order(from, enemy, "btn_move_all");
        TestWorld.Click("btn_end_turn");
        TestWorld.Until(() => army.field == enemy, "the battle");
        Assert.Same(army, enemy.army);
        Assert.Equal(Me, enemy.ownedByParty);
        // 500 men beat 10 and keep 490, compared to three decimal places.
        Assert.Equal(490f, army.manpower, 3);
    }

    [Fact]
    public void TakenCapitalEndsItsParty()
    {
        GameLogic logic = War();
        int ai = Ai(logic);
        MapField capital = logic.getPartyFlag(ai);
        Order(Besieger(capital, Me).field, capital, "btn_move_all");
        TestWorld.Click("btn_end_turn");
        TestWorld.Until(() => logic.isDefeated(ai), "the fall of the capital");
        Assert.Equal(Me, capital.ownedByParty);
        // A taken capital also removes every army of the defeated party.
        Assert.Equal(0, logic.GetPartyArmies(ai).size);
    }

    [Fact]
    public void LosingTheCapitalShowsTheLostScreen()
    {
        GameLogic logic = War();
        int ai = Ai(logic);
        MapField capital = logic.getPartyFlag(Me);
        // LandArmy puts the besieger straight onto the player's capital, with no order or end of
        // turn.
        logic.LandArmy(Besieger(capital, ai), capital);
        TestWorld.Until(() => DisplayManager.getCurrentScreen() == DisplayManager.Screens.GameLost, "the lost screen");
        Assert.True(logic.isDefeated(Me));
        // The lost screen's conqueror flag is tinted in the AI party's colour.
        Assert.Equal(GameSetup.PARTY_COLORS[ai], TestWorld.Find("lost_flags_conqueror").GetComponent<UISprite>().color);
    }

    [Fact]
    public void NukeDestroysTheArmiesAndPoisonsTheLand()
    {
        GameLogic logic = AirWar();
        int ai = Ai(logic);
        Assert.True(Enabled("btn_nuke"));
        TestWorld.Click("btn_nuke");
        Assert.False(logic.getPartyFlag(ai).can_nuke[Me]);   // capitals are out of reach
        // The target is a neutral open field reachable by a nuke, then given to the AI.
        MapField target = TestWorld.Field(f => f.ownedByParty < 0 && Open(f) && f.can_nuke[Me]);
        target.ownedByParty = ai;
        Army enemy = Add(target, 300);
        Target(target);
        Assert.True(enemy.isDestroyed());
        Assert.True(target.toxic);
        Assert.Equal(GameManager.Tools.Movement, GameManager.instance.getTool());   // the only nuke is spent
    }

    [Fact]
    public void BombHalvesTheArmies()
    {
        GameLogic logic = AirWar();
        TestWorld.Click("btn_bomb");
        MapField target = TestWorld.Field(f => f.ownedByParty < 0 && Open(f) && f.can_bomb[Me]);
        target.ownedByParty = Ai(logic);
        Army enemy = Add(target, 300);
        Target(target);
        // A bomb halves the army, 300 to 150, without poisoning the field.
        Assert.Equal(150f, enemy.manpower);
        Assert.False(target.toxic);
    }

    [Fact]
    public void AirAttacksWaitForTurnFour()
    {
        GameLogic logic = War();
        Land(Me).type = FieldType.Airport;
        logic.UpdatePartiesFields();
        // A single end of turn from the first turn is still before the air-attack turn.
        GameManager.instance.SendMessage("doEndTurn");
        TestWorld.Frames(1);
        Assert.False(Enabled("btn_nuke"));
        MapField target = Land(Ai(logic));
        Army enemy = Add(target, 300);
        // Calling bombAttack directly, bypassing the disabled button, still leaves the army
        // unchanged at 300.
        GameManager.instance.bombAttack(target, Me);
        Assert.Equal(300f, enemy.manpower);
    }

    [Fact]
    public void TowerIsPlacedOnOwnLand()
    {
        GameLogic logic = War();
        MapField field = Land(Me);
        TestWorld.Click("btn_tower");
        Target(field);
        Assert.True(field.tower);
        Assert.True(logic.partyHasTowers(Me));
        // Placing a tower also creates its scene object on the field.
        Assert.NotNull(field.tower_object);
    }

    [Fact]
    public void PlayerRepairsItsDamagedFactory()
    {
        War();
        MapField factory = Land(Me);
        factory.type = FieldType.Factory;
        factory.condition = 0.5f;
        TestWorld.Click("btn_fix");
        Target(factory);
        Assert.Equal(1f, factory.condition);
        // One repair brings the condition to 1 and uses one of FIXES_AMOUNT.
        Assert.Equal(GameSetup.FIXES_AMOUNT - 1, GameManager.getFixesLeft(Me));
    }

    [Fact]
    public void SpeechRestoresMorale()
    {
        GameLogic logic = War();
        Army army = logic.GetPartyArmies(Me)[0];
        army.morale = 0.5f;
        TestWorld.Click("btn_speech");
        TestWorld.Click("btn_give_speech");
        Assert.Equal(1f, army.morale);
        // The speech uses the only one left and returns to the game screen.
        Assert.Equal(0, GameManager.getSpeechesLeft(Me));
        Assert.Equal(DisplayManager.Screens.Game, DisplayManager.getCurrentScreen());
    }

    [Fact]
    public void ComputerGeneralAcceptsAPact()
    {
        GameLogic logic = War();
        int ai = Ai(logic);
        Assert.True(Enabled("btn_treaty"));
        TestWorld.Click("btn_treaty");
        TestWorld.Click("btn_pact_" + ai);
        Assert.True(logic.isPact(Me, ai));
        // One pact request is used out of PACT_REQUEST_AMOUNT.
        Assert.Equal(GameSetup.PACT_REQUEST_AMOUNT - 1, GameManager.getPactRequestsLeft(Me));

        // Pact data with no pacts left in it ends the pact.
        logic.deserializePacts(new System.IO.BinaryReader(new System.IO.MemoryStream(new byte[] { 0 })));
        Assert.False(logic.isPact(Me, ai));
    }

    [Fact]
    public void FifthOrderInATurnIsRefused()
    {
        War();
        // Each order uses a new army on a fresh open field, so MAX_ORDERS_PER_TURN orders can all
        // succeed.
        for (int i = 0; i < GameSetup.MAX_ORDERS_PER_TURN; i++)
        {
            MapField from = Land(Me);
            Add(from, 10);
            Order(from, Array.Find(from.neighbors, Open), "btn_move_all");
            Assert.NotNull(from.army.getDestination());
        }
        Assert.False(GameManager.instance.pause);   // the last order ended the planning
        MapField last = Land(Me);
        Army fifth = Add(last, 10);
        // Without clicks, the movement panel must stay hidden and this army gets no destination.
        Order(last, Array.Find(last.neighbors, Open));
        Assert.True(GameManager.instance.movement_panel.isHidden());
        Assert.Null(fifth.getDestination());
    }

    [Fact]
    public void CallUpNeedsTheCapital()
    {
        GameLogic logic = War();
        int me = Me;
        int before = logic.GetPartyTotalPower(me);
        // The turn ends within this call, so the power read right after already includes the
        // call-up.
        GameManager.instance.SendMessage("doEndTurn");
        int after = logic.GetPartyTotalPower(me);
        Assert.True(after > before);

        // Marking the flag as moved stops the next call-up, so power stays at its previous value.
        logic.SetFlagMoved(me);
        GameManager.instance.SendMessage("doEndTurn");
        Assert.Equal(after, logic.GetPartyTotalPower(me));
    }

    [Fact]
    public void MapIdEncodesSeedSizeAndGenerator()
    {
        TestWorld.Offline();
        TestWorld.Click("btn_single_tab");
        Lobby lobby = TestWorld.Find("lobby_single").GetComponent<Lobby>();
        TestWorld.Find("map_seed").GetComponent<UIInput>().text = "42";
        TestWorld.Click("chk_map_big");
        // With seed 42, the big map gives 120042, and the small map with the old generator gives
        // 42.
        Assert.Equal(120042, lobby.GetMapID());
        TestWorld.Click("chk_map_small");
        TestWorld.Click("chk_old_generator");
        Assert.Equal(42, lobby.GetMapID());

        // Per these cases, 120042 reads "42-L", 10042 reads "42-M/O", 42 reads "42-S/O", and a
        // negative id reads "Custom".
        Assert.Equal("42-L", MapControl.mapIDtoInfo(120042));
        Assert.Equal("42-M/O", MapControl.mapIDtoInfo(10042));
        Assert.Equal("42-S/O", MapControl.mapIDtoInfo(42));
        Assert.Equal("Custom", MapControl.mapIDtoInfo(-3));
    }
}
