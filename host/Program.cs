/*
 * Reads flags into a seed, an optional prefs file path and a touch switch, builds a Session from
 * them, then feeds it standard input line by line until it sets Quit, Execute returns false or
 * input ends, saving PlayerPrefs before exiting with 0.
 */
using System;
using System.Globalization;

// dotnet run --project host -- [--seed N] [--prefs FILE] [--touch]
public static class Program
{
    public static int Main(string[] args)
    {
        int seed = Environment.TickCount;
        string prefs = null;
        bool touch = false;
        for (int i = 0; i < args.Length; i++)
        {
            // A flag missing its value, such as a trailing --seed, falls through to the usage
            // branch and exit code 2; without --seed the seed is the tick count.
            if (args[i] == "--seed" && i + 1 < args.Length) seed = int.Parse(args[++i], CultureInfo.InvariantCulture);
            else if (args[i] == "--prefs" && i + 1 < args.Length) prefs = args[++i];
            else if (args[i] == "--touch") touch = true;
            else
            {
                Console.Error.WriteLine("usage: host [--seed N] [--prefs FILE] [--touch]");
                return 2;
            }
        }
        var session = new Session(Console.Out, seed, prefs, touch);
        session.Start();
        string line;
        while (!session.Quit && (line = Console.ReadLine()) != null)
        {
            if (!session.Execute(line)) break;
        }
        UnityEngine.PlayerPrefs.Save();
        return 0;
    }
}
