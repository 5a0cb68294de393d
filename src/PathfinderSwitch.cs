using UnityEngine;

public class PathfinderSwitch : MonoBehaviour {
    public UISprite icon;
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update() {
        if (icon == null || GameManager.instance == null) {
            return;
        }

        // The icon shows the current mode: shortest or fastest path.
        icon.spriteName = GameManager.instance.shortest_path ? "button_shortest" : "button_fastest";
	}
	
	void toggle() {
        GameManager.instance.shortest_path = !GameManager.instance.shortest_path;
	}
}
