/*
 * Setup page for entering Wi-Fi credentials. In auto setup the SSID comes from the device or from
 * the network chosen in WiFiSelectPage, and progress is blocked while the network is 5G, has an
 * invalid name or is missing. In manual setup the SSID is typed in and Next goes straight to the
 * finish page. Hide writes the visible SSID and the password into WiFiSetup, where WifiCheck reads
 * them. The static isCanConnect carries the last connection result back so Show can display the
 * connection error.
 */
using MelraRa.Helpers;
using MelraRa.UnityQrCode;
using MelraRa.WiFiHelpers;
using TMPro;
 using UnityEngine;
using UnityEngine.Android;
using Utils;

namespace MelraRa.UI
{
    class PasswordPage : Page
    {
        public static bool isCanConnect = true;

        [Header("Доп параметры")]
        public QrScanner qrScanner;
        public GameObject qrScannerButton;
        public TextMeshProUGUI ssidText;
        public TMP_InputField ssidInputField;
        public TMP_InputField passwordInputField;
        public GameObject errorText;
        public GameObject errorConnectText;
        public GameObject errorName;
        public Page previousManualSetupPage;

        bool _editMode;
        bool _ssidSelected;

        public override void Show()
        {
            base.Show();
            errorConnectText.SetActive(!isCanConnect);

            // Without a Session instance the fields are filled with fixed values.
            if (Singleton<Session>.NoInstance())
            {
                ssidInputField.text = "MyHomeInternet";
                passwordInputField.text = "YOUR_WIFI_PASSWORD";
            }
        }

        public void EditSsid()
        {
            // In auto setup the SSID is edited by choosing from the scan list, not by typing.
            if (Singleton<WiFiSetup>.I.isAutoSetup)
            {
                Singleton<SetupPages>.I.ShowPage<WiFiSelectPage>();
                return;
            }

            ToggleMode(!_editMode);
        }

        public override void Refresh()
        {
            base.Refresh();

            if (qrScannerButton != null)
            {
                // The QR button appears only when at least one camera exists.
                qrScannerButton.SetActive(WebCamTexture.devices.Length > 0);
            }

            ToggleMode(false);

            bool hasLocationPermission = Permission.HasUserAuthorizedPermission(AndroidHelper.locationPermission);
            if (!hasLocationPermission)
            {
                // Without location permission the loading popup stays up with a permission message
                // until the SSID callback ends it.
                SetLoading(Session.GetLanguageString("GetPermissions"));
            }

            // _isDefault stays true until a network is picked from the list; once picked, Refresh
            // no longer replaces it with the device's current SSID.
            if (_isDefault)
            {
                if (Singleton<WiFiSetup>.I.isAutoSetup)
                {
                    PlatformsManager.I.GetSSID(s =>
                    {
                        UpdateSsid(s);
                        LoadingDone();
                    });
                }
                else
                {
                    ToggleMode(true);
                }
            }
            // With permission, loading ends at once, even while the SSID request is still pending.
            if (hasLocationPermission)
            {
                LoadingDone();
            }
        }

        public void ToggleMode(bool isEdit)
        {
            ssidInputField.gameObject.SetActive(isEdit);
            ssidText.gameObject.SetActive(!isEdit);
            _editMode = isEdit;
        }

        public override void Hide()
        {
            base.Hide();
            // The SSID is taken from whichever field is visible, so typed and selected names both
            // reach WiFiSetup.
            Singleton<WiFiSetup>.I.currentSsid = (ssidInputField.gameObject.activeSelf ? ssidInputField.text : ssidText.text);
            Singleton<WiFiSetup>.I.currentPassword = passwordInputField.text;
        }
        
        bool _isDefault = true;

        public void UpdateSelect(WiFiScanResult s)
        {
            _isDefault = false;
            UpdateSsid(s);
        }
        
        public override UIPage GetPreviousPage()
        {
            if (Singleton<WiFiSetup>.I.isManualSetup)
            {
                return previousManualSetupPage;
            }
            return base.GetPreviousPage();
        }

        public override UIPage GetNextPage()
        {
            if (Singleton<WiFiSetup>.I.isAutoSetup)
            {
                // Next stays blocked while an error is visible or no network is selected; each
                // case clears only after UpdateSsid runs again.
                if (errorText.activeSelf || errorName.activeSelf || !_ssidSelected)
                {
                    return null;
                }
                return base.GetNextPage();
            }
            return Singleton<SetupPages>.I.GetPage<FinishPage>();
        }

        public void ScanQRCode()
        {
            qrScanner.Show();
        }

        void UpdateSsid(WiFiScanResult s)
        {
            // Stored even when null, so the selection is cleared as well.
            Singleton<WiFiSetup>.I.currentWiFi = s;
            if (s != null)
            {
                _ssidSelected = true;
                ssidText.text = s.GetSSID();
                ssidInputField.text = ssidText.text;
                // The 5G error takes precedence: when it shows, the name error is hidden rather
                // than checked.
                errorText.SetActive(s.Is5G);
                if (!errorText.activeSelf)
                {
                    errorName.SetActive(!s.IsValidName);
                }
                else
                {
                    errorName.SetActive(false);
                }
            } else
            {
                // A null result keeps the error flags as they are and only blocks Next.
                _ssidSelected = false;
            }
            Singleton<SetupPages>.I.UpdateView();
        }
    }
}
