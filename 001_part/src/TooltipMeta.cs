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
    public Dictionary<string, string> tooltipProperties = new Dictionary<string, string>();
}
