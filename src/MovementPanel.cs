/*
 * Shows the army movement options next to a destination field. Each show records the field and the
 * mouse offset, and Update keeps the panel at that offset from the field's screen position as the
 * camera moves. Buttons and layout are reset only when the panel comes back from hide(). Each move
 * button forwards to GameManager with the state of the flag checkbox.
 */
using UnityEngine;

public class MovementPanel : MonoBehaviour {
    public UISprite darkening;
    public UISprite background;
    public UIButton move_half;
    public UIButton move_quarter;
    public UIButton move_75;
    public UIButton cancel;
    public UICheckbox move_flag;
    public UILabel move_flag_label;

    /// <summary>
    /// The field defaults to false, so show only sets up buttons and layout after hide() has been
    /// called at least once.
    /// </summary>
    private bool mHidden;
    private MapField mAttach;
    /// <summary>
    /// Screen distance from the field to the mouse at show time; subtracting it each frame keeps
    /// the panel where it was opened relative to the field.
    /// </summary>
    private Vector3 mPositionOffset;

    void Update() {
        if (mAttach != null) {
            Vector3 v = Camera.main.WorldToScreenPoint(new Vector3(mAttach.x, mAttach.height, mAttach.y));
            transform.localPosition = v - mPositionOffset;
        }

        // Set after the panel moves, so it uses this frame's position.
        darkening.transform.localPosition = -transform.localPosition;
    }
	
	public void hide() {
        mHidden = true;
	    gameObject.SetActive(false);
	}
	
	public void show(Army army, MapField destination) {
        // A null destination keeps following the previously attached field.
        if (destination != null) {
            mAttach = destination;
            Vector3 v = Camera.main.WorldToScreenPoint(new Vector3(mAttach.x, mAttach.height, mAttach.y));
            mPositionOffset = v - new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0);
        }

        if (mHidden) {
            mHidden = false;
            gameObject.SetActive(true);

            // The flag checkbox always starts unticked, so a flag move has to be chosen each time.
            move_flag.isChecked = false;

            // On sea, every split move is disabled and only full moves remain.
            if (army.field.isSea())  {
                move_half.isEnabled = false;
                move_quarter.isEnabled = false;
                move_75.isEnabled = false;
            }
            else {
                // A half split needs at least 2 men or 2 tanks. The quarter and 75 splits below
                // need at least 4.
                if (army.manpower < 2 && army.tankpower < 2)  move_half.isEnabled = false;
                else move_half.isEnabled = true;

                if (army.manpower < 4 && army.tankpower < 4)  move_quarter.isEnabled = false;
                else move_quarter.isEnabled = true;

                if (army.manpower < 4 && army.tankpower < 4)  move_75.isEnabled = false;
                else move_75.isEnabled = true;
            }

            if (army.field.hasFlag)  {
                move_flag.gameObject.SetActive(true);
  
                // Moving the flag needs the rule switched on and the hovered field to belong to
                // the player's seat. Otherwise the checkbox is disabled and its label is greyed by
                // the "[999999]" prefix.
                if (GameManager.instance.movableFlag && GameManager.getHoveredField().friendlyParty == GameManager.GetPlayerSeat()) {
                    move_flag.enabled = true;
                    move_flag_label.text = string.Empty;
                    WindowStaff.instance.ShowHint("You can move the Flag (and so your capital)\nonly to a friendly town or city.\n[ff0000]After a turn when your flag moves or stays\noutside of a town or a city you won't get any\nreinforcements and morale of all your troops will\ndrop by 5%.[-]");
                }
                else {
                    move_flag.enabled = false;
                    move_flag_label.text = "[999999]";
                    WindowStaff.instance.ShowHint("You can move the Flag (and so your capital)\nonly to a friendly town or city.");
                }

                // For example, when enabled with 3 moves left, the label is "Flag ([ffff00]3[-])",
                // with the count in yellow.
                move_flag_label.text += "Flag (" + (move_flag.enabled? "[ffff00]" : string.Empty) + GameManager.GetFlagMoves() + (move_flag.enabled? "[-]" : string.Empty) + ")";

                // The flag row makes the background taller (177 against 150) and moves Cancel
                // lower (-54 against -26).
                cancel.transform.localPosition = new Vector3(0, -54, -60);
                background.transform.localScale = new Vector3(120, 177, 1);
            }
            else {
                move_flag.gameObject.SetActive(false);
                cancel.transform.localPosition = new Vector3(0, -26, -60);
                background.transform.localScale = new Vector3(120, 150, 1);
            }
        }
	}
	
	public bool isHidden()  {
	    return mHidden;
	}
	
	void moveAll() {
        GameManager.instance.moveAll(move_flag.isChecked);
	}
	
	void move75() {
        GameManager.instance.move75(move_flag.isChecked);
	}
	
	void moveHalf() {
        GameManager.instance.moveHalf(move_flag.isChecked);
	}
	
	void moveQuarter() {
        GameManager.instance.moveQuarter(move_flag.isChecked);
	}
}
