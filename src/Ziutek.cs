/*
 * Drives the computer-controlled seats. The first newTurn that passes its host check splits the
 * land into areas by flood fill, and each live party gets a value and a best target field per
 * area; updateAreaOfField refreshes these on demand. Each newTurn then hands out orders
 * round-robin: for every order slot, each eligible AI seat may try a nuke and a bomb on its
 * current target's owner, then makeMove picks one move. makeMove chooses among a ranked-area
 * opening, flag defense, flag attacks, morale raids and the best-valued area, and every army order
 * ends in moveArmy. All per-seat arrays are indexed by seat and switch phases on m_move_id; Start
 * must run first, and only that counter is serialized.
 */
using UnityEngine;

/// <summary>
/// Keeps one controller in a static field for other code to reach through instance; instance stays
/// null until Start runs, and each Start overwrites it.
/// </summary>
public class Ziutek : MonoBehaviour
{
    private static Ziutek m_instance;

    /// <summary>
    /// Orders taken per seat; newTurn increments it after every makeMove call, even when no order
    /// came out. Multiples of MAX_ORDERS_PER_TURN mark phases: defense is allowed from 1x, flag
    /// armies can serve opening targets only up to 1x, path cutting and morale raids start past 3x,
    /// and the ranked opening and the airport and factory bonus last below 4x.
    /// </summary>
    public int[] m_move_id;

    /// <summary>
    /// Per seat, the field whose owner tryBomb and tryNuke strike and against which
    /// getRelativeFieldValue measures distances; defendFlag points it at an attacker's flag, and
    /// makeMove points it at the nearest enemy flag once the old one has lost its flag.
    /// </summary>
    private MapField[] m_current_target;
    /// <summary>
    /// Per seat count of defensive orders: urgent threats reset it to 0, every order from
    /// defendFlag adds 1, and makeMove subtracts 1 (never below 0) when defense gives no order;
    /// defense only looks for threats while it is at most MAX_ORDERS_PER_TURN.
    /// </summary>
    private int[] m_defense_turns;

    /// <summary>
    /// Flooded land areas; the position of each inner list is the value scanArea stores in
    /// MapField.area for its fields.
    /// </summary>
    private BetterList<BetterList<MapField>> m_areas;
    /// <summary>
    /// Per seat, one summed getRelativeFieldValue per area index, built in scanArea and rebuilt by
    /// updateAreaOfField; seats already defeated during the scan get no entries.
    /// </summary>
    private BetterList<float>[] m_area_values;
    /// <summary>
    /// Per seat, the field in each area that checkTarget found worth the most to that seat;
    /// makeMove sends armies to these fields.
    /// </summary>
    private BetterList<MapField>[] m_area_best_target;

    /// <summary>
    /// Per seat, the latest destinations accepted by registerTask, oldest first and capped at
    /// MAX_ORDERS_PER_TURN * 4 entries; defendFlag and improveMorale use taskSetToComplete to skip
    /// fields already listed here.
    /// </summary>
    private BetterList<MapField>[] m_recent_moves;

    public static Ziutek instance
    {
        get
        {
            return m_instance;
        }
    }

    /// <summary>
    /// Counts the fields flooded into the area; area indexes m_areas in the order newTurn built
    /// them.
    /// </summary>
    public int getAreaSize(int area)
    {
        return m_areas[ area ].size;
    }

    /// <summary>
    /// Reads the value computed for seat 0 only, whatever seat is asking.
    /// </summary>
    public float getAreaValue(int area)
    {
        return m_area_values[ 0 ][ area ];
    }

    /// <summary>
    /// Allocates every per-seat array with MAX_PARTIES_COUNT slots and empty lists. The areas stay
    /// empty here and are built by the first newTurn that passes its host check, so newTurn must
    /// not run before Start.
    /// </summary>
    private void Start()
    {
        m_instance = this;

        m_move_id = new int[ GameSetup.MAX_PARTIES_COUNT ];

        m_current_target = new MapField[ GameSetup.MAX_PARTIES_COUNT ];
        m_defense_turns = new int[ GameSetup.MAX_PARTIES_COUNT ];

        m_areas = new BetterList<BetterList<MapField>>();
        m_recent_moves = new BetterList<MapField>[ GameSetup.MAX_PARTIES_COUNT ];
        m_area_best_target = new BetterList<MapField>[ GameSetup.MAX_PARTIES_COUNT ];
        m_area_values = new BetterList<float>[ GameSetup.MAX_PARTIES_COUNT ];

        for ( int i = 0; i < GameSetup.MAX_PARTIES_COUNT; i++ )
        {
            m_area_values[ i ] = new BetterList<float>();
            m_area_best_target[ i ] = new BetterList<MapField>();
            m_recent_moves[ i ] = new BetterList<MapField>();
        }
    }

    public void newTurn()
    {
        // Only the host or a singleplayer game runs the AI, so other clients never issue AI
        // orders; makeMove repeats the same check.
        if ( !GameManager.isGameStarted() || ( !TNManager.isHosting && !GameManager.instance.isSingleplayer() ) )
            return;
        
        // Builds the areas once. Each land field that is neither sea nor mountains and still has
        // area -1 seeds a new flood, whose id is m_areas.size before the Add, so ids match list
        // positions; scanArea marks every field it takes, so later cells of this loop skip them.
        if ( m_areas.size == 0 )
        {
            int MAX_X = MapControl.instance.width;
            int MAX_Y = MapControl.instance.height;

            for ( int x = 0; x < MAX_X; x++ )
                for ( int y = 0; y < MAX_Y; y++ )
                {
                    MapField field = MapControl.instance.getField( x, y );
                    if ( !field.isSea() && !field.isMountains() && field.area == -1 )
                    {
                        BetterList<MapField> list = new BetterList<MapField>();
                        scanArea( field, m_areas.size, list );
                        m_areas.Add( list );
                    }
                }
        }

        MapControl.instance.highlightFieldsBomb( true, true );
        MapControl.instance.highlightFieldsNuke( true, false, true );
        
        // Order slots form the outer loop and seats the inner one, so each AI seat gets one order
        // per pass instead of all its orders in a row. A seat takes part only while it is AI,
        // holds land, is not defeated and has orders left.
        for ( int order_id = 0; order_id < GameSetup.MAX_ORDERS_PER_TURN; order_id++ )
        {
			for ( int seat = 0; seat < GameSetup.MAX_PARTIES_COUNT; seat++ )
                if ( TableControl.isAI( seat ) && GameManager.getGameLogic().getPartyArea( seat ) > 0 && !GameManager.getGameLogic().isDefeated( seat ) && GameManager.getOrdersLeft( seat ) > 0 )
                {
                    // Air strikes need strikes left, the turn at or past AIR_ATTACKS_START_TURN,
                    // and at least one airport; the nuke is tried before the bomb in the same
                    // pass.
                    if ( GameManager.getNukesLeft( seat ) > 0 && GameManager.turnID >= GameSetup.AIR_ATTACKS_START_TURN && GameManager.getGameLogic().getPartyAirports( seat ) != null && GameManager.getGameLogic().getPartyAirports( seat ).size > 0 )
                        tryNuke( seat );
                    
                    if ( GameManager.getBombsLeft( seat ) > 0 && GameManager.turnID >= GameSetup.AIR_ATTACKS_START_TURN && GameManager.getGameLogic().getPartyAirports( seat ) != null && GameManager.getGameLogic().getPartyAirports( seat ).size > 0 )
                        tryBomb( seat );
                    
                    makeMove( seat );
                    m_move_id[ seat ]++;
                }
        }
    }

