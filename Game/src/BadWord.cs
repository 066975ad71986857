using System;

/// <summary>
/// One chat filter rule: text matching the regular expression is replaced.
/// </summary>
[Serializable]
public class BadWord
{
    public string regex;
    public string replace;
}
