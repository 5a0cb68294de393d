// Stand-in for the game's server (not rebuilt): a plain TCP server speaking the TNet stand-in's protocol
// (stubs/TNet/Protocol.cs): sign-in with auth id and ticket, channels and rooms, RFC forwarding, seats,
// kicks, the lists the lobby asks for, and reported wins. Every player is answered as unpaid (0 days).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TNet;

public class GameServer
{
    class Conn
    {
        public TcpClient tcp;
        public uint auth;
        public Player player; // null until signed in
        public Channel channel;
    }

    class Channel
    {
        public int id, limit = ushort.MaxValue, version;
        public bool closed, persistent, password;
        public string level = "", data = "";
        public List<Conn> members = new List<Conn>(); // the first one is the host
        public int[] seats = { -1, -1, -1, -1, -1, -1 };
        public bool[] ready = new bool[6];
    }

    /// <summary>Every packet is handled under this lock, so the server acts as one thread.</summary>
    readonly object mLock = new object();
    readonly TcpListener mListener;
    readonly List<Conn> mConns = new List<Conn>();
    readonly SortedDictionary<int, Channel> mChannels = new SortedDictionary<int, Channel>();
    readonly Dictionary<uint, uint> mTickets = new Dictionary<uint, uint>();
    readonly Dictionary<uint, string> mNames = new Dictionary<uint, string>();
    readonly Dictionary<uint, int> mDays = new Dictionary<uint, int>();
    readonly Dictionary<uint, int> mWins = new Dictionary<uint, int>();
    readonly Random mRandom = new Random();
    int mNextPlayer = 1;
    int mNextChannel = 1;

    /// <summary>Port 0 picks a free port (see port).</summary>
    public GameServer(int port)
    {
        mListener = new TcpListener(IPAddress.Loopback, port);
        mChannels[0] = new Channel { persistent = true };
    }

    public int port { get { return ((IPEndPoint)mListener.LocalEndpoint).Port; } }

    public GameServer Start()
    {
        mListener.Start();
        new Thread(Accept) { IsBackground = true }.Start();
        return this;
    }

    public void Stop()
    {
        mListener.Stop();
        lock (mLock) foreach (Conn c in mConns) c.tcp.Close();
    }

    /// <summary>For tests only, not reachable from the command line or the protocol: a user's subscription days.</summary>
    public void SetDays(uint authId, int days)
    {
        lock (mLock) mDays[authId] = days;
    }

    /// <summary>The portal's sign-in: a new ticket that lets this user connect.</summary>
    internal uint IssueTicket(uint userId, string name)
    {
        lock (mLock)
        {
            mNames[userId] = name;
            return mTickets[userId] = (uint)mRandom.Next(1, int.MaxValue);
        }
    }

    void Accept()
    {
        try
        {
            while (true)
            {
                Conn c = new Conn { tcp = mListener.AcceptTcpClient() };
                lock (mLock) mConns.Add(c);
                new Thread(() => Serve(c)) { IsBackground = true }.Start();
            }
        }
        catch (Exception) { } // stopped
    }

    void Serve(Conn c)
    {
        try
        {
            BinaryReader r = new BinaryReader(c.tcp.GetStream());
            while (true)
            {
                byte[] f = Wire.Read(r);
                lock (mLock) Handle(c, f);
            }
        }
        catch (Exception e) { if (!(e is IOException || e is ObjectDisposedException)) Console.WriteLine(e); }
        lock (mLock)
        {
            Leave(c);
            mConns.Remove(c);
            c.tcp.Close();
        }
    }

    IEnumerable<Conn> Online() { return mConns.Where(m => m.player != null); }

    static BinaryWriter W(Packet id) { return Wire.Begin((byte)id); }

    static void Send(IEnumerable<Conn> to, BinaryWriter w)
    {
        byte[] f = Wire.End(w);
        foreach (Conn c in to.ToList())
        {
            try { Wire.Write(c.tcp.GetStream(), f, f.Length); }
            catch (Exception) { } // its reading thread drops it
        }
    }

    static void Send(Conn c, BinaryWriter w) { Send(new[] { c }, w); }