    /// <summary>
    /// Bombs an army of the party owning this seat's current target; does nothing without a target
    /// or when the target field is unowned.
    /// </summary>
    private void tryBomb( int seat )
    {
        if ( m_current_target[ seat ] == null )
            return;

        if ( m_current_target[ seat ].ownedByParty == -1 )
            return;

        int enemy = m_current_target[ seat ].ownedByParty;

        BetterList<Army> armies = GameManager.getGameLogic().GetPartyArmies( enemy );
        Army use = null;
        for ( int i = 0; i < armies.size; i++ )
        {
            // Looks for the strongest army at 750 power or more whose field the seat can bomb; on
            // equal power the later army wins, and once the chosen army stands on a field owned by
            // this seat it is kept. Example: bombable armies of 800, 1200 and 900 give the 1200
            // one, and an army of 700 is never chosen.
            if ( armies[ i ].power < 750 )
                continue;

            if ( use != null && use.power > armies[ i ].power )
                continue;

            if ( use != null && use.@field.ownedByParty == seat )
                continue;

            if ( armies[ i ].@field.can_bomb[ seat ] )
                use = armies[ i ];
        }

        if ( use != null )
            GameManager.instance.bombAttack( use.@field, seat );
    }

    /// <summary>
    /// Same scan as tryBomb with a 1250 power floor, the can_nuke flag and no check on who owns the
    /// chosen army's field. Example: of two armies of 1300 and 2000 that can both be nuked, the
    /// 2000 one is hit.
    /// </summary>
    private void tryNuke( int seat )
    {
        if ( m_current_target[ seat ] == null )
            return;

        if ( m_current_target[ seat ].ownedByParty == -1 )
            return;

        int enemy = m_current_target[ seat ].ownedByParty;

        BetterList<Army> armies = GameManager.getGameLogic().GetPartyArmies( enemy );
        Army use = null;
        for ( int i = 0; i < armies.size; i++ )
        {
            if ( armies[ i ].power < 1250 )
                continue;

            if ( use != null && use.power > armies[ i ].power )
                continue;

            if ( armies[ i ].@field.can_nuke[ seat ] )
                use = armies[ i ];
        }

        if ( use != null )
            GameManager.instance.nukeAttack( use.@field, seat );
    }

    /// <summary>
    /// Handles threats around the seat's own flag and returns true when it took the order; it also
    /// sets danger when enemy power is near. armies is never empty here because makeMove returns
    /// early otherwise, so the morale average has a nonzero divisor.
    /// </summary>
    private bool defense( BetterList<Army> armies, int seat, float total_morale, ref bool danger )
    {
        MapField flag_field = GameManager.getGameLogic().getPartyFlag( seat );

        // A speech is given when average morale is below 0.35 and speeches remain; the method goes
        // on to the threat checks either way.
        if ( total_morale / armies.size < 0.35f && GameManager.getSpeechesLeft( seat ) > 0 )
        {
            GameManager.instance.giveSpeech( seat );
            GameManager.takeAISpeech( seat );
        }

        // Threat checks are skipped on easy and once this seat has made more than
        // MAX_ORDERS_PER_TURN defensive orders without a reset.
        if ( m_defense_turns[ seat ] <= GameSetup.MAX_ORDERS_PER_TURN && !GameManager.easy )
        {
            BetterList<Army> enemy_armies = new BetterList<Army>();
            BetterList<Army> own_armies = new BetterList<Army>();
            bool airport = false;

            // Scans a 17 by 17 square of map cells centred on the flag; null cells are skipped.
            for ( int x = flag_field.map_x - 8; x <= flag_field.map_x + 8; x++ )
                for ( int y = flag_field.map_y - 8; y <= flag_field.map_y + 8; y++ )
                {
                    MapField field = MapControl.instance.getField( x, y );

                    if ( field == null )
                        continue;

                    // Any foreign-owned airport in the square counts as a threat by itself.
                    if ( field.ownedByParty != seat && field.ownedByParty >= 0 && field.type == FieldType.Airport )
                        airport = true;

                    // Armies on fields not owned by this seat and not covered by a pact count as
                    // enemies; this seat's own armies count only when standing still.
                    if ( field.ownedByParty != seat && field.army != null && !GameManager.getGameLogic().isPact( seat, field.ownedByParty ) )
                        enemy_armies.Add( field.army );
                    else if ( field.ownedByParty == seat && field.army != null && !field.army.isMoving() )
                        own_armies.Add( field.army );
                }

            float enemy_power = 0;
            float friend_power = 0;
            float highest = 0;

            for ( int i = 0; i < enemy_armies.size; i++ )
            {
                enemy_power += enemy_armies[ i ].power;

                float this_power = enemy_armies[ i ].power;
                if ( this_power > highest )
                    highest = this_power;
            }

            for ( int i = 0; i < own_armies.size; i++ )
                friend_power += own_armies[ i ].power;

            // danger goes back to makeMove, where it keeps a flag army at home.
            if ( enemy_power > 0 )
                danger = true;

            // A threat exists when a foreign airport is near or enemy power exceeds half of flag
            // power times morale; it is urgent when enemy power also exceeds the flag's power.
            // Example: flag power 1000 and morale 0.8 give a threshold of 400, so 500 is a threat
            // and 1100 is urgent. A non-urgent threat first tries attack and only defends if
            // attack moved nothing.
            if ( airport || enemy_power > flag_field.power * flag_field.morale * 0.5f )
            {
                bool urgent = airport || enemy_power > flag_field.power;

                if ( urgent )
                    m_defense_turns[ seat ] = 0;

                if ( urgent || !attack( armies, seat ) )
                    return defendFlag( seat, enemy_armies, own_armies, armies, urgent );
            }
        }

        return false;
    }

