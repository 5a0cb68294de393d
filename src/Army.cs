/*
 * Drives one army marker on the map: it holds the army's strength, party, flag state and planned
 * path, and animates it each frame through the update method. A move runs through setPath or
 * landArmy, which ask GameManager to start it; then startMove, makeStep for each frame,
 * checkEndMove for each tick, and landArmy, which either stops the army or starts the next leg.
 * Three layers (static, dynamic, dynamic-selected) reparent the army's three UI widgets so that
 * moving or hovered armies draw above those standing still. serialize and deserialize share one
 * binary layout, and deserialize calls initialize before it restores movement state.
 */
using System;
using System.IO;
using UnityEngine;

public class Army : MonoBehaviour {

    /* === BEGIN static members === */

    private static int m_last_id = 0;

    /// <summary>
    /// Restarts id numbering, so ids repeat after a call; call it only when no earlier armies
    /// remain in use.
    /// </summary>
    public static void resetStuff() {
        m_last_id = 0;
    }

    /* === END static members === */
	
	public GameObject highlight;
    public GameObject ship;
    public GameObject plane;

    /// <summary>
    /// Unique id of the form counter + party * 1000000, passed to GameManager when moving or
    /// landing.
    /// </summary>
    private int m_id;
    private MapField mField;
    /// <summary>
    /// Backing store for m_path; write through m_path so that the layer switch in its setter runs.
    /// </summary>
    private MapField[] m__path;
    private MapField mDestination;
    private bool mHasFlag;
    /// <summary>
    /// -1 means unset; it is only stored and serialized here.
    /// </summary>
    private int mAttacker = -1;
    private int mWaitForReinforcement = -1;
    /// <summary>
    /// -1 until initialize copies the owning party of the start field.
    /// </summary>
    private int m_party = -1;
    private Vector3 m_start_position;
    private float m_move_time;
    private int m_move_ticks;
    private float m_move_cost;
    private BoxCollider mCollider;
    private UISprite mBackground;
    private UISprite mType;
    private UILabel mLabel;
    private GameObject mShip;
    private GameObject mPlane;
    private MapField mAIDest;
    private float mManpower;
    private float mTankpower;
    private float mMorale;
    /// <summary>
    /// Base uniform scale, read from the prefab in initialize, which the hover enlargement (1.5x)
    /// and restore lerp toward.
    /// </summary>
    private float m_o_scale;
    private bool m_init = false;
    private bool m_selected = false;
    private bool mDestroyed = false;
    private GameObject m_light;
    private bool m_will_move;
    private bool m_is_over = false;
    private bool m_allow_click = false;
    /// <summary>
    /// 0 static, 1 dynamic, 2 dynamic-selected; the starting -1 matches none, so the first
    /// setStatic call in initialize does its work.
    /// </summary>
    private int m_layer = -1;
    private bool mFlying = false;
    /// <summary>
    /// m_dy lifts the marker above the field and m_dz shifts it toward the camera; ship placement
    /// subtracts both again to reach the field point.
    /// </summary>
    private readonly float m_dy = 0.5f;
    private readonly float m_dz = -0.4f;

    public bool hasFlag {
        get { return mHasFlag; }
        set { mHasFlag = value; }
    }

    public int attacker {
        get { return mAttacker; }
        set { mAttacker = value; }
    }

    public MapField aiDest {
        get { return mAIDest; }
        set { mAIDest = value; }
    }

    public bool isFlying {
        get { return mFlying; }
    }

    public int waitForReinforcement {
        get { return mWaitForReinforcement; }
        set { mWaitForReinforcement = value; }
    }

    public int getArmyID() {
        return m_id;
    }

    /// <summary>
    /// When the pointer rests on this army and nothing is selected, the hovered field follows the
    /// army to its new field.
    /// </summary>
    public MapField field {
        set {
            mField = value;
            if (m_is_over && GameManager.getSelectedField() == null)
                GameManager.setHoveredField(mField);
        }
        get { return mField; }
    }