    void Handle(Conn c, byte[] f)
    {
        BinaryReader r = new BinaryReader(new MemoryStream(f, 1, f.Length - 1));
        Packet id = (Packet)f[0];
        if (c.player == null)
        {
            if (id == Packet.RequestID) SignIn(c, r.ReadUInt32(), r.ReadUInt32());
            return;
        }
        Channel ch = c.channel;
        List<Conn> members = ch != null ? ch.members : new List<Conn>();
        BinaryWriter w;
        switch (id)
        {
            case Packet.RequestJoinChannel: Join(c, Wire.ReadArgs(r)); break;
            case Packet.RequestCloseChannel: if (ch != null && ch.id != 0) ch.closed = true; break;
            case Packet.RequestSetChannelData:
                if (ch == null) break;
                ch.data = (string)Wire.ReadArgs(r)[0];
                w = W(Packet.ResponseSetChannelData);
                w.Write(ch.data);
                Send(members.Where(m => m != c), w);
                break;
            case Packet.RequestForward: Forward(c, members, r); break;
            case Packet.RequestSetName: c.player.name = (string)Wire.ReadArgs(r)[0]; Update(c.player); break;
            case Packet.RequestSetFlag: c.player.flag = (string)Wire.ReadArgs(r)[0]; Update(c.player); break;
            case Packet.RequestChannelList:
                w = W(Packet.ResponseChannelList);
                w.Write(mChannels.Count);
                w.Write(Online().Count());
                foreach (Channel x in mChannels.Values)
                {
                    w.Write(x.closed); w.Write(x.id); w.Write((ushort)x.members.Count); w.Write((ushort)x.limit);
                    w.Write(x.password); w.Write(x.persistent); w.Write(x.level); w.Write(x.version);
                }
                Send(c, w);
                break;
            case Packet.RequestChannelData:
                Channel d;
                int cid = r.ReadInt32();
                mChannels.TryGetValue(cid, out d);
                w = W(Packet.ResponseChannelData);
                w.Write(cid);
                w.Write(d != null && d.members.Count > 0 ? d.members[0].player.name : "");
                w.Write(d != null ? d.data : "");
                Send(c, w);
                break;
            case Packet.RequestPlayersInfo:
                w = W(Packet.ResponsePlayersInfo);
                w.Write(mChannels.Count);
                w.Write(Online().Count());
                Send(c, w);
                break;
            case Packet.RequestTakeSeat: TakeSeat(c, r.ReadInt32(), r.ReadInt32(), r.ReadBoolean()); break;
            case Packet.RequestStartKick:
                w = W(Packet.RequestKick);
                w.Write(c.player.name);
                w.Write(r.ReadInt32());
                Send(members, w);
                break;
            case Packet.RequestKick:
                int target = r.ReadInt32();
                Conn t = members.Find(m => m.player.id == target);
                // Only the host removes a player from the room; the player is then in no channel.
                if (members.Count > 0 && members[0] == c && t != null && t != c)
                {
                    Leave(t);
                    Send(t, W(Packet.ResponseLeaveChannel));
                }
                break;
            case Packet.ReportGameStarted:
            case Packet.ReportPlayerLost:
            case Packet.ReportPlayerWon:
                object[] a = Wire.ReadArgs(r);
                Console.WriteLine("report: " + id + " " + string.Join(" ", a.Select(x => x is int[] ? string.Join(",", (int[])x) : x)));
                Conn won = id == Packet.ReportPlayerWon ? Online().FirstOrDefault(m => m.player.id == (int)a[0]) : null;
                if (won != null)
                {
                    won.player.score = Math.Max(won.player.score, 0) + 1;
                    if (won.auth != 0) mWins[won.auth] = won.player.score;
                    Update(won.player);
                }
                break;
        }
    }

    /// <summary>Id 0 is a guest, Kongregate ids come with ticket 0, portal users with the ticket issued at sign-in.
    /// A second connection of a signed-in user is refused as a doubled client; the first one stays.</summary>
    void SignIn(Conn c, uint auth, uint ticket)
    {
        uint issued;
        string name = auth == 0 ? "Guest" : auth >= 100000000 && ticket == 0 ? "Player" : null;
        if (name == null && mTickets.TryGetValue(auth, out issued) && issued == ticket) name = mNames[auth];
        BinaryWriter w = W(Packet.ResponseID);
        if (name == null || (auth != 0 && Online().Any(m => m.auth == auth)))
        {
            if (name == null) { w.Write(false); w.Write("Authentication failed"); w.Write(0); }
            else w = W(Packet.ResponseDoubledClient);
            Send(c, w);
            c.tcp.Close();
            return;
        }
        int days, wins;
        c.auth = auth;
        c.player = new Player { id = mNextPlayer++, name = name, guest = auth == 0 };
        if (auth == 0 || ticket == 0) c.player.name += c.player.id;
        c.player.score = mWins.TryGetValue(auth, out wins) ? wins : -1;
        w.Write(true);
        w.Write("");
        w.Write(mDays.TryGetValue(auth, out days) ? days : 0);
        c.player.Write(w);
        Send(c, w);
    }

