/*
 * Keeps one persistent network manager that checks the client version, chooses login credentials,
 * and connects through TNManager. On a normal page Start connects right away. On a page whose URL
 * contains "kongregate", Update waits until the Kongregate callback has run and then connects
 * once. Connect runs CheckVersion, which calls FinishConnect only when the server version is
 * compatible. Connection results and errors update static flags and the subscription value, and
 * failures are routed to the error scene through showError.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using TNet;

public class NetManager : MonoBehaviour
{
    public bool offline = false;

    public int port = 5127;
    public bool local_server = false;

    public string server_address;

    private static NetManager mInstance;

    public static NetManager instance
    {
        get { return mInstance; }
    }

    /// <summary>
    /// -2 until a connection succeeds; after that it holds the subscription value the server sent.
    /// </summary>
    private static int m_days_left = -2;

    public bool not_logged_in = false;

    public UIInput nick;
    public UIInput password;

    private static string m_last_error = null;

    public GameObject error;

    public static string last_error
    {
        get { return m_last_error; }
        set { m_last_error = value; }
    }

    /// <summary>
    /// Stores the message and loads the error scene, where Login's Start displays it on the way
    /// back.
    /// </summary>
    public static void showError(string error)
    {
        last_error = error;
        Application.LoadLevel("error");
    }

    private static bool m_is_connected = false;
    private static bool m_is_offline = false;

    public static bool isConnected()
    {
        return m_is_connected;
    }
    public static bool isOffline()
    {
        return m_is_offline;
    }

    public static int getSubscription()
    {
        return m_days_left;
    }

    /// <summary>
    /// -1 or any positive value allows full multiplayer; 0 allows only full singleplayer; -2 allows
    /// neither.
    /// </summary>
    public static bool canFullMultiplayer()
    {
        return (m_days_left == -1 || m_days_left > 0);
    }

    public static bool canFullSingleplayer()
    {
        return (m_days_left == -1 || m_days_left >= 0);
    }
    void Start()
    {
        // A second NetManager destroys its own object, so the first one, kept by
        // DontDestroyOnLoad, stays in charge.
        if (mInstance != null)
        {
            Object.Destroy(gameObject);
            return;
        }

        mInstance = this;

        Object.DontDestroyOnLoad(transform.gameObject);

        // On a page containing "kongregate" nothing connects here; Update waits for the user info
        // from that page first.
        if (!Application.absoluteURL.Contains("kongregate"))
        {
            if (!offline && !GameManager.is_offline)
            {
                Connect();
            }
            else
            {
                m_is_offline = true;
            }
        }
    }

    public void resetState()
    {
    }

    void Update()
    {
        if (!Application.absoluteURL.Contains("kongregate"))
        {
            return;
        }


        // m_started makes that page's connect or offline branch run once, on the first frame after
        // Kongregate.is_kongregate becomes true.
        if (m_started)
        {
            return;
        }

        if (Kongregate.is_kongregate)
        {
            if (!offline && !GameManager.is_offline)
            {
                Connect();
            }
            else
            {
                m_is_offline = true;
            }

            m_started = true;
        }
    }

    private bool m_started = false;

    public static string versionURL = "http://game-portal.example/auth/get_version.php";

    public void Connect()
    {
        StartCoroutine(CheckVersion());
    }

    private IEnumerator CheckVersion()
    {
        // A random query value gives each request a distinct URL.
        string url = versionURL + "?rnd=" + UnityEngine.Random.Range(0, 1000000);

        WWW www = new WWW(url);

        yield return www;

        int version = 0;

        if (string.IsNullOrEmpty(www.error))
        {
            // A reply that is no number leaves version 0, which counts as incompatible below.
            int.TryParse(www.text, out version);
        }

        // Incompatible on a request error, on a reply of 0, or when the server version is above
        // VERSION_INT; for example local 5 against server 6 fails, and local 6 against server 5
        // passes.
        if (!string.IsNullOrEmpty(www.error) || GameSetup.VERSION_INT < version || version == 0)
        {
            last_error = "incompatible";
            Application.LoadLevel("error");
        }
        else
        {
            FinishConnect();
        }
    }

    public void FinishConnect()
    {
        m_is_offline = false;

        // Credential priority: page user id offset by 100000000 with ticket 0, then a successful
        // Login's id and ticket, then id and ticket from the page URL.
        if (Kongregate.is_kongregate)
        {
            TNManager.playerAuthId = (uint)(Kongregate.id + 100000000);
            TNManager.playerAuthTicket = 0;
        }
        else if (Login.instance != null && Login.instance.ticket != 0)
        {
            TNManager.playerAuthId = Login.instance.userID;
            TNManager.playerAuthTicket = Login.instance.ticket;
        }
        else
        {
            uint auth_id;
            uint auth_ticket;

            getParameters(out auth_id, out auth_ticket);

            TNManager.playerAuthId = auth_id;
            TNManager.playerAuthTicket = auth_ticket;
        }
        
        if (local_server)
        {
            TNManager.Connect("127.0.0.1", port);
        }
        else
        {
            TNManager.Connect(server_address, port);
        }
    }

    private void OnNetworkConnect(bool result, string message, int subscription)
    {
        if (result)
        {
            m_is_connected = true;
            m_is_offline = false;
            m_days_left = subscription;

            if (Kongregate.is_kongregate)
            {
                TNManager.playerName = Kongregate.name;
            }

            // After a successful connect the client joins channel 0, passing its version number.
            TNManager.JoinChannel(0, null, GameSetup.VERSION_INT);
        }
        else
        {
            showError(message);
        }
    }

    private void OnNetworkError(string err)
    {
        m_is_connected = false;

        // In singleplayer a network failure only switches to offline mode, with no error screen.
        if (GameManager.instance.isSingleplayer())
        {
            m_is_offline = true;
            return;
        }

        showError(err);
    }

    private void OnNetworkDisconnect()
    {
        if (GameManager.instance.isSingleplayer() || EditorManager.instance != null)
        {
            m_is_offline = true;
            return;
        }

        showError("The game client unexpectedly disconnected");
    }

    private void OnNetworkPlayerLeave(Player p)
    {
        if (TNManager.channelID != 0)
        {
            return;
        }
    }

    private void OnNetworkPlayerJoin(Player p)
    {
        if (TNManager.channelID != 0)
        {
            return;
        }
    }

    private void OnNetworkDoubledClient()
    {
        showError("Only one client per user allowed!");
    }

    /// <summary>
    /// Reads id and ticket from the page URL's query; for example "...?id=5&amp;ticket=9" gives 5
    /// and 9. Pairs without "=" are skipped, a repeated key keeps its last value, and without a "?"
    /// both stay 0.
    /// </summary>
    private void getParameters(out uint auth_id, out uint auth_ticket)
    {
        auth_id = 0;
        auth_ticket = 0;

        string url = Application.srcValue;

        string[] split = url.Split('?');

        if (split.Length < 2)
        {
            return;
        }

        string[] cvars = split[1].Split('&');

        foreach (string str in cvars)
        {
            string[] var_split = str.Split('=');

            if (var_split.Length < 2)
            {
                continue;
            }

            if (var_split[0].Equals("id"))
            {
                auth_id = System.Convert.ToUInt32(var_split[1]);
            }

            if (var_split[0].Equals("ticket"))
            {
                auth_ticket = System.Convert.ToUInt32(var_split[1]);
            }
        }
    }



}
