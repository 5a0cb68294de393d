// Stand-in for the TNet networking plug-in (customised fork): the client connection. It works offline (the
// local player exists with no server); online a thread reads the server's frames and the frame loop
// (UnityEngine.Engine.FrameStart) handles them on the main thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace TNet
{
    /// <summary>
    /// A background thread reads the server's frames into a queue, and Pump drains that queue on
    /// the main thread at each frame start. Handle updates the local player, the channel fields and
    /// the player list, then notifies the game's objects. A null frame marks a lost connection.
    /// Frames sent before the ID response sets isConnected are dropped by EndSend, so Connect has
    /// to finish first.
    /// </summary>
    public class GameClient
    {
        public delegate void OnPacket(Packet response, BinaryReader reader, IPEndPoint source);

        /// <summary>A handler set here replaces the built-in handling of that packet id.</summary>
        public Dictionary<byte, OnPacket> packetHandlers = new Dictionary<byte, OnPacket>();
        public Player player = new Player();
        public PlayerList players = new PlayerList();
        public bool isConnected;
        public bool isInChannel;
        public int channelID;
        public int hostID;
        public string channelData = "";

        TcpClient mTcp;
        ConcurrentQueue<byte[]> mQueue;
        BinaryWriter mWriter;

        /// <summary>The local player, or a player of the channel.</summary>
        public Player GetPlayer(int id)
        {
            return id == player.id ? player : players.Find(p => p.id == id);
        }

        /// <summary>Connects on a thread and sends the auth id and ticket; OnNetworkConnect follows in a frame.</summary>
        public void Connect(string host, int port, uint authId, uint ticket)
        {
            Disconnect();
            ConcurrentQueue<byte[]> queue = mQueue = new ConcurrentQueue<byte[]>();
            TcpClient tcp = mTcp = new TcpClient();
            UnityEngine.Engine.FrameStart += Pump;
            new Thread(() =>
            {
                BinaryWriter w;
                try { tcp.Connect(host, port); }
                catch (Exception e)
                {
                    w = Wire.Begin((byte)Packet.ResponseID);
                    w.Write(false); w.Write(e.Message); w.Write(0);
                    queue.Enqueue(Wire.End(w));
                    return;
                }
                try
                {
                    w = Wire.Begin((byte)Packet.RequestID);
                    w.Write(authId); w.Write(ticket);
                    byte[] f = Wire.End(w);
                    Wire.Write(tcp.GetStream(), f, f.Length);
                    BinaryReader r = new BinaryReader(tcp.GetStream());
                    while (true) queue.Enqueue(Wire.Read(r));
                }
                catch (Exception) { queue.Enqueue(null); }
            }) { IsBackground = true }.Start();
        }

        /// <summary>Closes the connection without callbacks; the local player stays.</summary>
        public void Disconnect()
        {
            UnityEngine.Engine.FrameStart -= Pump;
            if (mTcp != null) mTcp.Close();
            mTcp = null;
            mQueue = null;
            isConnected = isInChannel = false;
            players.Clear();
        }

        /// <summary>mode 0 joins channel id, 1 creates a channel, 2 joins a random open one or creates it.</summary>
        public void Join(int mode, int id, string level, bool persistent, int limit, string password, int version)
        {
            SendArgs(Packet.RequestJoinChannel, mode, id, level ?? "", persistent, limit, password ?? "", version);
        }

        public BinaryWriter BeginSend(Packet packet)
        {
            return mWriter = Wire.Begin((byte)packet);
        }

        /// <summary>Sends what was written since BeginSend; offline it is dropped.</summary>
        public void EndSend()
        {
            byte[] f = Wire.End(mWriter);
            if (!isConnected) return;
            try { Wire.Write(mTcp.GetStream(), f, f.Length); }
            catch (Exception) { } // the reading thread reports the lost connection
        }

        internal void SendArgs(Packet packet, params object[] args)
        {
            Wire.WriteArgs(BeginSend(packet), args);
            EndSend();
        }

        internal void SendRfc(uint objectId, byte rfcId, Target target, int playerId, object[] args)
        {
            BinaryWriter w = BeginSend(Packet.RequestForward);
            w.Write((byte)target); w.Write(playerId); w.Write(objectId); w.Write(rfcId);
            Wire.WriteArgs(w, args);
            EndSend();
        }

        void Pump()
        {
            byte[] f;
            while (mQueue != null && mQueue.TryDequeue(out f)) Handle(f);
        }

        /// <summary>Callbacks and RFCs reach the game's objects only from the client of TNManager.</summary>
        void Notify(string method, params object[] args)
        {
            if (this == TNManager.client) UnityTools.Broadcast(method, args);
        }

        void Handle(byte[] f)
        {
            if (f == null)
            {
                bool was = isConnected;
                Disconnect();
                if (was) Notify("OnNetworkDisconnect");
                return;
            }
            BinaryReader r = new BinaryReader(new MemoryStream(f, 1, f.Length - 1));
            OnPacket handler;
            if (packetHandlers.TryGetValue(f[0], out handler) && handler != null)
            {
                handler((Packet)f[0], r, null);
                return;
            }
            bool ok;
            string message;
            Player p;
            switch ((Packet)f[0])
            {
                case Packet.ResponseID:
                    ok = r.ReadBoolean(); message = r.ReadString();
                    int days = r.ReadInt32();
                    if (ok) { player.Read(r); isConnected = true; }
                    else Disconnect();
                    Notify("OnNetworkConnect", ok, message, days);
                    break;
                case Packet.ResponseJoinChannel:
                    ok = r.ReadBoolean(); message = r.ReadString();
                    int slotTime = r.ReadInt32();
                    bool isNew = r.ReadBoolean();
                    if (ok)
                    {
                        channelID = r.ReadInt32(); hostID = r.ReadInt32(); channelData = r.ReadString();
                        players.Clear();
                        for (int i = r.ReadInt32(); i > 0; --i) players.Add(new Player().Read(r));
                        isInChannel = true;
                    }
                    Notify("OnNetworkJoinChannel", ok, message, slotTime, isNew);
                    break;
                case Packet.ResponseLeaveChannel:
                    isInChannel = false;
                    players.Clear();
                    break;
                case Packet.ResponseSetChannelData:
                    channelData = r.ReadString();
                    break;
                case Packet.ResponsePlayerJoined:
                    players.Add(p = new Player().Read(r));
                    Notify("OnNetworkPlayerJoin", p);
                    break;
                case Packet.ResponsePlayerLeft:
                    int left = r.ReadInt32();
                    hostID = r.ReadInt32();
                    p = players.Find(x => x.id == left);
                    if (players.Remove(p)) Notify("OnNetworkPlayerLeave", p);
                    break;
                case Packet.ResponsePlayerUpdate:
                    Player u = new Player().Read(r);
                    p = GetPlayer(u.id);
                    if (p != null) { p.name = u.name; p.flag = u.flag; p.score = u.score; }
                    break;
                case Packet.ResponseForward:
                    uint objectId = r.ReadUInt32();
                    byte rfcId = r.ReadByte();
                    object[] args = Wire.ReadArgs(r);
                    TNObject tno = this == TNManager.client ? TNObject.Find(objectId) : null;
                    if (tno != null) tno.Execute(rfcId, args);
                    break;
                case Packet.ResponseDoubledClient:
                    Disconnect();
                    Notify("OnNetworkDoubledClient");
                    break;
            }
        }
    }
}