    /// <summary>
    /// Setting null clears the pending continuation and drops the army to the static layer; any
    /// non-null path moves it to the dynamic layer.
    /// </summary>
    private MapField[] m_path {
        set {
            if (value == null) {
                m_will_move = false;
                setStatic();
            } else {
                setDynamic();
            }
            m__path = value;
        }
        get { return m__path; }
    }

    /// <summary>
    /// A path counts only with two or more entries, that is a current leg plus at least one more
    /// step.
    /// </summary>
    public bool hasPath() {
        return m_path != null && m_path.Length > 1;
    }

    public MapField getDestination() {
        return mDestination;
    }

    /// <summary>
    /// Returns the last step of the path, or null when no path is set.
    /// </summary>
    public MapField getFinalDest() {
        if (m_path == null) return null;
        return m_path[m_path.Length - 1];
    }

    public int getParty() {
        return m_party;
    }

    public float manpower {
        set { mManpower = value; }
        get { return mManpower; }
    }

    public float tankpower {
        set { mTankpower = value; }
        get { return mTankpower; }
    }

    /// <summary>
    /// Morale scales only men, not tanks; for example tanks 10, men 20 and morale 0.75 give
    /// CeilToInt(25) = 25.
    /// </summary>
    public int power {
        get { return Mathf.CeilToInt(tankpower + manpower * morale); }
    }

    public float morale {
        set { mMorale = value; }
        get { return mMorale; }
    }

    public bool isDestroyed() {
        return mDestroyed;
    }

    /// <summary>
    /// True while a leg is in flight or a landing will carry straight on into the next leg.
    /// </summary>
    public bool isMoving() {
        return mDestination != null || m_will_move;
    }

