/*
 * Holds the editor references for a save panel with file name, title and author inputs; it
 * contains no behaviour.
 */
using UnityEngine;

public class SavePanelStandalone : MonoBehaviour {
    public bool saveDataBuffer;
    public GameObject savePanel;
    public FileSelector fileSelector;
    public UIInput file;
    public UIInput title;
    public UIInput author;
    public UIButton saveButton;
    public UIButton sureButton;
    public UILabel techNote;
    public UISprite background;
}
