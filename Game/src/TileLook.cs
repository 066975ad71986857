using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using UnityEngine;

///<summary>
///how the coloured tiles on the board look, from a file that you can edit while the game runs - save it and the pulse changes at once, the colours from the next
///preview or action. delete the file to get the defaults back
///<para>only the looks of tiles: which tiles a move shows or hits (TileIndicatorUtility) is untouched</para>
///</summary>
public class TileLook
{
    ///<summary>what a colour or number in the file is, carried on its field and written above it whenever the file is saved</summary>
    [AttributeUsage(AttributeTargets.Field)]
    private class Note : Attribute
    {
        public readonly string text;
        public Note(string text)
        {
            this.text = text;
        }
    }
    ///<summary>the value a field had in an older version of the file: an outdated file that still holds it gets this version's default instead.
    ///there can be any number of these, one for every version it was in</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    private class Was : Attribute
    {
        public readonly int version;
        public readonly float value;
        public Was(int version, float value)
        {
            this.version = version;
            this.value = value;
        }
    }

    ///<summary>where the file is</summary>
    public static string path = DirectoryConstants.TILE_LOOK_PATH;

    ///<summary>what the colours and flashing mean, lines from here are what the file is saved with</summary>
    [Note("the execute tiles pulse, over and over: they keep their own colour for flashOnSeconds, lerp over flashFadeSeconds toward flashColor (flashColorAmount of the way there: 0 not at all, 1 all of it) and flashOffOpacity of their opacity (1 stays as it is, 0 gone), stay there for flashOffSeconds, and lerp back. flashFadeSeconds 0 snaps between the two")]
    [Was(1, 0.05f), Was(2, 0.1f)] public float flashOnSeconds = 0f;
    [Note("preview: the tiles of the action being aimed. a queued premove's are drawn at half this opacity")]
    public Color previewMove = Utility.blueTileColor;
    public Color previewDamage = Utility.redTileColor;
    public Color previewHeal = Utility.greenTileColor;
    public Color previewWall = Utility.blackTileColor;
    public Color previewAuxiliary = Utility.yellowTileColor;
    [Note("execute: the tiles of the action playing out")]
    public Color executeMove = new Color(0.15f, 0.3f, 1f, 0.5f);
    public Color executeDamage = new Color(1f, 0.2f, 0.1f, 0.66f);
    public Color executeHeal = new Color(0.25f, 1f, 0.35f, 0.5f);
    public Color executeWall = new Color(0.1f, 0.08f, 0.14f, 0.5f);
    public Color executeAuxiliary = new Color(1f, 0.85f, 0.2f, 0.5f);

    [Was(2, 0.12f)] public float flashFadeSeconds = 0.05f;
    [Was(1, 0.05f), Was(2, 0.06f)] public float flashOffSeconds = 0f;
    public Color flashColor = Color.white;
    public float flashColorAmount = 0.5f;
    [Was(1, 0f), Was(2, 0f)] public float flashOffOpacity = 1f;

    ///<summary>the version of the file this game writes</summary>
    public const int VERSION = 3;

    ///<summary>how long between looks at the file's write time, so the disk isn't checked every frame</summary>
    private const float CHECK_SECONDS = 0.5f;

    private static TileLook current;
    private static string currentPath;
    private static DateTime currentWriteTime;
    private static float nextCheck;

    ///<summary>the look now: the file is read again when its path has changed or, checked every CHECK_SECONDS, when it has been written since it was last read</summary>
    public static TileLook Current
    {
        get
        {
            // The null check covers the first call, the path check reacts to path being reassigned
            // at once, and the timer limits disk checks to one every CHECK_SECONDS.
            if (current == null || currentPath != path || Time.realtimeSinceStartup >= nextCheck)
                ReadIfChanged();
            return current;
        }
    }

