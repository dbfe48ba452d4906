/*
 * Polls connectivity every five seconds and moves the setup flow on once the device is ready. In
 * Green mode only CheckNoMobile decides readiness, and location and permission count as granted;
 * other modes read Wi-Fi state, location services and location permission from PlatformsManager.
 * CheckWiFi stores these flags, sets the inherited nextPage, toggles the two hint texts and calls
 * SetupPages.NextPage whenever GetNextPage returns a page. RequestPermissions calls CheckWiFi
 * first so its flags are current. In Blue mode it then asks for permission or for location to be
 * turned on. Skip sets SkipWiFi and jumps straight to the page MobileDataPage would lead to.
 */
using MelraRa;
using MelraRa.Helpers;
using MelraRa.WiFiHelpers;
using UI;
using UnityEngine;
using Utils;
using Object = UnityEngine.Object;

namespace MelraRa.UI
{
    public class CheckWIFIPage : Page
    {
        [Header("Новые параметры")]
        [SerializeField]
        private Page nextPageContainer;

        [SerializeField]
        private Page redPageContainer;

        [SerializeField]
        private GameObject wifiText;

        [SerializeField]
        private GameObject locationText;

        [SerializeField]
        private GameObject skipButton;

        public GameObject enableButton;


        public override void Show()
        {
            base.Show();
            skipButton?.SetActive(false);
            // The enable button is visible only on Android.
            enableButton.SetActive(ApplicationEx.platform == RuntimePlatform.Android);
        }

        public void RequestPermissions(bool isInit)
        {
            CheckWiFi();
            if (WiFiSetup.I.mode == SetupMode.Blue)
            {
                if (!_permission)
                {
                    // The callback ignores its argument and tests _location as read before the
                    // request, so location is turned on after the dialog only if it was off
                    // beforehand.
                    PlatformsManager.I.RequestLocationPermissions(b =>
                    {
                        if (!_location)
                        {
                            PlatformsManager.I.LocationTurnOn();
                        }
                    });
                }
                else if (!_location && !isInit)
                {
                    PlatformsManager.I.LocationTurnOn();
                }
            }
        }

        /// <summary>
        /// Seconds accumulated by Update since the last poll.
        /// </summary>
        private double _timer;

        private bool _connected;
        private bool _location;
        private bool _permission;

        public void CheckWiFi()
        {
            if (WiFiSetup.I.mode == SetupMode.Green)
            {
                _location = true;
                _permission = true;
                _connected = PlatformsManager.I.CheckNoMobile();
            }
            else
            {
                _connected = PlatformsManager.I.GetWiFiState();
                _location = PlatformsManager.I.CheckLocationEnabled();
                _permission = PlatformsManager.I.CheckLocationPermission();
            }  
            
            // All three flags must be true to set a next page, otherwise it is cleared.
            nextPage = _connected && _permission && _location ? GetNextPageContainer() : null;
            // The location hint shows when either location services or the permission is missing.
            locationText.SetActive(!_location || !_permission);
            SetupPages.I.UpdateView();
            wifiText.SetActive(!_connected);

            if (GetNextPage() != null)
            {
                SetupPages.I.NextPage();
            }
        }

        private Page GetNextPageContainer()
        {
            // Red mode branches to redPageContainer, and every other mode goes to
            // nextPageContainer.
            return WiFiSetup.I.mode == SetupMode.Red ? redPageContainer : nextPageContainer;
        }

        public override UIPage GetNextPage()
        {
            // On Android all three flags gate the next page. On other platforms only _connected
            // does.
            if (ApplicationEx.platform == RuntimePlatform.Android)
            {
                if (!_connected || !_permission || !_location)
                    return null;
                return GetNextPageContainer();
            }

            if (!_connected)
                return null;

            return GetNextPageContainer();
        }

        public override void Refresh()
        {
            base.Refresh();
            // Passing true checks state without forcing location on.
            RequestPermissions(true);
            LoadingDone();
        }

        private void Update()
        {
            _timer += Time.deltaTime;
            // Example: at 60 frames per second, about 300 frames pass between checks, and the
            // timer resets to 0 rather than carrying the remainder.
            if (_timer >= 5)
            {
                _timer = 0;
                CheckWiFi();
            }
        }

        public void Skip()
        {
            WiFiSetup.I.SkipWiFi = true;
            MobileDataPage mobilePage = SetupPages.I.GetPage<MobileDataPage>();
            // The target comes from MobileDataPage, so skipping Wi-Fi lands where the mobile-data
            // step would continue.
            Page nextPage = mobilePage.GetNextPageContainer();
            SetupPages.I.ShowPage(nextPage);
        }
    }
}
