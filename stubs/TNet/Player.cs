// Stand-in for the TNet networking plug-in (customised fork): a player as the client and the server know it.
using System.IO;

namespace TNet
{
    public class Player
    {
        public int id;
        public string name = "Guest";
        /// <summary>Two-letter flag code chosen by the player.</summary>
        public string flag = "";
        /// <summary>Wins reported to the server; -1 until the first win.</summary>
        public int score = -1;
        public float kickCountDown;
        public bool wasKicked;
        internal bool guest = true;

        public string short_name { get { return name; } }

        public bool isGuest() { return guest; }

        internal void Write(BinaryWriter w)
        {
            w.Write(id); w.Write(name); w.Write(flag); w.Write(score); w.Write(guest);
        }

        internal Player Read(BinaryReader r)
        {
            id = r.ReadInt32(); name = r.ReadString(); flag = r.ReadString(); score = r.ReadInt32(); guest = r.ReadBoolean();
            return this;
        }
    }

    /// <summary>The other players in the channel; the local player is not among them.</summary>
    public class PlayerList : System.Collections.Generic.List<Player>
    {
        public int size { get { return Count; } }
    }
}
