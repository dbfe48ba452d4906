/*
 * Entry page where the user picks the LED colour, which sets WiFiSetup's mode and flags and
 * chooses the first setup page. Green goes to the Wi-Fi check or the device selection depending on
 * mobile-data support, red goes to the error page, and blue starts auto Wi-Fi setup or falls back
 * to manual setup where Wi-Fi setup is not supported. Show also picks the mobile or desktop manual
 * hint.
 */
using MelraRa.WiFiHelpers;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace MelraRa.UI
{
    class StartPage : Page
    {
        public GameObject text1;
        public GameObject text2;

        public Page buttonsPage;
        public Page errorPage;

        public Button blueButton, redButton;
        public Animator blueButtonAnimator;

        public Button manualSetupButton;
        public Page manualSetupPageFromButton;
        public Page manualSetupPage;

        public GameObject mobileManualHintPage, pcManualHintPage;

        public override void Show()
        {
            base.Show();
            text1.SetActive(true);
            text2.SetActive(false);
            // When Wi-Fi setup is unsupported the manual button is hidden; otherwise its state is
            // left as it is.
            if (!PlatformsManager.I.IsWiFiSetupSupport())
            {
                manualSetupButton.gameObject.SetActive(PlatformsManager.I.IsWiFiSetupSupport());
            }

            // Only Android and iPhone count as mobile.
            bool isMobile = ApplicationEx.platform == RuntimePlatform.Android || ApplicationEx.platform == RuntimePlatform.IPhonePlayer;
            mobileManualHintPage.SetActive(isMobile);
            pcManualHintPage.SetActive(!isMobile);
        }

        public void OnGreenLed()
        {
            Singleton<WiFiSetup>.I.isManualSetup = false;
            Singleton<WiFiSetup>.I.SkipWiFi = false;
            Singleton<WiFiSetup>.I.mode = SetupMode.Green;

            if (PlatformsManager.I.IsMobileDataSupport())
            {
                Singleton<SetupPages>.I.ShowPage<CheckWIFIPage>();
            }
            else
            {
                Singleton<SetupPages>.I.ShowPage<ESSelectPage>();
            }
        }

        public void OnRedLed()
        {
            Singleton<WiFiSetup>.I.isManualSetup = false;
            Singleton<WiFiSetup>.I.SkipWiFi = false;
            Singleton<WiFiSetup>.I.mode = SetupMode.Red;
            Singleton<SetupPages>.I.ShowPage(errorPage);
        }

        public void OnBlueLed()
        {
            // SkipWiFi is cleared before branching, so the manual fallback also starts with it
            // off.
            Singleton<WiFiSetup>.I.SkipWiFi = false;
            if (PlatformsManager.I.IsWiFiSetupSupport())
            {
                Singleton<WiFiSetup>.I.isManualSetup = false;
                Singleton<WiFiSetup>.I.mode = SetupMode.Blue;
                Singleton<SetupPages>.I.ShowPage<CheckWIFIPage>();
            } else
            {
                OnManualSetup();
            }
        }

        public void OnManualSetup()
        {
            Singleton<WiFiSetup>.I.mode = SetupMode.Blue;
            Singleton<WiFiSetup>.I.isManualSetup = true;
            // The page differs by whether auto Wi-Fi setup is supported.
            Singleton<SetupPages>.I.ShowPage(PlatformsManager.I.IsWiFiSetupSupport() ? manualSetupPageFromButton : manualSetupPage);
        }
    }
}
