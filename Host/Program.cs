// The start: a console host doing Unity's part. It builds the scenes (Scenes), runs the frames, turns typed
// commands into key presses and button clicks (Session) and prints what the screen shows (ScreenText).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GameCore;
using GameCore.Enums;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace CreaturesAndJewels.Host;

public static class Program
{
    public const string Usage =
        "usage: CreaturesAndJewels.Host [--mode Adventure|Puzzle|Tutorial] [--seed N] [--lang en|ru]\n" +
        "commands: left [N], right [N], fire [N], esc, click NAME, level N (or just N), next, wait SECONDS, help, quit";

    /// <summary>
    /// Options are read as name and value pairs. An unknown option, or a value its guard rejects
    /// (such as "--seed abc" or "--lang de"), falls to the default case, which prints the usage and
    /// exits with 2, or with 0 for --help and -h.
    /// </summary>
    public static int Main(string[] args)
    {
        var mode = GameMode.Adventure;
        int? seed = null;
        var lang = SystemLanguage.English;
        for (var i = 0; i < args.Length; i++)
        {
            // An option given last has no value, so it gets an empty string, which every guard
            // rejects.
            var value = i + 1 < args.Length ? args[i + 1] : "";
            switch (args[i])
            {
                // Skipping the consumed value keeps the loop landing on option names.
                case "--mode" when Enum.TryParse(value, true, out mode): i++; break;
                case "--seed" when int.TryParse(value, out var s): seed = s; i++; break;
                case "--lang" when value is "en" or "ru":
                    lang = value == "ru" ? SystemLanguage.Russian : SystemLanguage.English;
                    i++;
                    break;
                default:
                    Console.WriteLine(Usage);
                    return args[i] is "--help" or "-h" ? 0 : 2;
            }
        }
        var session = new Session(mode, seed, lang);
        Console.WriteLine(Usage + "\n" + ScreenText.Legend + "\n");
        Console.WriteLine(session.Screen());
        string line;
        // ReadLine gives null at the end of input, so a piped script of commands ends the run just
        // as quit does.
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            // Blank lines and lines starting with # are skipped, so scripts can carry their own
            // comments.
            if (line == "" || line.StartsWith("#")) continue;
            if (line is "quit" or "exit") break;
            // The command is echoed before its screen so a transcript shows what produced each
            // screen.
            Console.WriteLine("> " + line);
            Console.WriteLine(session.Run(line));
        }
        return 0;
    }
}

// One player at the keyboard: each command presses a key or a button, then runs StepSeconds of frames.
public class Session
{
    /// <summary>
    /// Seconds of game time run after each key press, click or level choice; at 30 frames a second
    /// the default 0.5 comes to 15 frames.
    /// </summary>
    public float StepSeconds = 0.5f;
    /// <summary>
    /// The static handlers below write through this, so only the most recently constructed session
    /// receives engine log lines and sound events.
    /// </summary>
    static Session current;
    readonly List<string> log = new List<string>();

    /// <summary>
    /// Subscribes once for the whole process; the handlers look up current at each call instead of
    /// holding a session.
    /// </summary>
    static Session()
    {
        // Plain log lines pass unchanged, exceptions keep only the first stack line, and warnings
        // and errors get their lowercase type as a prefix.
        Application.logMessageReceived += (text, stack, type) => current?.Log(type switch
        {
            LogType.Log => text,
            LogType.Exception => "exception: " + text + " " + stack.Split('\n')[0].Trim(),
            _ => type.ToString().ToLowerInvariant() + ": " + text
        });
        // A null clip is shown as "-".
        AudioSource.Played += (source, clip) => current?.Log(source.name.ToLowerInvariant() + ": " + (clip == null ? "-" : clip.name));
        AudioSource.Stopped += source => current?.Log(source.name.ToLowerInvariant() + ": stopped");
    }

    // Starts the engine afresh, with no saved progress, on the level list of the mode (the game's statics stay as they are).
    public Session(GameMode mode = GameMode.Adventure, int? seed = null, SystemLanguage language = SystemLanguage.English)
    {
        // current is set before Reset so that messages raised while the old objects are destroyed
        // land in this session's log.
        current = this;
        EngineLoop.Reset();
        PlayerPrefs.DeleteAll();
        Application.targetFrameRate = 30;
        Application.systemLanguage = language;
        // Without a seed the random state is left as it was.
        if (seed != null) UnityEngine.Random.InitState(seed.Value);
        GlobalSettings.LastSelectedGameMode = mode;
        // LoadScene calls SceneLoader, so it has to be set first.
        EngineLoop.SceneLoader = Scenes.Build;
        EngineLoop.LoadScene("LevelList");
        // Running frames lets the level list's Start and Update happen before the first screen is
        // read.
        EngineLoop.Run(StepSeconds);
    }

