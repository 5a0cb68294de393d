// The host example: does Unity's part for the game. It loads the first scene, runs the frame loop in
// real time and turns the commands typed on standard input into clicks, typing, mouse, keys and
// messages; `show` prints the screen (labels and buttons by object name).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;

static class Program
{
    const float STEP = 1f / 30f;
    static readonly BlockingCollection<string> s_commands = new BlockingCollection<string>();
    // What to do after the next frame (a key or the right button going up), and the wait left.
    static Action s_next;
    static float s_wait;

    static int Main(string[] args)
    {
        string scene = "login";
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            string value = args[i + 1];
            switch (args[i])
            {
                case "--scene": scene = value; break;
                case "--server":
                    string[] hp = value.Split(':');
                    Scenes.serverAddress = hp[0];
                    if (hp.Length > 1) Scenes.serverPort = int.Parse(hp[1]);
                    break;
                case "--portal": Scenes.portalURL = value.TrimEnd('/'); break;
                case "--url": Application.absoluteURL = Application.srcValue = value; break;
                case "--prefs": PlayerPrefs.FilePath = value; break;
                default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
            }
        }
        Scenes.Register();
        Application.LoadLevel(scene);
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) s_commands.Add(line);
            s_commands.Add("quit");
        }) { IsBackground = true }.Start();

        Stopwatch clock = Stopwatch.StartNew();
        for (long frame = 1; ; frame++)
        {
            Engine.Step(STEP);
            Action next = s_next;
            s_next = null;
            if (next != null) next();
            else if (s_wait > 0) s_wait -= STEP;
            else
            {
                // One command a frame, so each sees the frame that follows the one before.
                string line;
                if (s_commands.TryTake(out line) && !Run(line.Trim()))
                {
                    // As Unity does when the application quits.
                    PlayerPrefs.Save();
                    return 0;
                }
            }
            long ahead = (long)(frame * STEP * 1000) - clock.ElapsedMilliseconds;
            if (ahead > 0) Thread.Sleep((int)ahead);
        }
    }

    /// <summary>
    /// Runs one command between frames (a '#' starts a comment); false on quit.
    /// </summary>
    static bool Run(string line)
    {
        if (line.Contains("#")) line = line.Substring(0, line.IndexOf('#')).Trim();
        string[] w = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return true;
        try
        {
            switch (w[0])
            {
                case "click": Click(Find(w[1])); break;
                case "hover": UICamera.Notify(Find(w[1]), "OnHover", w[2] == "on"); break;
                case "type":
                    UIInput input = Input(w[1]);
                    input.selected = true;
                    input.text = w.Length > 2 ? w[2] : "";
                    break;
                case "submit": Input(w[1]).Submit(); break;
                case "field":
                    MapField f = MapControl.instance.getField(int.Parse(w[1]), int.Parse(w[2]));
                    Cameraman.instance.setPosition(f.x, f.y);
                    Cameraman.instance.transform.position = new Vector3(f.x, 0f, f.y);
                    UnityEngine.Input.SetMousePosition(Camera.main.WorldToScreenPoint(new Vector3(f.x, f.getAbsHeight(), f.y)));
                    break;
                case "press":
                case "release":
                    // With a name: that object held or let go, as NGUI tells a button under the mouse.
                    if (w.Length > 1) UICamera.Notify(Find(w[1]), "OnPress", w[0] == "press");
                    else UnityEngine.Input.SetMouseButton(0, w[0] == "press");
                    break;
                case "mouse": UnityEngine.Input.SetMousePosition(new Vector3(float.Parse(w[1], CultureInfo.InvariantCulture), float.Parse(w[2], CultureInfo.InvariantCulture), 0f)); break;
                case "rclick":
                    UnityEngine.Input.SetMouseButton(1, true);
                    s_next = () => UnityEngine.Input.SetMouseButton(1, false);
                    break;
                case "key":
                    KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), w[1], true);
                    UnityEngine.Input.SetKey(key, true);
                    s_next = () => UnityEngine.Input.SetKey(key, false);
                    break;
                case "send": Find(w[1]).SendMessage(w[2].Split(' ')[0], w[2].Contains(" ") ? w[2].Substring(w[2].IndexOf(' ') + 1) : null, SendMessageOptions.DontRequireReceiver); break;
                case "wait": s_wait = float.Parse(w[1], CultureInfo.InvariantCulture); break;
                case "show": Show(); break;
                case "quit": return false;
                default: Console.WriteLine("error: unknown command " + w[0]); break;
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("error: " + line + ": " + e.Message);
        }
        return true;
    }

    /// <summary>
    /// An NGUI click: pressed, released, clicked.
    /// </summary>
    static void Click(GameObject go)
    {
        UICamera.Notify(go, "OnPress", true);
        UICamera.Notify(go, "OnPress", false);
        UICamera.Notify(go, "OnClick", null);
    }

    static GameObject Find(string name)
    {
        GameObject go = GameObject.Find(name);
        if (go == null) throw new ArgumentException("no active object " + name);
        return go;
    }

    static UIInput Input(string name)
    {
        UIInput input = Find(name).GetComponent<UIInput>();
        if (input == null) throw new ArgumentException(name + " is no input");
        return input;
    }

    /// <summary>
    /// Each active label with text, each active sprite with a picture (but an army's) and each active
    /// button, by object name, one per line; an army's label by its field and party.
    /// </summary>
    static void Show()
    {
        foreach (UILabel label in UnityEngine.Object.FindObjectsOfType(typeof(UILabel)))
        {
            if (string.IsNullOrEmpty(label.text)) continue;
            Army army = label.transform.parent != null ? label.transform.parent.GetComponent<Army>() : null;
            string name = army != null ? "army " + army.field.map_x + " " + army.field.map_y + " party " + army.getParty() : label.name;
            Console.WriteLine(name + ": " + label.text.Replace("\n", " | "));
        }
        foreach (UISprite sprite in UnityEngine.Object.FindObjectsOfType(typeof(UISprite)))
            if (!string.IsNullOrEmpty(sprite.spriteName) && (sprite.transform.parent == null || sprite.transform.parent.GetComponent<Army>() == null))
                Console.WriteLine(sprite.name + ": sprite " + sprite.spriteName + ", alpha " + sprite.alpha.ToString("0.00", CultureInfo.InvariantCulture));
        foreach (UIButton button in UnityEngine.Object.FindObjectsOfType(typeof(UIButton)))
            Console.WriteLine(button.name + " [" + (button.isEnabled ? "enabled" : "disabled") + "]");
    }
}