    /// <summary>
    /// Per-frame driver, called by its owner rather than by Unity's Update; it does nothing before
    /// initialize or after destroy.
    /// </summary>
    public void update() {
        if (!m_init) return;
        if (mDestroyed) return;
        if (power == 0) {
            destroy();
            return;
        }

        if (m_is_over && GameManager.getSelectedField() == null)
            GameManager.setHoveredField(mField);

        // Collision is on only when nothing is selected and the hovered field lies within 4 cells
        // on both axes: an army at (10,10) reacts with (14,7) hovered but not with (15,10).
        if (GameManager.getSelectedField() != null || GameManager.getHoveredField() == null ||
            GameManager.getHoveredField().map_x < mField.map_x - 4 || GameManager.getHoveredField().map_x > mField.map_x + 4 ||
            GameManager.getHoveredField().map_y < mField.map_y - 4 || GameManager.getHoveredField().map_y > mField.map_y + 4) {
            mCollider.enabled = false;
            m_is_over = false;
        } else {
            mCollider.enabled = true;
        }

        updateDisplay();

        // While on the dynamic layer, depth comes from the id plus (height + 1) * width * 1000, so
        // moving armies draw above all static ones (see setStatic); the 5-step spacing leaves room
        // for the three widgets.
        if (m_layer == 1 && MapControl.instance != null) {
            mBackground.depth = (m_id * 5) + (MapControl.instance.height + 1) * MapControl.instance.width * 1000;
            mType.depth = mBackground.depth + 1;
            mLabel.depth = mBackground.depth + 2;
        }

        // makeStep may end with the army destroyed, hence the second check below.
        if (mDestination != null && !GameManager.instance.pause) {
            makeStep();
        }

        if (mDestroyed) return;

        // Selected and idle: swap to the selected panel sprite, hide the widgets, put a highlight
        // on the field, and drag the marker toward the hovered field as a preview of the target.
        if (GameManager.isPlayerFieldSelected() && GameManager.getSelectedField() == mField && !isMoving()) {
            if (!m_selected) {
                mBackground.spriteName = "army_info_panel_selected";
                hide();
            
                m_selected = true;
                m_light = (GameObject)Instantiate(highlight);
                m_light.transform.position = new Vector3(mField.x, mField.getAbsHeight(), mField.y);
            }

            if (GameManager.getHoveredField() != null) {
                MapField target = GameManager.getHoveredField();
                // A factor of deltaTime * 20 covers about a third of the remaining gap per frame
                // at 60 fps.
                transform.position = Vector3.Lerp(transform.position, new Vector3(target.x, target.getAbsHeight() + m_dy, target.y + m_dz), Time.deltaTime * 20f);
            }

            setDynamicSelected();

        } else if (m_selected) {

            mBackground.spriteName = "army_info_panel";

            // On deselection the marker snaps back to its own field rather than gliding back.
            transform.position = new Vector3(mField.x, mField.getAbsHeight() + m_dy, mField.y + m_dz);

            show();

            m_selected = false;

            if (m_light != null)
                Destroy(m_light);
			
        } else if (!isMoving()) {

            // Idle and away from its field (for example after a preview drag), the marker glides
            // back at deltaTime * 2 and drops to the static layer once within 0.1 and at base
            // scale.
            Vector3 target_pos = new Vector3(mField.x, mField.getAbsHeight() + m_dy, mField.y + m_dz);
            if (!target_pos.Equals(transform.position)) {
                if (Vector3.Distance(target_pos, transform.position) > 0.1f) {
                    setDynamic();
                    transform.position = Vector3.Lerp(transform.position, target_pos, Time.deltaTime * 2f);
                } else if (transform.localScale == new Vector3(m_o_scale, m_o_scale, m_o_scale)) {
                    setStatic();
                }
            }
        }

        if ((GameManager.getHoveredField() == mField && GameManager.getSelectedField() == null) || GameManager.getSelectedField() == mField) {
            // When another army owning the field sits at the same local position, this one hides,
            // so stacked markers do not overlap.
            if (mField.army != this && mField.army != null && mField.army.transform.localPosition == transform.localPosition)
                hide();
            else {
                show();
                setDynamicSelected();
                transform.localScale = Vector3.Lerp(transform.localScale, new Vector3(m_o_scale, m_o_scale, m_o_scale) * 1.5f, Time.deltaTime * 20f);
            }
        } else {
            show();

            // Shrink back from hover size; once within 0.1 the scale snaps and the layer is
            // chosen: dynamic for a path, a move, or the player's own army when hovered or
            // selected, otherwise static.
            if (Mathf.Abs(transform.localScale.x - m_o_scale) > 0.1f) {
                setDynamicSelected();
                transform.localScale = Vector3.Lerp(transform.localScale, new Vector3(m_o_scale, m_o_scale, m_o_scale), Time.deltaTime * 20f);
            } else {
                transform.localScale = new Vector3(m_o_scale, m_o_scale, m_o_scale);
                if (m_path != null || isMoving()) {
                    setDynamic();
                } else if (m_party == GameManager.GetPlayerSeat() && (GameManager.getHoveredField() == mField || m_selected)) {
                    setDynamic();
                } else {
                    setStatic();
                }
            }
        }

        // On a sea field the army owns a ship object; the field's parked ship is removed, and the
        // army's ship takes the field point below the marker and turns gradually toward its
        // direction of travel.
        if (mField.isSea()) {
            if (mDestination == null || mDestination.isSea()) {
                if (mShip == null) {
                    mShip = (GameObject)Instantiate(ship);
                }
                if (mField.ship != null) {
                    Destroy(mField.ship);
                }
                if (!m_selected) {
                    // Undoes the m_dy and m_dz marker offsets, so the ship sits at the field point
                    // itself.
                    Vector3 target = transform.position + new Vector3(0, -m_dy, -m_dz);
                    Vector3 diff = target - mShip.transform.position;
                    if (!diff.Equals(Vector3.zero)) {
                        Quaternion targetRotation = Quaternion.LookRotation(diff);
                        mShip.transform.position = target;
                        mShip.transform.rotation = Quaternion.Lerp(mShip.transform.rotation, targetRotation, Time.deltaTime);
                    }
                }
            }
        }

        if (isFlying) {
            mPlane.transform.position = transform.position;
        }

        // Shows the route of the player's own army while it is hovered and nothing is selected.
        if (GameManager.getSelectedField() == null && GameManager.getHoveredField() == mField && m_path != null && m_party == GameManager.GetPlayerSeat()) {
            GameManager.instance.updatePathDisplay(m_path, false);
        }
    }

