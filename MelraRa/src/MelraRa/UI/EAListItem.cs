/*
 * A list row for one scan result, shown either as an abacus device or as a Wi-Fi network,
 * depending on the flag passed to UpdateView. UpdateView stores the result and flag. Select later
 * uses them to hand the result to PlatformsManager.SelectEA or SelectWifi. A tap from the user
 * also opens PasswordPage for a network. SetSelect colours the row as selected when given the
 * stored result.
 */
using MelraRa.WebSocketHelper;
using MelraRa.WebSocketHelper.Types;
using JetBrains.Annotations;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Color = UnityEngine.Color;

namespace MelraRa.UI
{
    class EAListItem : MonoBehaviour
    {
        [SerializeField] private TMPro.TMP_Text nameText;

        [SerializeField] private TMPro.TMP_Text macText;
        [SerializeField] private Color normalColor;
        [SerializeField] private Color selectedColor;
        [SerializeField] private Image targetImage;
        /// <summary>
        /// If left unassigned, Init fills this from the same GameObject.
        /// </summary>
        [SerializeField] private Button _button;
        [SerializeField] private Sprite wifiImage;
        [SerializeField] private Sprite bluetoothImage;
        [SerializeField] private Image iconImage;
       

        private WiFiScanResult _result;
        /// <summary>
        /// True means the row lists a device, false means a Wi-Fi network. It decides the branch in
        /// both Select and UpdateView.
        /// </summary>
        private bool _eabacusSelect;


        public void Awake()
        {
            Init();

        }

        public void Init()
        {
            if (_button == null)
            {
                _button = GetComponent<Button>();
            }
        }

        public void OnSelect()
        {
            Select(true);
        }

        public void Select(bool userSelect = false)
        {
            // The device branch returns early, so SetupPages.UpdateView is not called for it here.
            if (_eabacusSelect)
            {
                MelraRa.WiFiHelpers.PlatformsManager.I.SelectEA(_result);
                return;
            }
            else
            {
                MelraRa.WiFiHelpers.PlatformsManager.I.SelectWifi(_result);
                // Only a user tap through OnSelect opens the password page. A plain Select call
                // just records the network.
                if (userSelect)
                {
                    SetupPages.I.GetPage<PasswordPage>().UpdateSelect(_result);
                    SetupPages.I.ShowPage<PasswordPage>();       
                }
            }

            SetupPages.I.UpdateView();
        }

        public void UpdateView(WiFiScanResult result, bool eabacusSelect)
        {
            SetIcon(result.ConnectionType);
            _result = result;
            _eabacusSelect = eabacusSelect;

            if (eabacusSelect)
            {
                _button.interactable = true;
                if (nameText != null)
                    nameText.text = result.SSID;
                if (macText != null)
                    macText.text = WiFiSetup.I.mode == SetupMode.Green ? result.ip : result.mac;
            }
            else
            {
                var validName = result.IsValidName;
                // Example: a 2.4 GHz network with a valid name is clickable. A 5 GHz network, or
                // one with an invalid name, is not.
                _button.interactable = !result.Is5G && validName;

                var name = result.Is5G
                    ? "(5GHz)".AddColorTag(Color.red)
                    : "(2.4GHz)".AddColorTag(Color.green);

                if (nameText != null)
                    nameText.text = name + " " + result.SSID;
                if (macText != null)
                    macText.text = result.IsValidName ? result.mac : Session.GetLanguageString("NameErrorText1");
            }
        }
        internal void UpdateView(ReadSSID network)
        {            
            // This overload only disables the row and sets the name. MAC text, icon and stored
            // result are left as they were.
            _button.interactable = false;
            nameText.text = network.readSsid;
        }
        

        private void SetIcon([NotNull] EsConnectionType network)
        {
            if (iconImage == null)
                return;
            // Network connections get the Wi-Fi sprite, and any other type gets the Bluetooth
            // sprite.
            iconImage.sprite = network == EsConnectionType.Network ? wifiImage : bluetoothImage;
        }

        public void SetSelect(WiFiScanResult scanResult)
        {
            // A null argument always gives the normal colour.
            targetImage.color = scanResult != null && scanResult == _result ? selectedColor : normalColor;
        }
    }
}
