/*
 * Holds the rule state of a match and applies the rules to it. The state covers per-party armies,
 * owned fields, capacity, flags, defeat, immunity and pacts, kept in arrays indexed by seat up to
 * GameSetup.MAX_PARTIES_COUNT. initialize claims the flag fields on the map, and startGame then
 * builds the per-party field lists and clears seats with no client. During play, LandArmy moves or
 * merges armies and hands enemy encounters to attackField; both route captures through takeUpLand,
 * whose return value triggers CheckGameOver. EndTurn rebuilds the field lists, recruits through
 * CallUp, spreads borders every second turn and advances the turn counter that immunity is
 * measured against.
 */
using System;
using UnityEngine;

public class GameLogic
{


    /// <summary>
    /// Allocates every per-seat array, but the inner lists of mPartyFields and mPartyAirports stay
    /// null until UpdatePartiesFields first runs. Immunity starts at -10, so isImmune computes 0 -
    /// (-10) = 10, which is above 2, and stays false until a flag is taken or a speech is given.
    /// </summary>
    public GameLogic()
    {
        this.mPlayerTurnsID = new int[GameSetup.MAX_PARTIES_COUNT];
		this.mFlagMoved = new bool[GameSetup.MAX_PARTIES_COUNT];
        this.mFlags = new MapField[GameSetup.MAX_PARTIES_COUNT];
        this.mArmies = new BetterList<Army>[GameSetup.MAX_PARTIES_COUNT];
        this.mCapacity = new int[GameSetup.MAX_PARTIES_COUNT];
        this.mDefeated = new bool[GameSetup.MAX_PARTIES_COUNT];
        this.mImmunity = new int[GameSetup.MAX_PARTIES_COUNT];
        this.mDanger = new bool[GameSetup.MAX_PARTIES_COUNT];
        this.mPartyFields = new BetterList<MapField>[GameSetup.MAX_PARTIES_COUNT];
        this.mPartyAirports = new BetterList<MapField>[GameSetup.MAX_PARTIES_COUNT];
        this.mAirports = new BetterList<MapField>();
        this.mTowers = new BetterList<MapField>();

        for (int party_id = 0; party_id < GameSetup.MAX_PARTIES_COUNT; party_id++)
        {
            this.mArmies[party_id] = new BetterList<Army>();
            this.mPlayerTurnsID[party_id] = 0;
            this.mImmunity[party_id] = -10;
            this.mDanger[party_id] = false;
        }

        
    }


    /// <summary>
    /// Does nothing unless a game is under way. An undefeated seat counts as alive while it owns
    /// land and has a flag field; any other undefeated seat is marked defeated and cleaned up here.
    /// conqueror is credited with seat's conquest, or -1 when nobody is credited, as in
    /// capitulateCountry.
    /// </summary>
    public void CheckGameOver(int conqueror, int seat)
    {
		if (!GameManager.isGameStarted())
			return;

        int players_alive = 0;
        // player ends as the last alive seat seen, which only matters when exactly one seat is
        // alive.
        int player = -1;
        for (int p = 0; p < GameSetup.MAX_PARTIES_COUNT; p++)
        {
            if (
                (!isDefeated(p) && getPartyArea(p) > 0 && getPartyFlag(p) != null)
                )
            {
                players_alive++;
                player = p;
            }
            else if (!isDefeated(p))
            {
                setDefeated(p);
				GameManager.instance.deleteItems(p);
				// Only the seat named by the caller is recorded as a conquest; other seats found
				// dead in the same pass are defeated with no credit.
				if (seat == p && conqueror >= 0)
                    getConquests(conqueror).Add(seat);
                
                // destroy remaining armies, kill their solders
                int n = GetPartyArmies(p).size;
                // The index runs downward so that armies taken out of the list by destroy do not
                // shift the ones still to be visited.
                for (int i = n - 1; i >= 0; i--)
                {
                    MapControl.instance.explode(GetPartyArmies(p)[i].field, 0f, 0, false, true, false);
                    GetPartyArmies(p)[i].destroy(-1);
                }
                // (important) Reset land and update sea areas around
                UpdatePartiesFields();
                foreach (MapField land in GetPartyFields(p))
                {
                    if (land.ownedByParty == p)
                        land.ownedByParty = seat == p ? conqueror : -1;
                }
				// Only the host reports a loss, and only in multiplayer.
				if (TNManager.isHosting && !GameManager.instance.isSingleplayer())
				    TNManager.reportPlayerLost(TableControl.getSeatedClient(p));
                // When the local player is eliminated, the game-over screen gets the conqueror
                // only if this seat was the one conquered.
                if (p == GameManager.GetPlayerSeat())
                    GameManager.instance.gameOver(p == seat ? conqueror : -1);

                // setDefeated above already removed p from this count. With three or fewer seats
                // left all pacts are dropped; otherwise only a pact involving p is removed.
                if (this.getActiveSeatsCount() <= 3)
                    this.m_pactors = null;
                else if (this.isInPact(p))
                    this.deletePactWithPactor(p);

                MapControl.instance.highlightFieldsNuke(true, false, true);//refresh


            }
        }
        // Victory is declared only on the machine whose local seat is the sole survivor.
        if (players_alive == 1 && player == GameManager.GetPlayerSeat()) // player has won
        {
			if (!GameManager.instance.isSingleplayer())
				TNManager.reportPlayerWon(TableControl.getSeatedClient(player));
            GameManager.instance.gameWon();
        }
    }

    public MapData map
    {
        get
        {
            return this.m_map;
        }
    }
    
    /// <summary>
    /// Integer sum of manpower and tankpower, each truncated per army. For example, armies of 12.7
    /// men with 3.2 tanks and 5.9 men with 0 tanks give 12 + 3 + 5 + 0 = 20. EndTurn compares this
    /// total against capacity.
    /// </summary>
    public int GetPartyTotalPower(int party)
    {
        int n = 0;
        foreach (Army army in GetPartyArmies(party))
        {
            n += (int)army.manpower;
            n += (int)army.tankpower;
        }
        return n;
    }

	/// <summary>
	/// Sums each army's power value instead; EndTurn's soundtrack check uses this figure.
	/// </summary>
	public float getPartyPower(int party)
	{
		float n = 0;
		foreach (Army army in GetPartyArmies(party))
		{
			n += army.power;
		}
		return n;
	}

    public MapField getPartyFlag(int party)
    {
        // Seats at or past the array length give null instead of indexing out of range.
        if (party >= mFlags.Length)
            return null;
        return this.mFlags[party];
    }

    public void SetPartyFlag(int party, MapField field)
    {
        if (party >= mFlags.Length)
            return;
        this.mFlags[party] = field;
    }

