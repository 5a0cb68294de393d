using UnityEngine;

public class LiteStart : MonoBehaviour {
	public UISprite bar;
	
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		// Stretches the bar to the full screen width each frame so it follows resolution changes.
		bar.transform.localScale = new Vector3(Screen.width, bar.transform.localScale.y, 1);
	}
}
