/*
 * Expands the chat while the pointer hovers over this object and shrinks it afterwards.
 */
using UnityEngine;

public class ChatExpander : MonoBehaviour {

	public Chat chat;

	void OnHover(bool isOver) {
		if (isOver) {
			chat.showLarge();
		} else {
			chat.showSmall();
		}
	}
}
