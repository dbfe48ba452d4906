/*
 * Setup page that blocks progress until the mobile-data check passes. It checks on Show and then
 * every 5 seconds in Update; each check stores the result, sets the next page, refreshes the
 * navigation buttons and advances at once when a next page is available. The next page is the
 * finish page in finishMode, otherwise the green or red container chosen by the WiFiSetup mode. On
 * devices without mobile-data support the page skips itself.
 */
using MelraRa.Helpers;
using MelraRa.WiFiHelpers;
using UnityEngine;
using Utils;

namespace MelraRa.UI
{
    class MobileDataPage : Page
    {
        /// <summary>
        /// Static, so one value is shared by every instance; Show clears it, so only a value set
        /// after Show changes the next page.
        /// </summary>
        public static bool finishMode = false;

        public Page greenPageContainer;
        public Page redPageContainer;

        float _timer;
        bool _connected;

        public override void Show()
        {
            base.Show();
            finishMode = false;
            // Without mobile-data support the page is skipped straight away, before any check
            // runs.
            if (!PlatformsManager.I.IsMobileDataSupport())
            {
                Singleton<SetupPages>.I.NextPage();
                return;
            }
            CheckMobile();
        }

        public void OpenMobileSetting()
        {
            if(Application.isEditor)
            {
                // In the editor this switches the test helper's flag to off, so the next poll sees
                // mobile data as disabled.
                TestWiFiHelper.mobileDataEnabled = false;
            }

            if (ApplicationEx.platform == RuntimePlatform.Android)
            {
                AndroidUtils.Call("com.soroban.wifihelper.PermissionHelper","openMobileSettings");
            }
        }

        /// <summary>
        /// On Android the page blocks until the check passes; on other platforms it always returns
        /// a container, so CheckMobile advances on the first check.
        /// </summary>
        public override UIPage GetNextPage()
        {
            if (ApplicationEx.platform == RuntimePlatform.Android)
            {
                if (!_connected)
                {
                    return null;
                }
                return GetNextPageContainer();
            }
            else
            {
                return GetNextPageContainer();
            }
        }

        /// <summary>
        /// Polls only while the component is active; the timer is reset to 0 after each check, not
        /// reduced by 5.
        /// </summary>
        void Update()
        {
            _timer += Time.deltaTime;

            if(_timer >= 5)
            {
                _timer = 0;
                CheckMobile();
            }
        }

        void CheckMobile()
        {
            if (PlatformsManager.I.IsMobileDataSupport())
            {
                // The check is told whether setup runs in Green mode.
                _connected = PlatformsManager.I.CheckNoMobile(Singleton<WiFiSetup>.I.mode == SetupMode.Green);
                nextPage = _connected ? GetNextPageContainer() : null;
            }
            else
            {
                _connected = true;
            }
            Singleton<SetupPages>.I.UpdateView();

            // Advancing here means the user never presses Next once the check passes.
            if (GetNextPage() != null)
            {
                Singleton<SetupPages>.I.NextPage();
            }
        }

        public Page GetNextPageContainer()
        {
            if (finishMode)
            {
                return Singleton<SetupPages>.I.GetPage<FinishPage>();
            }

            if (Singleton<WiFiSetup>.I.mode != SetupMode.Green)
            {
                return redPageContainer;
            }
            return greenPageContainer;
        }
    }
}
