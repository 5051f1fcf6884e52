/*
 * Plays the game from typed commands and writes everything to one TextWriter. The constructor
 * resets the shared static state, loads prefs and maps each scene name to a builder, which Engine
 * calls on every load. Start builds the boot scene, runs one frame and loads MainMenu, and Execute
 * then handles one command at a time. The unstarted flag is raised by each scene build and dropped
 * at each frame, so a click or pointer command right after a load runs one frame first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// Does Unity's part: creates the boot objects that live across scenes, builds each scene in code from
// the game's real classes, runs the frame loop, and carries out typed commands.
public class Session
{
    readonly TextWriter output;
    readonly Dictionary<string, Action> scenes;
    public GameData data;
    public readonly bool touch;
    // A line the scene adds to "show" (where the player object is).
    public Func<string> status;
    // A scene loaded at the end of the last frame has not had its first frame (Start) yet; Unity
    // delivers input only in a frame, after Start, so a click or pointer event waits for that frame.
    bool unstarted;

    public Session(TextWriter output, int seed, string prefsFile, bool touch)
    {
        this.output = output;
        this.touch = touch;
        Engine.Reset();
        Advertisement.Reset();
        Social.Reset();
        Debug.logHandler = output.WriteLine;
        UnityEngine.Random.InitState(seed);
        if (prefsFile != null) PlayerPrefs.Load(prefsFile);
        data = new GameData(touch);
        scenes = new Dictionary<string, Action>
        {
            { "MainMenu", () => MenuScenes.MainMenu(this) },
            { "Settings", () => MenuScenes.Settings(this) },
            { "Move", () => MenuScenes.Move(this) },
            { "Cars", () => GarageScenes.Cars(this) },
            { "Roulette", () => GarageScenes.Roulette(this) },
            { "RouletteNewCar", () => GarageScenes.RouletteNewCar(this) },
        };
        // Each Levels value becomes a scene under its enum name; a value whose name matches a menu
        // scene would replace that entry.
        foreach (Levels level in Enum.GetValues(typeof(Levels)))
        {
            Levels l = level;
            scenes[l.ToString()] = () => LevelScenes.Build(this, l);
        }
        // Status is cleared before the lookup, so even a failed load drops the previous scene's
        // line from show.
        Engine.sceneBuilder = name =>
        {
            status = null;
            unstarted = true;
            if (!scenes.TryGetValue(name, out Action build))
            {
                output.WriteLine("Scene " + name + " is not built");
                return false;
            }
            build();
            return true;
        };
    }

    public void Start()
    {
        Engine.Build(() => BootScene.Build(this));
        Engine.Step();
        Engine.LoadSceneNow("MainMenu");
    }

    public bool Quit => Application.quitRequested;

    // Carries out one command; returns false once the session ends.
    public bool Execute(string line)
    {
        // A run of spaces counts as one separator, and the words after the first are rejoined with
        // single spaces into arg.
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        string arg = string.Join(" ", words.Skip(1));
        switch (words[0])
        {
            case "load":
                if (!scenes.ContainsKey(arg)) output.WriteLine("Scene " + arg + " is not built");
                else
                {
                    Engine.LoadSceneNow(arg);
                    // One frame runs straight after the load, so the new scene has started before
                    // the next command.
                    Frames(1);
                }
                break;
            case "frames":
                Frames(int.Parse(arg, CultureInfo.InvariantCulture));
                break;
            case "seconds":
                Frames((int)Math.Round(float.Parse(arg, CultureInfo.InvariantCulture) / Engine.FrameTime));
                break;
            case "key":
                // The key name matches a KeyCode without regard to case; an unknown name makes
                // Enum.Parse throw.
                Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg, true));
                Frames(1);
                break;
            case "axis":
                // Unlike key, axis runs no frame, so only frames run by later commands can act on
                // the value.
                Input.SetAxis(words[1], float.Parse(words[2], CultureInfo.InvariantCulture));
                break;
            case "click":
                Click(arg);
                break;
            case "press":
            case "release":
                Pointer(arg, words[0] == "press");
                break;
            case "show":
                Show();
                break;
            case "prefs":
                foreach (string key in words.Length > 1 ? Keys(arg) : PlayerPrefs.Keys().OrderBy(k => k, StringComparer.Ordinal))
                    output.WriteLine(key + " = " + PlayerPrefs.Show(key));
                break;
            case "quit":
                PlayerPrefs.Save();
                return false;
            default:
                output.WriteLine("unknown command: " + words[0]);
                break;
        }
        if (Quit) PlayerPrefs.Save();
        return !Quit;
    }

    // prefs takes keys with spaces when they are quoted: prefs "Best ScoreCity" Coins
    static IEnumerable<string> Keys(string arg)
    {
        // Quoted text lands at odd indexes: the arg "Best ScoreCity" Coins splits into an empty
        // part, Best ScoreCity and " Coins", which gives the keys Best ScoreCity and Coins. Any
        // run of spaces inside the quotes has already been collapsed to one by Execute.
        string[] parts = arg.Split('"');
        for (int i = 0; i < parts.Length; i++)
        {
            if (i % 2 == 1) yield return parts[i];
            else foreach (string k in parts[i].Split(' ', StringSplitOptions.RemoveEmptyEntries)) yield return k;
        }
    }

    public void Frames(int count)
    {
        // A quit request ends the loop early; unstarted is cleared before each step because that
        // step is the new scene's first frame.
        for (int i = 0; i < count && !Quit; i++)
        {
            unstarted = false;
            Engine.Step();
        }
    }

    // Active and not under a hidden CanvasGroup (alpha 0).
    static IEnumerable<GameObject> Active() => Engine.SceneObjects().Where(go => go.activeInHierarchy && Visible(go.transform));

    static bool Visible(Transform t)
    {
        // Every ancestor is checked, and only an alpha of exactly 0 hides, so a nearly transparent
        // group still counts as visible.
        for (; t != null; t = t.parent)
        {
            CanvasGroup group = t.gameObject.GetComponent<CanvasGroup>();
            if (group != null && group.alpha == 0) return false;
        }
        return true;
    }

    void Click(string name)
    {
        if (unstarted) Frames(1);
        // The first match in Engine.SceneObjects order wins, and onClick is invoked directly
        // rather than through an EventSystem.
        Button button = Active().Select(go => go.GetComponent<Button>()).FirstOrDefault(b => b != null && b.gameObject.name == name);
        if (button == null) output.WriteLine("no active button " + name);
        else if (!button.interactable || !button.enabled) output.WriteLine(name + " is not interactable");
        else button.onClick.Invoke();
    }

    void Pointer(string name, bool down)
    {
        if (unstarted) Frames(1);
        GameObject go = Active().FirstOrDefault(o => o.name == name);
        if (go == null)
        {
            output.WriteLine("no active object " + name);
            return;
        }
        var data = new PointerEventData(EventSystem.current);
        // Every down or up handler on the object gets the same event data, and an exception is
        // logged instead of ending the session.
        try
        {
            if (down) foreach (IPointerDownHandler h in go.GetComponents<IPointerDownHandler>()) h.OnPointerDown(data);
            else foreach (IPointerUpHandler h in go.GetComponents<IPointerUpHandler>()) h.OnPointerUp(data);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    // The scene name, each active Text as "name: text", then the active buttons.
    public void Show()
    {
        output.WriteLine("scene: " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        var texts = new List<string>();
        var buttons = new List<string>();
        foreach (GameObject go in Active())
        {
            Text text = go.GetComponent<Text>();
            // A disabled Text is left out, but a disabled button is still listed and marked not
            // interactable.
            if (text != null && text.enabled) texts.Add(go.name + ": " + text.text);
            Button button = go.GetComponent<Button>();
            if (button != null) buttons.Add(go.name + (button.interactable && button.enabled ? "" : " (not interactable)"));
        }
        foreach (string t in texts) output.WriteLine(t);
        if (status != null) output.WriteLine(status());
        output.WriteLine("buttons: " + string.Join(", ", buttons));
    }
}