    private void updateDisplay() {
        string old_image = mType.spriteName;

        // The icon follows the tank share of power: for example tanks 30, men 50 and morale 1 give
        // 30/80 = 0.375, below 0.4, so "army_men"; above 0.6 is "army_tanks", otherwise
        // "army_mix".
        if (hasFlag) {
            mType.spriteName = "army_flag";
        } else {
            float tank_ratio = tankpower/power;

            if (tank_ratio < 0.4f) {
                mType.spriteName = "army_men";
            } else if (tank_ratio > 0.6f) {
                mType.spriteName = "army_tanks";
            } else {
                mType.spriteName = "army_mix";
            }
        }

        mLabel.text = power.ToString();

        // A forced panel refresh happens only when the icon changed.
        if (old_image != mType.spriteName && mType.panel != null) {
            mType.panel.ForceUpdate();
        }
    }

    /// <summary>
    /// Each layer switch removes the widgets from their panel before reparenting and creates them
    /// again after, so they join the panel under the new parent.
    /// </summary>
    private void setStatic() {
        if (m_layer == 0) return;

        m_layer = 0;

        mBackground.RemoveFromPanel();
        mType.RemoveFromPanel();
        mLabel.RemoveFromPanel();

        if (GameManager.instance != null)
            transform.parent = GameManager.instance.static_objects;
        else
            transform.parent = EditorManager.instance.static_objects;

        mBackground.CreatePanel();
        mType.CreatePanel();
        mLabel.CreatePanel();

        int map_width = MapControl.instance.width;
        int map_height = MapControl.instance.height;

        // Static depth grows as map_y falls: on a 10x8 map, field (3,5) gets ((8-5)*10+3)*1000 =
        // 33000, and the 1000 spacing leaves room for the three widgets.
        mBackground.depth = ((map_height - mField.map_y) * map_width + mField.map_x) * 1000;
        mType.depth = mBackground.depth + 1;
        mLabel.depth = mBackground.depth + 2;
    }

    private void setDynamic() {
        if (m_layer == 1) return;

        m_layer = 1;

        mBackground.RemoveFromPanel();
        mType.RemoveFromPanel();
        mLabel.RemoveFromPanel();

        if (GameManager.instance != null)
            transform.parent = GameManager.instance.dynamic_objects;
        else
            transform.parent = EditorManager.instance.dynamic_objects;

        mBackground.CreatePanel();
        mType.CreatePanel();
        mLabel.CreatePanel();
    }

    /// <summary>
    /// Parents the army under the GameManager object, the layer used while hovered, scaling or
    /// selected; it needs GameManager.instance, unlike the other two layers, which fall back to
    /// EditorManager.
    /// </summary>
    private void setDynamicSelected() {
        if (m_layer == 2) return;

        m_layer = 2;

        mBackground.RemoveFromPanel();
        mType.RemoveFromPanel();
        mLabel.RemoveFromPanel();

        transform.parent = GameManager.instance.gameObject.transform;

        mBackground.CreatePanel();
        mType.CreatePanel();
        mLabel.CreatePanel();
    }

    /// <summary>
    /// Pointer hover callback; it records the state that update and the field setter use to push
    /// this field as hovered, and in the editor it sets the hovered field at once.
    /// </summary>
    private void OnHover(bool isOver) {
        if (isOver) {
            m_is_over = true;

            if (EditorManager.instance != null)
                EditorManager.setHoveredField(mField);

        } else {
            m_is_over = false;
        }
    }

    /// <summary>
    /// Right button or a middle release only arm OnClick; a release clears field highlights; a
    /// press with the movement tool and nothing selected selects this field and returns without
    /// arming OnClick.
    /// </summary>
    private void OnPress(bool isDown) {
        if (GameManager.instance == null) return;

        // Right button held or middle button released: arm OnClick, which then switches to the
        // movement tool.
        if (Input.GetMouseButton(1) || Input.GetMouseButtonUp(2)) {
            m_allow_click = true;
            return;
        }

        if (!isDown) {
            if (GameManager.instance.getTool() == GameManager.Tools.Movement &&
                GameManager.getSelectedField() == null) {
                    MapControl.instance.highlightFieldsSafe(false);
            }
            return;
        }

        if (GameManager.isGameStarted() && GameManager.instance.getTool() == GameManager.Tools.Movement &&
            GameManager.getSelectedField() == null && !Input.GetMouseButton(2)) {
                MapControl.instance.highlightFieldsSafe(true);
        }

        // Returning here leaves m_allow_click false, so the OnClick of the same press does
        // nothing.
        if (!Cameraman.isDrag() && GameManager.getSelectedField() == null && GameManager.instance.getTool() == GameManager.Tools.Movement) {
            GameManager.setSelectedField(mField);
            return;
        }

        m_allow_click = true;
    }

