using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using TNet;
using UnityEngine;
using Xunit;

/// <summary>
/// The networking jobs: the game server and portal stand-ins run in-process on loopback ports, the
/// game's own scenes are one client and raw TNet clients play the other players.
/// </summary>
public class NetTests : IDisposable
{
    const string NEWS = "Hello from the portal";
    readonly GameServer server = new GameServer(0).Start();
    readonly List<GameClient> others = new List<GameClient>();
    Portal portal;

    public NetTests()
    {
        TNManager.Disconnect();
        foreach (string f in new[] { "m_is_connected", "m_is_offline", "m_days_left", "m_last_error" })
            typeof(NetManager).GetField(f, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, f == "m_days_left" ? (object)-2 : f == "m_last_error" ? null : (object)false);
        typeof(Kongregate).GetField("m_is_kongregate", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        Application.absoluteURL = Application.srcValue = "";
        StartPortal(GameSetup.VERSION_INT);
        Scenes.serverPort = server.port;
        TestWorld.Fresh();
    }

    public void Dispose()
    {
        foreach (GameClient c in others) c.Disconnect();
        TNManager.Disconnect();
        portal.Stop();
        server.Stop();
    }

    void StartPortal(int version)
    {
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        portal = new Portal(server, port, version, NEWS, new[] { "alice:secret", "bob:pw" }).Start();
        Scenes.portalURL = "http://127.0.0.1:" + port;
    }

    static void Until(Func<bool> done, string what)
    {
        for (DateTime end = DateTime.Now.AddSeconds(20); !done() && DateTime.Now < end;)
        {
            TestWorld.Frames(1);
            Thread.Sleep(2);
        }
        Assert.True(done(), what);
    }

    static void InLobby()
    {
        Until(() => TNManager.isInChannel && TNManager.channelID == 0, "in the lobby");
        TestWorld.Frames(2);
    }

    static UIInput Input(string name) { return TestWorld.Find(name).GetComponent<UIInput>(); }

    static string Text(string name) { return TestWorld.Find(name).GetComponent<UILabel>().text; }

    static void SignIn(string user, string password, bool save = false)
    {
        TestWorld.Load("login");
        Input("input_username").text = user;
        Input("input_password").text = password;
        TestWorld.Find("chk_save_session").GetComponent<UICheckbox>().isChecked = save;
        TestWorld.Click("btn_login");
    }

    /// <summary>A ticket from the portal, as the web page gets one.</summary>
    string[] PortalSignIn(string user, string password)
    {
        using (WebClient web = new WebClient())
        {
            web.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            return web.UploadString(Scenes.portalURL + "/auth/app_login.php", "username=" + user + "&password=" + password).Split('|');
        }
    }

    /// <summary>Another player: a raw client of the server stand-in, in the lobby.</summary>
    GameClient Other(uint authId = 0, uint ticket = 0)
    {
        GameClient c = new GameClient();
        others.Add(c);
        c.Connect("127.0.0.1", server.port, authId, ticket);
        Until(() => c.isConnected, "the other client connected");
        c.Join(0, 0, null, false, 0, null, GameSetup.VERSION_INT);
        Until(() => c.isInChannel, "the other client in the lobby");
        return c;
    }

    /// <summary>The RFCs a raw client receives: object id, RFC id and arguments.</summary>
    static List<object[]> Received(GameClient c)
    {
        List<object[]> got = new List<object[]>();
        c.packetHandlers[(byte)Packet.ResponseForward] = (p, r, s) =>
        {
            uint obj = r.ReadUInt32();
            byte rfc = r.ReadByte();
            got.Add(new object[] { obj, rfc, Wire.ReadArgs(r) });
        };
        return got;
    }

    static bool ChatShows(string text)
    {
        foreach (ChatEntryObj e in UnityEngine.Object.FindObjectsOfType(typeof(ChatEntryObj)))
            if (e.label.text.Contains(text)) return true;
        return false;
    }

    [Fact]
    public void SignInWithPasswordJoinsTheLobby()
    {
        SignIn("alice", "secret");
        InLobby();
        Assert.Equal("alice", TNManager.playerName);
        Assert.False(TNManager.player.isGuest());
    }

    [Fact]
    public void WrongPasswordIsRefused()
    {
        SignIn("alice", "wrong");
        Until(() => Application.loadedLevelName == "error", "the error screen");
        TestWorld.Frames(2);
        Assert.Equal("Wrong username or password", Text("error_text"));
        Assert.False(TNManager.isConnected);
    }

    [Fact]
    public void SavedSessionSignsInAgain()
    {
        SignIn("alice", "secret", true);
        InLobby();
        PlayerPrefs.Save();
        string prefs = PlayerPrefs.FilePath;
        TNManager.Disconnect();
        TestWorld.Fresh();
        PlayerPrefs.FilePath = prefs;
        TestWorld.Load("login");
        Assert.Equal("*****", Input("input_password").text);
        TestWorld.Click("btn_login");
        InLobby();
        Assert.Equal("alice", TNManager.playerName);
    }

    [Fact]
    public void NewsIsShown()
    {
        TestWorld.Load("login");
        Until(() => Text("news") == NEWS, "the news");
    }

    [Fact]
    public void OlderClientIsToldToUpdate()
    {
        portal.Stop();
        StartPortal(GameSetup.VERSION_INT + 1);
        Scenes.Register();
        TestWorld.Load("game");
        Until(() => Application.loadedLevelName == "error", "the error screen");
        TestWorld.Frames(2);
        Assert.True(TestWorld.Find("update_panel").activeInHierarchy);
        Assert.False(TNManager.isConnected);
    }

    [Fact]
    public void GuestConnectsToTheLobby()
    {
        TestWorld.Load("game");
        InLobby();
        Assert.True(TNManager.player.isGuest());
        Assert.Equal("Guest" + TNManager.playerID, TNManager.playerName);
    }

    [Fact]
    public void UnpaidPlayerGetsTheFreeLobby()
    {
        SignIn("alice", "secret");
        InLobby();
        Assert.Equal(0, NetManager.getSubscription());
        Assert.Equal("Subscription: no days left!", Text("subscription_info"));
        TestWorld.Click("btn_multi_tab");
        Assert.True(TestWorld.Find("lobby_multi_free").activeInHierarchy);
        Assert.Null(GameObject.Find("lobby_multi"));
    }

    [Fact]
    public void GuestCannotChatInTheLobbyOrChangeTheFlag()
    {
        TestWorld.Load("game");
        InLobby();
        Assert.False(Input("input_chat").enabled);
        Assert.Equal("Guests can chat only in multiplayer rooms, please register", Input("input_chat").text);
        Assert.False(TestWorld.Find("btn_change_flag").GetComponent<UIButton>().isEnabled);
        Assert.True(TestWorld.Find("btn_register").activeInHierarchy);
    }

    [Fact]
    public void LobbyChatReachesTheOthersAndHelpStaysLocal()
    {
        SignIn("alice", "secret");
        InLobby();
        GameClient other = Other();
        List<object[]> got = Received(other);
        UIInput chat = Input("input_chat");
        chat.text = "hello all";
        chat.Submit();
        Until(() => got.Count > 0, "the message at the other player");
        Assert.Equal(new object[] { -1, "alice", "hello all" }, (object[])got[0][2]);
        Assert.True(ChatShows("alice: hello all"));
        chat.text = "help:";
        chat.Submit();
        TestWorld.Frames(2);
        Assert.True(ChatShows("Private messages"));
        other.SendRfc(1, 1, Target.All, -1, new object[] { -1, other.player.name, "hi alice" });
        Until(() => ChatShows(other.player.name + ": hi alice"), "the other's message");
        Assert.Single(got);
    }

    [Fact]
    public void PlayersOnlineAreCounted()
    {
        TestWorld.Load("game");
        InLobby();
        Other();
        TestWorld.Seconds(61);
        Until(() => Text("players_info").Contains("2 players online"), "two players online");
    }
}