    /// <summary>
    /// Answers a threat to the flag using cea, the enemy armies found near it, and coa, the seat's
    /// own idle armies there; returns true when it moved something.
    /// </summary>
    private bool defendFlag( int seat, BetterList<Army> cea, BetterList<Army> coa, BetterList<Army> armies, bool urgent )
    {
        MapField flag_field = GameManager.getGameLogic().getPartyFlag( seat );

        // Run with do_not_move set, attack only refreshes each army's attacker tag, which the
        // counter-attacker choice below reads.
        attack( coa, seat, true );

        Army counter_attack_with = null;
        MapField to_defend = null;
        bool airport = false;

        if ( cea.size > 0 )
        {
            for ( int i = 0; i < cea.size; i++ )
            {
                if ( cea[ i ].@field.type == FieldType.Airport )
                    airport = true;

                // Chooses the enemy field to hit: the first one seen, else a stronger one. Once an
                // army on an airport has been seen, a non-airport choice is always replaced, and
                // power can only win for airport fields. Fields already in the recent task list
                // are skipped.
                if ( ( to_defend == null || ( to_defend.type != FieldType.Airport && airport ) || to_defend.power < cea[ i ].power && ( !airport || cea[ i ].@field.type == FieldType.Airport ) ) && !taskSetToComplete( cea[ i ].@field, seat ) )
                    to_defend = cea[ i ].@field;
            }

            if ( to_defend != null )
            {
                // The attacker's flag becomes this seat's target for later bombing, nuking and
                // field values.
                m_current_target[ seat ] = GameManager.getGameLogic().getPartyFlag( to_defend.ownedByParty );

                for ( int i = 0; i < coa.size; i++ )
                {
                    Army me = coa[ i ];
                    
                    // Armies that are moving, holding the flag, or tagged as attacking an enemy
                    // flag are not used for the counter-attack.
                    if ( me.isMoving() || me.@field.hasFlag || me.attacker >= 0 )
                        continue;

                    if ( me != null )
                    {
                        // Keeps the first candidate and switches only to a stronger army that is
                        // at least as close to the enemy field.
                        if ( counter_attack_with == null || ( me.power > counter_attack_with.power && distance( me.@field, to_defend ) <= distance( counter_attack_with.@field, to_defend ) ) )
                            counter_attack_with = me;
                    }
                }

                // Counter-attacks with full force only when the enemy army there is weaker than
                // the flag. Otherwise, for urgent threats, the flag is moved if possible, and
                // failing that the counter-attacker falls back onto the flag.
                if ( counter_attack_with != null && to_defend.army.power < flag_field.power )
                {
                    moveArmy( counter_attack_with, to_defend, seat, 1.0f );

                    m_defense_turns[ seat ]++;
                    return true;
                }
                else if ( urgent )
                {
                    bool flag_moved = false;
                    // Moving the flag needs an army on the flag field and flag moves left.
                    if ( flag_field.army != null && GameManager.GetFlagMoves( seat ) > 0 )
                    {
                        BetterList<MapField> mine = GameManager.getGameLogic().GetPartyFields( seat );
                        float least_enemy = 0;
                        MapField safest = null;

                        foreach ( MapField my_field in mine )
                        {
                            // Candidates are own fields of type City or above in FieldType's
                            // declared order, whose friendlyParty is this seat and which hold no
                            // flag, and which can be reached within MAX_PATH_LENGTH.
                            if ( my_field.type < FieldType.City || my_field.friendlyParty != seat || my_field.hasFlag )
                                continue;

                            MapField[] path = PathFinder.findPath( flag_field, my_field, null, seat, false, false );
                            if ( path == null )
                                continue;

                            if ( PathFinder.getPathTime( path, 0 ) > GameSetup.MAX_PATH_LENGTH )
                                continue;

                            float need_at_work = 0;
                            for ( int i = 0; i < path.Length; i++ )
                            {
                                // Sums the power of the non-owned fields on the path.
                                if ( path[ i ].ownedByParty != seat )
                                    need_at_work += path[ i ].power;
                            }

                            // The flag's power must cover every foreign field on the route; what
                            // remains, flag power minus that sum, is the bar the new site is
                            // measured against.
                            if ( need_at_work > flag_field.power )
                                continue;

                            // Rejects a site if any foreign field within 6 cells has more power
                            // than that remainder, and otherwise sums the foreign power there.
                            // Example: flag power 1000 and 300 on the route leave 700, so a
                            // foreign field of 800 nearby rules the site out.
                            bool check = false;
                            float enemyp = 0;
                            for ( int x = my_field.map_x - 6; x <= my_field.map_x + 6; x++ )
                            {
                                for ( int y = my_field.map_y - 6; y <= my_field.map_y + 6; y++ )
                                {
                                    MapField field = MapControl.instance.getField( x, y );

                                    if ( field == null )
                                        continue;

                                    if ( field.ownedByParty == seat )
                                        continue;

                                    if ( field.power > flag_field.power - need_at_work )
                                    {
                                        check = true;
                                        break;
                                    }

                                    enemyp += field.power;
                                }

                                if ( check )
                                    break;
                            }

                            if ( !check )
                            {
                                // Keeps the site with the least nearby foreign power; the first
                                // accepted site wins ties.
                                if ( safest == null || least_enemy > enemyp )
                                {
                                    safest = my_field;
                                    least_enemy = enemyp;
                                }
                            }
                        }

                        if ( safest != null )
                        {
                            flag_moved = true;

                            // With move_flag true, moveArmy sends the whole route without cutting
                            // it and passes move_flag on to setPath.
                            moveArmy( flag_field.army, safest, seat, 1.0f, true );
                            m_defense_turns[ seat ]++;
                            return true;
                        }
                    }

                    if ( !flag_moved && counter_attack_with != null )
                    {
                        moveArmy( counter_attack_with, flag_field, seat, 1.0f );

                        m_defense_turns[ seat ]++;
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Tags each idle army with the enemy whose flag lies within 12 cells on both axes. When
    /// do_not_move is false, it also moves the army that is at least as strong as such a flag and
    /// nearest to it. Returns true once moveArmy was called, even if moveArmy then issued nothing.
    /// </summary>
    private bool attack( BetterList<Army> armies, int seat, bool do_not_move = false )
    {
        Army what_to_move = null;
        MapField to_where = null;
        int range = 12;

        for ( int i = 0; i < armies.size; i++ )
        {
            if ( armies[ i ].isMoving() )
                continue;

            // Flag-holding armies are never sent and lose their tag.
            if ( armies[ i ].@field.hasFlag )
            {
                armies[ i ].attacker = -1;
                continue;
            }

            int enemy = -1;
            armies[ i ].attacker = -1;

            for ( int j = 0; j < GameSetup.MAX_PARTIES_COUNT; j++ )
            {
                // Only live, non-pact parties whose flag field they still own are considered.
                if ( j == seat || GameManager.getGameLogic().isPact( seat, j ) || GameManager.getGameLogic().isDefeated( j ) )
                    continue;

                MapField flag_f = GameManager.getGameLogic().getPartyFlag( j );
                if ( flag_f == null || flag_f.ownedByParty != j )
                    continue;

                if ( flag_f.map_x - range <= armies[ i ].@field.map_x && armies[ i ].@field.map_x <= flag_f.map_x + range && flag_f.map_y - range <= armies[ i ].@field.map_y && armies[ i ].@field.map_y <= flag_f.map_y + range )
                {
                    enemy = j;

                    // When several enemy flags are in range, the last one in seat order becomes
                    // the tag.
                    if ( do_not_move || armies[ i ].power < flag_f.power )
                        continue;

                    // Prefers the army and flag pair with the shortest distance. Example: 1500
                    // power at distance 5 from a 1200 flag loses to 1300 power at distance 3 from
                    // a 1000 flag.
                    if ( what_to_move == null || distance( what_to_move.@field, to_where ) > distance( armies[ i ].@field, flag_f ) )
                    {
                        what_to_move = armies[ i ];
                        to_where = flag_f;
                    }
                }
            }

            // The tag is read by makeMove, moveArmy and getRelativeFieldValue; -1 means no enemy
            // flag is in range.
            armies[ i ].attacker = enemy;
        }

        if ( what_to_move != null )
        {
            moveArmy( what_to_move, to_where, seat, 1.0f );
            return true;
        }

        return false;
    }

    /// <summary>
    /// Sends an idle, non-flag army into the closest nearby field it outpowers. Each army scans the
    /// 8 cells around itself and skips fields already in the recent task list.
    /// </summary>
    private bool improveMorale( int seat, BetterList<Army> armies )
    {
        Army what_to_move = null;
        MapField to_where = null;
        float best_distance = 100.0f;
        
        for ( int i = 0; i < armies.size; i++ )
        {
            if ( armies[ i ].isMoving() || armies[ i ].@field.hasFlag )
                continue;

            for ( int x = armies[ i ].@field.map_x - 8; x <= armies[ i ].@field.map_x + 8; x++ )
                for ( int y = armies[ i ].@field.map_y - 8; y <= armies[ i ].@field.map_y + 8; y++ )
                {
                    MapField field = MapControl.instance.getField( x, y );

                    if ( field == null )
                        continue;

                    if ( taskSetToComplete( field, seat ) )
                        continue;

                    // Any field not owned by this seat, pact partners included, qualifies if it
                    // holds an army and this army's power is above the field's power. The starting
                    // 100 does not limit the first pick, because an empty choice is always filled.
                    if ( field.ownedByParty != seat && field.army != null && armies[ i ].power > field.power )
                        if ( what_to_move == null || distance( armies[ i ].@field, field ) < best_distance )
                        {
                            what_to_move = armies[ i ];
                            to_where = field;
                            best_distance = distance( armies[ i ].@field, field );
                        }
                }
        }
        
        if ( what_to_move != null && to_where != null )
        {
            moveArmy( what_to_move, to_where, seat, 1.0f );
            return true;
        }

        return false;
    }

    /// <summary>
    /// Issues at most one order for seat. Early orders follow the ranked areas; after that it tries
    /// defense, a flag attack, a morale raid, and finally the strongest free army toward the best
    /// area. Each branch that issues or attempts an order returns, so later branches run only if
    /// earlier ones found nothing.
    /// </summary>
    private void makeMove
        ( int seat )
    {
        if ( !TableControl.isAI( seat ) || ( !TNManager.isHosting && !GameManager.instance.isSingleplayer() ) )
            return;

        MapField flag_field = GameManager.getGameLogic().getPartyFlag( seat );

        Army what_to_move = null;
        bool danger = false;

        BetterList<Army> armies = GameManager.getGameLogic().GetPartyArmies( seat );

        // A seat with no armies does nothing, which also keeps the morale average below from
        // dividing by zero.
        if ( armies.size <= 0 )
            return;

        float total_morale = 0.0f;
        for ( int i = 0; i < armies.size; i++ )
            total_morale += armies[ i ].morale;

        // With MAX_ORDERS_PER_TURN = 4, ORDERS = 16, so the first 16 orders follow the ranked area
        // list.
        int ORDERS = GameSetup.MAX_ORDERS_PER_TURN * 4;

        if ( m_move_id[ seat ] < ORDERS )
        {
            // Defense is skipped for the first MAX_ORDERS_PER_TURN orders of the opening.
            if ( m_move_id[ seat ] >= GameSetup.MAX_ORDERS_PER_TURN && defense( armies, seat, total_morale, ref danger ) )
                return;

            // Insertion-sorts area values into a descending top list of ORDERS entries, together
            // with each area's best target. An equal value goes ahead of earlier ones, and
            // anything pushed past the end is dropped. Example: area values 5, 9, 7 give the order
            // 9, 7, 5, that is, areas 1, 2, 0.
            float[] to_do_values = new float[ ORDERS ];
            MapField[] to_do = new MapField[ ORDERS ];

            for ( int i = 0; i < m_area_values[ seat ].size; i++ )
            {
                float value = m_area_values[ seat ][ i ];

                for ( int j = 0; j < ORDERS; j++ )
                {
                    if ( to_do[ j ] == null )
                    {
                        to_do_values[ j ] = value;
                        to_do[ j ] = m_area_best_target[ seat ][ i ];
                        break;
                    }

                    if ( value >= to_do_values[ j ] )
                    {
                        for ( int k = ORDERS - 1; k >= j + 1; k-- )
                        {
                            to_do_values[ k ] = to_do_values[ k - 1 ];
                            to_do[ k ] = to_do[ k - 1 ];
                        }

                        to_do_values[ j ] = value;
                        to_do[ j ] = m_area_best_target[ seat ][ i ];
                        break;
                    }
                }
            }

            // Order number m_move_id picks the matching rank, so the opening sends armies to the
            // best areas one by one. A null slot, which appears when there are fewer areas than
            // ranks, falls through to the later logic.
            if ( to_do[ m_move_id[ seat ] ] != null )
            {
                MapField to_where = to_do[ m_move_id[ seat ] ];

                for ( int i = 0; i < armies.size; i++ )
                {
                    if ( armies[ i ].isMoving() )
                        continue;

                    // The nearest idle army is chosen, measured with MapField.distance; once
                    // m_move_id exceeds MAX_ORDERS_PER_TURN, the flag army is left out.
                    if ( m_move_id[ seat ] > GameSetup.MAX_ORDERS_PER_TURN && armies[ i ].@field.hasFlag )
                        continue;

                    if ( what_to_move == null || what_to_move.@field.distance( to_where ) > armies[ i ].@field.distance( to_where ) )
                        what_to_move = armies[ i ];
                }
            }

            if ( what_to_move != null )
            {
                // An army whose earlier destination is still not owned by this seat goes on there
                // first. A flag army sends half its force on such a trip and only a quarter to a
                // fresh opening target.
                if ( what_to_move.aiDest != null && what_to_move.aiDest.ownedByParty != seat )
                {
                    moveArmy( what_to_move, what_to_move.aiDest, seat, what_to_move.@field.hasFlag ? 0.5f : 1.0f );
                    return;
                }

                moveArmy( what_to_move, to_do[ m_move_id[ seat ] ], seat, what_to_move.@field.hasFlag ? 0.25f : 1.0f );
                return;
            }
        }

        if ( defense( armies, seat, total_morale, ref danger ) )
            return;

        // Reached only when defense took no order, so the defense counter decays by one toward 0.
        m_defense_turns[ seat ]--;

        if ( m_defense_turns[ seat ] < 0 )
            m_defense_turns[ seat ] = 0;
        
        if ( attack( armies, seat ) )
            return;

        // Morale raids happen only past three turns' worth of orders, with average morale under
        // 0.7, and not on easy.
        if ( m_move_id[ seat ] > GameSetup.MAX_ORDERS_PER_TURN * 3 && total_morale / armies.size < 0.7f && !GameManager.easy )
        {
            if ( improveMorale( seat, armies ) )
                return;
        }

        MapField should_attack = null;
        float least_distance = -1.0f;

        // Picks the nearest live, non-pact enemy flag still owned by its party; on an equal
        // distance the current target is chosen, so it is kept on ties.
        for ( int i = 0; i < GameSetup.MAX_PARTIES_COUNT; i++ )
        {
            if ( i == seat || GameManager.getGameLogic().isPact( seat, i ) || GameManager.getGameLogic().isDefeated( i ) )
                continue;

            MapField flag_field1 = GameManager.getGameLogic().getPartyFlag( i );
            if ( flag_field1 == null || flag_field1.ownedByParty != i )
                continue;

            if ( least_distance == -1.0f )
            {
                should_attack = flag_field1;
                least_distance = distance( flag_field, flag_field1 );
            }
            else
            {
                float d = distance( flag_field, flag_field1 );

                if ( ( d == least_distance && flag_field1 == m_current_target[ seat ] ) || d < least_distance )
                {
                    should_attack = flag_field1;
                    least_distance = d;
                }
            }
        }

        // The current target is replaced only when missing or when its field no longer holds a
        // flag, so a target set by defendFlag stays while that flag stands.
        if ( should_attack != null )
            if ( m_current_target[ seat ] == null || !m_current_target[ seat ].hasFlag )
                m_current_target[ seat ] = should_attack;

        float best_value = 0.0f;
        int use_area = -1;

        float best_power = 0;
        what_to_move = null;

        for ( int i = 0; i < armies.size; i++ )
        {
            if ( armies[ i ].isMoving() )
                continue;

            // A flag army under 4000 power (or in danger) stays home while the seat has over 3 armies.
            if ( armies[ i ].@field.hasFlag && ( ( armies[ i ].power < 4000 || danger ) && armies.size > 3 ) )
                continue;

            // An army tagged against an enemy flag waits while its waitForReinforcement mark is
            // within MAX_ORDERS_PER_TURN * 4 orders and its power is under 1.5 times that flag's
            // power. Example: against a 1000-power flag it waits while below 1500 power.
            if ( armies[ i ].attacker >= 0 )
            {
                MapField enemy_flag = GameManager.getGameLogic().getPartyFlag( armies[ i ].attacker );

                if ( enemy_flag != null && armies[ i ].waitForReinforcement >= 0 && m_move_id[ seat ] - armies[ i ].waitForReinforcement <= GameSetup.MAX_ORDERS_PER_TURN * 4 && armies[ i ].power < enemy_flag.power * 1.5f )
                    continue;

                // Once the wait window has passed, the mark is cleared to -1.
                if ( m_move_id[ seat ] - armies[ i ].waitForReinforcement > GameSetup.MAX_ORDERS_PER_TURN * 4 )
                    armies[ i ].waitForReinforcement = -1;
            }

            // Picks the strongest eligible army.
            float this_value = armies[ i ].power;

            if ( what_to_move == null )
            {
                what_to_move = armies[ i ];
                best_power = this_value;
            }
            else
            {
                if ( this_value > best_power )
                {
                    what_to_move = armies[ i ];
                    best_power = this_value;
                }
            }
        }

        // No order when every army is moving, waiting or kept home.
        if ( what_to_move == null )
            return;
        
        if ( what_to_move.aiDest != null && what_to_move.aiDest.ownedByParty != seat )
        {
            moveArmy( what_to_move, what_to_move.aiDest, seat, what_to_move.@field.hasFlag ? 0.5f : 1.0f );
            return;
        }

        // Otherwise the old destination is dropped and a fresh area is chosen.
        what_to_move.aiDest = null;

        // Picks the area with the highest value whose target is not where the army stands; a
        // waiting army ignores areas whose target this seat already owns. best_value starts at 0,
        // so areas worth 0 or less are never chosen, and no order is given if none is positive.
        for ( int i = 0; i < m_area_values[ seat ].size; i++ )
        {
            if ( what_to_move.waitForReinforcement >= 0 && m_move_id[ seat ] - what_to_move.waitForReinforcement <= GameSetup.MAX_ORDERS_PER_TURN * 4 && m_area_best_target[ seat ][ i ].ownedByParty == seat )
                continue;

            if ( m_move_id[ seat ] - what_to_move.waitForReinforcement > GameSetup.MAX_ORDERS_PER_TURN * 4 )
                what_to_move.waitForReinforcement = -1;

            if ( m_area_values[ seat ][ i ] > best_value && m_area_best_target[ seat ][ i ] != what_to_move.@field )
            {
                best_value = m_area_values[ seat ][ i ];
                use_area = i;
            }
        }

        if ( use_area < 0 )
            return;

        // When the target is an own field whose army is tagged against an enemy flag, that army is
        // marked to wait from this order, so it holds until the reinforcement arrives.
        if ( m_area_best_target[ seat ][ use_area ].ownedByParty == seat && m_area_best_target[ seat ][ use_area ].army != null )
            if ( m_area_best_target[ seat ][ use_area ].army.attacker >= 0 )
                m_area_best_target[ seat ][ use_area ].army.waitForReinforcement = m_move_id[ seat ];

        moveArmy( what_to_move, m_area_best_target[ seat ][ use_area ], seat, what_to_move.@field.hasFlag ? 0.5f : 1.0f );
    }

    /// <summary>
    /// Flood-fills one area in waves through the six neighbor slots, taking land fields with area
    /// -1. Growth stops after a wave that adds nothing or that leaves 40 or more fields; since a
    /// whole wave is added at once, an area can end above 40. Each field's value is then added to
    /// every live party's total for the area, and checkTarget updates its best target.
    /// </summary>
    private void scanArea( MapField start_from, int area_id, BetterList<MapField> list )
    {
        start_from.area = area_id;
        list.Add( start_from );

        int i = 0;
        bool can = true;

        while ( list.size < 40 && can )
        {
            can = false;
            // i and s bound the latest wave, so each field's neighbors are examined once.
            int s = list.size;

            for ( int j = i; j < s; j++ )
                for ( int l = 0; l < 6; l++ )
                {
                    MapField field = list[ j ].neighbors[ l ];

                    if ( field == null )
                        continue;

                    if ( field.isSea() || field.isMountains() )
                        continue;

                    if ( field.area == -1 )
                    {
                        field.area = area_id;
                        list.Add( field );
                        can = true;
                    }
                }

            i = s;
        }

        for ( int j = 0; j < list.size; j++ )
            for ( int s = 0; s < GameSetup.MAX_PARTIES_COUNT; s++ )
            {
                if ( GameManager.getGameLogic().isDefeated( s ) )
                    continue;

                // A party's lists grow by one entry the first time this area id is seen, so the
                // indexer below has a slot.
                if ( area_id >= m_area_values[ s ].size )
                    m_area_values[ s ].Add( 0 );

                if ( area_id >= m_area_best_target[ s ].size )
                    m_area_best_target[ s ].Add( null );

                m_area_values[ s ][ area_id ] += getRelativeFieldValue( list[ j ], s );
                checkTarget( list[ j ], s );
            }
    }

    /// <summary>
    /// Recomputes one area's value and best target for every live party after one of its fields
    /// changes; fields with area below 0 change nothing.
    /// </summary>
    public void updateAreaOfField( MapField field )
    {
        if ( field.area < 0 )
            return;

        for ( int s = 0; s < GameSetup.MAX_PARTIES_COUNT; s++ )
        {
            if ( GameManager.getGameLogic().isDefeated( s ) )
                continue;

            m_area_values[ s ][ field.area ] = 0;
            m_area_best_target[ s ][ field.area ] = null;

            for ( int j = 0; j < m_areas[ field.area ].size; j++ )
            {
                m_area_values[ s ][ field.area ] += getRelativeFieldValue( m_areas[ field.area ][ j ], s );
                checkTarget( m_areas[ field.area ][ j ], s );
            }
        }
    }

    /// <summary>
    /// Scores what taking field would be worth to party; fields outside any area score 0. An own
    /// field scores only when it holds an army waiting for reinforcement, which makes it a
    /// gathering point that makeMove sends armies to.
    /// </summary>
    public float getRelativeFieldValue( MapField field, int party )
    {
        if ( field.area < 0 )
            return 0.0f;

        if ( field.ownedByParty >= 0 && field.ownedByParty == party )
        {
            if ( field.army != null && field.army.waitForReinforcement >= 0 )
            {
                // Example: at distance 20 from the current target the worth is 600 - 100 = 500, or
                // 1000 if the army is tagged against the target's owner.
                float worth = 600;

                if ( m_current_target[ party ] != null )
                {
                    worth -= distance( field, m_current_target[ party ] ) * 5; // priorytet na blizszy atak

                    if ( field.army.attacker == m_current_target[ party ].ownedByParty )
                        worth *= 2;
                }

                return worth;
            }

            return 0.0f;
        }

        // Fields of pact partners are worth nothing.
        if ( field.ownedByParty >= 0 && GameManager.getGameLogic().isPact( party, field.ownedByParty ) )
            return 0.0f;

        float value = 0.0f;

        // Base worth by type, later scaled by the field's getCCondition. Airports and factories
        // drop from 200 to 50 once MAX_ORDERS_PER_TURN * 4 orders are used, and types not listed
        // stay 0.
        switch ( field.type )
        {
            case FieldType.Forest:
                value = 0.0f;
                break;

            case FieldType.Field:
                value = 2.0f;
                break;

            case FieldType.Town:
                value = 8.0f;
                break;

            case FieldType.Airport:
                value = ( m_move_id[ party ] < GameSetup.MAX_ORDERS_PER_TURN * 4 ) ? 200 : 50;
                break;

            case FieldType.Factory:
                value = ( m_move_id[ party ] < GameSetup.MAX_ORDERS_PER_TURN * 4 ) ? 200 : 50;
                break;

            case FieldType.City:
                value = 16.0f;
                break;
        }

        value *= field.getCCondition();

        // After the opening, fields of the current target's owner are doubled and that owner's
        // flag gets 200 more; any other party's flag gets 100.
        if ( field.ownedByParty >= 0 && m_move_id[ party ] > GameSetup.MAX_ORDERS_PER_TURN * 4 )
        {
            if ( m_current_target[ party ] != null && m_current_target[ party ].ownedByParty == field.ownedByParty )
            {
                value *= 2.0f;

                if ( field.hasFlag )
                    value += 200.0f;
            }
            else if ( field.hasFlag )
                value += 100.0f;
        }

        // Town or higher in FieldType's order, under 8 units from this party's own flag, gets 200
        // more; a missing flag gives distance 1000000 and so no bonus.
        if ( field.type >= FieldType.Town && distance( field, GameManager.getGameLogic().getPartyFlag( party ) ) < 8.0f )
            value += 200.0f;

        // Outside easy mode, fields held by AI seats are multiplied by 2 + (MAX_PARTIES_COUNT -
        // players left); with 6 slots and 4 players left the factor is 4.
        if ( !GameManager.easy && field.ownedByParty >= 0 && TableControl.isAI( field.ownedByParty ) )
            value *= 2 + ( GameSetup.MAX_PARTIES_COUNT - GameManager.getGameLogic().getPlayersLeft() );

        return value;
    }

    /// <summary>
    /// The first field seen becomes the area's target, and later ones replace it only with a
    /// strictly higher value, so earlier fields win ties. The current best is scored again on every
    /// call, so changes since it was chosen are taken into account.
    /// </summary>
    private void checkTarget( MapField field, int party )
    {
        if ( field.area < 0 )
            return;

        if ( m_area_best_target[ party ][ field.area ] == null )
            m_area_best_target[ party ][ field.area ] = field;
        else if ( getRelativeFieldValue( m_area_best_target[ party ][ field.area ], party ) < getRelativeFieldValue( field, party ) )
            m_area_best_target[ party ][ field.area ] = field;
    }

	/// <summary>
	/// Straight-line distance between the fields' x and y values; a null field gives 1000000, so a
	/// missing field counts as very far.
	/// </summary>
	public static float distance
        ( MapField a, MapField b )
	{
        if ( a == null || b == null )
            return 1000000;
        
        float l = Mathf.Pow(a.x - b.x, 2);
        float w = Mathf.Pow(a.y - b.y, 2);
        return Mathf.Sqrt(l + w);
    }

    /// <summary>
    /// True when target is among the seat's recent destinations, compared by reference.
    /// </summary>
    private bool taskSetToComplete( MapField target, int seat )
    {
        for ( int i = 0; i < m_recent_moves[ seat ].size; i++ )
            if ( m_recent_moves[ seat ][ i ] == target )
                return true;

        return false;
    }

    /// <summary>
    /// Picks the better destination for seat. A null side yields the other; a field outside any
    /// area loses to one inside an area, or the result is null if both are outside. Fields in
    /// different areas are compared by area value, fields in the same area by
    /// getRelativeFieldValue, and ties keep a.
    /// </summary>
    public MapField betterDestination( MapField a, MapField b, int seat )
    {
        if ( a == null )
            return b;

        if ( b == null )
            return a;
        
        if ( a.area == -1 )
        {
            if ( b.area == -1 )
                return null;

            return b;
        }
        
        if ( b.area == -1 )
            return a;

        if ( a.area != b.area )
            return m_area_values[ seat ][ a.area ] < m_area_values[ seat ][ b.area ] ? b : a;

        return getRelativeFieldValue( a, seat ) < getRelativeFieldValue( b, seat ) ? b : a;
    }

    /// <summary>
    /// Records the path's end in m_recent_moves only when the path has two or more fields, ends on
    /// a field this seat does not own, starts with an army stronger than any army at the end, and
    /// meets no army on a foreign field before the end.
    /// </summary>
    private void registerTask( MapField[] path, int seat )
    {
        if ( path == null || path.Length < 2 )
            return;

        if ( path[ ( path.Length ) - 1 ].ownedByParty == seat )
            return;

        if ( path[ ( path.Length ) - 1 ].army != null && path[ 0 ].army.power <= path[ ( path.Length ) - 1 ].army.power )
            return;

        for ( int i = 0; i < path.GetLength( 0 ) - 1; i++ )
            if ( path[ i ].ownedByParty != seat )
                if ( path[ i ].army != null )
                    return;

        m_recent_moves[ seat ].Add( path[ ( path.Length ) - 1 ] );

        // Oldest entries drop out first once the list passes MAX_ORDERS_PER_TURN * 4.
        if ( m_recent_moves[ seat ].size > GameSetup.MAX_ORDERS_PER_TURN * 4 )
            m_recent_moves[ seat ].RemoveAt( 0 );
    }

    /// <summary>
    /// Final step for every AI army order: it checks orders left, ownership, idleness and a
    /// destination, then finds a path, cuts it for normal moves, and sends amount, a fraction of
    /// manpower and tankpower, through setPath.
    /// </summary>
    private void moveArmy( Army army, MapField dest, int seat, float amount, bool move_flag = false )
    {
        if ( GameManager.getOrdersLeft( seat ) <= 0 )
            return;

        if ( army == null || army.getParty() != seat )
            return;

        if ( army.isMoving() )
            return;

        if ( dest == null )
            return;

        // A flag move is only allowed for an army that has the flag or stands on it.
        if ( !army.hasFlag && !army.@field.hasFlag )
            move_flag = false;

        MapField[] path = PathFinder.findPath( army.@field, dest, null, seat, false, false );
        if ( path == null || path.GetLength( 0 ) < 2 )
            return;

        if ( !move_flag )
        {
            // aiDest keeps the full destination so later orders can resume the trip after the path
            // is cut short.
            army.aiDest = path[ path.Length - 1 ];

            int i;
            int n = 0;
            int last_safe = 0;

            // Walks the path adding each step's move cost and stops at the first field whose next
            // step pushes the total past MAX_PATH_LENGTH; i is then the count of fields kept, or
            // the whole length if no stop occurs. Example: step costs 3, 3, 3 with a limit of 7
            // break at i = 2, keeping fields 0 and 1.
            for ( i = 0; i < path.Length; i++ )
            {
                if ( i < path.Length - 1 )
                    n += PathFinder.moveCost( path[ i ], path[ i + 1 ] );

                if ( n > GameSetup.MAX_PATH_LENGTH )
                    break;

                // Stops count toward last_safe only when the army is untagged or outpowers its
                // tagged enemy's flag. A stop is a later field that is not sea, has no flag, and
                // is Town or higher or an own field with an idle army; reaching such an army marks
                // it to wait for this one and ends the walk.
                if ( army.attacker < 0 || ( army.attacker >= 0 && army.power > GameManager.getGameLogic().getPartyFlag( army.attacker ).power ) )
                {
                    if ( i > 0 && !path[ i ].hasFlag && !path[ i ].isSea() )
                        if ( path[ i ].type >= FieldType.Town ||
                             ( path[ i ].ownedByParty == seat && path[ i ].army != null && !path[ i ].army.isMoving() ) )
                        {
                            last_safe = i + 1;

                            if ( path[ i ].ownedByParty == seat && path[ i ].army != null )
                            {
                                path[ i ].army.waitForReinforcement = m_move_id[ seat ];
                                break;
                            }
                        }
                }
            }

            // Past three turns' worth of orders, the path ends at last_safe when one was found;
            // otherwise it keeps the i fields from the walk.
            MapField[] _path = new MapField[ m_move_id[ seat ] > GameSetup.MAX_ORDERS_PER_TURN * 3 && last_safe > 0 ? last_safe : i ];
            System.Array.Copy( path, _path, _path.Length );
            path = _path;

            // If the cut path ends on an own field whose army waits for reinforcement and that is
            // not air_safe for this seat, a tower goes there or on the first neighbor that
            // towerPlacable accepts, and aiDest is kept.
            if ( path[ ( path.Length ) - 1 ].army != null && path[ ( path.Length ) - 1 ].army.waitForReinforcement >= 0 && !path[ ( path.Length ) - 1 ].air_safe[ seat ] && path[ ( path.Length ) - 1 ].ownedByParty == seat )
            {
                MapField use = null;

                if ( GameManager.getGameLogic().towerPlacable( path[ ( path.Length ) - 1 ], seat ) )
                    use = path[ ( path.Length ) - 1 ];
                else for ( int j = 0; j < 6; j++ )
                {
                    MapField neighbor = path[ ( path.Length ) - 1 ].neighbors[ j ];

                    if ( GameManager.getGameLogic().towerPlacable( neighbor, seat ) )
                    {
                        use = neighbor;
                        break;
                    }
                }

                if ( use != null )
                {
                    bool place_tower = true;

                    // With no towers left, the support at the new spot, its power plus its own
                    // neighbors' power, is compared with each own tower's support. The weakest
                    // tower below it gets placeTower before the new spot does; if none is weaker,
                    // no tower is placed.
                    if ( GameManager.getTowersLeft( seat ) <= 0 )
                    {
                        place_tower = false;
                        float p = use.power;

                        for ( int j = 0; j < 6; j++ )
                            if ( use.neighbors[ j ] != null && use.neighbors[ j ].ownedByParty == seat )
                                p += use.neighbors[ j ].power;

                        BetterList<MapField> others = GameManager.getGameLogic().getTowers();
                        MapField least_worth = null;
                        float least_value = 0;

                        foreach ( MapField _m in others )
                        {
                            if ( _m.ownedByParty != seat )
                                continue;

                            float _p = _m.power;

                            for ( int l = 0; l < 6; l++ )
                                if ( _m.neighbors[ l ] != null && _m.neighbors[ l ].ownedByParty == seat )
                                    _p += _m.neighbors[ l ].power;

                            if ( _p < p )
                            {
                                if ( least_worth == null || _p < least_value )
                                {
                                    least_worth = _m;
                                    least_value = _p;
                                }
                            }
                        }

                        if ( least_worth != null )
                        {
                            place_tower = true;

                            GameManager.instance.placeTower( least_worth, seat );
                        }
                    }

                    if ( place_tower )
                    {
                        GameManager.instance.placeTower( use, seat );
                    }
                }
            }
            else
            {
                // Any other end clears aiDest, and from MAX_ORDERS_PER_TURN orders on the move is
                // registered as a task.
                army.aiDest = null;

                if ( m_move_id[ seat ] >= GameSetup.MAX_ORDERS_PER_TURN )
                    registerTask( path, seat );
            }
        }

        // The clamp sends at least 1 and at most all units of each kind; example: 300 manpower
        // with amount 0.25 sends 75.
        GameManager.instance.setPath( army, path[ path.Length - 1 ], ( int )Mathf.Clamp( army.manpower * amount, 1, army.manpower ), ( int )Mathf.Clamp( army.tankpower * amount, 1, army.tankpower ), move_flag );
    }

    /// <summary>
    /// Saves only the per-seat order counters, one Int32 each in seat order; areas, targets and
    /// task lists are not written.
    /// </summary>
    public void serializeAIData( System.IO.BinaryWriter buffer )
    {
        for ( int i = 0; i < m_move_id.Length; i++ )
            buffer.Write( m_move_id[ i ] );
    }

    /// <summary>
    /// Reads back MAX_PARTIES_COUNT counters, so the writer must have written that many, as it does
    /// after Start.
    /// </summary>
    public void deserializeAIData( System.IO.BinaryReader buffer )
    {
        m_move_id = new int[ GameSetup.MAX_PARTIES_COUNT ];

        for ( int i = 0; i < m_move_id.Length; i++ )
            m_move_id[ i ] = buffer.ReadInt32();
    }
}