    private static void ReadIfChanged()
    {
        // The next check is set before anything can throw, so a file that fails to read is only
        // retried after CHECK_SECONDS and not every frame.
        nextCheck = Time.realtimeSinceStartup + CHECK_SECONDS;
        DateTime writeTime = File.Exists(path) ? File.GetLastWriteTimeUtc(path) : DateTime.MinValue;
        //                                  unchanged since it was last read
        if (current != null && currentPath == path && writeTime == currentWriteTime)
            return;

        // The path is taken before reading, so a failed read of a new path isn't retried each
        // frame just because the path differs.
        currentPath = path;
        //                                  there's no file: it's the default, written out so there's a file to edit
        if (!File.Exists(path))
        {
            current = new TileLook();
            Write();
            return;
        }

        // The write time is remembered even if the parse below fails, so a broken file is read
        // only once until it's saved again.
        currentWriteTime = writeTime;
        try
        {
            bool outdated;
            current = FromXml(File.ReadAllText(path), out outdated);
            if (outdated)
                Write();
        }
        catch (Exception e)
        {
            Debug.LogWarning("Couldn't read " + path + ": " + e.Message);
            // A broken file keeps the last good look; only with no look at all does it fall back
            // to the defaults.
            if (current == null)
                current = new TileLook();
        }
    }

