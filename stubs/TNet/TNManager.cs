// Stand-in for the TNet networking plug-in (customised fork): the static front of the game's one client.
using TNet;

public static class TNManager
{
    static GameClient mClient = new GameClient();

    public static uint playerAuthId;
    public static uint playerAuthTicket;

    public static GameClient client { get { return mClient; } }
    public static bool isConnected { get { return mClient.isConnected; } }
    public static bool isInChannel { get { return mClient.isInChannel; } }
    public static bool isHosting { get { return mClient.hostID == mClient.player.id; } }
    public static int channelID { get { return mClient.channelID; } }
    public static int hostID { get { return mClient.hostID; } }
    public static int playerID { get { return mClient.player.id; } }
    public static Player player { get { return mClient.player; } }
    public static PlayerList players { get { return mClient.players; } }

    /// <summary>Setting it sends the data to the server for the channel.</summary>
    public static string channelData
    {
        get { return mClient.channelData; }
        set { mClient.channelData = value; mClient.SendArgs(Packet.RequestSetChannelData, value); }
    }

    /// <summary>Setting it sends the name to the server, which tells the others.</summary>
    public static string playerName
    {
        get { return mClient.player.name; }
        set { mClient.player.name = value; mClient.SendArgs(Packet.RequestSetName, value); }
    }

    /// <summary>Setting it sends the flag to the server, which tells the others.</summary>
    public static string playerFlag
    {
        get { return mClient.player.flag; }
        set { mClient.player.flag = value; mClient.SendArgs(Packet.RequestSetFlag, value); }
    }

    public static void Connect(string host, int port) { mClient.Connect(host, port, playerAuthId, playerAuthTicket); }

    /// <summary>Closes the connection without callbacks and starts again with a fresh offline client.</summary>
    public static void Disconnect() { mClient.Disconnect(); mClient = new GameClient(); }

    public static void JoinChannel(int id, string level, int version) { mClient.Join(0, id, level, false, 0, null, version); }

    public static void CreateChannel(string level, bool persistent, int playerLimit, string password, int version)
    {
        mClient.Join(1, 0, level, persistent, playerLimit, password, version);
    }

    public static void JoinRandomChannel(string level, bool persistent, int playerLimit, string password, int version)
    {
        mClient.Join(2, 0, level, persistent, playerLimit, password, version);
    }

    public static void CloseChannel() { mClient.SendArgs(Packet.RequestCloseChannel); }

    public static Player GetPlayer(int id) { return mClient.GetPlayer(id); }

    public static void reportGameStarted(int hostPlayerId, int[] seats, int seatedCount)
    {
        mClient.SendArgs(Packet.ReportGameStarted, hostPlayerId, seats, seatedCount);
    }

    public static void reportPlayerWon(int playerId) { mClient.SendArgs(Packet.ReportPlayerWon, playerId); }

    public static void reportPlayerLost(int playerId) { mClient.SendArgs(Packet.ReportPlayerLost, playerId); }
}
