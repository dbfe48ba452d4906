/*
 * Checks the entered Wi-Fi credentials by connecting with them, allowing at most two attempts. The
 * result is stored for the password page. After a one-second pause loading ends and the user is
 * sent to the success page, or back a page on failure. When Wi-Fi is skipped the check is
 * bypassed.
 */
using UnityEngine;
using Utils;
using MelraRa.WiFiHelpers;
using System.Collections;


namespace MelraRa.UI
{
    public class WifiCheck : Page
    {
        public Page successPage;
        int _checkCount;

        public override void Refresh()
        {
            base.Refresh();
			if (Singleton<WiFiSetup>.I.SkipWiFi)
			{
                Singleton<SetupPages>.I.ShowPage(successPage);
                return;
            }

			SetLoading(Session.GetLanguageString("CheckPassword"));

            // The counter is reset on each refresh, so every visit gets two attempts.
            _checkCount = 0;
            ConnectToWifi();
        }

        void ConnectToWifi()
        {
            _checkCount++;
            // The SSID and password come from what PasswordPage stored in WiFiSetup when it was
            // hidden.
            PlatformsManager.I.ConnectToWiFi(Singleton<WiFiSetup>.I.currentSsid, Singleton<WiFiSetup>.I.currentPassword,
                Singleton<WiFiSetup>.I.currentWiFi.GetWiFiType(), true, OnWifiConnected);
        }

        void OnWifiConnected(bool success)
        {
            // The first failure (count 1) schedules one retry 2 seconds later; the second failure
            // goes on to report the failure.
            if (!success && _checkCount < 2)
            {
                // The method is invoked by name, so renaming ConnectToWifi stops the retry.
                Invoke("ConnectToWifi", 2);
                return;
            }

            StartCoroutine(Loading(success));
        }

        public override void Hide()
        {
            // Cancels the pending result transition when the page is left during the one-second
            // pause.
            StopAllCoroutines();
            base.Hide();
        }

        IEnumerator Loading(bool success)
        {
            // PasswordPage shows its connection error the next time it is shown when this is
            // false.
            PasswordPage.isCanConnect = success;
            yield return new WaitForSeconds(1);
            LoadingDone();
            if (success)
            {
                Singleton<SetupPages>.I.ShowPage(successPage);
            } else
            {
                Singleton<SetupPages>.I.PreviousPage();
            }
        }
    }
}
