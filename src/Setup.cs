/*
 * Holds the shake option. Start hides the settings window and loads the saved flag, default on,
 * into the checkbox; toggleShakes writes the checkbox back to PlayerPrefs; other code reads the
 * flag through the static instance and doShakes.
 */
using UnityEngine;

public class Setup : MonoBehaviour {
    static Setup m_instance;
    public GameObject setup_window;
    public UICheckbox shake;

    bool m_shake;

    void Start() {
        m_instance = this;
        setup_window.SetActive(false);
        m_shake = PlayerPrefs.GetInt("shakes_on", 1) == 1;
        shake.isChecked = m_shake;
    }

    void toggle() {
        setup_window.SetActive(!setup_window.activeInHierarchy);
    }

    void OnDisable() {
        setup_window.SetActive(false);
    }

    void toggleShakes() {
        m_shake = shake.isChecked;
        PlayerPrefs.SetInt("shakes_on", m_shake ? 1 : 0);
        PlayerPrefs.Save();
    }

    public bool doShakes() {
        return m_shake;
    }

    public static Setup instance {
        get { return m_instance;}
    }
}
