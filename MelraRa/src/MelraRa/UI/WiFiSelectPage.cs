/*
 * Page that scans for Wi-Fi networks and lists them, with the first one preselected. Refresh
 * clears the list, shows a loading message and starts a scan; the callback rebuilds the list and
 * ends loading. Next stays blocked until PlatformsManager has a current network, and leaving
 * forward passes that network to the password page.
 */
using MelraRa.Helpers;
using MelraRa.WiFiHelpers;
using System.Collections.Generic;
using UnityEngine;
using Utils;

namespace MelraRa.UI
{
    class WiFiSelectPage : Page
    {
        public Transform content;
        public GameObject wifiNotFound;
        public EAListItem eabacusItemPrefab;

        public override void Refresh()
        {
            base.Refresh();
            UpdateView(null);
            SetLoading(Session.GetLanguageString("WifiSearch"));
            PlatformsManager.I.ScanWiFi(ScanResult, false);
        }

        void ScanResult(List<WiFiScanResult> results)
        {
            UpdateView(results);
            LoadingDone();
        }

        void UpdateView(List<WiFiScanResult> results)
        {
            // The list is rebuilt from scratch on every call; a null or empty list leaves only the
            // not-found message.
            TransformEx.DestroyAllChildren(content);
            if (results == null || results.Count == 0)
            {
                wifiNotFound.SetActive(true);
                return;
            }
            wifiNotFound.SetActive(false);

            for (int i = 0; i < results?.Count; i++)
            {
                var item = Instantiate(eabacusItemPrefab, content);
                item.UpdateView(results[i], false);
                if (i == 0)
                {
                    // Only the first entry is preselected.
                    item.Select(false);
                }
            }
        }

        public override UIPage GetNextPage()
        {
            if (PlatformsManager.I.currentWiFi == null)
            {
                return null;
            }
            return Singleton<SetupPages>.I.GetPage<PasswordPage>();
        }

        public override void ToNext()
        {
            base.ToNext();
            // NextPage calls ToNext before showing the password page, so UpdateSelect runs before
            // its Show and Refresh and the chosen network is not replaced by the device's current
            // SSID.
            if (PlatformsManager.I.currentWiFi != null)
            {
                Singleton<SetupPages>.I.GetPage<PasswordPage>().UpdateSelect(PlatformsManager.I.currentWiFi);
            }
        }
    }
}