    /// <summary>
    /// Acts only after OnPress armed it; it selects this field when something is already selected
    /// or another tool is active, then disarms.
    /// </summary>
    private void OnClick() {
        if (GameManager.instance == null) return;
        if (!m_allow_click) return;

        if (Input.GetMouseButtonUp(1) || Input.GetMouseButtonUp(2)) {
            GameManager.instance.setToolMovement();
            return;
        }

        if (!Cameraman.isDrag() && GameManager.getSelectedField() != null)
            GameManager.setSelectedField(mField);
        else if (!Cameraman.isDrag() && GameManager.instance.getTool() != GameManager.Tools.Movement)
            GameManager.setSelectedField(mField);

        m_allow_click = false;
    }

    /// <summary>
    /// Runs once per army; a null field returns without change, and a field with no owner destroys
    /// the army.
    /// </summary>
    public void initialize(MapField set_field, float setmanpower, float settankpower, float setmorale) {
        if (m_init) return;
        if (set_field == null) return;

        if (set_field.ownedByParty < 0) {
            destroy();
            return;
        }

        m_init = true;

        m_last_id++;
        // Example: the third army created for party 2 gets 3 + 2 * 1000000 = 2000003.
        m_id = m_last_id + set_field.ownedByParty * 1000000;

        field = set_field;
        m_party = set_field.ownedByParty;
        manpower = setmanpower;
        tankpower = settankpower;
        morale = setmorale;

        // Looks up child objects named "background", "type" and "label"; the prefab must provide
        // all three along with a BoxCollider.
        mBackground = (UISprite)transform.FindChild("background").GetComponent(typeof(UISprite));
        mBackground.color = GameSetup.PARTY_COLORS[set_field.ownedByParty];
        mType = (UISprite)transform.FindChild("type").GetComponent(typeof(UISprite));
        mLabel = (UILabel)transform.FindChild("label").GetComponent(typeof(UILabel));
        mCollider = (BoxCollider)GetComponent(typeof(BoxCollider));
        transform.position = new Vector3(set_field.x, set_field.getAbsHeight() + m_dy, set_field.y + m_dz);

        m_o_scale = transform.localScale.x;

        // setStatic needs mField and the widgets, so it comes after both are set.
        setStatic();

        if (GameManager.getGameLogic() != null) {
            GameManager.getGameLogic().registerArmy(this);
        }

        updateDisplay();
    }

    public void hide() {
        mBackground.gameObject.SetActive(false);
        mType.gameObject.SetActive(false);
        mLabel.gameObject.SetActive(false);
    }

    public void show() {
        if (GameManager.instance.no_way.gameObject.activeInHierarchy) return;

        mBackground.gameObject.SetActive(mHasFlag);
        mBackground.gameObject.SetActive(true);
        mType.gameObject.SetActive(true);
        mLabel.gameObject.SetActive(true);
    }

    /// <summary>
    /// conqueror is passed to the game-over check when a flag carrier is lost; -1 is the default.
    /// </summary>
    public void destroy(int conqueror = -1) {
        /* == remove from field == */

        if (mField != null && mField.army == this) {
            // The field's army slot passes to the next army that GameLogic picks, possibly null.
            mField.army = GameManager.getGameLogic().GetNextFieldArmy(mField, this);
        }

        /* == remove from ship == */

        if (mShip != null) {
            Destroy(mShip);
        }

        /* == remove plane == */

        if (mPlane != null) {
            Destroy(mPlane);
            mPlane = null;
        }
        mFlying = false;

        if (m_light != null)
            Destroy(m_light);

        // Marked destroyed before GameLogic removal, so callbacks during removal see it as gone.
        mDestroyed = true;

        /* == remove from game manager == */

        if (GameManager.getGameLogic() != null) {
            GameManager.getGameLogic().removeArmy(this, 0, -1);
        }

        gameObject.SetActive(false);

        if (GameManager.getSelectedField() == mField)
            GameManager.instance.resetInput();

        // Losing the flag carrier clears the party flag and runs the game-over check for this
        // party.
        if (hasFlag) {
            GameManager.getGameLogic().SetPartyFlag(getParty(), null);
            GameManager.getGameLogic().CheckGameOver(conqueror, getParty());
        }

        Destroy(gameObject);
    }

