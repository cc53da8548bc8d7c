using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The start: does the engine's part. It builds the splash scene, steps frames at a fixed rate and runs
/// the typed commands (README, "Commands"); every result comes from the game's scripts.
/// </summary>
public static class Program
{
    public const float FrameTime = 1f / 60f;
    /// <summary>The screen's width and height in pixels (`--screen WxH`).</summary>
    public static int[] ScreenSize = { 1600, 900 };

    public static int Main(string[] args)
    {
        string data = Path.Combine(Directory.GetCurrentDirectory(), "save-data");
        TextReader commands = Console.In;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--data") data = Path.GetFullPath(args[i + 1]);
            else if (args[i] == "--script") commands = new StreamReader(args[i + 1]);
            else if (args[i] == "--platform")
            {
                Application.isMobilePlatform = args[i + 1] == "mobile" || args[i + 1] == "iphone";
                if (args[i + 1] == "iphone") Application.platform = RuntimePlatform.IPhonePlayer;
            }
            else if (args[i] == "--device") SystemInfo.deviceModel = args[i + 1];
            else if (args[i] == "--screen") ScreenSize = Array.ConvertAll(args[i + 1].Split('x'), int.Parse);
            else if (args[i] == "--support-server") SceneSupport.StartServer(int.Parse(args[i + 1]));
        }
        Start(data);
        string line;
        while (!Engine.QuitRequested && (line = commands.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
                continue;
            Console.WriteLine("> " + line);
            try { Console.Write(Run(line)); }
            catch (Exception e) when ((e is ArgumentException || e is FormatException || e is IndexOutOfRangeException) && !ThrownByTheGame(e))
            {
                Console.WriteLine("? " + e.Message);
            }
            catch (Exception e)
            {
                // An exception from the game's code is logged with its stack, as the engine logs a script's, and the
                // program goes on; written straight to the log, as the solver mutes the logger while it runs.
                Engine.LogWriter?.WriteLine("[Exception] " + e);
            }
        }
        if (!Engine.QuitRequested)
            Run("quit");
        return 0;
    }

    /// <summary>Whether a frame of the exception's stack is in the game's scripts or the engine, not only in the command's own parsing.</summary>
    static bool ThrownByTheGame(Exception e)
    {
        return new System.Diagnostics.StackTrace(e).GetFrames().Any(f => f.GetMethod()?.DeclaringType?.Assembly is System.Reflection.Assembly a && (a == typeof(Simulator).Assembly || a == typeof(Engine).Assembly));
    }

