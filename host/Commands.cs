// The host's typed commands: each runs between two frames, and `wait`/`frames` let frames run before the next one.
// A PATH is an object's path ("popup holder/popup canvas/popup panel/name input field"); it may be quoted.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Commands
{
    readonly BlockingCollection<string> lines;
    float waitUntil;
    int framesLeft;

    public Commands(BlockingCollection<string> lines)
    {
        this.lines = lines;
    }

    // Runs the commands that are due; false ends the loop (the input is over).
    public bool BetweenFrames()
    {
        while (framesLeft <= 0 && Time.realtimeSinceStartup >= waitUntil)
        {
            string line;
            if (!lines.TryTake(out line))
            {
                if (lines.IsCompleted) { Application.Quit(); return false; }
                return true;
            }
            try
            {
                Run(line.Trim());
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        framesLeft--;
        return true;
    }

    public void Run(string line)
    {
        if (line.Length == 0 || line.StartsWith("#")) return;
        string[] words = line.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
        string rest = words.Length > 1 ? words[1] : "";
        switch (words[0])
        {
            case "wait":
                waitUntil = Time.realtimeSinceStartup + float.Parse(rest, CultureInfo.InvariantCulture);
                break;
            case "frames":
                framesLeft = int.Parse(rest);
                break;
            case "type":
                TypeInto(rest);
                break;
            case "click":
                Click(rest);
                break;
            case "pick":
                Pick(rest);
                break;
            case "key":
                Input.TapKey(Key(rest));
                framesLeft = 1;
                break;
            case "show":
                Show(rest);
                break;
            case "tile":
                if (BattleCommands.Tile(rest)) framesLeft = 1;
                else Console.WriteLine("no tile to point at: " + line);
                break;
            case "hover":
                if (!BattleCommands.Hover(rest)) Console.WriteLine("nothing to hover at " + rest);
                break;
            case "quit":
                Application.Quit();
                break;
            default:
                Console.WriteLine("unknown command: " + line);
                break;
        }
    }

    // The field's text, then its end of editing (as a user's typing and Return in it).
    void TypeInto(string rest)
    {
        string path, text;
        PathAndText(rest, typeof(InputField), out path, out text);
        GameObject go = Target(path);
        if (go == null) return;
        InputField field = go.GetComponent<InputField>();
        if (field == null) Console.WriteLine("no input field at " + path);
        else if (!field.SubmitText(text)) Console.WriteLine("the input field at " + path + " can't be edited");
    }

    // PATH TEXT: a quoted path, or the longest leading words that name an object with the component; the rest
    // is the text.
    static void PathAndText(string rest, Type component, out string path, out string text)
    {
        if (rest.StartsWith("\""))
        {
            int end = rest.IndexOf('"', 1);
            path = rest.Substring(1, end - 1);
            text = rest.Substring(end + 1).TrimStart();
            return;
        }
        path = rest;
        while (Find(path)?.GetComponent(component) == null && path.LastIndexOf(' ') > 0)
            path = path.Substring(0, path.LastIndexOf(' '));
        text = rest.Substring(path.Length).TrimStart();
    }

    // A dropdown's option, by its text (as show prints the options) or its number from 0.
    void Pick(string rest)
    {
        string path, option;
        PathAndText(rest, typeof(Dropdown), out path, out option);
        GameObject go = Target(path);
        if (go == null) return;
        Dropdown dropdown = go.GetComponent<Dropdown>();
        int index = dropdown == null ? -1 : dropdown.options.FindIndex(o => string.Equals(o.text, option, StringComparison.OrdinalIgnoreCase));
        if (dropdown == null) Console.WriteLine("no dropdown at " + path);
        else if (index < 0 && !int.TryParse(option, out index)) Console.WriteLine("no option " + option + " at " + path);
        else dropdown.value = index;
    }

    // A button, or a toggle.
    void Click(string path)
    {
        GameObject go = Target(path);
        if (go == null) return;
        Button button = go.GetComponent<Button>();
        Toggle toggle = go.GetComponent<Toggle>();
        if (button != null) button.Click();
        else if (toggle != null) toggle.Click();
        else Console.WriteLine("nothing to click at " + path);
    }

    // A KeyCode name ("Return", "Escape") or Unity's key name ("return", "escape").
    static KeyCode Key(string name)
    {
        KeyCode key;
        if (!char.IsDigit(name.Trim()[0]) && Enum.TryParse(name.Trim(), true, out key)) return key;
        return Input.KeyFromName(name);
    }

    // The screen: each text and field that is on it (active, not scaled to nothing), under PATH or everywhere.
    void Show(string path)
    {
        Console.WriteLine("screen:");
        if (path.Trim().Length == 0)
        {
            foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
                Show(root.transform, Name(root.transform));
            return;
        }
        GameObject go = Target(path);
        if (go != null) Show(go.transform, Unquote(path));
    }

    static void Show(Transform t, string path)
    {
        if (!t.gameObject.activeInHierarchy || Mathf.Abs(t.localScale.x) < 0.01f || Mathf.Abs(t.localScale.y) < 0.01f) return;
        InputField field = t.GetComponent<InputField>();
        Text text = t.GetComponent<Text>();
        Toggle toggle = t.GetComponent<Toggle>();
        Dropdown dropdown = t.GetComponent<Dropdown>();
        InputField owner = t.parent != null ? t.parent.GetComponent<InputField>() : null;
        if (field != null) Console.WriteLine("  " + path + ": [" + field.text + "]");
        else if (text != null && (owner == null || owner.textComponent != text)) Console.WriteLine("  " + path + ": " + text.text);
        if (toggle != null) Console.WriteLine("  " + path + ": " + (toggle.isOn ? "(on)" : "(off)"));
        if (dropdown != null) Console.WriteLine("  " + path + ": {" + string.Join(" | ", dropdown.options.Select(o => o.text)) + "}");
        foreach (Transform child in t) Show(child, path + "/" + Name(child));
    }

    // An object's name in a path: "name#2" for the second of the active siblings so named, and so on.
    static string Name(Transform t)
    {
        IEnumerable<Transform> siblings = Siblings(t.parent);
        int n = siblings.TakeWhile(s => s != t).Count(s => s.gameObject.activeSelf && s.name == t.name) + 1;
        return n > 1 ? t.name + "#" + n : t.name;
    }

    static IEnumerable<Transform> Siblings(Transform parent)
    {
        return parent != null ? parent.Cast<Transform>()
            : SceneManager.GetActiveScene().GetRootGameObjects().Select(go => go.transform);
    }

    // The active object at the path; a "name#n" part (as show prints them) makes it a path from a root.
    public static GameObject Find(string path)
    {
        if (path.Length == 0) return null;
        if (path.IndexOf('#') < 0) return GameObject.Find(path);
        Transform t = null;
        foreach (string part in path.Split('/'))
        {
            string name = part;
            int n = 1, hash = part.LastIndexOf('#');
            if (hash > 0 && int.TryParse(part.Substring(hash + 1), out int k))
            {
                name = part.Substring(0, hash);
                n = k;
            }
            t = Siblings(t).Where(s => s.gameObject.activeSelf && s.name == name).Skip(n - 1).FirstOrDefault();
            if (t == null) return null;
        }
        return t.gameObject.activeInHierarchy ? t.gameObject : null;
    }

    // The active object at the path, or null with a word why.
    static GameObject Target(string path)
    {
        GameObject go = Find(Unquote(path));
        if (go == null) Console.WriteLine("nothing active at " + path);
        return go;
    }

    static string Unquote(string path)
    {
        path = path.Trim();
        return path.Length >= 2 && path.StartsWith("\"") && path.EndsWith("\"") ? path.Substring(1, path.Length - 2) : path;
    }
}
