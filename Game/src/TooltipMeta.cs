using System;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>What a tooltip shows about a thing (ability, passive, effect): name, text, icon and property lines.</summary>
[Serializable]
public class TooltipMeta
{
    public string displayName;
    public string tooltipDescription;
    /// <summary>Resources path of the icon sprite.</summary>
    public string iconPath;
    /// <summary>Property name to display value, e.g. "Cooldown" to "2".</summary>
    [XmlIgnore]
    public SerializableDictionary<string, string> tooltipProperties = new SerializableDictionary<string, string>();

    /// <summary>The properties as the meta files carry them: &lt;tooltipProperties&gt;&lt;property&gt;&lt;key&gt;Cooldown&lt;/key&gt;&lt;value&gt;2&lt;/value&gt;...</summary>
    [XmlArray("tooltipProperties"), XmlArrayItem("property")]
    public SerializableEntry<string, string>[] tooltipPropertyEntries
    {
        get { return tooltipProperties.Entries(); }
        set { tooltipProperties.SetEntries(value); }
    }
}
