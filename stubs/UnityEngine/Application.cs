// Stand-in for the Unity engine (UnityEngine): Application (scenes by registered builders, the page's calls printed), Screen, Cursor, Time, Debug.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Application
    {
        static readonly Dictionary<string, Action> levels = new Dictionary<string, Action>();
        internal static string pendingLevel;

        public static string loadedLevelName { get; internal set; } = "";
        /// <summary>The web page's address (a host setting; "" by default).</summary>
        public static string absoluteURL { get; set; } = "";
        /// <summary>The web player's src attribute (a host setting; "" by default).</summary>
        public static string srcValue { get; set; } = "";
        public static bool isPlaying { get { return true; } }

        /// <summary>Not Unity: the builder that creates the scene of that name.</summary>
        public static void RegisterLevel(string name, Action builder) { levels[name] = builder; }

        /// <summary>Deferred to the end of the frame (or to the next Engine.Step when called outside one).</summary>
        public static void LoadLevel(string name) { pendingLevel = name; }

        internal static void Load()
        {
            string name = pendingLevel;
            pendingLevel = null;
            Action builder;
            if (!levels.TryGetValue(name, out builder))
            {
                Debug.LogError("Level '" + name + "' couldn't be loaded");
                return;
            }
            Engine.DestroyScene();
            loadedLevelName = name;
            Engine.Build(builder);
        }

        public static void ExternalCall(string functionName, params object[] args)
        {
            Console.Out.WriteLine("external: " + functionName + "(" + string.Join(", ", Array.ConvertAll(args, a => "" + a)) + ")");
        }
        public static void ExternalEval(string script) { Console.Out.WriteLine("external: " + script); }
        public static void OpenURL(string url) { Console.Out.WriteLine("external: open " + url); }
    }

    public struct Resolution
    {
        public int width, height, refreshRate;
    }

    public static class Screen
    {
        public static int width { get { return 1024; } }
        public static int height { get { return 768; } }
        public static bool fullScreen { get; set; }
        public static Resolution currentResolution { get { return new Resolution { width = 1024, height = 768, refreshRate = 60 }; } }
        public static void SetResolution(int width, int height, bool fullscreen) { fullScreen = fullscreen; }
    }

    public enum CursorMode { Auto, ForceSoftware }

    public static class Cursor
    {
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode mode) { }
    }

    public static class Time
    {
        /// <summary>Simulated seconds since Engine.Reset, advanced by Engine.Step.</summary>
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.Out.WriteLine("log: " + message); }
        public static void LogWarning(object message) { Console.Out.WriteLine("warning: " + message); }
        public static void LogError(object message) { Console.Out.WriteLine("error: " + message); }
    }
}