    ///<summary>saves the current look to the file and remembers its write time, so it isn't read back as a change</summary>
    private static void Write()
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, current.ToXml());
        }
        catch (Exception e)
        {
            Debug.LogWarning("Couldn't write " + path + ": " + e.Message);
        }
        // Taken after the write so the game's own save isn't seen as an edit on the next check;
        // MinValue when the write failed and there's no file.
        currentWriteTime = File.Exists(path) ? File.GetLastWriteTimeUtc(path) : DateTime.MinValue;
    }

    ///<summary>a look from the file's text; outdated's set if the file is older than this version</summary>
    public static TileLook FromXml(string text, out bool outdated)
    {
        XmlDocument document = new XmlDocument();
        // No resolver, so the file can't pull in external entities or documents.
        document.XmlResolver = null;
        document.LoadXml(text);
        int version;
        // A file with no version attribute, or one that isn't a number, counts as version 1.
        if (!int.TryParse(document.DocumentElement.GetAttribute("version"), out version))
            version = 1;
        outdated = version < TileLook.VERSION;
        TileLook look = new TileLook();
        // Field names match case-insensitively, so "FlashOnSeconds" in the file still sets
        // flashOnSeconds.
        Dictionary<string, FieldInfo> byName = Fields().ToDictionary(field => field.Name, StringComparer.OrdinalIgnoreCase);
        foreach (XmlNode node in document.DocumentElement.ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element) continue;
            FieldInfo field;
            if (!byName.TryGetValue(node.Name, out field))
            {
                Debug.LogWarning(path + ": there's no " + node.Name);
                continue;
            }
            object value = Parse(node.InnerText, field.FieldType);
            if (value == null)
            {
                Debug.LogWarning(path + ": " + node.Name + " isn't " + (field.FieldType == typeof(Color) ? "a colour (red green blue opacity)" : "a number") + ": " + node.InnerText.Trim());
                continue;
            }
            //                                  outdated and still at the value that version had: the field keeps this version's default
            if (outdated && field.GetCustomAttributes(typeof(Was), false).Cast<Was>().Any(was => was.version == version && was.value.Equals(value)))
                continue;
            field.SetValue(look, value);
        }
        return look;
    }

    ///<summary>what one tile of a type is filled with when an action's aimed</summary>
    public Color Preview(TileIndicatorUtility.tileIndicatorType type)
    {
        switch (type)
        {
            case TileIndicatorUtility.tileIndicatorType.move: return previewMove;
            case TileIndicatorUtility.tileIndicatorType.damage: return previewDamage;
            case TileIndicatorUtility.tileIndicatorType.heal: return previewHeal;
            case TileIndicatorUtility.tileIndicatorType.wall: return previewWall;
            default: return previewAuxiliary;
        }
    }

    ///<summary>what one tile of a type is filled with while its action plays out</summary>
    public Color Execute(TileIndicatorUtility.tileIndicatorType type)
    {
        switch (type)
        {
            case TileIndicatorUtility.tileIndicatorType.move: return executeMove;
            case TileIndicatorUtility.tileIndicatorType.damage: return executeDamage;
            case TileIndicatorUtility.tileIndicatorType.heal: return executeHeal;
            case TileIndicatorUtility.tileIndicatorType.wall: return executeWall;
            default: return executeAuxiliary;
        }
    }

    ///<summary>how far toward flashColor, with the opacity down to flashOffOpacity of itself, an execute colour is right now: 0 the tile's own colour, 1 the full flash.
    ///the lit stretch holds flashOffSeconds; the two fades between it and the tile's own colour are flashFadeSeconds each. always 0 when flashOffSeconds and
    ///flashFadeSeconds are both 0</summary>
    public float Flash(float secondsShown)
    {
        float on = Mathf.Max(0f, flashOnSeconds), fade = Mathf.Max(0f, flashFadeSeconds), off = Mathf.Max(0f, flashOffSeconds);
        // With no lit stretch and no fade there's nothing to show, and this also keeps the Repeat
        // period from being just on.
        if (off <= 0f && fade <= 0f) return 0f;
        // Example: on 0, fade 0.05, off 0 gives a 0.1 second period, rising over the first 0.05
        // and falling over the next.
        float wave = Mathf.Repeat(secondsShown, on + fade + off + fade);
        if (wave < on)
            return 0f;
        if (wave < on + fade)
            return Ease((wave - on) / fade);
        if (wave < on + fade + off)
            return 1f;
        //                                  no fade: snaps back to the tile's own colour
        if (fade <= 0f)
            return 0f;
        return 1f - Ease((wave - on - fade - off) / fade);
    }

    private static float Ease(float x)
    {
        // Cosine ease from 0 to 1, slow at both ends: x 0.5 gives 0.5. x is clamped so rounding
        // can't overshoot.
        return 0.5f - 0.5f * Mathf.Cos(Mathf.Clamp01(x) * Mathf.PI);
    }

    private static IEnumerable<FieldInfo> Fields()
    {
        // MetadataToken keeps the declared order, so the saved file lists the fields the way
        // they're written here, notes above the right ones.
        return typeof(TileLook).GetFields(BindingFlags.Public | BindingFlags.Instance).OrderBy(field => field.MetadataToken);
    }

    ///<summary>this as the file is wrote: the fields in order, each under its note if it has one, so the file explains itself to somebody opening it in a text editor</summary>
    public string ToXml()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append("<!-- how the coloured tiles on the board look. save this file while the game runs and it's read again: the flash\n");
        builder.Append("     changes at once, the colours from the next preview or action. delete it to get the defaults back.\n");
        builder.Append("     a colour is \"red green blue opacity\", each from 0 to 1 -->\n");
        builder.Append("<TileLook version=\"" + TileLook.VERSION + "\">\n");
        foreach (FieldInfo field in Fields())
        {
            Note note = (Note)Attribute.GetCustomAttribute(field, typeof(Note));
            if (note != null)
                builder.Append("\t<!-- " + note.text + " -->\n");
            builder.Append("\t<" + field.Name + ">" + Format(field.GetValue(this)) + "</" + field.Name + ">\n");
        }
        builder.Append("</TileLook>\n");
        return builder.ToString();
    }

    private static string Format(object value)
    {
        if (value is Color)
        {
            Color c = (Color)value;
            return string.Join(" ", new[] { c.r, c.g, c.b, c.a }.Select(part => Format(part)).ToArray());
        }
        return Format((float)value);
    }

    private static string Format(float value)
    {
        // Invariant culture, so the decimal point is always "." and the file reads back the same
        // on any locale; up to three decimals, so 0.6667 is saved as 0.667.
        return value.ToString("0.###", CultureInfo.InvariantCulture);
    }

    ///<summary>one field's value from its text - three or four numbers for a colour (opacity defaults to 1), one for a number - null if it isn't any of that</summary>
    private static object Parse(string text, Type type)
    {
        // Spaces, commas, tabs and newlines all separate numbers, so "1, 0.5, 0" and "1 0.5 0" are
        // read the same.
        string[] parts = text.Split(new[] { ' ', ',', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
        float[] numbers = new float[parts.Length];
        for (int i = 0; i < parts.Length; i++)
            if (!float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out numbers[i]))
                return null;
        if (type == typeof(Color))
        {
            // Any other count, even a single number, isn't taken as a colour.
            if (numbers.Length != 3 && numbers.Length != 4) return null;
            return new Color(numbers[0], numbers[1], numbers[2], numbers.Length == 4 ? numbers[3] : 1f);
        }
        return numbers.Length == 1 ? (object)numbers[0] : null;
    }
}
