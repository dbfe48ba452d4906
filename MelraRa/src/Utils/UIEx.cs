/*
 * Extension helpers read the selected text of legacy and TextMeshPro dropdowns, parse dropdown or
 * text contents as numbers, and focus the first input field under a game object. The numeric
 * readers build on the selected-text helpers, which look up the option at the dropdown's current
 * value.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Utils {
    public static class UIEx {
        /// <summary>
        /// Options are indexed by value, so an empty options list or an out-of-range value throws.
        /// </summary>
        private static Dropdown.OptionData SelectedItem(this Dropdown dropdown) { return dropdown.options[dropdown.value]; }
        private static TMP_Dropdown.OptionData SelectedItem(this TMP_Dropdown dropdown) { return dropdown.options[dropdown.value]; }

        public static string SelectedString(this Dropdown dropdown) { return dropdown.SelectedItem().text; }
        public static string SelectedString(this TMP_Dropdown dropdown) { return dropdown.SelectedItem().text; }

        /// <summary>
        /// The invariant culture makes "1.5" parse the same on every locale, and non-numeric option
        /// text makes Parse throw.
        /// </summary>
        public static int SelectedInt(this Dropdown dropdown) { return int.Parse(dropdown.SelectedString(), CultureInfo.InvariantCulture); }
        public static float SelectedFloat(this Dropdown dropdown) { return float.Parse(dropdown.SelectedString(), CultureInfo.InvariantCulture); }

        public static int GetInt(this Text text) { return int.Parse(text.text, CultureInfo.InvariantCulture); }
        public static int GetInt(this TMP_InputField text) { return int.Parse(text.text, CultureInfo.InvariantCulture); }

        /// <summary>
        /// Activates and selects the first input field in the specified gameobject.
        /// </summary>
        public static void ActivateFirstInput(this GameObject go) {
            // Activation comes first because GetComponentInChildren skips inactive objects by
            // default.
            go.SetActive(true);
            var inputs = go.GetComponentInChildren<InputField>();
            var inputstmp = go.GetComponentInChildren<TMP_InputField>();

            if (inputs != null) {
                inputs.Select();
                inputs.ActivateInputField();
            }

            // If both kinds exist, the TextMeshPro field is selected last.
            if (inputstmp != null) {
                inputstmp.Select();
                inputstmp.ActivateInputField();
            }
        }
    }
}
