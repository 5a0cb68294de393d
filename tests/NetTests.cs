/*
 * Each test starts a fresh game world wired to an in-process game server and portal on loopback
 * ports. It then drives the game's UI scenes through TestWorld while raw GameClient instances act
 * as the other players. The constructor starts the portal, and StartPortal ends by calling Fresh,
 * so every test begins with Scenes already registered against this instance's server port and
 * portal URL. The helpers build on each other: SignIn loads the login scene and clicks login,
 * InLobby or ErrorScreen waits for the outcome, Other puts a raw client in channel 0, Room and
 * Table open rooms, and Received records what a raw client is forwarded. Dispose disconnects the
 * raw clients, then the game's own connection, then stops the portal and the server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using TNet;
using UnityEngine;
using Xunit;

/// <summary>
/// The networking jobs: the game server and portal stand-ins run in-process on loopback ports, the
/// game's own scenes are one client and raw TNet clients play the other players.
/// </summary>
public class NetTests : IDisposable
{
    /// <summary>
    /// The portal serves this text, and NewsIsShown waits for the login scene's news label to show
    /// exactly this.
    /// </summary>
    const string NEWS = "Hello from the portal";
    /// <summary>
    /// A field initializer, so the server is created and started before the constructor body runs,
    /// which lets StartPortal hand it to the Portal.
    /// </summary>
    readonly GameServer server = new GameServer(0).Start();
    /// <summary>
    /// Every raw client made by Other is kept here, whether or not its connect succeeded, so
    /// Dispose can disconnect all of them.
    /// </summary>
    readonly List<GameClient> others = new List<GameClient>();
    /// <summary>
    /// Replaced when OlderClientIsToldToUpdate stops this portal and starts one reporting a newer
    /// version.
    /// </summary>
    Portal portal;
    string portalURL;

    public NetTests()
    {
        // Starting with the game's own version makes the portal treat the client as current; a
        // higher number makes it look outdated.
        StartPortal(GameSetup.VERSION_INT);
    }

    public void Dispose()
    {
        // Raw clients go first, then the game's connection, and the server is stopped last, after
        // the portal that was built on it.
        foreach (GameClient c in others) c.Disconnect();
        TNManager.Disconnect();
        portal.Stop();
        server.Stop();
    }

    /// <summary>A program start whose game uses this test's server and portal.</summary>
    void Fresh()
    {
        TestWorld.Fresh();
        // The port and URL are set before Register, so the scenes it registers see this test's
        // server and portal rather than another instance's.
        Scenes.serverPort = server.port;
        Scenes.portalURL = portalURL;
        Scenes.Register();
    }

    void StartPortal(int version)
    {
        // Binding port 0 lets the OS pick a free loopback port; the port is read back and the
        // listener released so the portal can bind it.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        portal = new Portal(server, port, version, NEWS, new[] { "alice:secret", "bob:pw" }).Start();
        // The URL uses the same port, so the game's portal requests reach this portal.
        portalURL = "http://127.0.0.1:" + port;
        // Runs after the portal exists so Scenes.portalURL is set to the new URL; a restarted
        // portal therefore also gets a freshly reset world.
        Fresh();
    }

    static void ErrorScreen()
    {
        // After the error level loads, two more frames pass before the caller reads the screen's
        // widgets.
        TestWorld.Until(() => Application.loadedLevelName == "error", "the error screen");
        TestWorld.Frames(2);
    }

    static void InLobby()
    {
        // Channel 0 is the lobby everywhere in these tests; a room has an id above 0.
        TestWorld.Until(() => TNManager.isInChannel && TNManager.channelID == 0, "in the lobby");
        TestWorld.Frames(2);
    }

    static UIInput Input(string name) { return TestWorld.Find(name).GetComponent<UIInput>(); }

    static string Text(string name) { return TestWorld.Find(name).GetComponent<UILabel>().text; }

    static void SignIn(string user, string password, bool save = false)
    {
        TestWorld.Load("login");
        Input("input_username").text = user;
        Input("input_password").text = password;
        // Only SavedSessionSignsInAgain passes true; every other sign-in leaves the save box
        // unchecked.
        TestWorld.Find("chk_save_session").GetComponent<UICheckbox>().isChecked = save;
        TestWorld.Click("btn_login");
    }

    /// <summary>A ticket from the portal, as the web page gets one, put in the page's address.</summary>
    static string[] PortalSignIn(string user, string password)
    {
        using (WebClient web = new WebClient())
        {
            web.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            // The reply is split on '|'. Field 0 serves as the user id and field 3 as the ticket,
            // both in the page address below and as the raw client's connect arguments in
            // SecondClientOfAUserIsRefused.
            string[] auth = web.UploadString(Scenes.portalURL + "/auth/app_login.php", "username=" + user + "&password=" + password).Split('|');
            // The next load of the "game" scene reads the id and ticket from this address, as
            // WebPageAddressCarriesTheSignIn shows.
            Application.srcValue = "http://game-portal.example/play/game.unity3d?id=" + auth[0] + "&ticket=" + auth[3];
            return auth;
        }
    }

    /// <summary>Another player: a raw client of the server stand-in, in the lobby.</summary>
    GameClient Other(uint authId = 0, uint ticket = 0)
    {
        GameClient c = new GameClient();
        // The client is recorded before connecting, so Dispose still disconnects it if a wait
        // below fails.
        others.Add(c);
        // The id and ticket stay 0 unless a test passes values from the portal.
        c.Connect("127.0.0.1", server.port, authId, ticket);
        TestWorld.Until(() => c.isConnected, "the other client connected");
        // Joining channel 0 with the game's version puts this player in the lobby beside the
        // game's client.
        c.Join(0, 0, null, false, 0, null, GameSetup.VERSION_INT);
        TestWorld.Until(() => c.isInChannel, "the other client in the lobby");
        return c;
    }

    /// <summary>A room opened by a raw client the way the game's host does: created, then its map id set.</summary>
    static void Room(GameClient c, int limit = 6, int version = 0)
    {
        // A version of 0 means the game's own version. A limit of 1 gives a room its creator
        // already fills, and a higher version gives one the room list should hide.
        c.Join(1, 0, null, false, limit, null, version == 0 ? GameSetup.VERSION_INT : version);
        TestWorld.Until(() => c.channelID > 0, "a room");
        // The channel data is sent only after the wait above has seen a room id, so it lands on
        // the new room.
        c.SendArgs(Packet.RequestSetChannelData, "101234");
    }

    /// <summary>The RFCs a raw client receives: object id, RFC id and arguments.</summary>
    static List<object[]> Received(GameClient c)
    {
        List<object[]> got = new List<object[]>();
        // This replaces the client's handler for forwarded packets, so calling it twice on one
        // client leaves only the later list growing. The handler runs as packets arrive, after
        // this method returns, which is why callers poll the list with TestWorld.Until.
        c.packetHandlers[(byte)Packet.ResponseForward] = (p, r, s) =>
        {
            uint obj = r.ReadUInt32();
            byte rfc = r.ReadByte();
            // Each entry is { object id as uint, RFC id as byte, argument array }, and tests cast
            // by exactly these types.
            got.Add(new object[] { obj, rfc, Wire.ReadArgs(r) });
        };
        return got;
    }

    /// <summary>alice hosts a room (the free lobby's join random) and the given number of others join it.</summary>
    GameClient[] Table(int count)
    {
        SignIn("alice", "secret");
        InLobby();
        GameClient[] table = new GameClient[count];
        // The raw clients wait in the lobby before the host clicks join random.
        for (int i = 0; i < count; i++) table[i] = Other();
        TestWorld.Click("btn_multi_tab");
        TestWorld.Click("btn_join_random_free");
        TestWorld.Until(() => DisplayManager.getCurrentScreen() == DisplayManager.Screens.Seating, "the table");
        // Each raw client joins the host's channel by the id the game client now holds.
        foreach (GameClient c in table) c.Join(0, TNManager.channelID, null, false, 0, null, GameSetup.VERSION_INT);
        // The wait expects TNManager.players to reach count, that is, only the raw clients and not
        // the local player.
        TestWorld.Until(() => TNManager.players.size == count, "the others at the table");
        return table;
    }

    /// <summary>The seats of the nations on the room's map.</summary>
    static List<int> Seats()
    {
        List<int> seats = new List<int>();
        for (int i = 0; i < GameSetup.MAX_PARTIES_COUNT; i++)
            if (GameManager.getGameLogic().getPartyFlag(i) != null) seats.Add(i);
        return seats;
    }

    static void TakeSeat(GameClient c, int seat, bool ready)
    {
        BinaryWriter w = c.BeginSend(Packet.RequestTakeSeat);
        // The packet body is written in the order channel, seat, ready flag.
        w.Write(c.channelID);
        w.Write(seat);
        w.Write(ready);
        c.EndSend();
    }

    static List<int> Listed()
    {
        List<int> listed = new List<int>();
        foreach (ChannelListElement e in UnityEngine.Object.FindObjectsOfType(typeof(ChannelListElement)))
            if (e.channel_id > 0) listed.Add(e.channel_id);
        return listed;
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
        Assert.Equal(DisplayManager.Screens.LobbyChallenge, DisplayManager.getCurrentScreen());
        Assert.Equal("alice", TNManager.playerName);
        // A password sign-in must not leave the player marked as a guest.
        Assert.False(TNManager.player.isGuest());
    }

    [Fact]
    public void WrongPasswordIsRefused()
    {
        SignIn("alice", "wrong");
        ErrorScreen();
        Assert.Equal("Wrong username or password", Text("error_text"));
        // A refused sign-in must leave no open connection.
        Assert.False(TNManager.isConnected);
    }

    [Fact]
    public void SavedSessionSignsInAgain()
    {
        SignIn("alice", "secret", true);
        InLobby();
        // The saved prefs file path survives Fresh, which resets the world, so the restarted game
        // reads the session saved by the first sign-in.
        PlayerPrefs.Save();
        string prefs = PlayerPrefs.FilePath;
        Fresh();
        PlayerPrefs.FilePath = prefs;
        TestWorld.Load("login");
        // A saved session shows a masked password rather than the real one.
        Assert.Equal("*****", Input("input_password").text);
        TestWorld.Click("btn_login");
        InLobby();
        Assert.Equal("alice", TNManager.playerName);
    }

    [Fact]
    public void NewsIsShown()
    {
        TestWorld.Load("login");
        // The news arrives from the portal asynchronously, so the label is polled instead of read
        // once.
        TestWorld.Until(() => Text("news") == NEWS, "the news");
    }

    [Fact]
    public void OlderClientIsToldToUpdate()
    {
        // The first portal is stopped before StartPortal binds a new one with a version one higher
        // than the game's.
        portal.Stop();
        StartPortal(GameSetup.VERSION_INT + 1);
        TestWorld.Load("game");
        ErrorScreen();
        Assert.True(TestWorld.Find("update_panel").activeInHierarchy);
        // The update screen is shown without the game ever connecting.
        Assert.False(TNManager.isConnected);
    }

    [Fact]
    public void GuestConnectsToTheLobby()
    {
        TestWorld.Load("game");
        InLobby();
        Assert.True(TNManager.player.isGuest());
        // A guest's name is "Guest" followed by the player id, so id 5 gives "Guest5".
        Assert.Equal("Guest" + TNManager.playerID, TNManager.playerName);
    }

    [Fact]
    public void UnpaidPlayerGetsTheFreeLobby()
    {
        SignIn("alice", "secret");
        InLobby();
        // A password sign-in with no days granted has a subscription of 0.
        Assert.Equal(0, NetManager.getSubscription());
        Assert.Equal("Subscription: no days left!", Text("subscription_info"));
        TestWorld.Click("btn_multi_tab");
        Assert.True(TestWorld.Find("lobby_multi_free").activeInHierarchy);
        // With no subscription the full multiplayer lobby object does not exist at all, not merely
        // hidden.
        Assert.Null(GameObject.Find("lobby_multi"));
    }

    [Fact]
    public void GuestCannotChatInTheLobbyOrChangeTheFlag()
    {
        TestWorld.Load("game");
        InLobby();
        TestWorld.Click("btn_multi_tab");
        Assert.False(Input("input_chat").enabled);
        Assert.Equal("Guests can chat only in multiplayer rooms, please register", Input("input_chat").text);
        // Besides the chat box, the flag button is disabled for guests and the register button is
        // shown.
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
        TestWorld.Click("btn_multi_tab");
        UIInput chat = Input("input_chat");
        chat.text = "hello all";
        chat.Submit();
        TestWorld.Until(() => got.Count > 0, "the message at the other player");
        // The third forwarded argument array is { -1, sender name, text }. The raw client's reply
        // and the room announcement below use the same shape.
        Assert.Equal(new object[] { -1, "alice", "hello all" }, (object[])got[0][2]);
        Assert.True(ChatShows("alice: hello all"));
        chat.text = "help:";
        chat.Submit();
        TestWorld.Frames(2);
        Assert.True(ChatShows("Private messages"));
        // "help:" is answered locally, so the other player still has exactly the one earlier
        // message.
        Assert.Single(got);
        other.SendRfc(1, 1, Target.All, -1, new object[] { -1, other.player.name, "hi alice" });
        TestWorld.Until(() => ChatShows(other.player.name + ": hi alice"), "the other's message");
    }

    [Fact]
    public void PlayersOnlineAreCounted()
    {
        TestWorld.Load("game");
        InLobby();
        Other();
        // More than a minute passes before the players-online label is polled for the second
        // player.
        TestWorld.Seconds(61);
        TestWorld.Until(() => Text("players_info").Contains("2 players online"), "two players online");
    }

    [Fact]
    public void JoinRandomOpensARoomAndAnnouncesIt()
    {
        SignIn("alice", "secret");
        InLobby();
        List<object[]> got = Received(Other());
        TestWorld.Click("btn_multi_tab");
        TestWorld.Click("btn_join_random_free");
        TestWorld.Until(() => DisplayManager.getCurrentScreen() == DisplayManager.Screens.Seating && got.Count > 0, "a new room, announced in the lobby");
        Assert.True(TNManager.isHosting);
        // The announcement text begins "room:", then the new channel id, then '|'.
        Assert.StartsWith("room:" + TNManager.channelID + "|", (string)((object[])got[0][2])[2]);
        // Join random must also have set the room's channel data.
        Assert.NotEqual("", TNManager.channelData);
    }

    /// <summary>A room announced in the lobby chat, and in a running single player game, where
    /// clicking the announcement leaves the game for that room's table.</summary>
    [Fact]
    public void RoomAnnouncementShowsInTheLobbyChatAndJoinsFromAGame()
    {
        TestWorld.Load("game");
        InLobby();
        TestWorld.Click("btn_multi_tab");
        GameClient other = Other();
        Room(other);
        // The sender name carries colour markup, and the text uses the same "room:id|..." form the
        // game's host produces.
        object[] announcement = { -1, "[ffff00]Skynet[-]", "room:" + other.channelID + "|new room" };
        other.SendRfc(1, 1, Target.AllSaved, -1, announcement);
        TestWorld.Until(() => ChatShows("Skynet[-]: new room"), "the announcement");

        // The announcement is sent once in the lobby and again after a skirmish has started, where
        // it must show as a clickable join entry.
        TestWorld.Skirmish();
        TestWorld.Until(() => GameManager.isGameStarted(), "the war");
        other.SendRfc(1, 1, Target.AllSaved, -1, announcement);
        ChatEntryJoinObj join = null;
        // The assignment inside the lambda keeps the entry found, so the click below can target
        // it.
        TestWorld.Until(() => (join = (ChatEntryJoinObj)UnityEngine.Object.FindObjectOfType(typeof(ChatEntryJoinObj))) != null, "the announcement in the game");
        // Sending OnClick through UICamera acts as a player click on the entry.
        UICamera.Notify(join.gameObject, "OnClick", null);
        TestWorld.Until(() => DisplayManager.getCurrentScreen() == DisplayManager.Screens.Seating, "the room's table");
        TestWorld.Frames(1);
        Assert.StartsWith("Room " + other.channelID, Text("table_room_id"));
    }

    /// <summary>A subscriber (days set by the test) sees the full lobby: the room list, filtered to open rooms
    /// of this version or older that are not full, and creating a room.</summary>
    [Fact]
    public void SubscriberBrowsesRoomsAndCreatesOne()
    {
        // The subscription is granted on the server before signing in, so the full lobby opens
        // instead of the free one.
        server.SetDays(1, 30);
        GameClient open = Other(), full = Other(), newer = Other();
        Room(open);
        Room(full, 1);
        Room(newer, 6, GameSetup.VERSION_INT + 1);
        SignIn("alice", "secret");
        InLobby();
        TestWorld.Click("btn_multi_tab");
        Assert.True(TestWorld.Find("lobby_multi").activeInHierarchy);
        TestWorld.Until(() => Listed().Count > 0, "the room list");
        // After the first entries appear, three more seconds pass before checking that only the
        // open room is listed. The full room and the newer-version room must both be left out.
        TestWorld.Seconds(3);
        Assert.Equal(new[] { open.channelID }, Listed());
        TestWorld.Click("btn_create_room");
        // Rooms get increasing ids, so an id above the last raw client's room means the game
        // created a new one.
        TestWorld.Until(() => TNManager.channelID > newer.channelID, "a room of its own");
        Assert.True(TNManager.isHosting);
    }

    [Fact]
    public void SeatsAndReadyFlagsAreSharedAtTheTable()
    {
        GameClient other = Table(1)[0];
        List<int> seats = Seats();
        TestWorld.Click("btn_seat_" + seats[0]);
        TakeSeat(other, seats[1], true);
        TestWorld.Until(() => TableControl.getSeatedClient(seats[0]) == TNManager.playerID && TableControl.getSeatedClient(seats[1]) == other.player.id, "both seated");
        TestWorld.Frames(2);
        // The label shows the other player's ready flag sent through TakeSeat.
        Assert.Equal("[00ff00]Ready!", Text("seat_" + seats[1] + "_label"));
        Assert.True(TestWorld.Find("btn_ready").GetComponent<UIButton>().isEnabled);
    }

    [Fact]
    public void IdlePlayerIsKickedAfterTheCountdown()
    {
        GameClient[] others = Table(2);
        List<int> seats = Seats();
        Assert.True(seats.Count > 3, "a map for more than three");
        TestWorld.Click("btn_seat_" + seats[0]);
        TakeSeat(others[0], seats[1], true);
        // The second raw client sits without being ready, which makes it the idle player.
        TakeSeat(others[1], seats[2], false);
        TestWorld.Until(() => TableControl.getSeatedClient(seats[2]) == others[1].player.id, "three seated");
        TestWorld.Click("btn_ready");
        // Once the host is ready, the idle player's seat label turns into a kick button.
        TestWorld.Until(() => Text("seat_" + seats[2] + "_label") == "Kick!", "the kick button");
        TestWorld.Click("btn_seat_" + seats[2]);
        TestWorld.Until(() => TNManager.GetPlayer(others[1].player.id).kickCountDown > 0, "the countdown");
        // The raw client is still in after 30 seconds and out after 61 in total, so the kick lands
        // between those times.
        TestWorld.Seconds(30);
        Assert.True(others[1].isInChannel);
        TestWorld.Seconds(31);
        TestWorld.Until(() => !others[1].isInChannel, "the idle player out of the room");
        TestWorld.Until(() => !TableControl.isSeatOccupied(seats[2]), "the seat free again");
    }

    /// <summary>alice and another player at war on the first two nations of the map; the host's first
    /// turn has reached the other.</summary>
    GameClient War(out List<object[]> got, out List<int> seats)
    {
        GameClient other = Table(1)[0];
        // Recording starts before the seats are taken, so the first turn message cannot be missed.
        got = Received(other);
        seats = Seats();
        TestWorld.Click("btn_seat_" + seats[0]);
        TakeSeat(other, seats[1], true);
        int seat = seats[1];
        TestWorld.Until(() => TableControl.getSeatedClient(seat) == other.player.id, "both seated");
        TestWorld.Click("btn_ready");
        TestWorld.Until(() => GameManager.isGameStarted(), "the war");
        // Out parameters cannot be captured in a lambda, so the list is copied to a local first.
        List<object[]> received = got;
        // The wait looks for a forwarded message with object id 3 and RFC id 1, the message the
        // summary calls the host's first turn.
        TestWorld.Until(() => received.Exists(m => (uint)m[0] == 3 && (byte)m[1] == 1), "a turn at both players");
        return other;
    }

    [Fact]
    public void MultiplayerWarRunsUntilTheOtherCapitulates()
    {
        List<object[]> got;
        List<int> seats;
        GameClient other = War(out got, out seats);
        int seat = seats[0];
        TestWorld.Until(() => GameManager.getGameLogic().GetPartyArmies(seat).size > 0, "an army");
        Army army = GameManager.getGameLogic().GetPartyArmies(seat)[0];
        // The army is sent to its field's first non-null neighbour.
        GameManager.instance.setPath(army, Array.Find(army.field.neighbors, n => n != null), 1, 0, false);
        // RFC 9 reaching the other player shows the order was shared, and RFC 10 shows a tick
        // followed.
        TestWorld.Until(() => got.Exists(m => (byte)m[1] == 9), "the order at both players");
        TestWorld.Until(() => got.Exists(m => (byte)m[1] == 10), "a tick");
        StringWriter log = new StringWriter();
        TextWriter stdout = Console.Out;
        // Console output is captured to check the reported win and loss, and restored in finally
        // so a failed wait does not leave it redirected.
        Console.SetOut(log);
        try
        {
            // The other player rejoins the lobby, which leaves the war, and the game counts that
            // as this player's win.
            other.Join(0, 0, null, false, 0, null, GameSetup.VERSION_INT);
            TestWorld.Until(() => TNManager.player.score == 1, "the win counted");
        }
        finally { Console.SetOut(stdout); }
        Assert.True(GameManager.getGameLogic().isDefeated(seats[1]));
        Assert.Contains("ReportPlayerLost " + other.player.id, log.ToString());
        Assert.Contains("ReportPlayerWon " + TNManager.playerID, log.ToString());
        TestWorld.Until(() => GameObject.Find("btn_won_back") != null, "the won screen");
        TestWorld.Click("btn_won_back");
        // After the won screen, the lobby's score label must show the new score of 1.
        TestWorld.Until(() => GameObject.Find("score_info_text") != null && Text("score_info_text") == "1", "the score in the lobby");
    }

    [Fact]
    public void PrivateMessageGoesToThatNationOnly()
    {
        List<object[]> got;
        List<int> seats;
        War(out got, out seats);
        got.Clear();
        UIInput chat = Input("input_chat");
        // The prefix character is taken from a fixed string by the other player's seat index, then
        // ':' and the message follow.
        chat.text = "bvrgat"[seats[1]] + ":truce?";
        chat.Submit();
        // Only the targeted player is connected here, so the test checks that a message with
        // object id 1 reached it.
        TestWorld.Until(() => got.Exists(m => (uint)m[0] == 1), "the message at that player");
        Assert.True(ChatShows("truce?"));
    }

    [Fact]
    public void ChosenFlagReachesTheOthers()
    {
        SignIn("alice", "secret");
        InLobby();
        GameClient other = Other();
        TestWorld.Click("btn_change_flag");
        foreach (FlagButton b in UnityEngine.Object.FindObjectsOfType(typeof(FlagButton)))
            if (b.flag.spriteName == "pl") UICamera.Notify(b.gameObject, "OnClick", null);
        // The other client reads the flag from its own copy of this player.
        TestWorld.Until(() => other.GetPlayer(TNManager.playerID).flag == "pl", "the flag at the other player");
        Assert.Equal("pl", TestWorld.Find("flag_player_flag").GetComponent<UISprite>().spriteName);
    }

    [Fact]
    public void WebPageAddressCarriesTheSignIn()
    {
        PortalSignIn("bob", "pw");
        TestWorld.Load("game");
        InLobby();
        Assert.Equal("bob", TNManager.playerName);
    }

    [Fact]
    public void WrongTicketIsRefused()
    {
        // This id and ticket were never issued by the portal.
        Application.srcValue = "http://game-portal.example/play/game.unity3d?id=2&ticket=77";
        TestWorld.Load("game");
        ErrorScreen();
        Assert.Equal("Authentication failed", Text("error_text"));
    }

    [Fact]
    public void SecondClientOfAUserIsRefused()
    {
        string[] auth = PortalSignIn("bob", "pw");
        // The raw client connects first with the portal's id and ticket, so the game's later
        // connection uses a user already online.
        GameClient first = Other(uint.Parse(auth[0]), uint.Parse(auth[3]));
        TestWorld.Load("game");
        ErrorScreen();
        Assert.Equal("Only one client per user allowed!", Text("error_text"));
        // The refusal leaves the earlier client's connection in place.
        Assert.True(first.isConnected);
    }

    [Fact]
    public void KongregateCallbackConnectsUnderItsName()
    {
        Application.absoluteURL = "http://www.kongregate.com/games/maker/war";
        TestWorld.Load("game");
        // The callback string carries a number and a name separated by '|'. The test expects the
        // name part to become the player's name as another client sees it.
        TestWorld.Find("Kongregate").SendMessage("OnKongregateAPILoaded", "123|kong_user");
        InLobby();
        Assert.False(TNManager.player.isGuest());
        Assert.Equal("kong_user", Other().GetPlayer(TNManager.playerID).name);
    }
}
