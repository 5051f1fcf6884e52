using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Drives the game through the host's scenes and commands, as a player types them.
public class Play
{
    readonly StringWriter output = new StringWriter();
    public readonly Session session;

    public Play(bool touch = false, bool firstLaunch = false)
    {
        session = new Session(output, 7, null, touch);
        if (!firstLaunch)
        {
            PlayerPrefs.SetInt("PrivacyPolicy", 1);
        }
        session.Start();
    }

    // Runs the commands and returns what the host printed meanwhile.
    public string Do(params string[] commands)
    {
        output.GetStringBuilder().Clear();
        foreach (string c in commands) session.Execute(c);
        return output.ToString();
    }

    public string Show() => Do("show");

    public static int Pref(string key) => PlayerPrefs.GetInt(key);
}
