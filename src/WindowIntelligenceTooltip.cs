/*
 * Shows a floating tooltip over the map field under the cursor, listing its tank and manpower
 * strength and morale on a panel tinted with the owning party's color. Each frame Update reads the
 * hovered field from GameManager. It rebuilds the text and background size when that field changes
 * or a 0.25 s timer runs out, and it hides the container when nothing is hovered or the field
 * holds no forces. The tooltip's position eases toward the field's screen point every frame. A
 * helper maps a field's map coordinates onto a 4×4 grid of key labels.
 */
using UnityEngine;

/// <summary>
/// Window for showing field tooltip in Intelligence screen mode
/// </summary>
public class WindowIntelligenceTooltip : MonoBehaviour {
	
	public UILabel text_field;
	public UISlicedSprite background;
    public UISlicedSprite destruction;
    public UISlicedSprite destruction_background;
	public UISprite flag;
	public GameObject container;

	/// <summary>
	/// Keyboard shortcuts for action card Gizmos
	/// </summary>
	private static string[,] m_shortcuts = new string[,] { 	{ "[1]", "[2]", "[3]", "[4]" }, 
															{ "[Q]", "[W]", "[E]", "[R]" }, 
															{ "[A]", "[S]", "[D]", "[F]" }, 
															{ "[Z]", "[X]", "[C]", "[V]" }
														 };
	
	/// <summary>
	/// Last hovered field
	/// </summary>
	private MapField mLastField = null;
	/// <summary>
	/// Timer before update
	/// </summary>
	private float mTimeToTick = 0.25f;
	
	/// <summary>
	/// Start hidden so nothing is shown before the first hovered field is processed.
	/// </summary>
	void Awake() {
		container.SetActive( false );
	}
	
	void Update() {
		mTimeToTick -= Time.deltaTime;
		
		MapField lHighDetectedField = GameManager.getHoveredField();
		
		// A change of hovered field refreshes at once instead of waiting for the timer.
		if ( mTimeToTick <= 0.0f || mLastField != lHighDetectedField ) {
			if ( lHighDetectedField != null ) {
                // When the tooltip reappears it jumps straight to the field's screen point, so it
                // does not slide in from where it was last shown.
                if (!container.activeInHierarchy)
                {
                    transform.localPosition = Camera.main.WorldToScreenPoint(lHighDetectedField.get3DPosition());
                    container.SetActive(true);
                }
				mLastField = lHighDetectedField;
				mTimeToTick = 0.25f;
				
				string lCompactMapfieldDescription = string.Empty;
				
				// A negative owner means the field is unowned, which gives a grey background and
				// no flag; otherwise the owner indexes PARTY_COLORS.
				if ( lHighDetectedField.ownedByParty >= 0 ) {
					Color lColor = GameSetup.PARTY_COLORS[lHighDetectedField.ownedByParty];
					lColor.a = 0.9f;
                    background.color = lColor;
					if ( flag != null ) {
						flag.gameObject.SetActive( true );
					}
				} else {
					if ( flag != null ) {
						flag.gameObject.SetActive( false );
					}
					background.color = new Color( 0.125f, 0.125f, 0.125f, 0.9f );
				}

				// Morale is shown as a percentage rounded up, e.g. 0.423 becomes Ceil(42.3) = 43.
				// A field with no tanks and no men leaves the string empty, so the tooltip is
				// hidden.
				if ( lHighDetectedField.tankpower > 0 && lHighDetectedField.manpower > 0 ) {
					lCompactMapfieldDescription += "" + lHighDetectedField.tankpower + "Æ+" + lHighDetectedField.manpower + "Ý×" + Mathf.Ceil(lHighDetectedField.morale*100) + "%Ò";
				}
				
				if ( lHighDetectedField.tankpower > 0  && lHighDetectedField.manpower == 0  ) {
					lCompactMapfieldDescription += "" + lHighDetectedField.tankpower + "Æ";
				}
				
				if ( lHighDetectedField.tankpower == 0 && lHighDetectedField.manpower > 0 ) {
					lCompactMapfieldDescription += "" + lHighDetectedField.manpower + "Ý×" + Mathf.Ceil(lHighDetectedField.morale*100) + "%Ò";
				}
				
				if ( lCompactMapfieldDescription == string.Empty ) {
					container.SetActive( false );
				} else {
					Vector2 lTextSize = text_field.font.CalculatePrintedSize( lCompactMapfieldDescription, true, UIFont.SymbolStyle.None );
					
					// The background matches the text's printed size in label units plus padding,
					// e.g. printed 40×10 at label scale 20 gives 830×215.
					background.transform.localScale = new Vector3( lTextSize.x * text_field.transform.localScale.x + 30, lTextSize.y * text_field.transform.localScale.y + 15 , 0.0f );
					text_field.text = lCompactMapfieldDescription;				
				}
			} else {
				container.SetActive( false );
			}
		} else {
			// Between refreshes only losing the hovered field hides the tooltip.
			if ( lHighDetectedField == null ) {
				container.SetActive( false );
			}
		}
		
		// Keeps the container placed above the background using the background's current height.
		container.transform.localPosition = new Vector3( 30, background.transform.localScale.y + 30 );
		
		if ( lHighDetectedField != null ) {
			transform.localPosition = Vector3.Lerp( transform.localPosition, Camera.main.WorldToScreenPoint(lHighDetectedField.get3DPosition()), Time.deltaTime * 20.0f );
		}
	}

	/// <summary>
	/// Gets the keybind shortcut of a map field
	/// </summary>
	/// <returns>The field shortcut</returns>
	/// <param name="field">Field</param>
	private string getFieldShortcut(MapField field) {
		// Columns come from map_x and rows from the flipped map_y, so row 0 is the top of the map.
		// With a 100×100 map, field (30, 90) gives lx 1.2 and ly 0.4, which is row 0, column 1,
		// "[2]". The clamp keeps map_x equal to width inside index 3.
		float lx = (float)field.map_x / (float)MapControl.instance.width * 4.0f;
		float ly = ((float)MapControl.instance.height - (float)field.map_y) / (float)MapControl.instance.height * 4.0f;
		
		return m_shortcuts[Mathf.Clamp((int)ly, 0, 3), Mathf.Clamp((int)lx, 0, 3)];	
	}
	
}
