/*
 * Lists the abacuses a scan finds and lets the user pick one. In Green mode LocalScanManager does
 * the scan: its progress event updates the loading text, and its end event reaches OnEnd, which
 * builds the list. In other modes, unless Wi-Fi was skipped, PlatformsManager.ScanWiFi passes its
 * results straight to OnScanResult. Both paths end in UpdateView, which fills content with
 * EAListItem copies and keeps _results as the latest batch and _cacheResults as everything shown
 * since the last new scan. SetScanResultsToFinishPage then gives a copy of that cache to
 * FinishPage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraRa.Bluetooth;
using MelraRa.Helpers;
using MelraRa.ESLocalScanner;
using MelraRa.WebSocketHelper.Types;
using MelraRa.WiFiHelpers;
using JetBrains.Annotations;
using Lean.Gui;
using MelraRa.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils;
using MelraRa.WebSocketHelper;
using Color = UnityEngine.Color;

namespace MelraRa.UI
{
    /// <summary>
    /// Page that scans for abacuses and lists them; the first result of a new scan is selected
    /// automatically.
    /// </summary>
    class ESSelectPage : Page
    {
        /// <summary>
        /// CheckInstance is tested first, so SetupPages.I is read only when an instance exists.
        /// </summary>
        public new static bool Active =>
            SetupPages.CheckInstance() && SetupPages.I.GetPage<ESSelectPage>().gameObject.activeSelf;


        [Header("Дополнительно")]
        public Page altNextPage;

        public Page greenPreviousPage;

        [CanBeNull] public GameObject foundText;

        public GameObject abacusNotFound;

        [CanBeNull]
        [SerializeField]
        private ScrollRect scrollView;

        public Transform content;
        public EAListItem eabacusItemPrefab;

        /// <summary>
        /// Everything listed since the last new scan; after a new scan it is the same list instance
        /// as the results passed in.
        /// </summary>
        private List<WiFiScanResult> _cacheResults;

        [CanBeNull]
        [SerializeField]
        private LeanButton yesBtn;

        [CanBeNull]
        [SerializeField]
        private LeanButton noBtn;

        [CanBeNull]
        [SerializeField]
        private GameObject scanAgainWindow;

        [CanBeNull]
        [SerializeField]
        private GameObject eabacusesWindow;

        /// <summary>
        /// The latest batch exactly as passed to UpdateView, even when only part of it was appended
        /// to the cache; null after Refresh.
        /// </summary>
        private List<WiFiScanResult> _results;
        /// <summary>
        /// Cleared in Show and Refresh; only its count is read, in the progress text and
        /// GetBluetoothDeviceCount.
        /// </summary>
        private readonly Dictionary<string, BluetoothDevice> _bluetoothDevices = new Dictionary<string, BluetoothDevice>();
        public TMPro.TextMeshProUGUI eabacusCount;
        
        /// <summary>
        /// Cleared on every UpdateView and set again only when a new scan auto-selects its first
        /// item.
        /// </summary>
        private bool useAltNextPage;
        private float _lastProgress;
        private int _lastCount;

        /// <summary>
        /// Show is not called here, so eabacusesWindow stays hidden until the teacher app gets a
        /// non-null result or StopLoading reopens it.
        /// </summary>
        public void ScanAgain()
        {
            scanAgainWindow.SetActive(false);
            eabacusesWindow.SetActive(false);
            Refresh();
        }

        public override void Show()
        {
            base.Show();
            eabacusesWindow.SetActive(true);
            _bluetoothDevices.Clear();
        }
        
        /// <summary>
        /// F0 rounds the percent, so progress 42.6 with count 3 and one Bluetooth device shows 43%
        /// and Found4; a count of 0 shows only the percent line.
        /// </summary>
        private void OnScanProgress(float progress, int count)
        {
            _lastProgress = progress;
            _lastCount = count;
            if (WiFiSetup.I.mode == SetupMode.Green)
            {
                SetLoading($"{Session.GetLanguageString("AbacusSearch")} {progress:F0}%\n" +
                           (count > 0 ? $"{Session.GetLanguageString("Found")}{count + _bluetoothDevices.Count}" : string.Empty), true);
            }
        }

        /// <summary>
        /// The events are static, so a disabled page must detach or it would keep getting scan
        /// callbacks.
        /// </summary>
        private void OnDisable()
        {
            LocalScanManager.OnScanProgress -= OnScanProgress;
            LocalScanManager.OnEnd -= OnEnd;
        }

        public override void Refresh()
        {
            base.Refresh();
            
            _lastProgress = 0;
            _lastCount = 0;
            _bluetoothDevices.Clear();
            // A null list with isNew destroys the old items and sets the cache to null, but skips
            // the not-found notice, so the list starts empty.
            UpdateView(null, true);
            StartScan(true);
        }

        /// <summary>
        /// Also called from StopLoading, so it unsubscribes first to avoid running twice when the
        /// scan then ends.
        /// </summary>
        private void OnEnd()
        {
            LocalScanManager.OnScanProgress -= OnScanProgress;
            LocalScanManager.OnEnd -= OnEnd;

            // A null result list stays empty, which UpdateView shows as the not-found notice.
            var results = new List<WiFiScanResult>();
            var list = LocalScanManager.GetAllResults();
            if (list != null)
            {
                // The scanner gives no SSID, so the MAC fills both SSID and mac.
                results = list.ConvertAll(x => new WiFiScanResult()
                {
                    SSID = x.MAC,
                    mac = x.MAC,
                    ip = x.Ip,
                });
            }

            // Results sharing a Bluetooth name derived from the MAC are merged into one,
            // preferring the Bluetooth entry.
            results =
                results.GroupBy(x => ESUtils.GetBluetoothNameFromMac(x.GetSSID()))
                    .Select(g => g.FirstOrDefault(x => x.ConnectionType == EsConnectionType.Bluetooth) ?? g.First())
                    .ToList();
            // Green results always replace the list and auto-select the first entry.
            OnScanResult(results, true);
        }

        /// <summary>
        /// isNew affects only the ScanWiFi path; the Green path always passes true through OnEnd.
        /// With SkipWiFi set outside Green mode, no scan starts.
        /// </summary>
        public void StartScan(bool isNew)
        {
            SetLoading(Session.GetLanguageString("AbacusSearch"), true);
            if (WiFiSetup.I.mode == SetupMode.Green)
            {
                // Unsubscribing before subscribing keeps a repeated scan from attaching the
                // handlers twice.
                LocalScanManager.OnScanProgress -= OnScanProgress;
                LocalScanManager.OnEnd -= OnEnd;
                LocalScanManager.OnScanProgress += OnScanProgress;
                LocalScanManager.OnEnd += OnEnd;
                LocalScanManager.Scan();
            }
            else if (!WiFiSetup.I.SkipWiFi)
            {
                PlatformsManager.I.ScanWiFi(v => OnScanResult(v, isNew), true);
            }

            SetupPages.I.UpdateView();
        }

        /// <summary>
        /// Each item sets its own selected state by comparing itself with currentWiFi.
        /// </summary>
        public void UpdateSelect(WiFiScanResult currentWiFi)
        {
            foreach (var abacus in content.GetComponentsInChildren<EAListItem>())
            {
                abacus.SetSelect(currentWiFi);
            }
        }

        public override void StopLoading()
        {
            base.StopLoading();
            // OnEnd here lists whatever the local scanner has gathered so far, and its
            // unsubscribing keeps the later end event from listing it again.
            OnEnd();


            PlatformsManager.I.StopScan();
            eabacusesWindow.SetActive(true);
        }

        public void SetScanResultsToFinishPage()
        {
            // Copied so later cache additions do not change the list handed to the finish page.
            FinishPage.scanResults = new List<WiFiScanResult>(_cacheResults);
            // _cacheResults must be non-null here, because the List copy constructor throws on
            // null.
            SetupPages.I.ShowPage(nextPage);
        }


        private void OnScanResult(List<WiFiScanResult> results, bool isNew)
        {
            UpdateView(results, isNew);
            LoadingDone();
        }

        public override UIPage GetPreviousPage()
        {
            return WiFiSetup.I.mode == SetupMode.Green ? greenPreviousPage : previousPage;
        }

        /// <summary>
        /// Both branches return altNextPage; the only difference is null when neither the results
        /// nor the cache hold any entry.
        /// </summary>
        public override UIPage GetNextPage()
        {
            if (useAltNextPage)
            {
                return altNextPage;
            }

            // For example, an empty _results with a null cache returns null, so there is no next
            // page.
            if (!(_results?.Count > 0) && !(_cacheResults?.Count > 0))
                return null;

            return altNextPage; 
        }

#region Odd

        /// <summary>
        /// isNew replaces the list; otherwise only results whose SSID is not yet cached, compared
        /// ignoring case, are appended.
        /// </summary>
        private void UpdateView([CanBeNull] List<WiFiScanResult> results, bool isNew)
        {
            _results = results;
            if (Session.IS_TEACHER_APP)
            {
                if (!eabacusesWindow.activeSelf && results != null)
                {
                    eabacusesWindow.SetActive(true);
                }
            }

            useAltNextPage = false;

            SetupPages.I.UpdateView();
            // The count shows this batch only, not the merged cache.
            if (Session.IS_TEACHER_APP)
                eabacusCount.text = results?.Count.ToString() ?? "0";

            // An empty list shows the not-found notice; a null list skips this branch and clears
            // nothing.
            if (results?.Count == 0)
            {
                abacusNotFound.SetActive(true);
                if (Session.IS_TEACHER_APP)
                {
                    yesBtn?.gameObject.SetActive(false);
                    scrollView?.gameObject.SetActive(false);
                    foundText?.SetActive(false);
                }

                return;
            }

            List<WiFiScanResult> itemList;
            if (isNew)
            {
                content.DestroyAllChildren();
                // The cache holds the same list instance as the results, not a copy.
                itemList = _cacheResults = results; 
            }
            else if (_cacheResults != null)
            {
                // Example: cache {A} and results {a, B}: a matches A ignoring case and is dropped,
                // so itemList is {B} and only B is instantiated beside the items already shown.
                itemList = results?.Where((result) =>
                {
                    return _cacheResults.TrueForAll(scanResult =>
                        !string.Equals(scanResult.SSID, result.SSID, StringComparison.CurrentCultureIgnoreCase));
                }).ToList();

                if (itemList != null) _cacheResults.AddRange(itemList);
            }
            else
            {
                itemList = _cacheResults = results;
            }

            abacusNotFound.SetActive(false);
            if (Session.IS_TEACHER_APP)
            {
                yesBtn.gameObject.SetActive(true);
                scrollView.gameObject.SetActive(true);
                foundText.SetActive(true);
            }

            // A null itemList makes i < null false, so no items are created.
            for (int i = 0; i < itemList?.Count; i++)
            {
                EAListItem item = Instantiate(eabacusItemPrefab, content);
                item.UpdateView(itemList[i], true);
                // Only a new scan auto-selects its first item, which also enables altNextPage.
                if (i == 0 && isNew)
                {
                    item.Select();
                    useAltNextPage = true;
                    SetupPages.I.UpdateView();
                }
            }
        }

        public void NoScanAgain()
        {
            // Goes back to greenPreviousPage in Green mode, otherwise to previousPage.
            SetupPages.I.ShowPage(GetPreviousPage());
        }

        [CanBeNull]
        public List<WiFiScanResult> GetResults() => _results;

        [CanBeNull]
        public List<WiFiScanResult> GetCache() => _cacheResults;

        public int GetBluetoothDeviceCount => _bluetoothDevices.Count;

#endregion
    }
}
