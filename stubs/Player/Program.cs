// Stand-in for the Unity player, the host's part: it boots the game, loads the scene named on the command line,
// runs the frame loop and plays the user's part from typed commands, one per line (see README.md).
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;

/// <summary>
/// Main reads the data folder after --data, boots the Game assembly on the named scene and runs one
/// frame, then runs typed commands until input ends or the application quits, skipping blank and #
/// lines. Each command queues input or acts on the first active widget of that name, then runs one
/// frame; tap spans a frame between press and release, and wait runs for its seconds instead. A bad
/// number, missing word or unknown name prints a ? line and reading goes on.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: Player SCENE [--data FOLDER]");
            return 2;
        }
        int data = Array.IndexOf(args, "--data");
        if (data >= 0 && data + 1 < args.Length) Application.persistentDataPath = args[data + 1];

        EngineLoop.Boot(Assembly.Load("Game"), args[0]);
        EngineLoop.Frame();

        string line;
        while (!Application.isQuitting && (line = Console.ReadLine()) != null)
        {
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) continue;
            try
            {
                Run(words);
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                Console.WriteLine($"? {line.Trim()}: {e.Message}");
            }
        }
        return 0;
    }

    private static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    private static void Run(string[] w)
    {
        switch (w[0].ToLowerInvariant())
        {
            case "press": InputSystem.QueueButton(Button(w[1]), true); break;
            case "release": InputSystem.QueueButton(Button(w[1]), false); break;
            case "tap":
                InputSystem.QueueButton(Button(w[1]), true);
                EngineLoop.Frame();
                InputSystem.QueueButton(Button(w[1]), false);
                break;
            case "mouse": InputSystem.QueuePointer(new Vector2(Number(w[1]), Number(w[2]))); break;
            case "scroll": InputSystem.QueueScroll(Number(w[1])); break;
            case "click": Click(w[1]); break;
            case "slide": Slide(w[1], Number(w[2])); break;
            case "wait": EngineLoop.Run(Number(w[1])); return;
            case "show": Console.Write(Show()); break;
            case "quit": Application.Quit(); break;
            default: throw new ArgumentException("unknown command");
        }
        EngineLoop.Frame();
    }

    /// <summary>A keyboard key by its control name (w, space, escape...), or LMB / RMB.</summary>
    private static ButtonControl Button(string key)
    {
        string path = key.ToUpperInvariant() switch { "LMB" => "<Mouse>/leftButton", "RMB" => "<Mouse>/rightButton", _ => "<Keyboard>/" + key };
        return InputSystem.FindControl(path) as ButtonControl ?? throw new ArgumentException("no such key");
    }

    private static T Active<T>(string name) where T : Behaviour =>
        EngineLoop.Roots().SelectMany(r => r.GetComponentsInChildren<T>()).FirstOrDefault(c => c.name == name && c.isActiveAndEnabled)
        ?? throw new ArgumentException($"no active {typeof(T).Name} named {name}");

    private static void Click(string name)
    {
        var button = Active<UnityEngine.UI.Button>(name);
        if (button.interactable) button.onClick.Invoke();
        else Console.WriteLine($"{name} is not interactable");
    }

    private static void Slide(string name, float value) => Active<Slider>(name).value = value;

    /// <summary>The screen: every active UI element, and every sound that is playing.</summary>
    private static string Show()
    {
        var sb = new StringBuilder();
        void Walk(GameObject go, int depth)
        {
            if (!go.activeInHierarchy) return;
            string pad = new string(' ', depth * 2);
            bool ui = go.transform is RectTransform;
            if (ui)
            {
                var parts = new System.Collections.Generic.List<string>();
                if (go.GetComponent<UnityEngine.UI.Button>() is UnityEngine.UI.Button b && b.enabled)
                    parts.Add(b.interactable ? "[button]" : "[button, not interactable]");
                if (go.GetComponent<Slider>() is Slider s && s.enabled) parts.Add($"[slider {s.value.ToString("0.00", CultureInfo.InvariantCulture)}]");
                if (go.GetComponent<TextMeshProUGUI>() is TextMeshProUGUI t && t.enabled) parts.Add($"\"{t.text}\"");
                if (go.GetComponent<Image>() is Image i && i.enabled && parts.Count == 0) parts.Add("[image]");
                sb.AppendLine($"{pad}{go.name} {string.Join(" ", parts)}".TrimEnd());
            }
            foreach (Transform child in go.transform) Walk(child.gameObject, ui ? depth + 1 : depth);
        }
        foreach (GameObject root in EngineLoop.Roots()) Walk(root, 0);
        foreach (AudioSource source in EngineLoop.Roots().SelectMany(r => r.GetComponentsInChildren<AudioSource>()))
            foreach (var (clip, volume) in source.Sounding())
                sb.AppendLine($"audio {source.name}: {clip.name} at volume {volume.ToString("0.00", CultureInfo.InvariantCulture)}");
        return sb.ToString();
    }
}
