/*
 * Checks an InputField's text length and can also rewrite the text through a list of regex
 * replacements from BadWordsSettings; the static helpers apply the same replacements to any
 * string. When vulgarityCheck is set, Start must run before ValidateText, because Start fetches
 * the list from the object named Settings. The static helpers look that object up on every call:
 * one reads the list through MasterSettings, the other through MasterServerSettings.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextValidator : MonoBehaviour {

    public int minChars;

    public bool vulgarityCheck;

    public InputField inputFieldToValidate;
    public Text validationMessage;

    private BadWordsSettings badWordSettings;

    // Use this for initialization
    void Start () {
        GameObject settingsObject = GameObject.Find("Settings");
        MasterSettings masterSettings = settingsObject.GetComponent<MasterSettings>();
        badWordSettings = masterSettings.badWordsSettings;

    }

    /// <summary>
    /// Returns false and sets the message when the text is shorter than minChars, leaving the field
    /// unchanged. Otherwise it writes back the possibly rewritten text and returns true. The
    /// message is not cleared on success.
    /// </summary>
    public bool ValidateText()
    {
        string outputText = inputFieldToValidate.text;
        if (inputFieldToValidate.text.Length < minChars)
        {
            validationMessage.text = "Please enter at least " + minChars.ToString() + " characters.";
            return false;
        }

        if (vulgarityCheck)
        {
            // Replacements run in list order, each on the output of the one before, so text
            // inserted by an earlier rule can be matched by a later rule.
            foreach (BadWord badWord in badWordSettings.badWordList)
            {
                // A new Regex is built for each word on every call, and an invalid pattern throws
                // ArgumentException.
                System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(badWord.regex);
                outputText = r.Replace(outputText, badWord.replace);
            }
        }

        inputFieldToValidate.text = outputText;

        return true;
    }

    public static string CleanUpText(string input)
    {
        GameObject settingsObject = GameObject.Find("Settings");
        MasterSettings masterSettings = settingsObject.GetComponent<MasterSettings>();
        BadWordsSettings badWordSettings = masterSettings.badWordsSettings;

        string outputText = input;

        
        foreach (BadWord badWord in badWordSettings.badWordList)
        {
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(badWord.regex);
            outputText = r.Replace(outputText, badWord.replace);
        }

        return outputText;
    }
    /// <summary>
    /// Same as CleanUpText, but the list comes from a MasterServerSettings component on the
    /// Settings object.
    /// </summary>
    public static string CleanUpServerText(string input)
    {
        GameObject settingsObject = GameObject.Find("Settings");
        MasterServerSettings masterSettings = settingsObject.GetComponent<MasterServerSettings>();
        BadWordsSettings badWordSettings = masterSettings.badWordsSettings;

        string outputText = input;


        foreach (BadWord badWord in badWordSettings.badWordList)
        {
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(badWord.regex);
            outputText = r.Replace(outputText, badWord.replace);
        }

        return outputText;
    }
}