    /// <summary>
    /// Area is the count of owned land fields in the last UpdatePartiesFields snapshot, so
    /// ownership changes made since then are not seen. A null entry before the first rebuild reads
    /// as 0.
    /// </summary>
    public int getPartyArea(int party)
    {
        if (mPartyFields[party] == null)
            return 0;
        return this.mPartyFields[party].size;
    }

    public bool isDefeated(int seat)
    {
        return this.mDefeated[seat];
    }

    public void setDefeated(int seat)
    {
        this.mDefeated[seat] = true;
    }

    /// <summary>
    /// Counts seats that have a seated client and are not defeated, whereas getActiveSeatsCount
    /// goes by flag ownership.
    /// </summary>
    public int getPlayersLeft()
    {
        int n = 0;
        for (int seat = 0; seat < GameSetup.MAX_PARTIES_COUNT; seat++)
        {
            if (TableControl.getSeatedClient(seat) != -1 && !isDefeated(seat))
                n++;
        }
        return n;
    }

    public BetterList<Army> GetPartyArmies(int seat)
    {
        return this.mArmies[seat];
    }

    /// <summary>
    /// Sum of getCapacity over the party's land, as of the last UpdatePartiesFields.
    /// </summary>
    public int GetPartyCapacity(int seat)
    {
        return this.mCapacity[seat];
    }

    public void AddTower(MapField field)
    {
		mTowers.Add(field);
    }

    public void RemoveTower(MapField field)
    {
		mTowers.Remove(field);
    }

    public BetterList<MapField> getTowers()
    {
		return mTowers;
    }

