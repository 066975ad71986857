/*
 * Fills a tooltip panel for a passive, an ability or an effect. LoadAbility picks the metadata
 * entry from tooltipType and the matching enum field, sets the icon, name, description and a
 * cooldown label, then appends a property list. Known properties come first, in a fixed order,
 * followed by any others in dictionary order. Each key is shown at most once, and empty values or
 * the value to ignore are dropped. Bind finds the child elements on first use, so LoadAbility
 * works even if it is called before Start.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class Tooltip : MonoBehaviour {


    public enum typeOfTooltip {
        PASSIVE,
        ABILITY,
        EFFECT
    }

    public AbilityUtility.AbilityEnum abilityType;
    public AbilityUtility.PassiveEnum passiveType;
    public EffectUtility.EffectEnum effectType;
    public AbilityInstance abilityInstance;
    public PassiveInstance passiveInstance;
    public typeOfTooltip tooltipType;

    private GameSettings gs;

    private TooltipMeta tooltipMeta;

    private Image iconImage;
    private Image backgroundImage;
    private Text tooltipDescription;
    private Text tooltipProperties;
    private Text tooltipName;
    private Text cooldown;

    // Use this for initialization
    void Start () {

        Bind();
    }

    private void Bind() {
        // tooltipName serves as the bound flag: once it is set, later calls skip the Find lookups.
        if (tooltipName) return;//already loaded

        backgroundImage = transform.Find("Background").GetComponent<Image>();
        iconImage = transform.Find("Icon").GetComponent<Image>();
        tooltipDescription = transform.Find("TooltipDescription").GetComponent<Text>();
        tooltipProperties = transform.Find("TooltipProperties").GetComponent<Text>();
        tooltipName = transform.Find("Name").GetComponent<Text>();
        cooldown = transform.Find("Cooldown").GetComponent<Text>();
        gs = MasterSettings.instance.gameSettings;
    }

    public void LoadAbility(string additionalText) {
        Bind();

        // Only the enum field that matches tooltipType is read; for ABILITY, the passiveType and
        // effectType values are ignored.
        switch (tooltipType) {
            case (typeOfTooltip.PASSIVE):
                tooltipMeta = PassivesMeta.instance.passiveMap[passiveType];
                cooldown.text = "Passive";
                break;
            case (typeOfTooltip.ABILITY):
                tooltipMeta = AbilitiesMeta.instance.abilityMap[abilityType];
                // Abilities default to the Ultimate label and are relabelled only when a Cooldown
                // property exists, so Cooldown "3" gives "Cooldown: 3 turn(s)".
                cooldown.text = "Ultimate";
                if (tooltipMeta.tooltipProperties.ContainsKey("Cooldown")) {
                    cooldown.text = "Cooldown: " + tooltipMeta.tooltipProperties["Cooldown"] + " turn(s)";
                }
                break;
            case (typeOfTooltip.EFFECT):
                tooltipMeta = EffectsMeta.instance.effectMap[effectType];

                cooldown.text = "Effect";
                break;
        }


        iconImage.sprite = MetaVisuals.TooltipIcon(tooltipMeta);


        tooltipName.text = tooltipMeta.displayName;
        tooltipDescription.text = tooltipMeta.tooltipDescription;

        // additionalText always comes first and is followed by a newline, even when it is empty.
        tooltipProperties.text = additionalText + "\n" + turnToolTipPropertiesIntoString(tooltipMeta.tooltipProperties);
    }

    /// <summary>
    /// The null check and the trailing loop read tooltipMeta.tooltipProperties, while each lookup
    /// uses the argument; LoadAbility passes that same dictionary, so the two agree.
    /// </summary>
    private string turnToolTipPropertiesIntoString(Dictionary<string, string> tooltipProperties) {
        List<string> keysAdded = new List<string>();
        string returnString = "";
        if (tooltipMeta.tooltipProperties != null) {

            //  these are levels which are going to be thrown on one line
            keysAdded.Add("Cooldown");
            // Cooldown was marked as added beforehand because it can appear on the cooldown label,
            // so it is never listed. An ignoreValue of 0 hides these properties when they parse as
            // 0, such as Damage "0".
            returnString += tryAddProperty("Damage", keysAdded, tooltipProperties, 0);
            returnString += tryAddProperty("Additional Damage", keysAdded, tooltipProperties, 0);
            returnString += tryAddProperty("Self Damage", keysAdded, tooltipProperties, 0);
            returnString += tryAddProperty("Healing", keysAdded, tooltipProperties, 0);
            returnString += tryAddProperty("Range", keysAdded, tooltipProperties, 0, " tile(s)");
            string arcString = tryAddProperty("Arc", keysAdded, tooltipProperties, 0, "°");
            if (!string.IsNullOrEmpty(arcString)) {
                returnString += arcString;
                returnString += tryAddProperty("Radius", keysAdded, tooltipProperties, 0, " tile(s)");
            }

            // Radius is marked as added either way, so without a shown Arc it never appears, not
            // even in the trailing loop.
            keysAdded.Add("Radius");
            returnString += tryAddProperty("Channel", keysAdded, tooltipProperties, 0);
            returnString += tryAddProperty("Charge", keysAdded, tooltipProperties, 0);
            returnString += tryAddProperty("Delay", keysAdded, tooltipProperties, 0);
            returnString += tryAddProperty("Knockback", keysAdded, tooltipProperties, 0, " tile(s)");
            returnString += tryAddProperty("Speed", keysAdded, tooltipProperties, 0, " tile(s) per turn");

            //  then all the rest of the levels that were custom made
            foreach (KeyValuePair<string, string> pair in tooltipMeta.tooltipProperties) {
                // Keys already handled above are skipped; the rest appear in the dictionary's
                // enumeration order.
                if (!keysAdded.Contains(pair.Key)) { 
                    // With -999 as the ignored value, a custom key is hidden only when it parses
                    // to -999 or is empty.
                    returnString += tryAddProperty(pair.Key, keysAdded, tooltipProperties, -999);
                }
            }

        }
        return returnString;
    }

    /// <summary>
    /// For a present key, returns "Name: value" plus the addendum and a newline, so Range "3" with
    /// " tile(s)" gives "Range: 3 tile(s)". The key goes into keysAdded as soon as it is found,
    /// even if its value is then hidden, so later calls never try it again.
    /// </summary>
    private string tryAddProperty(string property, List<string> keysAdded, Dictionary<string, string> tooltipProperties, int ignoreValue, string addendum = "") {
        string returnString = "";

        if (keysAdded.Contains(property)) return returnString;

        if (tooltipProperties != null) {
            if (tooltipProperties.ContainsKey(property)) {
                keysAdded.Add(property);

                int outputInt;

                //dont display properties which are empty or are 0, should be odd to have anyway.
                if (int.TryParse(tooltipProperties[property], out outputInt)) {
                    // Only values that parse as integers are compared, so "0.0" or "0%" are still
                    // shown.
                    if (outputInt == ignoreValue) return returnString;
                }

                //  dont display properties which have no value
                if (string.IsNullOrEmpty(tooltipProperties[property])) return returnString;

                returnString += property + ": " + tooltipProperties[property] + addendum +"\n";
            }
        }

        return returnString;
    }
}
