/*
 * Loads one language section of an XML text table into a lookup and serves strings and numbered
 * card texts from it. SetLanguage reads the XML through GetXml and falls back to the default
 * language's section when the requested one is absent. It also loads a card text file named after
 * the language. GetString lowercases the key, resolves aliases and enlarges size tags before
 * returning the text.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using Utils;
using Utils.Localization;

 public class Lang
{
    private Dictionary<string, string> strings;
    private Dictionary<int, string> cards;
    private List<string> UsedKeys;
    public bool isDefaultLag = false;
    
 

    private static string oldValue = "<size="+16;
    private static string newValue = "<size="+25;


    public Lang(string path, string language)
    {

        SetLanguage(path, language);

    }

    public Dictionary<string, string> GetAllStrings()
    {
        return strings;
    }


    /// <summary>
    /// In play mode the XML comes from a Resources text asset; outside play mode it is read from
    /// disk, from customLangPath when one is given. A parse error is logged and the document is
    /// returned without a root element.
    /// </summary>
    public static XmlDocument GetXml(string path, string customLangPath = "")
    {
        string content;
        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;
        if (Application.isPlaying)
            content = ((TextAsset)Resources.Load(path, typeof(TextAsset))).text;
        else
        {
            if(!String.IsNullOrEmpty(customLangPath))
                content = System.IO.File.ReadAllText(customLangPath);
            else
                content = System.IO.File.ReadAllText("Assets\\Resources\\LanguageTexts\\SorobanLang.xml");
        }

        try
        {

            doc.LoadXml(content);
        }
        catch (Exception ex)
        {
            DebugEx.LogError(ex.Message);
        }
        return doc;

    }

    public void SetLanguage(string path, string language, string customLangPath="")
    {
        DebugEx.Log($"Language changed: {language}\n" + (Application.isEditor ? Environment.StackTrace : string.Empty));
        
        // Belarusian is served from the Russian section and from the Russian card file.
        if (language == "Belarusian") language = "Russian";
        XmlDocument doc = GetXml(path, customLangPath);
        strings = new Dictionary<string, string>();
        
        XmlElement lang = doc.DocumentElement[language];
        if (lang == null)
        {
            isDefaultLag = true;
            lang = doc.DocumentElement[Session.DEFAULT_LANGUAGE.ToString()];
        }
        if (lang != null)
        {
            foreach (XmlElement child in lang)
            {
                string key = null;
                // Keys are lowercased only in play mode, matching the lowercasing in GetString. A
                // repeated key keeps its first text.
                if (Application.isPlaying)
                    key = child.GetAttribute("name").ToLower();
                else
                    key = child.GetAttribute("name");
                if (!strings.ContainsKey(key))
                    strings.Add(key, child.InnerText);
            }
        }
        else
        {
            DebugEx.LogError("The specified language does not exist: " + language);
        }

        // Cards use the requested language even when the strings fell back to the default. A
        // missing file leaves cards empty.
        string[] cardLangLines = UnityEngine.Resources.Load<UnityEngine.TextAsset>("LanguageTexts/Cards/" + language)?.text.Split('\n');

        cards = new Dictionary<int, string>();
        for (int i = 0; i < cardLangLines?.Length; i++)
        {
            int indexOfDot = cardLangLines[i].IndexOf(".", StringComparison.Ordinal);
            cards.Add(i + 1, cardLangLines[i].Substring(indexOfDot + 1).Trim());
        }
      
    }

    public string GetString(string name, string defaultValue = "")
    {
        string _name = name?.ToLower();
        
        if (_name == null) return string.Empty;
        string stringToReturn;
        
        // A missing key is retried under its mapped name in TempLangDuplicateFixes.duplicateKeyMap
        // before falling back to defaultValue.
        if (!strings.ContainsKey(_name))
        {
            if (TempLangDuplicateFixes.duplicateKeyMap.ContainsKey(_name))
                _name = TempLangDuplicateFixes.duplicateKeyMap[_name];
            else
                return defaultValue;
        }

        stringToReturn = strings[_name];
        // Every "<size=16" becomes "<size=25", so "<size=16>Hi" comes back as "<size=25>Hi".
        if (stringToReturn.IndexOf(oldValue, StringComparison.Ordinal) >= 0)
        {
            stringToReturn = stringToReturn.Replace(oldValue, newValue);
        }

        // An all-caps request gets an all-caps result: "TITLE" looks up "title" and uppercases its
        // text.
        if(name.ToUpper()==name)
            stringToReturn = stringToReturn.ToUpper();
        return stringToReturn;
    }

    public string GetCardString(int card_code, string @default = "")
    {
        if (cards == null || !cards.ContainsKey(card_code))
            return @default;

        return cards[card_code];
    }

}

public class LanguageIdContainer : UnityEngine.MonoBehaviour
{

    public int id=0;
}