    /// <summary>args: mode (0 by id, 1 create, 2 random open room or create), id, level, persistent, limit,
    /// password, version.</summary>
    void Join(Conn c, object[] a)
    {
        int mode = (int)a[0], version = (int)a[6];
        Channel ch = null;
        string error = null;
        if (mode == 0 && !mChannels.TryGetValue((int)a[1], out ch)) error = "The channel does not exist";
        else if (mode == 0 && ch.id != 0 && (ch.closed || ch.members.Count >= ch.limit)) error = "The channel is closed or full";
        if (mode == 2) ch = mChannels.Values.FirstOrDefault(x => x.id != 0 && !x.closed && !x.password && x.members.Count < x.limit && x.version <= version);
        bool isNew = mode != 0 && ch == null;
        if (isNew) ch = new Channel { id = mNextChannel++, level = (string)a[2], persistent = (bool)a[3], limit = (int)a[4], password = (string)a[5] != "", version = version };
        BinaryWriter w = W(Packet.ResponseJoinChannel);
        if (error != null)
        {
            w.Write(false); w.Write(error); w.Write(0); w.Write(false);
            Send(c, w);
            return;
        }
        Leave(c);
        mChannels[ch.id] = ch;
        ch.members.Add(c);
        c.channel = ch;
        w.Write(true); w.Write(""); w.Write(0); w.Write(isNew);
        w.Write(ch.id); w.Write(ch.members[0].player.id); w.Write(ch.data);
        w.Write(ch.members.Count - 1);
        foreach (Conn m in ch.members) if (m != c) m.player.Write(w);
        Send(c, w);
        w = W(Packet.ResponsePlayerJoined);
        c.player.Write(w);
        Send(ch.members.Where(m => m != c), w);
    }

    /// <summary>Takes the player out of the channel and its seat; the next member becomes host.</summary>
    void Leave(Conn c)
    {
        Channel ch = c.channel;
        if (ch == null) return;
        ch.members.Remove(c);
        c.channel = null;
        for (int i = 0; i < 6; ++i) if (ch.seats[i] == c.player.id) { ch.seats[i] = -1; ch.ready[i] = false; }
        if (ch.members.Count == 0 && !ch.persistent) { mChannels.Remove(ch.id); return; }
        BinaryWriter w = W(Packet.ResponsePlayerLeft);
        w.Write(c.player.id);
        w.Write(ch.members.Count > 0 ? ch.members[0].player.id : 0);
        Send(ch.members, w);
    }

    void Forward(Conn c, List<Conn> members, BinaryReader r)
    {
        Target target = (Target)r.ReadByte();
        int playerId = r.ReadInt32();
        BinaryWriter w = W(Packet.ResponseForward);
        w.Write(r.ReadBytes((int)(r.BaseStream.Length - r.BaseStream.Position)));
        IEnumerable<Conn> to = members;
        if (target == Target.Others) to = members.Where(m => m != c);
        if (target == Target.AllSaved) to = members.Union(mChannels[0].members);
        if (target == Target.AllPlayers) to = Online();
        if (target == Target.Player) to = Online().Where(m => m.player.id == playerId);
        Send(to, w);
    }

    /// <summary>A seat free or held by the player is taken with the ready flag; the room gets all seats.</summary>
    void TakeSeat(Conn c, int channelId, int seat, bool ready)
    {
        Channel ch = c.channel;
        if (ch == null || ch.id != channelId || seat < 0 || seat >= 6) return;
        if (ch.seats[seat] == -1 || ch.seats[seat] == c.player.id)
        {
            for (int i = 0; i < 6; ++i) if (ch.seats[i] == c.player.id) { ch.seats[i] = -1; ch.ready[i] = false; }
            ch.seats[seat] = c.player.id;
            ch.ready[seat] = ready;
        }
        BinaryWriter w = Wire.Begin((byte)Commands.Seats);
        w.Write(ch.id);
        for (int i = 0; i < 6; ++i) { w.Write(ch.seats[i]); w.Write(ch.ready[i]); }
        Send(ch.members, w);
    }

    /// <summary>Tells every player a player's new name, flag or score.</summary>
    void Update(Player p)
    {
        BinaryWriter w = W(Packet.ResponsePlayerUpdate);
        p.Write(w);
        Send(Online(), w);
    }
}
