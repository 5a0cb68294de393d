/*
 * Shows a random slogan on Start. hide waits 2.5 seconds, then deactivates the object and starts
 * the game. m_in_progress stops repeated hide calls from starting a second wait.
 */
using UnityEngine;
using System.Collections;

public class WarCry : MonoBehaviour {
    public UILabel text;

    bool m_in_progress;

    void Start() {        
        text.text = texts[Random.Range(0, texts.Length)];
    }

    IEnumerator doHide() {
        yield return new WaitForSeconds(2.5f);
        gameObject.SetActive(false);
        m_in_progress = false;
        GameManager.instance.startGame();
    }

    public void hide() {
        // Without this guard, a second coroutine would call startGame again.
        if (m_in_progress) {
            return;
        }
        StartCoroutine(doHide());
        m_in_progress = true;
    }

    static string[] texts = new string[] {
        "Boys just wanna have fun!",
        "Yours to destroy!",
        "Only the colors of flags change",
        "In the name of ......! (fill in the blank)",
        "War is such a funny game!"};
}
