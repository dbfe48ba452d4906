/*
 * Fills every sign text with the current language's string, using the text object's name as the
 * key.
 */
using UnityEngine;
using TMPro;

public class BuildingSigns : Singleton<BuildingSigns>
{
    [SerializeField] private TMP_Text[] signTexts;

    public void OnLanguageChange()
    {
        for (int i = 0; i < signTexts.Length; i++)
        {
            // A name like "Well (2)" splits into "Well " and "2", giving the translated key
            // followed by " 2". A name without brackets gets the translation alone.
            var parts = signTexts[i].gameObject.name.Split(new[] { '(', ')' });
            var name = parts[0].Trim();
            var suffix = parts.Length > 1 ? parts[1] : string.Empty;
            signTexts[i].text = string.IsNullOrEmpty(suffix)
                ? Session.GetLanguageString(name)
                : Session.GetLanguageString(name) + " " + suffix;
        }
    }

}
