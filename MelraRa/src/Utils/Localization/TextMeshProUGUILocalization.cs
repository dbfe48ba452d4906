/*
 * Fills the required TextMeshPro text with the session's string for the inherited key whenever the
 * view is updated.
 */
using TMPro;
using UnityEngine;
namespace Utils.Localization
{

    [RequireComponent(typeof(TextMeshProUGUI))]
    class TextMeshProUGUILocalization : LocalizationHelper
    {

        public override void UpdateView()
        {
            GetComponent<TextMeshProUGUI>().text = Session.GetLanguageString(key, "");
        }
    }
}
