using UnityEngine;

/// <summary>
/// The editor's army tool: men, tanks and morale (in percent) typed as whole numbers, and a box to
/// remove armies instead.
/// </summary>
public class EditorArmySetup : MonoBehaviour {
    public UIInput men;
    public UIInput tanks;
    public UIInput morale;
    public UICheckbox remove;
}