    /// <summary>
    /// True when any registered tower field is currently owned by seat.
    /// </summary>
    public bool partyHasTowers(int seat)
    {
        foreach (MapField tower in mTowers)
        {
            if (tower.ownedByParty != seat)
                continue;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Immunity holds while the seat's turn counter is at most 2 past the value stored in
    /// mImmunity. If it is set at turn 5, it lasts through turns 5, 6 and 7 and ends when EndTurn
    /// moves the counter to 8. Out-of-range seats, including -1 for no owner, are never immune.
    /// </summary>
    public bool isImmune(int party)
    {
        if (party < 0 || party >= GameSetup.MAX_PARTIES_COUNT)
            return false;
        return mPlayerTurnsID[party] - mImmunity[party] <= 2;
    }
    /// <summary>
    /// The danger flag is only reported while immunity holds.
    /// </summary>
    public bool isDanger(int party)
    {
        if (party < 0 || party >= GameSetup.MAX_PARTIES_COUNT)
            return false;
        return isImmune(party) && mDanger[party];
    }

    /// <summary>
    /// Appends without sorting. removeArmy and getArmyByID search by army ID with halving, so they
    /// rely on each party's list being in increasing ID order.
    /// </summary>
    public void registerArmy(Army army)
    {
        this.mArmies[army.getParty()].Add(army);
    }

    /// <summary>
    /// Searches the party's list by army ID with halving. The party comes from the ID itself; for
    /// example, ID 3000042 gives party 3. Each step tests the midpoint and the item after it, then
    /// keeps the half that can hold the ID. With IDs [10,20,30,40] and target 40: i=1 misses, start
    /// becomes 1, then i=2 finds 40 at index 3. When the midpoint falls on start without a match,
    /// the ID is absent and nothing is removed.
    /// </summary>
    public void removeArmy(Army army, int start = 0, int end = -1)
    {
        int army_id = army.getArmyID();
        // Float division followed by floor; for positive IDs this equals integer division by
        // 1,000,000.
        int party = Mathf.FloorToInt(army_id / 1000000f);
        int size = this.mArmies[party].size;
        if (size < 1) return;
        if (end < 0) end = size - 1;
        int i = start + ((end - start) >> 1);
        int army2_id = this.mArmies[party][i].getArmyID();
        if (army2_id == army_id)
        {
            this.mArmies[party].RemoveAt(i);
            return;
        }
        else if (i < size - 1 && this.mArmies[party][i + 1].getArmyID() == army_id)
        {
            this.mArmies[party].RemoveAt(i + 1);
            return;
        }
        else if (i == start)
        {
            return;
        }

        // The midpoint stays inside the new range, which is why the i == start test above is what
        // ends a failed search.
        if (army2_id > army_id)
            end = i;
        else
            start = i;
        this.removeArmy(army, start, end);
    }

    public BetterList<MapField> getPartyAirports(int party_id)
    {
        // The inner entries are null until UpdatePartiesFields has run once.
        if (this.mPartyAirports == null)
            return null;
        return this.mPartyAirports[party_id];
    }

    public BetterList<MapField> getAirports()
    {
        return this.mAirports;
    }

    /// <summary>
    /// Rebuilds every per-party snapshot from the map: owned land fields, capacity totals, and
    /// airports with condition above zero. Fresh lists are allocated each time, so lists handed out
    /// earlier keep their old content. Owned sea fields are never counted as party land. An intact
    /// airport is added to the global list whatever its owner.
    /// </summary>
    public void UpdatePartiesFields()
    {
        for (int j = 0; j < GameSetup.MAX_PARTIES_COUNT; j++)
        {         
            this.mPartyFields[j] = new BetterList<MapField>();
            this.mPartyAirports[j] = new BetterList<MapField>();
            this.mCapacity[j] = 0;
        }
        mAirports = new BetterList<MapField>();
        for (int i = 0; i < this.map.getWidth(); i++)
        {
            for (int j = 0; j < this.map.getHeight(); j++)
            {
                MapField field = this.map.getField(i, j);
                // ownedByParty indexes the arrays directly here, so it must be -1 or a valid seat.
                if (!field.isSea() && field.ownedByParty >= 0)
                {
                    mPartyFields[field.ownedByParty].Add(field);
                    this.mCapacity[field.ownedByParty] += field.getCapacity();
                    if (field.type == FieldType.Airport && field.condition > 0f)
                    {
                        this.mPartyAirports[field.ownedByParty].Add(field);
                    }
                }
                if (field.type == FieldType.Airport && field.condition > 0f)
                {
                    this.mAirports.Add(field);
                }
            }
        }
    }

    public BetterList<MapField> GetPartyFields(int party_id)
    {
        return this.mPartyFields[party_id];
    }

    /// <summary>
    /// Uses the same halving search as removeArmy and returns the matching army. It returns null
    /// when the party has no armies or the ID is not found.
    /// </summary>
    public Army getArmyByID(int army_id, int start = 0, int end = -1)
    {
        int party = Mathf.FloorToInt(army_id / 1000000f);
        if (this.mArmies[party].size < 1) return null;
        if (end < 1) end = this.mArmies[party].size - 1;
        int i = start + ((end - start) >> 1);
        int army_id_2 = this.mArmies[party][i].getArmyID();
        if (army_id_2 == army_id)
        {
            return this.mArmies[party][i];
        }
        else if (i < this.mArmies[party].size - 1 && this.mArmies[party][i + 1].getArmyID() == army_id)
        {
            return this.mArmies[party][i + 1];
        }
        else if (i == start)
        {
            return null;
        }

        if (army_id_2 > army_id)
            end = i;
        else
            start = i;
        return this.getArmyByID(army_id, start, end);
    }

    /// <summary>
    /// Makes HasCapital false for the rest of this seat's turn; EndTurn clears the mark.
    /// </summary>
    public void SetFlagMoved(int party)
    {
        mFlagMoved[party] = true;
    }

    /// <summary>
    /// The conquest lists are created on first use, so a seat with no conquests gets an empty list
    /// rather than null.
    /// </summary>
    public BetterList<int> getConquests(int seat)
    {
        if (mConquests == null)
        {
			mConquests = new BetterList<int>[GameSetup.MAX_PARTIES_COUNT];
			for (int i = 0; i < GameSetup.MAX_PARTIES_COUNT; i++)
				mConquests[i] = new BetterList<int>();
        }
        return mConquests[seat];
    }

	/// <summary>
	/// A capital needs all of these: the flag not moved this turn, a flag field whose type is at or
	/// above City in FieldType order, and friendlyParty on that field equal to party. EndTurn
	/// recruits only with a capital and cuts morale without one.
	/// </summary>
	public bool HasCapital(int party)
	{
		return !mFlagMoved[party] && getPartyFlag(party) != null && getPartyFlag(party).type >= FieldType.City && getPartyFlag(party).friendlyParty == party;
	}

    /// <summary>
    /// Stores the map and claims each field marked hasFlag for the party recorded in its
    /// ownedByParty. Ownership is reset to -1 first so that takeUpLand sees a change of owner and
    /// runs its neighbour and enclosure logic. Because partyAcquiresLand returns early on an
    /// unowned field, the flag field itself brings no morale change. The party read from the field
    /// must be a valid seat.
    /// </summary>
    public void initialize(MapData get_map)
    {
        this.m_map = get_map;
        for (int j = 0; j < this.m_map.getWidth(); j++)
        {
            for (int k = 0; k < this.m_map.getHeight(); k++)
            {
                MapField field = this.m_map.getField(j, k);
                if (field.hasFlag)
                {
                    int party_id = field.ownedByParty;
                    field.ownedByParty = -1;
                    takeUpLand(field, party_id, null);
					mFlags[party_id] = field;
                    if (field.label != null)
                        field.label.updateLabel(null);
                }
            }
        }
    }

    /// <summary>
    /// Builds the first field snapshot, then wipes every seat with no seated client: it is
    /// defeated, its land is released, its flags are cleared and its armies are destroyed. mFlags
    /// still points at the cleared flag field, but isSeatOccupied fails for that seat because the
    /// field's owner is now -1. Borders are redrawn once at the end.
    /// </summary>
    public void startGame()
    {
        this.UpdatePartiesFields();
        for (int i = 0; i < GameSetup.MAX_PARTIES_COUNT; i++)
        {
            if (TableControl.getSeatedClient(i) == -1)
            {
                this.setDefeated(i);
                foreach (MapField land in this.GetPartyFields(i))
                {
                    land.ownedByParty = -1;
                    land.hasFlag = false;
                    if (land.label != null)
                        land.label.updateLabel(null);
                }
                // Backwards: destroy removes the army from this same list.
                for (int j = this.GetPartyArmies(i).size - 1; j >= 0; j--)
                    this.GetPartyArmies(i)[j].destroy(-1);
            }
        }
        MapControl.instance.doUpdateBorders();
    }

	/// <summary>
	/// Returns -1 when every other seat has more total power than the local player, 1 when every
	/// other seat has less, and 0 otherwise. A tie with any seat gives 0. Defeated and empty seats
	/// are not skipped.
	/// </summary>
	public int getPlayerSituation()
	{
		int worse = 0;
		int better = 0;
		int player_power = GetPartyTotalPower(GameManager.GetPlayerSeat());
		for (int i = 0; i < GameSetup.MAX_PARTIES_COUNT; i++)
		{
			if (i == GameManager.GetPlayerSeat())
				continue;
			int power = GetPartyTotalPower(i);
            if (power < player_power)
                better++;
            else if (power > player_power)
                worse++;
		}
		if (worse == GameSetup.MAX_PARTIES_COUNT - 1)
			return -1;
		if (better == GameSetup.MAX_PARTIES_COUNT - 1)
			return 1;
		return 0;
	}

    /// <summary>
    /// Completes an army's step onto field. It returns true only when the step becomes a battle
    /// through attackField; every other path, refusals included, returns false. A flying army
    /// landing anywhere but an airport is destroyed with an explosion of manpower/10 clamped to
    /// 1..10: 45 men give 4, and 100 or more give 10.
    /// </summary>
    public bool LandArmy(Army army, MapField field)
    {
        if (army.field == field)
            return false;
        if (army.isDestroyed()) return false;
        if (army.isFlying && field.type != FieldType.Airport)
        {
            MapControl.instance.explode(field, 0f, (int)Mathf.Clamp(army.manpower / 10f, 1f, 10f), false, true, false);
            army.destroy(-1);
            return false;
        }
        // When leaving its own ground as the field's shown army, the next own army on that field
        // takes its place. A sea field left with no army goes back to unowned.
        if (army.getParty() == army.field.ownedByParty)
        {
			if (army.field.army == army)
			{
            	army.field.army = GetNextFieldArmy(army.field, army);
            	if (army.field.isSea() && army.field.army == null)
            	{
            	    army.field.ownedByParty = -1;
            	}
			}
        }
        // Friendly target. An empty field simply takes the army. Two stationary armies merge into
        // the arriving one, with morale weighted by manpower: 300 men at 0.6 on the field and 100
        // arriving at 0.8 give (180 + 80) / 400 = 0.65. If the army already there is stationary
        // but this one is still moving, the army points at the field without becoming its shown
        // army. If the resident army is moving, the newcomer becomes the shown army.
        if (army.getParty() == field.ownedByParty)
        {
            if (field.army == null)
            {
                field.army = army;
                army.field = field;
            }
            else if (!army.isMoving() && !field.army.isMoving())
            {
                // combine armies
                if (field.manpower > 0 && army.manpower > 0)
                {
                    army.morale = (field.manpower*field.morale + army.manpower*army.morale) / (field.manpower + army.manpower);
                }
                else if (field.manpower > 0)
                {
                    army.morale = field.morale;
                }
                army.manpower += field.army.manpower;
                army.tankpower += field.army.tankpower;
                army.aiDest = Ziutek.instance.betterDestination(field.army.aiDest, army.aiDest, army.getParty());
                // The absorbed army is destroyed only after its strength has been added to the
                // arriving army.
                field.army.destroy(-1);
                field.army = army;
                army.field = field;
            }
            else if (!field.army.isMoving())
            {
                // move "army" without this army to new location
                army.field = field;
            }
            else
            {
                field.army = army;
                army.field = field;
            }
            // Called on own land too. With no owner change, takeUpLand only refreshes the label
            // and the borders.
            takeUpLand(field, army.getParty(), army);
        }
        else if (army.getParty() != field.ownedByParty)
        {
            // Enemy or unowned target. It is taken without a fight when it has no army, when its
            // power is zero or below, or when only a flying army is there. A grounded powerless
            // army is destroyed first; a flying one is left alone but stops being the field's
            // army.
            if (field.army == null || field.power <= 0 || field.army.isFlying)
            {
                if (field.army != null && !field.army.isFlying)
                    field.army.destroy(-1);
                field.army = army;
                army.field = field;

                // A non-negative result is the seat whose flag field was just taken, and
                // CheckGameOver then evaluates it.
                int conquered = takeUpLand(field, army.getParty(), army);
                if (conquered != -1)
                {
                    CheckGameOver(army.getParty(), conquered);
                }
            }
            else
            {
                attackField(army, field);
				return true;
            }
        }
        // A field at condition zero or below gains a road once an army lands there. A battle
        // returns before reaching this step.
        if (field.condition <= 0 && !field.road)
        {
            field.road = true;
            MapControl.instance.doUpdateRoads(field);
        }
		return false;
    }

    /// <summary>
    /// Resolves a battle between army and the field's army by power. Intensity is the weaker side's
    /// power divided by 250, capped at 0.25 on fields at or above Factory and at 1 elsewhere. For
    /// example, 300 against 120 gives 0.48 below Factory and 0.25 at Factory or above.
    /// </summary>
    private void attackField(Army army, MapField field)
    {
        float attacker_power = army.power;
        float defender_power = field.power;
        float intensity;
        if (field.type >= FieldType.Factory)
        {
            intensity = Mathf.Clamp(Mathf.Min(attacker_power, defender_power) / 250f, 0f, 0.25f);
        }
        else
        {
            intensity = Mathf.Clamp01(Mathf.Min(attacker_power, defender_power) / 250f);
        }
        // size accumulates the power lost by both sides. It starts at the attacker's power, adds
        // the defender's power before losses, and then subtracts the survivors' power.
        int size = army.power;
        // Ties go to the defender, which keeps 1 - attacker/defender of its men and tanks; an
        // attack of 60 on 100 leaves it 40%. On an exact tie the factor is 0, so both armies end
        // up destroyed. The explosion size for a defence is a tenth of the lost total, clamped to
        // 1..10.
        if (attacker_power <= defender_power)
        {
            size += field.army.power;
            float f = 1f - attacker_power / defender_power;
            field.army.manpower *= f;
            field.army.tankpower *= f;
            size -= field.army.power;
            size = Mathf.Clamp((int)(0.1f * size), 1, 10);
            if (field.army.tankpower < 1f && field.army.manpower < 1f)
            {
                field.army.destroy(-1);
            }
            // The losing attacker is destroyed with the field owner's seat passed in; a losing
            // defender below gets the attacker's party instead.
            army.destroy(field.ownedByParty);
        }
        else
        {
            size += field.army.power;
            // A winning attacker that had men or tanks keeps at least 1 of each, so a narrow win
            // never leaves an empty army on the captured field.
            bool hadMen = army.manpower > 0f;
            bool hadTanks = army.tankpower > 0f;
            float f = 1f - defender_power / attacker_power;
            army.manpower *= f;
            army.tankpower *= f;
            if (hadMen && army.manpower < 1f)
                army.manpower = 1f;
            if (hadTanks && army.tankpower < 1f)
                army.tankpower = 1f;


            if (field.army.getParty() == GameManager.GetPlayerSeat())
                Cameraman.instance.doShake(1f);

            field.army.destroy(army.getParty());
            size -= army.power;
            field.army = army;
            army.field = field;
            int conquered = takeUpLand(field, army.getParty(), army);
            if (conquered != -1)
            {
                CheckGameOver(army.getParty(), conquered);
            }
            // For a winning attack the explosion is a fifth of the power lost on both sides,
            // clamped to 1..10.
            size = Mathf.Clamp((int)(0.2f * size), 1, 10);
        }
        MapControl.instance.explode(field, intensity, size, true, true, false);
    }

    /// <summary>
    /// Destroys every grounded army on the target and around it, marks the land it hits as toxic,
    /// and plays explosions sized at a fifth of the power destroyed, capped at 10. Each land
    /// neighbour also reaches two outer fields. Armies on sea neighbours are destroyed, but those
    /// neighbours get no effect and their outer fields are not visited. Outer fields at condition
    /// zero or below lose their armies but get no explosion or toxic mark.
    /// </summary>
    public void nukeAttack(MapField field)
    {
        int size;
        for (int n = 0; n < 6; n++)
        {
            MapField neighbor = field.neighbors[n];
            size = (int)Mathf.Clamp(0.2f * destroyAllFieldArmies(neighbor), 0f, 10f);
            if (neighbor.isSea())
                continue;
            MapControl.instance.explode(neighbor, neighbor.getCCondition(), size, false, false, true);
            neighbor.toxic = true;

            for (int o = 0; o < 2; o++)
            {
                // Picks directions n and n+1 modulo 6; for example, n = 5 picks 5 and 0.
                MapField outer = neighbor.neighbors[(o + n) % 6];
                if (outer == null)
                    continue;
                size = (int)Mathf.Clamp(0.2f * destroyAllFieldArmies(outer), 0f, 10f);
                if (outer.isSea() || outer.condition <= 0)
                    continue;
                MapControl.instance.explode(outer, outer.getCCondition(), size, false, false, true);
                outer.toxic = true;
            }
        }
        size = (int)Mathf.Clamp(0.2f * destroyAllFieldArmies(field), 0f, 10f);
        MapControl.instance.explode(field, 1f, size, true, true, true);
        field.toxic = true;

        if (field.ownedByParty == GameManager.GetPlayerSeat())
            Cameraman.instance.doShake(5f);

    }

    /// <summary>
    /// A lighter strike on the target and its six neighbours. Armies there are halved rather than
    /// destroyed, the explosion size is a fifth of the manpower removed, capped at 10, and no field
    /// becomes toxic.
    /// </summary>
    public void bombAttack(MapField field)
    {
        int size;
        for (int n = 0; n < 6; n++)
        {
            MapField neighbor = field.neighbors[n];
            size = (int)Mathf.Clamp(0.2f * DamageAllFieldArmies(neighbor), 0f, 10f);
            if (neighbor.isSea())
                continue;
            MapControl.instance.explode(neighbor, neighbor.getCCondition(), size, false, false, false);
        }
        size = (int)Mathf.Clamp(0.2f * DamageAllFieldArmies(field), 0f, 10f);
        MapControl.instance.explode(field, 1f, size, true, true, false);
        if (field.ownedByParty == GameManager.GetPlayerSeat())
            Cameraman.instance.doShake(2f);

    }

    /// <summary>
    /// Searches only the list of the field's owner and returns the first other army of that party
    /// standing on the field. Returns null on an unowned field.
    /// </summary>
    public Army GetNextFieldArmy(MapField field, Army exclude)
    {
        int party = field.ownedByParty;
        if (party < 0) return null;
        BetterList<Army> armies = this.GetPartyArmies(party);
        for (int i = 0; i < armies.size; i++)
        {
            if (armies[i].field == field && armies[i] != exclude && armies[i].getParty() == party)
                return armies[i];
        }
        return null;
    }

    /// <summary>
    /// Destroys each grounded army of every party on the field and returns their summed power. Each
    /// army destroyed lowers morale by 0.05 for all armies of its party, unless that party is
    /// immune, so losing two armies costs 0.1. Any ship object on the field is destroyed as well.
    /// </summary>
    private int destroyAllFieldArmies(MapField field)
    {
        int power = 0;
        for (int j = 0; j < GameSetup.MAX_PARTIES_COUNT; j++)
        {
            BetterList<Army> armies = this.GetPartyArmies(j);
            if (armies.size < 1) continue;
            for (int i = armies.size - 1; i >= 0; i--)
            {
                if (armies[i].field == field && !armies[i].isFlying)
                {
                    power += armies[i].power;
                    foreach (Army army in this.GetPartyArmies(armies[i].getParty()))
                    {
                        this.changeMorale(army, -0.05f);
                    }
                    armies[i].destroy(-1);
                }
            }
        }
        if (field.ship != null)
            UnityEngine.Object.Destroy(field.ship);
        return power;
    }
    /// <summary>
    /// Halves manpower and tankpower of each grounded army on the field and destroys any left below
    /// power 1. The return value counts only the manpower removed: armies of 30 and 11 men give 15
    /// + 5.5 = 20.5, returned as 20. Unlike destroyAllFieldArmies it leaves morale and ships alone.
    /// </summary>
    private int DamageAllFieldArmies(MapField field)
    {
        float damage = 0f;
        for (int j = 0; j < GameSetup.MAX_PARTIES_COUNT; j++)
        {
            BetterList<Army> armies = this.GetPartyArmies(j);
            if (armies.size < 1) continue;
            for (int i = armies.size - 1; i >= 0; i--)
            {
                if (armies[i].field == field && !armies[i].isFlying)
                {
                    damage += armies[i].manpower / 2f;
                    armies[i].manpower /= 2f;
                    armies[i].tankpower /= 2f;
                    if (armies[i].power < 1)
                        armies[i].destroy(-1);
                }
            }
        }
        return (int)damage;
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so the first group reads: the field has no tower, or seat
    /// is the local player and owns the field. Beyond that, seat must own the field, and it must be
    /// land that is neither mountains nor road, with a type below Factory.
    /// </summary>
    public bool towerPlacable(MapField field, int seat)
    {
        return (!field.tower || seat == GameManager.GetPlayerSeat() && field.ownedByParty == seat) && !field.isSea() && !field.isMountains() && !field.road && field.type < FieldType.Factory
            && field.ownedByParty == seat;
    }

    public bool towerPlacable(MapField field)
    {
        return this.towerPlacable(field, GameManager.GetPlayerSeat());
    }

    /// <summary>
    /// Only a Factory owned by seat with condition strictly between 0 and 1 qualifies. Intact
    /// factories (condition 1 or more) and ruined ones (0 or less) are excluded.
    /// </summary>
    public bool IsRepairableFactory(MapField field, int seat)
    {
        if (field.type != FieldType.Factory) return false;
        if (field.condition >= 1f || field.condition <= 0) return false;
        if (field.ownedByParty != seat) return false;
        return true;
    }

    public bool IsRepairableFactory(MapField field)
    {
        return IsRepairableFactory(field, GameManager.GetPlayerSeat());
    }

    /// <summary>
    /// Closes seat's turn in a fixed order: toxic damage, snapshot rebuild, recruitment, morale
    /// loss without a capital, turn counter, border spread, soundtrack and flag reset. The rebuild
    /// must precede CallUp so that capacity and the field list reflect this turn's captures.
    /// </summary>
    public void EndTurn(int seat)
    {
        BetterList<Army> armies = this.GetPartyArmies(seat);
        for (int i = armies.size - 1; i >= 0; i--)
        {
            if (armies[i].field.toxic)
            {
                // Halves manpower, rounded in the army's favour: 15 men lose (int)7.5 = 7 and keep
                // 8. Tanks are not affected.
                armies[i].manpower = armies[i].manpower - (int)(armies[i].manpower * 0.5f);
                if (armies[i].power < 1)
                    armies[i].destroy(-1);
            }
        }
        this.UpdatePartiesFields();
        BetterList<MapField> fields = this.GetPartyFields(seat);

        // Recruits only with a capital and while total power does not exceed capacity. For
        // example, 480 power against 500 capacity recruits, even if the new units push the total
        // past 500.
        if (this.HasCapital(seat) && this.GetPartyTotalPower(seat) <= this.GetPartyCapacity(seat))
        {
            this.CallUp(seat, fields);
			// The local player's new total is submitted as a stat through an external browser
			// call, except in easy mode.
			if (seat == GameManager.GetPlayerSeat() && Kongregate.is_kongregate && !GameManager.easy)
			{
                Application.ExternalCall("kongregate.stats.submit", "TopPower", this.GetPartyTotalPower(seat));
			}
        }
        if (!this.HasCapital(seat))
        {
            foreach (Army army in this.GetPartyArmies(seat))
            {
                this.changeMorale(army, -0.05f);
            }
        }
        // The counter advances after recruitment, so the immunity windows and the spread check
        // below use the new value.
        this.mPlayerTurnsID[seat]++;
        // Every second turn of this seat, unowned land next to its fields is claimed. fields is
        // the snapshot taken above, so land claimed in this pass does not spread again until the
        // next rebuild.
        if (this.mPlayerTurnsID[seat] % 2 == 0)
        {
            foreach (MapField field in fields)
            {
                if (field.isSea()) { }
                else
                {
                    for (int i = 0; i < 6; i++)
                    {
                        if (!field.neighbors[i].isSea() && field.neighbors[i].ownedByParty < 0)
                            field.neighbors[i].ownedByParty = seat;
                    }
                }
            }
            MapControl.instance.doUpdateBorders();
        }
		// The soundtrack compares power with the previous turn, skipped on the first turn, which
		// only stores the value; a gain over 50 is good, a loss over 50 bad.
		if (seat == GameManager.GetPlayerSeat() && mPlayerTurnsID[seat] == 1)
			m_last_power = getPartyPower(seat);
		if (seat == GameManager.GetPlayerSeat() && mPlayerTurnsID[seat] != 1)
		{
			float curr_power = getPartyPower(seat);
			int outcome;
			if (m_last_power - curr_power < -50f)
			    outcome = 1;
			else if (m_last_power - curr_power > 50f)
			    outcome = -1;
			else
			    outcome = 0;
			if (SoundTrack.instance != null)
			    SoundTrack.instance.updateTrack(outcome);
			m_last_power = curr_power;
		}
		// The flag-moved mark lasts this seat's turn.
		mFlagMoved[seat] = false;
    }

    /// <summary>
    /// Spawns on each usable field the manpower and tankpower it yields per turn for seat,
    /// truncated to whole numbers. Toxic fields and fields at condition zero or below are skipped.
    /// All recruits use the party's average morale, computed once before any spawn.
    /// </summary>
    private void CallUp(int seat, BetterList<MapField> fields)
    {
        float morale_mean = AverageMorale(seat);
        foreach (MapField field in fields)
        {
            if (field.toxic || field.condition <= 0f)
                continue;
            float manpower = field.getManpowerPerTurn(seat);
            float tankpower = field.getTankpowerPerTurn(seat);
            if (manpower > 0 || tankpower > 0)
                spawn(field, (int)manpower, (int)tankpower, morale_mean);
        }
    }

    /// <summary>
    /// A plain mean over the party's armies, not weighted by size. A party with no armies gets 1,
    /// the top of the clamp range.
    /// </summary>
    public float AverageMorale(int seat)
    {
        float morale_mean = 0;
        BetterList<Army> armies = this.GetPartyArmies(seat);
        int army_count = armies.size;
        if (army_count > 0)
        {
            foreach (Army army in armies)
            {
                morale_mean += army.morale;
            }
            morale_mean /= army_count;
        }
        else
        {
            morale_mean = 1;
        }
        return morale_mean;
    }

    /// <summary>
    /// Ignored for null, destroyed or powerless armies and for armies of defeated parties;
    /// otherwise startMove receives the requested split unchanged.
    /// </summary>
    public void makeMove(Army army, MapField field, int manpower, int tankpower)
    {
        if (army != null && !army.isDestroyed() && army.power > 0)
        {
            if (this.isDefeated(army.getParty()))
                return;
            army.startMove(field, manpower, tankpower);
        }
    }

    /// <summary>
    /// Restarts immunity from the current turn and sets morale to 1 for each army of the seat. The
    /// danger flag is cleared only when immunity had already lapsed.
    /// </summary>
    public void giveSpeech(int seat)
    {
        if (!this.isImmune(seat))
            this.mDanger[seat] = false;
        this.mImmunity[seat] = mPlayerTurnsID[seat];
        foreach (Army army in this.GetPartyArmies(seat))
        {
            if (army.getParty() != seat)
                continue;
            army.morale = 1;
        }
    }

    public void armyLandArmy(Army army, bool will_move)
    {
        if (army == null || army.isDestroyed())
            return;
        army.landArmy(will_move);
    }

    /// <summary>
    /// Adds recruits to the field's army or creates a new army. Morale is weighted by manpower: 200
    /// men at 0.5 plus 50 recruits at 1.0 give (100 + 50) / 250 = 0.6. Tank-only recruits leave
    /// morale as it is, and an army with no men takes the recruits' morale.
    /// </summary>
    private void spawn(MapField field, int manpower, int tankpower, float morale)
    {
        if (field.army == null)
        {
            AddArmy(field, manpower, tankpower, morale);
            return;
        }
        else
        {
            if (field.manpower > 0 && manpower > 0)
            {
                field.army.morale = (field.manpower * field.morale + manpower * morale) / (field.manpower + manpower);
            }
            else if (manpower > 0)
            {
                field.army.morale = morale;
            }
            field.army.manpower += manpower;
            field.army.tankpower += tankpower;
        }
    }

    private void AddArmy(MapField field, int men, int tanks, float morale)
    {
        // Stops a second army being created on the same field.
        if (field.army != null) return;
        GameManager.AddArmy(field, men, tanks, morale);
    }

    /// <summary>
    /// Gives field to party_id and returns the seat whose flag field was taken, or -1. On sea only
    /// the owner changes. On land with a new owner it applies morale changes, then grabs each land
    /// neighbour with zero power and a type below Factory that is not already the party's own or
    /// held by a pact partner. Last, it runs the enclosure check on nearby zero-power enemy land.
    /// Borders are redrawn in every land case.
    /// </summary>
    public int takeUpLand(MapField field, int party_id, Army army = null)
    {
        int retVal = -1;
        int orig_party = field.ownedByParty;

        // return if sea
        if (field.isSea())
        {
            field.ownedByParty = party_id;
            return retVal;
        }

        // take up land
        if (orig_party != party_id)
        {
            // Runs while the field still shows its old owner, which partyAcquiresLand reads to
            // detect a flag capture and to skip unowned land.
            retVal = partyAcquiresLand(army, field, party_id);
            if (orig_party >= 0)
                partyLosesLand(field, orig_party);
        }
        field.ownedByParty = party_id;
        if (field.label != null)
			field.label.updateLabel(null);

        // take up surrounded
        if (orig_party != party_id)
        {
            // Collects candidates for the enclosure check: the neighbours of each grabbed field,
            // plus each neighbour that was not grabbed. The list may hold nulls and duplicates;
            // nulls are filtered below, and a duplicate only repeats checkLandClaim.
            BetterList<MapField> surrounded = new BetterList<MapField>();
            for (int j = 0; j < 6; j++)
            {
                MapField neighbor = field.neighbors[j];
                if (neighbor != null && !neighbor.isSea() && neighbor.ownedByParty != party_id && neighbor.power == 0 && neighbor.type < FieldType.Factory
					&& !isPact(party_id, neighbor.ownedByParty))
                {
                    partyAcquiresLand(army, neighbor, party_id);
                    if (field.neighbors[j].ownedByParty >= 0)
                        partyLosesLand(neighbor, neighbor.ownedByParty);
                    neighbor.ownedByParty = party_id;
                    for (int j2 = 0; j2 < 6; j2++)
                        surrounded.Add(neighbor.neighbors[j2]);
                }
                else
                {
                    surrounded.Add(neighbor);
                }
            }
			for (int i = 0; i < surrounded.size; i++)
			{
				if (surrounded[i] != null && !surrounded[i].isSea() && surrounded[i].ownedByParty >= 0 && surrounded[i].ownedByParty != party_id && surrounded[i].power == 0)
					checkLandClaim(surrounded[i], party_id);
            }
        }

        MapControl.instance.doUpdateBorders();
        return retVal;
    }

	/// <summary>
	/// If the connected zero-power region of field's owner is fully bounded by party's land or
	/// dummy fields, all of it passes to party with the usual morale changes. The claimed marks are
	/// cleared afterwards whether the claim succeeded or not, so later searches start fresh.
	/// </summary>
	private void checkLandClaim(MapField field, int party)
	{
		BetterList<MapField> fields = new BetterList<MapField>();
		int old_party = field.ownedByParty;
		if (_checkLandClaim(field, party, old_party, ref fields))
        {
		    for (int i = 0; i < fields.size; i++)
            {
                partyAcquiresLand(null, fields[i], party);
                partyLosesLand(fields[i], old_party);
                fields[i].ownedByParty = party;
            }
		}
		for (int i = 0; i < fields.size; i++)
			fields[i].claimed = false;
	}

	/// <summary>
	/// Depth-first flood fill. Dummy fields and party's fields act as walls that let the search go
	/// on. Any other owner, unowned land included, or a conquered field with power fails the whole
	/// claim and stops the search at once. Each unclaimed conquered field is marked and collected
	/// before its neighbours are visited, so no field is expanded twice.
	/// </summary>
	private bool _checkLandClaim(MapField start, int party, int conquered, ref BetterList<MapField> fields)
	{
		if (start.dummy)
		    return true;
		if (start.ownedByParty != conquered && start.ownedByParty != party)
			return false;
		if (start.ownedByParty == conquered && start.power > 0)
			return false;
		if (!start.claimed && start.ownedByParty == conquered)
		{
			start.claimed = true;
			fields.Add(start);
			for (int i = 0; i < 6; i++)
			{
				if (!_checkLandClaim(start.neighbors[i], party, conquered, ref fields))
					return false;
			}
		}

		return true;
	}

    /// <summary>
    /// Surrender. Clearing the flag makes CheckGameOver count the seat as not alive, and -1 as
    /// conqueror frees its land instead of handing it over. Ignored after game over or for
    /// out-of-range seats.
    /// </summary>
    public void capitulateCountry(int party)
    {
        if (GameManager.isGameOver() || party < 0 || party >= GameSetup.MAX_PARTIES_COUNT)
            return;
        this.SetPartyFlag(party, null);
        this.CheckGameOver(-1, party);
    }

    /// <summary>
    /// Raises morale of party_id's armies by an amount set by field type, from 0.005 for Forest to
    /// 0.1 for City, scaled by getCCondition. A flag field adds 1, restarts the party's immunity
    /// and makes the method return the field's owner; otherwise it returns -1. Unowned fields and
    /// invalid seats give -1 with no effect.
    /// </summary>
    private int partyAcquiresLand(Army army, MapField field, int party_id)
    {
        int result = -1;
        if (party_id < 0 || party_id >= GameSetup.MAX_PARTIES_COUNT) return result;

		if (field.ownedByParty < 0)
			return result;

		float level = 0.005f;
		switch (field.type)
		{
            case FieldType.Forest: level = 0.005f; break;

            case FieldType.Field: level = 0.01f; break;

            case FieldType.Airport: level = 0.05f; break;

            case FieldType.Town: level = 0.05f; break;

            case FieldType.Factory: level = 0.05f; break;

            case FieldType.City: level = 0.1f; break;

		}
		// For example, a City at getCCondition 0.5 gives a gain of 0.05.
		level *= field.getCCondition();
		if (field.hasFlag)
		{
			level += 1f;
			if (!isImmune(party_id))
				mDanger[party_id] = false;
			mImmunity[party_id] = mPlayerTurnsID[party_id];
            result = field.ownedByParty;
            if (army != null)
                changeMorale(army, level);
            foreach (Army army2 in GetPartyArmies(party_id))
            {
                changeMorale(army2, level);
            }
		}
		if (army != null)
			changeMorale(army, level);
		foreach (Army army2 in GetPartyArmies(party_id))
		{
			changeMorale(army2, level);
		}
        return result;
    }

    /// <summary>
    /// Mirrors the gain table with negative values and applies them to every army of party_id. An
    /// immune party loses no morale.
    /// </summary>
    private void partyLosesLand(MapField field, int party_id)
    {
        if (party_id < 0 || party_id >= GameSetup.MAX_PARTIES_COUNT)
            return;
        if (isImmune(party_id))
            return;
		float level = -0.005f;
		switch (field.type)
		{
            case FieldType.Forest: level = -0.005f; break;

            case FieldType.Field: level = -0.01f; break;

            case FieldType.Town: level = -0.05f; break;

            case FieldType.Airport: level = -0.05f; break;

            case FieldType.Factory: level = -0.05f; break;

            case FieldType.City: level = -0.1f; break;

        }
		level *= field.getCCondition();
        foreach (Army army in this.GetPartyArmies(party_id))
        {
            this.changeMorale(army, level);
        }
    }

    /// <summary>
    /// Decreases are skipped while the army's party is immune. Results are clamped to
    /// GameSetup.MIN_MORALE..1, so any gain beyond 1 is lost.
    /// </summary>
    private void changeMorale(Army army, float increase)
    {
        if (army != null)
        {
            if (isImmune(army.getParty()) && increase < 0f)
                return;
            army.morale = Mathf.Clamp(army.morale + increase, GameSetup.MIN_MORALE, 1f);
        }
    }

    /// <summary>
    /// A seat counts as occupied while it still owns its own flag field. A seat with no flag, or
    /// whose flag field has changed hands, is not occupied.
    /// </summary>
    public bool isSeatOccupied(int id)
    {
        MapField field = this.getPartyFlag(id);
        if (field == null) return false;
        return field.ownedByParty == id;
    }

    /// <summary>
    /// Active means occupied and not defeated; the pact queries and CheckGameOver depend on this
    /// count.
    /// </summary>
    public int getActiveSeatsCount()
    {
        int n = 0;
        for (int i = 0; i < GameSetup.MAX_PARTIES_COUNT; i++)
        {
            if (isSeatOccupied(i) && !isDefeated(i))
                n++;
        }
        return n;
    }

    public bool isActiveHumanPlayer(int seat)
    {
        return isSeatOccupied(seat) && !isDefeated(seat) && !TableControl.isAI(seat);
    }

    /// <summary>
    /// Checks the stored pairs in either order and skips entries that are null or shorter than two.
    /// Unlike getPactor and isInPact, it ignores how many seats remain.
    /// </summary>
    public bool isPact(int player_a, int player_b)
    {
        if (this.m_pactors == null)
            return false;
        foreach (int[] pact in m_pactors)
        {
            if (pact == null || pact.Length < 2)
                continue;
            if (pact[0] == player_a && pact[1] == player_b)
                return true;
            if (pact[1] == player_a && pact[0] == player_b)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the partner from the first pair that names player. Returns -1 when no pacts exist or
    /// two or fewer active seats remain, since pacts then no longer apply.
    /// </summary>
    public int getPactor(int player)
    {
        if (this.m_pactors == null)
            return -1;
        if (getActiveSeatsCount() <= 2)
            return -1;
        foreach (int[] pact in m_pactors)
        {
            if (pact == null || pact.Length < 2)
                continue;
            if (pact[0] == player || pact[1] == player)
            {
                if (pact[0] != player)
                    return pact[0];
                return pact[1];
            }
        }
        return -1;
    }

    public bool isInPact(int player)
    {
        if (this.m_pactors == null)
            return false;
        if (getActiveSeatsCount() <= 2)
            return false;
        foreach (int[] pact in m_pactors)
        {
            if (pact == null || pact.Length < 2)
                continue;
            if (pact[0] == player || pact[1] == player)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Requires at least four active seats, an even count, and at least two occupied seats outside
    /// any pact. Four active seats with one existing pair leave two pactless seats, so the result
    /// is true.
    /// </summary>
    public bool newPactsPossible()
    {
        int n_players = getActiveSeatsCount();
        if (n_players < 4)
            return false;
        if (n_players % 2 != 0)
            return false;
        int pactless_players= 0;
        for (int seat = 0; seat < GameSetup.MAX_PARTIES_COUNT; seat++)
        {
            if (isSeatOccupied(seat) && !isInPact(seat))
                pactless_players++;
        }
        if (pactless_players < 2)
            return false;
        return true;
    }

    public void addPact(int player_a, int player_b)
    {
        // A seat may be in only one pact; the pair is ignored if either side already has one.
        if (isInPact(player_a) || isInPact(player_b))
            return;
        if (this.m_pactors == null)
        {
            this.m_pactors = new BetterList<int[]>();
        }
        this.m_pactors.Add(new int[] { player_a, player_b });
        return;
    }

    private void deletePactWithPactor(int pactor)
    {
        if (this.m_pactors == null) return;
        // Walks from the end so that RemoveAt does not skip the next entry.
        for (int i = (this.m_pactors.size - 1); i >= 0; i--)
        {
            if (m_pactors[i][0] == pactor || m_pactors[i][1] == pactor)
            {
                this.m_pactors.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Writes a count byte followed by two seat bytes per pair. The count and the seats are cast to
    /// byte, so they must fit in 0..255. An empty or missing list is written as a single zero.
    /// </summary>
    public void serializePacts(System.IO.BinaryWriter buffer)
    {
        if (this.m_pactors == null || this.m_pactors.size < 1)
        {
            buffer.Write((byte)0);
            return;
        }
        buffer.Write((byte)this.m_pactors.size);
        for (int i = 0; i < this.m_pactors.size; i++)
        {
            buffer.Write((byte)this.m_pactors[i][0]);
            buffer.Write((byte)this.m_pactors[i][1]);
        }
        return;
    }

    /// <summary>
    /// Reads the format written by serializePacts and replaces the whole list. Each pair that
    /// includes the local seat shows the pact notice for the partner, so existing pacts are
    /// announced again each time a list arrives.
    /// </summary>
    public void deserializePacts(System.IO.BinaryReader buffer)
    {
        int n = buffer.ReadByte();
        if (n <= 0)
        {
            // A zero count means every pact was dropped.
            this.m_pactors = null;
            return;
        }
        this.m_pactors = new BetterList<int[]>();
        for (int i = 0; i < n; i++)
        {
            int p1 = buffer.ReadByte();
            int p2 = buffer.ReadByte();
            if (p1 == TableControl.getLocalPlayerSeat())
            {
                GameManager.instance.pact_info.show(p2);
            }
            else if (p2 == TableControl.getLocalPlayerSeat())
            {
                GameManager.instance.pact_info.show(p1);
            }
            this.m_pactors.Add(new int[] { p1, p2 });
        }
    }

    /// <summary>
    /// Flag field per seat, set in initialize and cleared on capitulation.
    /// </summary>
    private MapField[] mFlags;
    private MapData m_map;
    private bool[] mDefeated;
    private BetterList<Army>[] mArmies;
    /// <summary>
    /// Per-seat capacity recomputed by UpdatePartiesFields.
    /// </summary>
    private int[] mCapacity;
    private BetterList<MapField> mTowers;
    /// <summary>
    /// Turn counter value at which each seat's immunity last started.
    /// </summary>
    private int[] mImmunity;
    private bool[] mDanger;
    private BetterList<MapField> mAirports;
    private BetterList<MapField>[] mPartyAirports;
    private BetterList<MapField>[] mPartyFields;
    /// <summary>
    /// Count of EndTurn calls per seat; sets immunity length and the every-second-turn border
    /// spread.
    /// </summary>
    private int[] mPlayerTurnsID;
    /// <summary>
    /// Set by SetFlagMoved and reset at the end of the seat's EndTurn.
    /// </summary>
    private bool[] mFlagMoved;
    private BetterList<int>[] mConquests;
    /// <summary>
    /// The local player's getPartyPower at the end of their previous turn.
    /// </summary>
    private float m_last_power;
	/// <summary>
	/// Pact pairs as two-seat arrays; null means no pacts.
	/// </summary>
	private BetterList<int[]> m_pactors;
}
