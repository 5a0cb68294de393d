using System.IO;
using UnityEngine;

/// <summary>
/// Runs the game's scenes the way the host does: a fresh engine, a temporary PlayerPrefs file,
/// the start's builders, and the frame loop stepped with a fixed time step.
/// </summary>
public static class TestWorld
{
    public const float STEP = 1f / 30f;

    public static void Fresh()
    {
        Engine.ThrowExceptions = true;
        Engine.Reset();
        BackToLobby.resetStuff();
        PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "prefs-" + System.Guid.NewGuid().ToString("N") + ".txt");
        Scenes.Register();
    }

    public static void Load(string scene)
    {
        Application.LoadLevel(scene);
        Frames(2);
    }

    public static void Frames(int n)
    {
        for (int i = 0; i < n; i++)
        {
            Engine.Step(STEP);
        }
    }

    public static void Seconds(float seconds)
    {
        Frames(Mathf.CeilToInt(seconds / STEP));
    }

    public static GameObject Find(string name)
    {
        GameObject go = GameObject.Find(name);
        Xunit.Assert.True(go != null, "no active object " + name);
        return go;
    }

    public static void Click(string name)
    {
        UICamera.Notify(Find(name), "OnClick", null);
        Frames(1);
    }
}