    /// <summary>Sets the save folder and the screen (the kept mode and size, else `--screen`, 1600 x 900 by default), and loads the splash scene as the engine would.</summary>
    public static void Start(string persistentDataPath)
    {
        Application.persistentDataPath = persistentDataPath;
        if (!Screen.Restore())
        {
            Screen.width = ScreenSize[0];
            Screen.height = ScreenSize[1];
        }
        Engine.SceneBuilder = Scenes.Build;
        Engine.RunInitializeOnLoadMethods(typeof(Simulator).Assembly, RuntimeInitializeLoadType.BeforeSceneLoad);
        Engine.LoadScene("Splash");
        Engine.RunInitializeOnLoadMethods(typeof(Simulator).Assembly, RuntimeInitializeLoadType.AfterSceneLoad);
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count && !Engine.QuitRequested; i++)
            Engine.Step(FrameTime);
    }

    /// <summary>Runs one command and returns what it prints.</summary>
    public static string Run(string line)
    {
        string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        string rest = line.Substring(words[0].Length).Trim();
        switch (words[0])
        {
            case "key":
            {
                // key NAME [frames held]: held for the frames, then released and one frame run.
                KeyCode key = Enum.Parse<KeyCode>(words[1], true);
                int held = words.Length > 2 ? int.Parse(words[2]) : 1;
                Input.SetKey(key, true);
                Frames(held);
                Input.SetKey(key, false);
                Frames(1);
                return "";
            }
            case "hold":
                Input.SetKey(Enum.Parse<KeyCode>(words[1], true), true);
                return "";
            case "release":
                Input.SetKey(Enum.Parse<KeyCode>(words[1], true), false);
                return "";
            case "click":
            {
                // click NAME [N]: clicks the Nth active object of that name (default the first), then one frame runs.
                int nth;
                if (words.Length > 2 && int.TryParse(words[words.Length - 1], out nth))
                    rest = rest.Substring(0, rest.LastIndexOf(' ')).Trim();
                else
                    nth = 1;
                GameObject target = FindActive(rest, nth);
                if (target == null)
                    return "? no active object named " + rest + (nth > 1 ? " number " + nth : "") + "\n";
                ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
                Frames(1);
                return "";
            }
            case "down":
            case "up":
            {
                // down NAME / up NAME: presses or releases the pointer on the named object, then one frame runs.
                GameObject target = FindActive(rest);
                if (target == null)
                    return "? no active object named " + rest + "\n";
                if (words[0] == "down")
                    ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
                else
                    ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current), ExecuteEvents.pointerUpHandler);
                Frames(1);
                return "";
            }
            case "type":
            {
                // type NAME TEXT: selects the named field and types the text into it in one frame.
                GameObject target = FindActive(words[1]);
                if (target == null)
                    return "? no active object named " + words[1] + "\n";
                EventSystem.current.SetSelectedGameObject(target);
                Input.SetInputString(rest.Substring(words[1].Length).Trim());
                Frames(1);
                return "";
            }
            case "slide":
            {
                // slide NAME VALUE: drags the named slider to the value.
                GameObject target = FindActive(words[1]);
                if (target == null || target.GetComponent<UnityEngine.UI.Slider>() == null)
                    return "? no active slider named " + words[1] + "\n";
                target.GetComponent<UnityEngine.UI.Slider>().value = float.Parse(words[2], System.Globalization.CultureInfo.InvariantCulture);
                Frames(1);
                return "";
            }
            case "choose":
            {
                // choose NAME INDEX: picks the option of the named dropdown (TextMesh Pro's or the engine's own).
                GameObject target = FindActive(words[1]);
                TMPro.TMP_Dropdown dropdown = target == null ? null : target.GetComponent<TMPro.TMP_Dropdown>();
                UnityEngine.UI.Dropdown uiDropdown = target == null ? null : target.GetComponent<UnityEngine.UI.Dropdown>();
                if (dropdown == null && uiDropdown == null)
                    return "? no active dropdown named " + words[1] + "\n";
                if (dropdown != null)
                    dropdown.value = int.Parse(words[2]);
                else
                    uiDropdown.value = int.Parse(words[2]);
                Frames(1);
                return "";
            }
            case "wait":
            {
                string amount = words.Length > 1 ? words[1] : "1";
                Frames(amount.EndsWith("s") ? Mathf.RoundToInt(float.Parse(amount.TrimEnd('s'), System.Globalization.CultureInfo.InvariantCulture) / FrameTime) : int.Parse(amount));
                return "";
            }
            case "tap": case "drag": case "swipe": case "mouse": case "lift": return TouchInput.Run(words);
            case "teleport": return TeleportCommand.Run(words);
            case "debugteleport": return TeleportCommand.Toggle();
            case "scroll":
                // scroll DY: turns the mouse wheel by DY notches for one frame (up is positive).
                Input.SetScroll(new Vector2(0f, float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture)));
                Frames(1);
                return "";
            case "solve":
                // solve: runs the scene's Solver on the current island, as the engine's inspector did; it logs its moves and counts.
                if (UnityEngine.Object.FindObjectOfType<Solver>() == null)
                    return "? no game running\n";
                UnityEngine.Object.FindObjectOfType<Solver>().solve();
                Frames(1);
                return "";
            case "tilepatterns": return SceneDevTools.TilePatterns();
            case "axis": Input.SetAxis(rest.Substring(0, rest.LastIndexOf(' ')), float.Parse(words[words.Length - 1], System.Globalization.CultureInfo.InvariantCulture)); return "";
            case "show":
                return Show.Screen();
            case "quit":
                Application.Quit();
                Engine.Step(FrameTime);
                return "quit\n";
            default:
                return "? unknown command " + words[0] + "\n";
        }
    }

    public static GameObject FindActive(string name, int nth = 1)
    {
        return Engine.RootObjects().SelectMany(r => r.GetComponentsInChildren<Transform>(false)).Select(t => t.gameObject).Where(g => g.name == name).Skip(nth - 1).FirstOrDefault();
    }
}
