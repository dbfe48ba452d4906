/*
 * Keeps two developer settings, a flag that turns off the game delay and the delay value, in
 * static fields that are saved to player preferences, and shows a hidden panel for editing them.
 * Start loads the saved values into the fields and the panel controls. After that, the toggle and
 * slider callbacks write each change straight back to preferences through the static setters.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace DevHelpers
{
    public class HiddenSetup : Singleton<HiddenSetup>
    {
        internal static readonly string DisableGameDelayKey = "DisableGameDelay_v2";
        public GameObject hiddenUI;
        public Toggle noDelay;
        public Slider delaySlider;
        private static bool disableGameDelay = false;
        /// <summary>
        /// The setter stores and saves in one step, so any assignment, whether from the panel or
        /// from code, is still there after a restart.
        /// </summary>
        public static bool DisableGameDelay
        {
            get => disableGameDelay;
            set
            {
                disableGameDelay = value;
                PlayerPrefsX.SetBool(DisableGameDelayKey, value);
            }
        }
        internal static readonly string GameDelayValueKey = "gameDelayValue_v2";
        private static float gameDelayValue;
        public static float GameDelayValue
        {
            get => gameDelayValue;
            set
            {
                gameDelayValue = value;
                PlayerPrefs.SetFloat(GameDelayValueKey, value);
            }
        }
        public bool ShowHiddenUI;
        public TextMeshProUGUI valueText;

        public override void Start()
        {
            base.Start();

            Init();

            DebugEx.Log("DisableGameDelay: " + disableGameDelay.ToString());
            DebugEx.Log("gameDelayValue: " + gameDelayValue);
        }

        /// <summary>
        /// Flips whether the panel is shown; the panel always starts hidden because Init clears the
        /// flag.
        /// </summary>
        public void ToggleSetup()
        {
            ShowHiddenUI = !ShowHiddenUI;
            UpdateUI();
        }

        public void OnDelayToggle(bool value)
        {
            DisableGameDelay = value;
        }

        /// <summary>
        /// Receives the slider value and shows it with two decimals, so 0.1 is shown as "0.10",
        /// before saving it.
        /// </summary>
        public void OnDelayValue(float value)
        {
            valueText.text = value.ToString("0.00");
            GameDelayValue = value;
        }

        /// <summary>
        /// Writes the defaults (delay not disabled, value 0.1) to preferences first, then copies
        /// them into whichever controls are assigned and refreshes the panel's visibility.
        /// </summary>
        public void Reset()
        {
            DisableGameDelay = false;
            GameDelayValue = 0.1f;
            if (noDelay != null) noDelay.isOn = disableGameDelay;
            if (delaySlider != null) delaySlider.value = gameDelayValue;
            if (valueText != null) valueText.text = gameDelayValue.ToString("0.00");
            UpdateUI();
        }

        private void Init()
        {
            ShowHiddenUI = false;
            // Assigns the backing fields directly, so loading does not write the values back; if
            // no delay value was ever saved, it falls back to 0.1.
            disableGameDelay = PlayerPrefsX.GetBool(DisableGameDelayKey);
            gameDelayValue = PlayerPrefs.GetFloat(GameDelayValueKey, 0.1f);
            noDelay.isOn = disableGameDelay;
            delaySlider.value = gameDelayValue;
            UpdateUI();
        }

        private void UpdateUI()
        {
            hiddenUI.SetActive(ShowHiddenUI);
        }

        private void Update()
        {

        }
    }
}
