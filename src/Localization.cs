using UnityEngine;
using System.Collections;
using System.IO;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Each line of the localization file is "Unit::path", a tab, then the text. Strings are kept in
/// one dictionary per unit, keyed by the unit object's name.
/// </summary>
public class Localization : MonoBehaviour
{
    #region VARIABLES

    static private GameObject activeLocalizationUnit = null;
    static private Hashtable dictionaries = new Hashtable();  // a dictionary per localization unit
    /// <summary>
    /// Points at the active unit's entry in dictionaries, or is null when no unit is active.
    /// </summary>
    static private Dictionary<string, string> Dictionary = null;  // pointer to active dictionary
    static private bool localizationLoaded = false;
    static private GameObject activeCanvas;

    #endregion // VARIABLES

    #region PROPERTIES
    public static GameObject GetActiveLocalizationUnit()
    {
        return activeLocalizationUnit;
    }

    public static void SetActiveLocalizationUnit(GameObject o)
    {
        activeLocalizationUnit = o;
        if (o == null) {
            Dictionary = null;
        }
        else {
            // A unit with no loaded lines gets an empty dictionary, so its lookups find nothing
            // instead of failing.
            if (!dictionaries.ContainsKey(o.name)) {
                dictionaries[o.name] = new Dictionary<string, string>();
            }
            Dictionary = dictionaries[o.name] as Dictionary<string, string>;
        }
    }
    #endregion // PROPERTIES

    #region METHODS

    void Awake()
    {
        // The flag is static, so the file is read once however many Localization components wake.
        if (!localizationLoaded) {
            Load();
            localizationLoaded = true;
        }
    }

    static void Load()
    {
        //
        // Read localization file
        //

        TextAsset file = null;
        try {
            file = Resources.Load("localization") as TextAsset;
        }
        catch (System.Exception) {
            return;
        }

        Dictionary<string, string> customDictionary = null;
        if (file != null) {
            TextReader tr = new StringReader(file.text);
            string line = tr.ReadLine();
            while (line != null) {
                string[] words = line.Split('\t');
                // Lines without exactly one tab are skipped.
                if (words.Length == 2) {
                    // The key must contain "::"; the part before it names the unit.
                    string localizationUnit = words[0].Substring(0, words[0].IndexOf("::"));
                    if (!dictionaries.ContainsKey(localizationUnit)) {
                        dictionaries[localizationUnit] = new Dictionary<string, string>();
                    }
                    customDictionary = dictionaries[localizationUnit] as Dictionary<string, string>;
                    // Each key may appear only once in the file, since Add throws on a repeated
                    // key.
                    customDictionary.Add(words[0], words[1]);
                }
                line = tr.ReadLine();
            }
            tr.Close();
        }
    }

    /// <summary>
    /// Names run from the element up to the unit, each followed by a dot. A Label under Panel under
    /// unit "Menu" gives "Menu::Label.Panel.". Returns null when no unit is active.
    /// </summary>
    static string BuildID(Transform t)
    {
        if (activeLocalizationUnit == null)
            return null;

        string ID = activeLocalizationUnit.name + "::";

        // as soon as we reach the parent object the string is complete
        while (t != activeLocalizationUnit.transform && t != null) {
            ID = ID + t.name + ".";
            t = t.parent;
        }

        return ID;
    }

    static void WriteMissingString(string missing)
    {
        if (Dictionary == null) {
            Dictionary = new Dictionary<string, string>();
        }
        // The ID is the canvas name, which is its localization unit, and "::" as Load expects,
        // plus the first 10 characters of the text (or all of a shorter one) without apostrophes.
        string ID = CanvasManager.Instance.ActiveCanvas.gameObject.name + "::" + missing.Substring(0, System.Math.Min(10, missing.Length)).Replace("'", string.Empty);
        // A string already recorded is not written again, since Load throws on a repeated key,
        // and it takes one line of the file, so a newline in it is written as a space.
        if (!Dictionary.ContainsKey(ID)) {
            Dictionary.Add(ID, missing);
            TextWriter tr = File.AppendText("./Assets/Localization/Resources/localization.csv");
            tr.WriteLine(ID + '\t' + missing.Replace('\n', ' '));
            tr.Flush();
            tr.Close();
        }
    }

