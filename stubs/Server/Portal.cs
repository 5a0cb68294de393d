// Stand-in for the sign-in portal (not rebuilt): answers the version check, signs users in (name and password
// given on the command line, or a session it issued) with a ticket for the game server, and serves the news.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

public class Portal
{
    readonly HttpListener mListener = new HttpListener();
    readonly GameServer mServer;
    readonly string mVersion, mNews;
    readonly List<string[]> mUsers = new List<string[]>(); // {name, password}; the user id is the index + 1
    readonly Dictionary<uint, uint> mSessions = new Dictionary<uint, uint>();
    readonly Random mRandom = new Random();

    /// <summary>users: "name:password" each.</summary>
    public Portal(GameServer server, int port, int version, string news, IEnumerable<string> users)
    {
        mServer = server;
        mVersion = version.ToString();
        mNews = news;
        foreach (string u in users) mUsers.Add(u.Split(new[] { ':' }, 2));
        mListener.Prefixes.Add("http://127.0.0.1:" + port + "/");
    }

    public Portal Start()
    {
        mListener.Start();
        new Thread(Run) { IsBackground = true }.Start();
        return this;
    }

    public void Stop() { mListener.Stop(); mListener.Close(); }

    void Run()
    {
        while (mListener.IsListening)
        {
            try
            {
                HttpListenerContext ctx = mListener.GetContext();
                string path = ctx.Request.Url.AbsolutePath;
                string text = path == "/auth/get_version.php" ? mVersion
                    : path == "/auth/app_news.php" ? mNews
                    : path == "/auth/app_login.php" ? SignIn(Form(ctx.Request)) : null;
                if (text == null) ctx.Response.StatusCode = 404;
                byte[] b = Encoding.UTF8.GetBytes(text ?? "not found");
                ctx.Response.OutputStream.Write(b, 0, b.Length);
                ctx.Response.Close();
            }
            catch (Exception) { } // a request broken off, or the portal stopped
        }
    }

    static Dictionary<string, string> Form(HttpListenerRequest request)
    {
        Dictionary<string, string> form = new Dictionary<string, string>();
        foreach (string pair in new StreamReader(request.InputStream).ReadToEnd().Split('&'))
        {
            string[] kv = pair.Split(new[] { '=' }, 2);
            if (kv.Length == 2) form[Uri.UnescapeDataString(kv[0].Replace('+', ' '))] = Uri.UnescapeDataString(kv[1].Replace('+', ' '));
        }
        return form;
    }

    /// <summary>"user_id|username|session|ticket" or "error|message".</summary>
    string SignIn(Dictionary<string, string> form)
    {
        string name, password, userId, session;
        uint id, issued;
        if (form.TryGetValue("username", out name) && form.TryGetValue("password", out password))
        {
            int i = mUsers.FindIndex(u => u[0] == name && u.Length > 1 && u[1] == password);
            if (i < 0) return "error|Wrong username or password";
            id = (uint)i + 1;
            if (!mSessions.ContainsKey(id)) mSessions[id] = (uint)mRandom.Next(1, int.MaxValue);
        }
        else if (!form.TryGetValue("user_id", out userId) || !uint.TryParse(userId, out id) || !form.TryGetValue("session", out session)
                 || !mSessions.TryGetValue(id, out issued) || issued.ToString() != session)
        {
            return "error|Your session has expired, please sign in again";
        }
        name = mUsers[(int)id - 1][0];
        return id + "|" + name + "|" + mSessions[id] + "|" + mServer.IssueTicket(id, name);
    }
}
