/*
 * Makes a tower's plate clickable only for its owner while the tower tool is active, switching
 * materials on hover.
 */
using UnityEngine;

public class Tower : MonoBehaviour
{
    public MeshRenderer plasmPlane;

    public Material plasmMaterial;

    public Material button;
    public Material buttonHover;

    public BoxCollider collider;
    
    public MapField field;


    void Update()
    {
        // The collider is enabled only in this state, so in every other state raycasts cannot hit
        // the tower.
        if (field != null && field.ownedByParty == GameManager.GetPlayerSeat() && GameManager.instance.getTool() == GameManager.Tools.Tower) 
        {
            collider.enabled = true;
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if (collider.Raycast(ray, out hit, Mathf.Infinity))
            {
                GameManager.setHoveredField(field);

                if (!Cameraman.isDrag())
                {
                    // A left-button release selects the tower's field unless the camera is being
                    // dragged.
                    if (Input.GetMouseButtonUp(0))
                    {
                        GameManager.setSelectedField(field);
                    }
                }
            }

            // The hover material shows whenever this field is the hovered one, whichever object
            // set it.
            if(GameManager.getHoveredField() == field)
            {
                plasmPlane.material = buttonHover;
            }
            else
            {
                plasmPlane.material = button;
            }
        }
        else
        {
            collider.enabled = false;
            plasmPlane.material = plasmMaterial;
        }
    }
}
