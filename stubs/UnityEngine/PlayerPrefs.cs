// Stand-in for the Unity engine (UnityEngine): PlayerPrefs, kept in a text file (PlayerPrefs.FilePath).
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Unity also stores floats through SetFloat and GetFloat, but this stub reads and writes only
    /// ints and strings.
    /// </summary>
    public static class PlayerPrefs
    {
        static string m_path = "playerprefs.txt";
        static Dictionary<string, object> values;

        /// <summary>Not Unity: the file the values live in; setting it reloads.</summary>
        public static string FilePath { get { return m_path; } set { m_path = value; values = null; } }

        /// <summary>One line per key: "i" or "s", tab, key, tab, value (\\, \t and \n escaped).</summary>
        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                if (File.Exists(m_path))
                    foreach (string line in File.ReadAllLines(m_path, Encoding.UTF8))
                    {
                        string[] p = line.Split('\t');
                        if (p.Length != 3) continue;
                        int i;
                        if (p[0] == "s") values[Unescape(p[1])] = Unescape(p[2]);
                        else if (int.TryParse(p[2], out i)) values[Unescape(p[1])] = i;
                    }
                return values;
            }
        }

        public static void Save()
        {
            var sb = new StringBuilder();
            foreach (var kv in Values)
                sb.Append(kv.Value is int ? "i" : "s").Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape("" + kv.Value)).Append('\n');
            File.WriteAllText(m_path, sb.ToString(), Encoding.UTF8);
        }

        static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return sb.ToString();
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
        }
        public static string GetString(string key, string defaultValue = "")
        {
            object v;
            return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
        }
        public static void SetInt(string key, int value) { Values[key] = value; }
        public static void SetString(string key, string value) { Values[key] = value; }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static void DeleteAll() { Values.Clear(); }
    }
}
