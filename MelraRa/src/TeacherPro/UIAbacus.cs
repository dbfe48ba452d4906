using Lean.Gui;
using TMPro;
using UnityEngine;

namespace TeacherPro
{
    /// <summary>
    /// Row of one stored abacus: number, sticker, MAC, live digits, battery and Wi-Fi, a selection
    /// toggle for deletion and an edit button.
    /// </summary>
    public class UIAbacus : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI numText;
        [SerializeField] private TextMeshProUGUI nameText;
        [SerializeField] private TextMeshProUGUI macText;
        [SerializeField] private TextMeshProUGUI digitsText;
        [SerializeField] private LeanToggle selectToggle;
        [SerializeField] private LeanButton editBtn;
        [SerializeField] private GameObject batteryAndWiFi;
        [SerializeField] private TextMeshProUGUI batteryText;
        [SerializeField] private TextMeshProUGUI wifiText;

        private TorleLixStore _es;

        public bool IsSelected
        {
            get => selectToggle.On;
            set => selectToggle.On = value;
        }

        private void Start()
        {
            // The panel shows its delete button while any row is selected.
            selectToggle.OnOn.AddListener(UpdateSelected);
            selectToggle.OnOff.AddListener(UpdateSelected);
            editBtn.OnClick.AddListener(() => Singleton<TProUIManager>.I.OpenWindow<EditAbacusWind>().Init(this));
        }

        public void UpdateView(int num, TorleLixStore es)
        {
            _es = es;
            numText.text = num.ToString();
            nameText.text = es.GetSticker();
            macText.text = es.mac;
            SetDigits(-1);
            SetActiveBatteryAndWiFI(false);
        }

        public string GetMac() => _es?.mac;

        public TorleLixStore GetES() => _es;

        /// <summary>
        /// A negative value means no digits were reported yet.
        /// </summary>
        public void SetDigits(int digits)
        {
            digitsText.text = digits < 0 ? "-" : digits.ToString();
        }

        public void SetActiveBatteryAndWiFI(bool active)
        {
            batteryAndWiFi.SetActive(active);
        }

        public void SetBatteryAndWiFiCallback(byte batteryLevel, sbyte wifiLevel)
        {
            SetActiveBatteryAndWiFI(true);
            batteryText.text = batteryLevel.ToString();
            wifiText.text = wifiLevel.ToString();
        }

        private static void UpdateSelected()
        {
            Singleton<TProUIManager>.I.GetPanel<AbacusPanel>().UpdateSelected();
        }
    }
}
