using UnityEngine;

/// <summary>
/// A chat line; Chat colours the background by the sender's party and fills the label.
/// </summary>
public class ChatEntryObj : MonoBehaviour {
    public UISlicedSprite background;
    public UILabel label;
}
