// Stand-in for the game's server and the sign-in portal (not rebuilt): the console program that starts both.
// mono Server.exe [--port 5127] [--portal-port 8080] [--version 81004] [--news TEXT] [--user NAME:PASSWORD]...
using System;
using System.Collections.Generic;
using System.Threading;

/// <summary>
/// Parses option-value pairs (an unknown option or a missing value exits with 1), starts the game
/// server and the portal, then blocks forever.
/// </summary>
static class Program
{
    static int Main(string[] args)
    {
        int port = 5127, portalPort = 8080, version = 81004;
        string news = "";
        List<string> users = new List<string>();
        for (int i = 0; i < args.Length; i += 2)
        {
            string value = i + 1 < args.Length ? args[i + 1] : null;
            if (value == null) { Console.Error.WriteLine("missing value for " + args[i]); return 1; }
            switch (args[i])
            {
                case "--port": port = int.Parse(value); break;
                case "--portal-port": portalPort = int.Parse(value); break;
                case "--version": version = int.Parse(value); break;
                case "--news": news = value; break;
                case "--user": users.Add(value); break;
                default: Console.Error.WriteLine("unknown option " + args[i]); return 1;
            }
        }
        GameServer server = new GameServer(port).Start();
        new Portal(server, portalPort, version, news, users).Start();
        Console.WriteLine("game server listening on 127.0.0.1:" + port + ", portal on http://127.0.0.1:" + portalPort + "/");
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }
}
