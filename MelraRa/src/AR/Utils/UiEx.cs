/*
 * Reads and sets a toggle group's choice by the number written in each toggle's child text.
 */
using System;
using UnityEngine.UI;

namespace AR.Utils
{
    internal static class UiEx
    {
        public static int GetActiveInt(this ToggleGroup toggleGroup)
        {
            return GetToggleInt(GetActiveToggle(toggleGroup));
        }

        public static Toggle GetActiveToggle(this ToggleGroup toggleGroup)
        {
            return Array.Find(toggleGroup.GetComponentsInChildren<Toggle>(true),
                toggle => toggle.isOn);
        }

        /// <summary>
        /// Uses the first Text under the toggle, inactive ones included; text that isn't a whole
        /// number makes Convert throw.
        /// </summary>
        public static int GetToggleInt(this Toggle toggle)
        {
            return Convert.ToInt32(toggle.GetComponentInChildren<Text>(true).text);
        }

        /// <summary>
        /// Turns on every toggle whose number matches and turns off the rest, so a number with no
        /// match leaves all toggles off.
        /// </summary>
        public static void SetActiveInt(this ToggleGroup toggleGroup, int number)
        {
            foreach (var toggle in toggleGroup.GetComponentsInChildren<Toggle>(true))
            {
                toggle.isOn = toggle.GetToggleInt() == number;
            }
        }
    }
}
