using System;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// The chat filter: applied in order, each rule to the result of the one before.
/// </summary>
[Serializable]
public class BadWordsSettings : TyrantSerializable
{
    public const string FILE_NAME = "BadWordsSettings.xml";

    [XmlArray("badWordList"), XmlArrayItem("badWord")]
    public List<BadWord> badWordList = new List<BadWord>();
}
