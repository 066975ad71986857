// The host's typed commands: each runs between two frames, and `wait`/`frames` let frames run before the next one.
// A PATH is an object's path ("popup holder/popup canvas/popup panel/name input field"); it may be quoted.
using System;
using System.Collections.Concurrent;
using System.Globalization;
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
        if (rest.StartsWith("\""))
        {
            int end = rest.IndexOf('"', 1);
            path = rest.Substring(1, end - 1);
            text = rest.Substring(end + 1).TrimStart();
        }
        else
        {
            // The longest leading words that name a field; the rest is the text.
            path = rest;
            while (Find(path)?.GetComponent<InputField>() == null && path.LastIndexOf(' ') > 0)
                path = path.Substring(0, path.LastIndexOf(' '));
            text = rest.Substring(path.Length).TrimStart();
        }
        GameObject go = Target(path);
        if (go == null) return;
        InputField field = go.GetComponent<InputField>();
        if (field == null) Console.WriteLine("no input field at " + path);
        else if (!field.SubmitText(text)) Console.WriteLine("the input field at " + path + " can't be edited");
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
                Show(root.transform, root.name);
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
        InputField owner = t.parent != null ? t.parent.GetComponent<InputField>() : null;
        if (field != null) Console.WriteLine("  " + path + ": [" + field.text + "]");
        else if (text != null && (owner == null || owner.textComponent != text)) Console.WriteLine("  " + path + ": " + text.text);
        foreach (Transform child in t) Show(child, path + "/" + child.name);
    }

    static GameObject Find(string path)
    {
        return path.Length == 0 ? null : GameObject.Find(path);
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