    /// <summary>
    /// Starts the first leg: null clears the path, and no men and no tanks leave everything
    /// unchanged; with without_first the first entry is dropped, so [A,B,C] becomes [B,C] and the
    /// move goes to B.
    /// </summary>
    public void setPath(MapField[] path, int men, int tanks, bool moveFlag, bool without_first = true) {
        if (mDestroyed) return;

        if (path == null) {
            m_path = null;
            return;
        }

        if (men <= 0 && tanks <= 0) {
            return;
        }

        // This relies on FieldType order: a flag carrier on a field at or below City in that order
        // always moves the flag along.
        if (hasFlag && mField.type <= FieldType.City) {
            moveFlag = true;
        }

        // The flag moves only from a field of this party, and only when the field or the army
        // holds it.
        if (mField.ownedByParty != getParty() || (!mField.hasFlag && !hasFlag)) {
            moveFlag = false;
        }

        if (moveFlag) {
            hasFlag = true;
            mField.hasFlag = false;
        }

        if (without_first) {
            if (path.Length <= 1) return;
            m_path = new MapField[path.Length - 1];
            Array.Copy(path, 1, m_path, 0, path.Length - 1);
        } else {
            if (path.Length < 1) return;
            m_path = path;
        }

        // GameManager starts the move for this leg; later legs are started from landArmy.
        GameManager.instance.doMakeMove(m_id, m_path[0].map_x, m_path[0].map_y, men, tanks);
    }

    /// <summary>
    /// Progress is m_move_time / m_move_cost, where m_move_time adds deltaTime * TIME_SCALE and
    /// m_move_cost is ticks * TICK_INTERVAL; Vector3.Lerp clamps at 1, so the marker waits on the
    /// destination until the tick countdown lands it.
    /// </summary>
    public void makeStep() {
        if (mDestroyed) return;

        m_move_time += Time.deltaTime * GameSetup.TIME_SCALE;

        float parabola = 0f;

        // Airport to airport the marker follows an arc, sin(remaining / total * PI) * 3, which is
        // 0 at both ends and 3 halfway along.
        if (mField.type == FieldType.Airport && mDestination != null && mDestination.type == FieldType.Airport) {
            float maxDist = mField.distance(mDestination);
            float dx = Mathf.Pow(transform.position.x - mDestination.x, 2f);
            float dy = Mathf.Pow(transform.position.z - mDestination.y, 2f);
            float dist = Mathf.Sqrt(dx + dy);
            parabola = Mathf.Sin((dist / maxDist) * Mathf.PI) * 3f;
        }

        Vector3 dest = new Vector3(mDestination.x, mDestination.getAbsHeight() + m_dy + parabola, mDestination.y + m_dz);

        if (isFlying) {
            // A flying army never drops below the terrain elevation at the destination point plus
            // m_dy.
            float minHeight = MapControl.instance.getElevation(dest.x, dest.z) + m_dy;

            if (dest.y < minHeight) {
                dest.y = minHeight;
            }
        }

        transform.position = Vector3.Lerp(m_start_position, dest, m_move_time / m_move_cost);
    }