    static void WriteMissingString(Text textui, string missing, Transform refObject = null, string userID = null)
    {
        if (Dictionary == null) {
            Dictionary = new Dictionary<string, string>();
        }
        TextWriter tr = File.AppendText("./Assets/Localization/Resources/localization.csv");

        Transform t = textui.transform;
        // A refObject lets the ID come from another object's place in the menu.
        string ID = BuildID(refObject == null ? textui.transform : refObject);

        if (ID != null) {
            if (userID != null) {
                ID += userID;
            }
            //this string is not already in the list
            if (!Dictionary.ContainsKey(ID)) {
                // Each entry takes one line of the file, so a newline would split it.
                if (missing.IndexOf('\n') >= 0) {
                    missing = missing.Replace('\n', ' ');
                }
                Dictionary.Add(ID, missing);
                tr.WriteLine(ID + '\t' + missing);
            }
           
            //this string is already there, but with another ID
            else if (!Dictionary.ContainsValue(missing)) {
                int counter = 1;
                while (Dictionary.ContainsKey(ID + counter.ToString())) {
                    counter++;
                }
                ID = ID + counter.ToString();
                if (missing.IndexOf('\n') >= 0) {
                    missing = missing.Replace('\n', ' ');
                }
                Dictionary.Add(ID, missing);
                tr.WriteLine(ID + '\t' + missing);
            }
        }
        tr.Flush();
        tr.Close();
    }

    public static void FindTextComponents(GameObject parent)
    {
        if (activeLocalizationUnit == null)
            return;

        if (Dictionary == null) {
            Dictionary = new Dictionary<string, string>();
        }

        // Inactive children are included, so hidden panels are recorded too.
        Text[] texts = parent.GetComponentsInChildren<Text>(true);

        TextWriter tr = File.AppendText("./Assets/Localization/Resources/localization.csv");
        for (int i = 0; i < texts.Length; ++i) {
            Transform t = texts[i].transform;
            // build localization ID
            string ID = BuildID(t);
            // Keys already present keep their text; only new ones are appended to the file, each on
            // one line, so a newline in the text is written as a space.
            if (ID != null && !Dictionary.ContainsKey(ID)) {
                Dictionary.Add(ID, texts[i].text);
                tr.WriteLine(ID + '\t' + texts[i].text.Replace('\n', ' '));
            }
        }
        tr.Flush();
        tr.Close();
    }

    public static void LocalizeTextFields(GameObject parent)
    {
        if (activeLocalizationUnit == null)
            return;

        Text[] texts = parent.GetComponentsInChildren<Text>(true);

        // Apply replacements
        for (int i = 0; i < texts.Length; ++i) {
            Transform t = texts[i].transform;
            // build localization ID
            string ID = BuildID(t);
            if (ID != null) {
                // Dictionary is set whenever a unit is made active through
                // SetActiveLocalizationUnit, and elements with no entry keep their current text.
                if (Dictionary.ContainsKey(ID)) {
                    // valid localization ID found
                    texts[i].text = Dictionary[ID];
                }
            }
        }

        activeCanvas = parent;
    }

    /// <summary>
    /// Set the text of the Text UI components on the specified GameObject with a localized string. 
    /// The localized string is searched using a specific ID.
    /// </summary>
    /// <param name="textui">The Text UI component.</param>
    /// <param name="ID">The ID to be searched for among the localized strings.</param>
    public static void SetString(Text textui, string ID, string userID = null)
    {
        string localizedID = BuildID(textui.transform);
        if (userID != null && localizedID != null) {
            localizedID += userID;
        }
        if (localizedID != null) {
            if (Dictionary.ContainsKey(localizedID)) {
                // valid localization ID found
                textui.text = Dictionary[localizedID];
            }
            else {
                textui.text = ID;
            }
        }
        else {
            // Set the default value
            textui.text = ID;
        }
    }

    public static void SetString(Text textui, Transform refObject, string ID)
    {
        string localizedID = BuildID((refObject != null) ? refObject : textui.transform);
        
        if (localizedID != null) {
            if (Dictionary.ContainsKey(localizedID)) {
                // valid localization ID found
                textui.text = Dictionary[localizedID];
            }
            else {
                textui.text = ID;
            }
        }
        else {
            // Set the default value
            textui.text = ID;
        }
    }

    /// <summary>
    /// ID must carry its unit prefix, as in "Menu::Label.Panel.". Returns null when the prefix or
    /// the key is missing.
    /// </summary>
    public static string GetString(string ID)
    {
        
        int locationUnitEnd = ID.IndexOf("::");
        if (locationUnitEnd >= 0) {
            string localizationUnit = ID.Substring(0, locationUnitEnd);
            // The Hashtable indexer gives null for an unknown unit, so this does not throw.
            Dictionary<string, string> dictionary = dictionaries[localizationUnit] as Dictionary<string, string>;
            if (dictionary != null && dictionary.ContainsKey(ID)) {
                return dictionary[ID];
            }
            else {
                return null;
            }
        }
        else {
            return null;
        }
    }

    #endregion // METHODS
}