    /// <summary>
    /// Collapses a run of identical lines into one line with a count. After "hit" and "hit  (x2)",
    /// the next "hit" reads the number from index 3 + 4 = 7 up to the closing parenthesis and
    /// writes "hit  (x3)".
    /// </summary>
    void Log(string line)
    {
        if (log.Count > 0 && (log[^1] == line || log[^1].StartsWith(line + "  (x")))
        {
            var n = log[^1] == line ? 2 : int.Parse(log[^1][(line.Length + 4)..^1]) + 1;
            log[^1] = line + "  (x" + n + ")";
        }
        else log.Add(line);
    }

    // The screen now, with the log lines since the last command.
    public string Screen()
    {
        // Clearing the log after reading it means each screen shows only the lines logged since
        // the previous one.
        var text = ScreenText.Describe();
        if (log.Count > 0) text += "log:\n  " + string.Join("\n  ", log) + "\n";
        log.Clear();
        return text;
    }

    // Runs one typed command and returns the screen after it.
    public string Run(string command)
    {
        var words = command.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return Screen();
        var verb = words[0].ToLowerInvariant();
        var arg = string.Join(" ", words.Skip(1));
        // Scenes.Loads is compared again after the command to tell whether a new scene was loaded.
        var loads = Scenes.Loads;
        string error = null;
        switch (verb)
        {
            case "left": Repeat(arg, () => Key(KeyCode.LeftArrow)); break;
            case "right": Repeat(arg, () => Key(KeyCode.RightArrow)); break;
            // Fire uses the key from GlobalSettings.Input when that exists, otherwise Space.
            case "fire": Repeat(arg, () => Key(GlobalSettings.Input != null ? GlobalSettings.Input.FireKey : KeyCode.Space)); break;
            case "esc": Key(KeyCode.Escape); break;
            case "click": error = Click(arg); break;
            case "next": error = Click("Next"); break;
            case "level": error = Level(arg); break;
            case "wait":
                // Invariant culture makes "0.5" parse the same under any locale; negative or
                // unparsable values give the usage error instead.
                if (float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out var s) && s >= 0) EngineLoop.Run(s);
                else error = "wait SECONDS";
                break;
            // help returns at once, without running frames or clearing the log.
            case "help": return Program.Usage + "\n" + ScreenText.Legend + "\n";
            default:
                // A bare number is taken as a level choice, so "3" does the same as "level 3".
                error = int.TryParse(verb, out _) ? Level(verb) : "unknown command '" + verb + "' (help lists them)";
                break;
        }
        if (Scenes.Loads != loads) EngineLoop.Run(1f);   // a new scene settles (the level start animation)
        return (error == null ? "" : "?? " + error + "\n") + Screen();
    }

    /// <summary>
    /// A missing, unparsable, zero or negative count means one. "right 3" makes three separate
    /// presses, each followed by its own StepSeconds of frames.
    /// </summary>
    static void Repeat(string arg, Action action)
    {
        var n = int.TryParse(arg, out var k) && k > 0 ? k : 1;
        for (var i = 0; i < n; i++) action();
    }

    void Key(KeyCode key)
    {
        UnityEngine.Input.Press(key);
        EngineLoop.Run(StepSeconds);
    }

    // Clicks an active button by its object's name.
    string Click(string name)
    {
        // CanvasNew is searched before Canvas; button names match ignoring case, and the first
        // match is clicked.
        var root = GameObject.Find("CanvasNew") ?? GameObject.Find("Canvas");
        var button = root == null ? null : root.GetComponentsInChildren<Button>()
            .FirstOrDefault(b => string.Equals(b.name, name, StringComparison.OrdinalIgnoreCase));
        if (button == null) return "no button '" + name + "' on the screen";
        button.onClick.Invoke();
        EngineLoop.Run(StepSeconds);
        return null;
    }

    // Clicks a level of the level list by its number.
    string Level(string arg)
    {
        var items = ScreenText.ListItems();
        // The screen must be the level list. Levels are numbered from 1 in list order, so level N
        // is item N - 1, and a locked level is refused without a click.
        if (SceneManager.GetActiveScene().name != "LevelList" || items.Count == 0) return "no level list on the screen";
        if (!int.TryParse(arg, out var n) || n < 1 || n > items.Count) return "level 1.." + items.Count;
        var state = ScreenText.ItemState(items[n - 1]);
        if (state == "locked") return "level " + n + " is locked";
        items[n - 1].Find("Button").GetComponent<Button>().onClick.Invoke();
        EngineLoop.Run(StepSeconds);
        return null;
    }
}
