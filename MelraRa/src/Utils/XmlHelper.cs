/*
 * Writes localization strings to an XML file with one element for each app language, each
 * containing named string entries. Text from the CSV table, looked up by the lowercase key, wins
 * over the XML text. Entry names take their casing from the English XML table.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;

namespace Utils
{
    public class XmlHelper
    {

        public static void CreateXml(string filename, Dictionary<SystemLanguage, Dictionary<string, string>> langsXML, Dictionary<SystemLanguage, Dictionary<string, string>> langsCSV)
        {
            using var xmlOut = new XmlTextWriter(filename, System.Text.Encoding.UTF8);
            xmlOut.Formatting = Formatting.Indented;
            xmlOut.WriteStartDocument();
            xmlOut.WriteStartElement("languages");
            // If langsXML is null, each language element is written empty.
            foreach (var lang in AppSettings.AppLangs.Keys) {
                xmlOut.WriteStartElement(lang.ToString());
                if (langsXML != null) {
                    // langsXML must have an entry for every app language, and langsCSV must not be
                    // null when langsXML is given.
                    foreach (var i in langsXML[lang].Keys) {
                        xmlOut.WriteStartElement("string");
                        xmlOut.WriteAttributeString("name", GetKey(i, langsXML));
                        // For example, XML key "HomeWorkText" uses the CSV value stored under
                        // "homeworktext" if there is one.
                        if (langsCSV.ContainsKey(lang) && langsCSV[lang].ContainsKey(i.ToLower())) {
                            xmlOut.WriteString(langsCSV[lang][i.ToLower()]);
                        }
                        else {
                            xmlOut.WriteString(langsXML[lang][i]);
                        }
                        xmlOut.WriteEndElement();
                    }
                }
                xmlOut.WriteEndElement();
            }
            xmlOut.WriteEndElement();
            xmlOut.WriteEndDocument();
        }
        private static string GetKey(string key, Dictionary<SystemLanguage, Dictionary<string, string>> langsXML) {
            // The English table must contain the key in some casing, or First throws.
            return langsXML[SystemLanguage.English].First(x => string.Equals(x.Key, key, System.StringComparison.OrdinalIgnoreCase)).Key;
        }
    }
}
