/*
 * Final setup page: delivers Wi-Fi settings to the abacus devices and waits until they join the
 * home network. Refresh diverts to MobileDataPage while mobile data is active, and otherwise calls
 * Send. In Green mode, Send saves network devices, adds their MACs to the waiting list, forces a
 * scan if any are not yet connected, and starts WaitConnectingAll. Other modes run an EsSetup
 * whose progress reaches UpdateProgress. That method adds each completed MAC and starts waiting on
 * CompletedAll. OnReceive, subscribed in Start, drops MACs as devices report connected over the
 * network. The coroutine checks once a second until none remain. StopLoading ends all of it and
 * opens FinishReport.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Api;
using MelraRa;
using MelraRa.Helpers;
using MelraRa.ObnoLio;
using MelraRa.Utils;
using MelraRa.WebSocketHelper;
using MelraRa.WebSocketHelper.Types;
using MelraRa.WiFiHelpers;
using TeacherPro.DB;
using UI;
using UnityEngine;
using Utils;

namespace MelraRa.UI
{
    public class FinishPage : Page
    {
        /// <summary>
        /// Static, so the device list is shared by every FinishPage. Send may replace it with a
        /// one-element list holding the current abacus.
        /// </summary>
        public static System.Collections.Generic.List<WiFiScanResult> scanResults;

        /// <summary>
        /// Static handle of the coroutine run through ApiHelper. WaitConnecting stops the previous
        /// one before starting another, so only one runs.
        /// </summary>
        private static Coroutine _waitCoroutine;
        private int _numAbacus;
        private int _numAbacusSuccess;
        public EsSetup currentSetup;
        /// <summary>
        /// More than one result adds an "n/total" prefix to the loading text.
        /// </summary>
        public bool IsMultSetup => scanResults?.Count > 1;

        /// <summary>
        /// _waitingMac shrinks as devices connect, while _awaitedMac keeps every MAC added so
        /// GetConnectedCount can count them at the end.
        /// </summary>
        private readonly System.Collections.Generic.List<string> _waitingMac = new System.Collections.Generic.List<string>();
        private readonly System.Collections.Generic.List<string> _awaitedMac = new System.Collections.Generic.List<string>();
        private System.Progress<(TorleLix soroban, SetupState state)> currentProgress;

        internal bool IsLastAbacus => currentSetup.IsLastAbacus;

        /// <summary>
        /// Without auto setup, Step1 is empty and the steps renumber. Step2 becomes "1. ..." and
        /// Step3 becomes "2. " followed by the WifiSetupStep1 text.
        /// </summary>
        private string Step1 => Singleton<WiFiSetup>.I.isAutoSetup ? "1. " + Session.GetLanguageString("WifiSetupStep1") : string.Empty;
        private string Step2 => $"{(Singleton<WiFiSetup>.I.isAutoSetup ? 2 : 1)}. {Session.GetLanguageString("WifiSetupStep2")}";
        private string Step3 => $"{(Singleton<WiFiSetup>.I.isAutoSetup ? 3 : 2)}. {Session.GetLanguageString(Singleton<WiFiSetup>.I.isAutoSetup ? "WifiSetupStep3" : "WifiSetupStep1")}";


        public override UIPage GetPreviousPage()
        {
            // Without auto setup, going back returns to PasswordPage.
            return Singleton<WiFiSetup>.I.isAutoSetup ? base.GetPreviousPage() : SetupPages.I.GetPage<PasswordPage>();
        }

        public override void Refresh()
        {
            base.Refresh();
            // If mobile data is supported and still active, the user is sent to MobileDataPage
            // with finishMode set, and Send does not run.
            if (PlatformsManager.I.IsMobileDataSupport()
                && !PlatformsManager.I.CheckNoMobile(false))
            {
                SetupPages.I.ShowPage<MobileDataPage>();
                MobileDataPage.finishMode = true;
                return;
            }

            Send();
        }

        public override void StopLoading()
        {
            base.StopLoading();

            // Stop also stops the coroutine, and additionally halts the Wi-Fi connect and the
            // current EsSetup before the report opens.
            StopWaiting();

            Stop();
            SetupPages.I.ShowPage<FinishReport>();
            // The count is taken after stopping, so it reflects devices connected at that moment.
            SetupPages.I.GetPage<FinishReport>().Init(GetConnectedCount());
        }

        public override void SetLoading(string text, bool isButton = false)
        {
            int num = 0;
            if (WiFiSetup.I.mode == SetupMode.Green)
            {
                // Example: 3 results with 2 MACs still waiting gives 3 - 2 + 1 = 2, shown as
                // "2/3".
                num = scanResults.Count - _waitingMac.Count + 1;
            }
            else
            {
                num = currentSetup.activeStep;
            }
            
            
            text = (IsMultSetup
                       ? $"{num}/{scanResults.Count}\n"
                       : string.Empty)
                   + text;
            base.SetLoading(text, isButton);
        }

        public IEnumerator WaitConnectingAll()
        {
            while (true)
            {
                // The text is refreshed on every pass, once per second.
                SetLoading(Session.GetLanguageString("WifiSetupStep1"), true);

                if (_waitingMac.Count == 0)
                {
                    // Blue mode shows the report with the success count. Other modes stop, hide
                    // the setup and finish loading.
                    if (WiFiSetup.I.mode == SetupMode.Blue)
                    {
                        SetupPages.I.ShowPage<FinishReport>();
                        SetupPages.I.GetPage<FinishReport>().Init(_numAbacusSuccess);
                    }
                    else
                    {
                        Stop();
                        WiFiSetup.I.HideSetup();
                        LoadingDone();
                    }

                    yield break;
                }

                yield return new WaitForSeconds(1);
            }
        }

        private static void Stop()
        {
            PlatformsManager.I.StopWiFiConnect();
            // This is a static method, so it reaches currentSetup through the page instance held
            // by SetupPages.
            SetupPages.I.GetPage<FinishPage>().currentSetup?.Stop();
            if (_waitCoroutine != null) ApiHelper.StopCoroutine(_waitCoroutine);
        }

        private static void StopWaiting()
        {
            if (_waitCoroutine != null) ApiHelper.StopCoroutine(_waitCoroutine);
        }

        private void OnReceive(TorleLix soroban, MelraRa.WebSocketHelper.Types.TorleLixBaseResponse response)
        {
            // Only devices in Connected mode over a network connection clear their MAC, so
            // Bluetooth responses never end the wait.
            if (soroban != null 
                && soroban.mode == WebSocketHelper.ESMode.Connected 
                && soroban.ConnectionType == EsConnectionType.Network)
            {
                if (_waitingMac.Contains(soroban.MAC))
                {
                    _waitingMac.Remove(soroban.MAC);
                }
            }
        }

        private void Start()
        {
            // OnReceive starts receiving responses from this point on.
            ESManager.I.OnReceive += OnReceive;
        }

        private void Send()
        {
            // Lists and counters reset on each Send, so repeated attempts start fresh.
            _waitingMac?.Clear();
            _awaitedMac.Clear();
            _numAbacusSuccess = 0;
            _numAbacus = 0;

            if (WiFiSetup.I.mode == SetupMode.Green)
            {
                if (scanResults == null || scanResults.Count == 0)
                {
                    // With no results, the current abacus becomes the only entry.
                    scanResults = new System.Collections.Generic.List<WiFiScanResult> { PlatformsManager.I.currentAbacus };
                }

                SetLoading(Step1, true);
                
                bool needForceScan = false;
                IEnumerable<WiFiScanResult> networkResults = scanResults.Where(x => x.ConnectionType == EsConnectionType.Network);
                if(networkResults.Any()){
                    // Saving runs without being awaited, and the loop continues at once.
                    TorleLixsDB.SaveTorleLixs(networkResults).Forget();
                }
                foreach (WiFiScanResult wiFiScanResult in scanResults)
                {
                    if (wiFiScanResult.ConnectionType == EsConnectionType.Network)
                    {
                        AddMacToWaiting(wiFiScanResult.mac); 
                        ESConfig.TorleLixOn = true;
                        // "!= true" treats both an unknown MAC and a device that is not connected
                        // as needing a scan.
                        if (ESManager.I.GetByMac(wiFiScanResult.mac)?.IsConnected != true)
                        {
                            needForceScan = true;
                        }
                    }
                }

                if (needForceScan)
                {
                    ESScanner.I.ForceScanAll();
                }
                    
                // If no MAC was added, the coroutine finds the list empty on its first pass and
                // finishes at once.
                WaitConnecting();
            }
            else
            {
                SendToAllAbacus();
            }
        }

        private void SendToAllAbacus()
        {
            if (scanResults == null || scanResults.Count == 0)
            {
                // The fallback applies only to auto setup. Otherwise scanResults goes to EsSetup
                // as it is, even if null or empty.
                if (Singleton<WiFiSetup>.I.isAutoSetup)
                {
                    scanResults = new System.Collections.Generic.List<WiFiScanResult> { PlatformsManager.I.currentAbacus };
                }
            }

            // Progress<T> posts each report to the synchronization context captured here, so
            // ProgressHandler runs on the thread that created it.
            currentProgress = new System.Progress<(TorleLix soroban, SetupState state)>(ProgressHandler);
            
            // Any earlier setup is stopped before it is replaced.
            if(currentSetup != null) currentSetup.Stop();
            currentSetup = new EsSetup(scanResults,currentProgress){targetPage = this};
            // The call is not awaited. Results arrive only through currentProgress.
            currentSetup.ConnectAsync();
        }

        private void ProgressHandler((TorleLix soroban, SetupState state) progress)
        {
            UpdateProgress(progress.soroban, progress.state);
        }

        private void UpdateProgress(TorleLix soroban, SetupState state)
        {
            DebugEx.Log($"{soroban?.MAC} WIFI Setup state: {state}");
            switch (state)
            {
                case SetupState.ConnectToAbacusWiFi:
                    string text1 = Step1 + "\n";

                    // Trim drops the trailing newline, and when Step1 is empty the text ends up
                    // blank.
                    SetLoading(text1.Trim());
                    break;
                case SetupState.SendWiFiToAbacus:
                    string text2 = Step1 + "\n" + Step2;
                    // A non-zero error count is appended, for example " (2)".
                    SetLoading(text2.Trim() + (currentSetup.GetErrorCount() > 0 ? $" ({currentSetup.GetErrorCount()})" : string.Empty), true);
                    break;
                case SetupState.ConnectToHomeWiFi:
                    string text3 = Step1 + "\n" + Step2 + "\n" + Step3;
                    SetLoading(text3.Trim(), true);
                    break;
                case SetupState.Completed:
                    // Records which MAC began joining Wi-Fi and when, for ESMonitor.
                    ObnoLio.ESMonitor.I.startWiFiConnectingMac = soroban.MAC; 
                    ObnoLio.ESMonitor.I.startWiFiConnecting = Time.realtimeSinceStartup;
                    
                    ESConfig.TorleLixOn = true;
                    TorleLixsDB.SaveNewEA(soroban.MAC, soroban.Number).Forget();
                    // After a device is stored, its current connection is dropped.
                    ESManager.I.Disconnect(soroban);
                    
                    if (soroban.ConnectionType == EsConnectionType.Network)
                    {
                        // Only network devices are awaited, so Bluetooth ones count as successes
                        // without any wait.
                        AddMacToWaiting(soroban.MAC);
                    }

                    _numAbacusSuccess++;
                    break;
                case SetupState.CompletedAll:
                    // A scan is started before waiting so the newly configured devices can be
                    // found.
                    ESScanner.I.ScanAll();

                    WaitConnecting();
                    break;
                case SetupState.CheckSavedWiFi:
                    break;
                case SetupState.Skip:
                    break;
            }
        }


        private void WaitConnecting()
        {
            StopWaiting();
            _waitCoroutine = ApiHelper.StartCoroutine(WaitConnectingAll());
        }

        private void AddMacToWaiting(string mac)
        {
            // Null or empty MACs and duplicates are ignored in both lists.
            if (!_waitingMac.Contains(mac) && !string.IsNullOrEmpty(mac))
            {
                _waitingMac.Add(mac);
            }
            if (!_awaitedMac.Contains(mac) && !string.IsNullOrEmpty(mac))
            {
                _awaitedMac.Add(mac);
            }
        }

        private int GetConnectedCount()
        {
            // A MAC counts only if its device is found, reports IsConnected and is in Connected
            // mode.
            return _awaitedMac.Count(x => Singleton<ESManager>.I.GetByMac(x)?.IsConnected == true 
                                          && Singleton<ESManager>.I.GetByMac(x).mode == WebSocketHelper.ESMode.Connected);
        }
        
        /// <summary>
        /// Останавливает процесс подключения, находящегося под текущим FinishPage
        /// </summary>
        internal void StopCurrentWaiting()
        {
            // Unlike Stop, this leaves the waiting coroutine and the platform Wi-Fi connect
            // running.
            currentSetup?.Stop();
        }
    }
}
