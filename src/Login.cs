/*
 * Drives the login screen and keeps a single Login instance alive across scene loads. Start shows
 * server news, restores a saved session, and shows any error or update notice left in
 * NetManager.last_error. LoggingIn posts either saved session data or typed credentials, loads the
 * game scene at once, and then reads the reply. On success it stores the user id and the ticket
 * and asks NetManager to connect, and NetManager in turn reads them back through userID and
 * ticket.
 */
using UnityEngine;
using System.Collections;
using System.Text;

public class Login : MonoBehaviour
{
    public UIInput inputUsername;
    public UIInput inputPassword;

    public GameObject updatePanel;
    public GameObject errorPanel;

    public UILabel news;
    public UISprite background;

    public UILabel errorText;
    public UISprite errorBackground;

    public UICheckbox saveSession;

    public static string loginURL = "https://www.game-portal.example/auth/app_login.php";
    public static string newsURL = "https://www.game-portal.example/auth/app_news.php";


    private static Login mInstance;

    public static Login instance
    {
        get { return mInstance; }
    }

    /// <summary>
    /// Set only when a saved session was restored; it lets LoggingIn send the stored user id and
    /// session code in place of a password.
    /// </summary>
    private bool mLoginWithCode = false;
    private uint mSessionCode;
    private uint mUserID;
    /// <summary>
    /// Zero until a login succeeds; NetManager's FinishConnect uses the login credentials only when
    /// this is non-zero.
    /// </summary>
    private uint mTicket;

    private string mUserName = "";

    public uint userID
    {
        get { return mUserID; }
    }

    public uint ticket
    {
        get { return mTicket; }
    }

    public string username
    {
        get { return inputUsername.text; }
    }

    public string password
    {
        get { return inputPassword.text; }
    }

    private bool mOffline = false;

    public bool offline
    {
        get { return mOffline; }
    }
    
    void Start()
    {
        // Keeps one static instance; the newest Login replaces the old one.
        if (mInstance != null)
        {
            Destroy(mInstance);
        }

        mInstance = this;

        StartCoroutine(GetNews());

        // Keeps this component alive through the LoadLevel calls, so the LoggingIn coroutine can
        // finish after the scene changes.
        DontDestroyOnLoad(this);

        updatePanel.SetActive(false);
        errorPanel.SetActive(false);

        mUserName = PlayerPrefs.GetString("login_username", "");
        mUserID = System.Convert.ToUInt32(PlayerPrefs.GetString("login_user_id", "0"));
        mSessionCode = System.Convert.ToUInt32(PlayerPrefs.GetString("login_session", "0"));

        bool login_saved = PlayerPrefs.GetInt("login_saved", 0) == 1;

        // The "*****" placeholder stands for the saved session; LoggingIn sends the session only
        // while the name and this placeholder are left unchanged.
        if (login_saved && mUserName != "")
        {
            mLoginWithCode = true;
            inputUsername.text = mUserName;
            inputPassword.text = "*****";
            saveSession.isChecked = true;
        }

        if (NetManager.last_error != null)
        {
            // "incompatible" shows the update panel; any other error is shown as text and then
            // cleared so it appears only once.
            if (NetManager.last_error == "incompatible")
            {
                updatePanel.SetActive(true);
                errorPanel.SetActive(false);
            }
            else
            {
                updatePanel.SetActive(false);
                errorPanel.SetActive(true);
                errorText.text = NetManager.last_error;

                Vector3 bs = errorBackground.transform.localScale;
                Vector2 ts = errorText.relativeSize;
                // Resizes the error box to the text height plus a 48-unit margin, keeping the
                // width.
                errorBackground.transform.localScale = new Vector3(bs.x, ts.y * errorText.transform.localScale.y + 48, 0);
                NetManager.last_error = null;
            }
        }
    }

    private void StartLogin()
    {
        // Empty or null fields go to the error scene through NetManager.showError, and no request
        // is sent.
        if (inputUsername.text == null || inputUsername.text == "" ||
            inputPassword.text == null || inputPassword.text == "")
        {
            NetManager.showError("Enter username and password");
            return;
        }

        StartCoroutine(LoggingIn());
    }

    private void StartOffline()
    {
        // The flag is set before the game scene loads, so code reading offline in the new scene
        // sees it.
        mOffline = true;
        BackToLobby.resetStuff();
        Application.LoadLevel("game");
    }

    private IEnumerator GetNews()
    {
        WWWForm form = new WWWForm();
        form.AddField("version", GameSetup.VERSION_INT);

        WWW w = new WWW(newsURL, form);

        yield return w;

        if (w.error == null && w.text != null && w.text != "")
        {
            news.gameObject.SetActive(true);
            news.text = w.text;

            Vector3 bs = background.transform.localScale;
            Vector2 ts = news.relativeSize;
            // Same sizing rule as the error box, with a 130-unit margin.
            background.transform.localScale = new Vector3(bs.x, ts.y * news.transform.localScale.y + 130, 0);
        }
    }

    private IEnumerator LoggingIn()
    {
        WWWForm form = new WWWForm();
        // Session login requires all three: a restored session, the same username, and the
        // untouched placeholder password.
        if (mLoginWithCode && inputUsername.text == mUserName && inputPassword.text == "*****")
        {
            form.AddField("user_id", mUserID.ToString());
            form.AddField("session", mSessionCode.ToString());
            form.AddField("version", GameSetup.VERSION_INT);
        }
        else
        {
            form.AddField("username", inputUsername.text);
            form.AddField("password", inputPassword.text);
            form.AddField("version", GameSetup.VERSION_INT);
        }

        WWW w = new WWW(loginURL, form);

        // The game scene is loaded before the reply arrives; the reply is handled afterward
        // because this object persists across the load.
        BackToLobby.resetStuff();

        if (NetManager.instance != null)
        {
            NetManager.instance.resetState();
        }

        Application.LoadLevel("game");

        yield return w;

        if (w.error != null)
        {
            NetManager.showError(w.error);
        }
        else
        {
            // The reply is either "error|message" or exactly four fields: user id, username,
            // session code, ticket; any other shape gives "Unknown error".
            string[] response = w.text.Split('|');

            if (response.Length < 1)
            {
                NetManager.showError("Unknown error");
            }
            else if (response[0] == "error")
            {
                if (response.Length < 2)
                {
                    NetManager.showError("Unknown error");
                }
                else
                {
                    NetManager.showError(response[1]);
                }
            }
            else if (response.Length != 4)
            {
                NetManager.showError("Unknown error");
            }
            else
            {
                // Saves the returned username, id and session for the next start; unchecking only
                // clears the saved flag and leaves the old strings in place.
                if (saveSession.isChecked)
                {
                    PlayerPrefs.SetString("login_username", response[1]);
                    PlayerPrefs.SetString("login_user_id", response[0]);
                    PlayerPrefs.SetString("login_session", response[2]);
                    PlayerPrefs.SetInt("login_saved", 1);
                }
                else
                {
                    PlayerPrefs.SetInt("login_saved", 0);
                }

                mUserID = System.Convert.ToUInt32(response[0]);
                mTicket = System.Convert.ToUInt32(response[3]);

                // Connection starts only after the ticket is stored, since FinishConnect reads
                // the user id and ticket from here.
                NetManager.instance.Connect();
            }
        }
    }

    private void DownloadPage()
    {
        Application.OpenURL("http://game-portal.example/buy/");
    }
}
