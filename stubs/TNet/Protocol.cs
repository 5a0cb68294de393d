// Stand-in for the TNet networking plug-in (customised fork): packet ids, targets and the wire format
// shared by the client (this assembly) and the server stand-in (stubs/Server).
// A frame is an Int32 length, then the packet id byte, then the payload written with BinaryWriter.
using System;
using System.IO;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Server")]
[assembly: InternalsVisibleTo("Tests")]

namespace TNet
{
    public enum Packet : byte
    {
        RequestID = 1, ResponseID, RequestJoinChannel, ResponseJoinChannel, ResponseLeaveChannel,
        RequestCloseChannel, RequestSetChannelData, ResponseSetChannelData, ResponsePlayerJoined, ResponsePlayerLeft,
        RequestForward, ResponseForward, RequestSetName, RequestSetFlag, ResponsePlayerUpdate, ResponseDoubledClient,
        RequestChannelList, ResponseChannelList, RequestChannelData, ResponseChannelData,
        RequestPlayersInfo, ResponsePlayersInfo, RequestKick, RequestStartKick, RequestTakeSeat,
        ReportGameStarted, ReportPlayerWon, ReportPlayerLost,
    }

    /// <summary>The fork's own packet ids, kept apart from Packet's range.</summary>
    public enum Commands : byte { Seats = 200 }

    public enum Target : byte { All, Others, AllSaved, AllPlayers, Player }

    internal static class Wire
    {
        /// <summary>Reads one frame: the packet id followed by its payload.</summary>
        public static byte[] Read(BinaryReader reader)
        {
            int length = reader.ReadInt32();
            byte[] frame = reader.ReadBytes(length);
            if (frame.Length < length) throw new EndOfStreamException();
            return frame;
        }

        public static void Write(Stream stream, byte[] frame, int length)
        {
            stream.Write(BitConverter.GetBytes(length), 0, 4);
            stream.Write(frame, 0, length);
        }

        /// <summary>A frame built in memory: the id is written first, the payload after it.</summary>
        public static BinaryWriter Begin(byte id)
        {
            BinaryWriter w = new BinaryWriter(new MemoryStream());
            w.Write(id);
            return w;
        }

        public static byte[] End(BinaryWriter w)
        {
            return ((MemoryStream)w.BaseStream).ToArray();
        }

        /// <summary>RFC arguments, each tagged with its type: int, string, bool, int[], bool[].</summary>
        public static void WriteArgs(BinaryWriter w, object[] args)
        {
            w.Write((byte)args.Length);
            foreach (object a in args)
            {
                if (a is int) { w.Write((byte)0); w.Write((int)a); }
                else if (a is string) { w.Write((byte)1); w.Write((string)a); }
                else if (a is bool) { w.Write((byte)2); w.Write((bool)a); }
                else if (a is int[]) { w.Write((byte)3); w.Write(((int[])a).Length); foreach (int v in (int[])a) w.Write(v); }
                else if (a is bool[]) { w.Write((byte)4); w.Write(((bool[])a).Length); foreach (bool v in (bool[])a) w.Write(v); }
                else throw new ArgumentException("Unsupported RFC argument: " + a);
            }
        }

        public static object[] ReadArgs(BinaryReader r)
        {
            object[] args = new object[r.ReadByte()];
            for (int i = 0; i < args.Length; ++i)
            {
                switch (r.ReadByte())
                {
                    case 0: args[i] = r.ReadInt32(); break;
                    case 1: args[i] = r.ReadString(); break;
                    case 2: args[i] = r.ReadBoolean(); break;
                    case 3: { int[] a = new int[r.ReadInt32()]; for (int j = 0; j < a.Length; ++j) a[j] = r.ReadInt32(); args[i] = a; break; }
                    default: { bool[] a = new bool[r.ReadInt32()]; for (int j = 0; j < a.Length; ++j) a[j] = r.ReadBoolean(); args[i] = a; break; }
                }
            }
            return args;
        }
    }
}