    /// <summary>
    /// Ends a leg; will_move says whether to go straight on to the next step of the path.
    /// </summary>
    public void landArmy(bool will_move) {
        if (mDestination == null) return;
        if (mDestroyed) return;

        m_will_move = will_move;

        MapField destination = mDestination;
        // The destination is cleared before GameLogic lands the army, which may destroy it (for
        // example in combat), hence the check after.
        mDestination = null;
        MapField old_field = field;

        if (mPlane != null) {
            Destroy(mPlane);
            mPlane = null;
        }

        GameManager.getGameLogic().LandArmy(this, destination);

        mFlying = false;

        if (mDestroyed) return;

        m_move_time = 0f;

        // A flag carrier moves the party flag to wherever it lands.
        if (hasFlag) {
            GameManager.getGameLogic().SetPartyFlag(getParty(), field);
            GameManager.getGameLogic().SetFlagMoved(getParty());
        }

        if (!will_move) {
            // Stopping on a friendly field whose type is City or above in FieldType order sets the
            // flag down there and updates the area of the old field (if different) and the new
            // one.
            if (hasFlag && field.type >= FieldType.City && field.friendlyParty == getParty()) {
                field.hasFlag = true;
                hasFlag = false;

                if (old_field.area != field.area)
                    Ziutek.instance.updateAreaOfField(old_field);

                Ziutek.instance.updateAreaOfField(field);
            }
            m_path = null;
            return;
        }

        if (m_path == null || m_path.Length <= 1) {
            m_path = null;
            return;
        }

        // Example: landing on B with path [B,C,D] leaves [C,D] and starts the move to C with the
        // current strengths rounded up.
        MapField[] old_path = m_path;
        m_path = new MapField[old_path.Length - 1];
        Array.Copy(old_path, 1, m_path, 0, old_path.Length - 1);

        if (m_path.Length >= 1) {
            GameManager.instance.doMakeMove(m_id, m_path[0].map_x, m_path[0].map_y, Mathf.CeilToInt(manpower), Mathf.CeilToInt(tankpower));
        } else {
            m_path = null;
        }
    }

    /// <summary>
    /// Begins the animated leg to destination; men and tanks split the army, and negative values
    /// mean all of it.
    /// </summary>
    public void startMove(MapField destination, int men, int tanks) {
        if (mDestroyed) return;

        mDestination = destination;

        // A sea step from a land field that is not a port, with no ship waiting there, cancels the
        // move.
        if (mDestination.isSea() && (!field.isSea() && !field.isPortTown()) && mDestination.ship == null) {
            mDestination = null;
            m_path = null;
            return;
        }

        setDynamic();

        // Embarking takes over the ship waiting at the destination; landing from sea leaves the
        // ship on the field, or destroys it if the field already has a different one.
        if (mDestination.isSea() && mDestination.ship != null && mShip == null) {
            mShip = mDestination.ship;
            mDestination.ship = null;
        } else if (mField.isSea() && !mDestination.isSea() && mShip != null) {
            if (field.ship != null) {
                if (field.ship != mShip)
                    Destroy(mShip);
            } else {
                field.ship = mShip;
            }
            mShip = null;
        }

        if (field.type == FieldType.Airport && mDestination.type == FieldType.Airport) {
            mFlying = true;
            if (mPlane == null) {
                mPlane = (GameObject)Instantiate(plane);
                Vector3 direction = new Vector3(mDestination.x - field.x, 0, mDestination.y - field.y);
                mPlane.transform.rotation = Quaternion.LookRotation(direction);
            }
        }

        m_start_position = new Vector3(field.x, field.getAbsHeight() + m_dy, field.y + m_dz);
        m_move_time = 0f;

        if (men < 0)
            men = (int)manpower;
        if (tanks < 0)
            tanks = (int)tankpower;

        if (men > manpower)
            men = (int)manpower;
        if (tanks > tankpower)
            tanks = (int)tankpower;

        // Example: men 50, tanks 10, with 30 and -1 requested: the move takes 30/10, and a new
        // army of 20 men and 0 tanks with the same morale stays behind.
        if (men < manpower || tanks < tankpower) {
            GameManager.AddArmy(field, (int)manpower - men, (int)tankpower - tanks, morale);
            manpower = men;
            tankpower = tanks;
        }

        m_move_ticks = PathFinder.moveCost(field, destination, false);
        m_move_cost = m_move_ticks * GameSetup.TICK_INTERVAL;
    }

    /// <summary>
    /// Counts down one tick for each call while a leg is in flight; at zero it asks GameManager to
    /// land the army.
    /// </summary>
    public void checkEndMove() {
        if (isDestroyed()) return;

        if (mDestination == null) {
            return;
        }

        if (m_move_ticks <= 0) return;

        m_move_ticks--;

        if (m_move_ticks > 0) return;

        bool will_move = false;
        // Keeps moving only when a further step exists and its owner has no pact with this party;
        // m_path[0] is the leg now ending.
        if (m_path != null && m_path.Length > 1 && !GameManager.getGameLogic().isPact(m_party, m_path[1].ownedByParty))
            will_move = true;
        GameManager.instance.doLandArmy(m_id, will_move);
    }

    public void stopMovement() {
        if (m_path != null && m_path.Length >= 1) {
            // Cuts the path to the current leg, so the army lands and stops there.
            m_path = new MapField[1] { m_path[0] };
        }

        GameManager.instance.updatePathDisplay(null, false);
    }

    /// <summary>
    /// Saves coordinates, integer strengths and morale; game_state adds AI and move data, and
    /// deserialize must read the same order.
    /// </summary>
    public void serialize(BinaryWriter buffer, bool game_state) {
        buffer.Write(field.map_x);
        buffer.Write(field.map_y);
        buffer.Write((int)manpower);
        buffer.Write((int)tankpower);
        buffer.Write(morale);

        if (game_state) {
            buffer.Write(attacker);
            buffer.Write(waitForReinforcement);

            // A missing AI target is a single -1 with no y value.
            if (aiDest == null) {
                buffer.Write(-1);
            } else {
                buffer.Write(aiDest.map_x);
                buffer.Write(aiDest.map_y);
            }

            if (isMoving() && m_path != null) {
                buffer.Write(m_path.Length);
                // Remaining ticks are written as a single byte.
                buffer.Write((byte)(m_move_ticks));
                buffer.Write(m_move_cost);
                buffer.Write(transform.position.x);
                buffer.Write(transform.position.y);
                buffer.Write(transform.position.z);

                for (int i = 0; i < m_path.Length; i++) {
                    buffer.Write(m_path[i].map_x);
                    buffer.Write(m_path[i].map_y);
                }
            } else {
                buffer.Write(0);
            }
        }
    }

    /// <summary>
    /// Files with version 1 or lower have no tank value, so tanks start at 0.
    /// </summary>
    public void deserialize(BinaryReader buffer, MapField[,] map, bool game_state, int version) {
        int map_x = buffer.ReadInt32();
        int map_y = buffer.ReadInt32();
        int manpower = buffer.ReadInt32();
        int tankpower = version > 1 ? buffer.ReadInt32() : 0;
        float morale = buffer.ReadSingle();

        MapData.completeFieldCoords(map[map_x, map_y], map_x, map_y);
        // The field gets this army before initialize, which then sets position, party, layer and
        // registration.
        map[map_x, map_y].army = this;
        initialize(map[map_x, map_y], manpower, tankpower, morale);

        if (game_state) {
            attacker = buffer.ReadInt32();
            waitForReinforcement = buffer.ReadInt32();

            int aiDestX = buffer.ReadInt32();
            if (aiDestX >= 0) {
                int aiDestY = buffer.ReadInt32();
                aiDest = map[aiDestX, aiDestY];
            }

            int path_len = buffer.ReadInt32();

            if (path_len > 0) {
                m_move_ticks = buffer.ReadByte();
                m_move_cost = buffer.ReadSingle();
                // The saved mid-move position becomes the new start point, and the leg runs from
                // there over the saved cost.
                transform.position = new Vector3(buffer.ReadSingle(), buffer.ReadSingle(), buffer.ReadSingle());
                m_start_position = transform.position;

                BetterList<MapField> path = new BetterList<MapField>();
                for (int i = 0; i < path_len; i++) {
                    int n_map_x = buffer.ReadInt32();
                    int n_map_y = buffer.ReadInt32();
                    path.Add(map[n_map_x, n_map_y]);
                }
                // The first saved step becomes the leg in flight, matching the m_path[0] rule that
                // checkEndMove uses.
                if (path.size > 0) {
                    mDestination = path[0];
                    m_path = path.ToArray();
                }
            }
        }
    }
}
