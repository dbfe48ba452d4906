/*
 * Keeps a debug UI in step with the devices in ESManager.I.Torlelixs, one ESMonitorItem row per
 * MAC key, created, rebound or destroyed in UpdateView, which OnGUI calls, possibly several times
 * a frame. Init subscribes once to ESManager events and routes each to the row for that device's
 * MAC through ApplyToItem; events for a device without a row are dropped. Log messages are also
 * kept in a capped list and can be streamed into the shared log view while the all-logs toggle is
 * on. EventIcon, EventIconBase and EventItem look up and show the sprite and colour for a
 * MonitorEventType.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MelraRa.ObnoLio.Help;
using MelraRa.Utils;
using MelraRa.WebSocketHelper;
using MelraRa.WebSocketHelper.Types;
using JetBrains.Annotations;
using NaughtyAttributes;
using NativeShareNamespace;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Toggle = UnityEngine.UI.Toggle;
using static Utils.ApplicationEx;
using static Utils.LogHelper;

namespace MelraRa.ObnoLio
{
    public class ESMonitor : Singleton<ESMonitor>
    {
	    public Text screenLog;
	    public GameObject debugUI;
	    public ESIndicator indicator;
	    public GameObject uiPanel;
        public ObjectPool<EventItem> EventsPool = new ObjectPool<EventItem>("Events");
        public int maxEventCount = 10;
        public ESLogView torlelixSelectedView;
        [ReorderableList]
        public EventIcon[] eventSprites;
        public ESMonitorItem itemPrefab;
        public ESIndicator iconPrefab;
        public Transform content;
        public Transform iconsParent;

        /// <summary>
        /// Keyed by MAC, the same keys as ESManager.I.Torlelixs, so a row can be matched to its
        /// device and dropped when the device disappears.
        /// </summary>
        Dictionary<string, ESMonitorItem> uiItems = new Dictionary<string, ESMonitorItem>();
        List<string> allLogs = new List<string>();
        
        public EventIcon GetEventIcon(MonitorEventType type)
        {
            string key = type.ToString();
            foreach (EventIcon icon in eventSprites)
            {
                // Matches the sprite name against the lowercased enum name, e.g.
                // MonitorEventType.Send is found through a sprite named "send"; null is returned
                // when none matches.
                if (icon.icon.name == key.ToLower())
                {
                    return icon;
                }
            }
            return null;
        }

        public void ToggleInfoPanel()
        {
            infoPanel.SetActive(!infoPanel.activeSelf);
        }

        public void OpenEAView(ESMonitorItem ea)
        {
	        // A null item (from AllLogsToggle) leaves the all-logs toggle on; opening a real item
	        // switches it off.
	        if (ea != null)
	        {
		        allLogsToggle.isOn = false;
	        }
            torlelixSelectedView.transform.parent.gameObject.SetActive(true);
            torlelixSelectedView.Show(ea);
		}
        
        public void OpenLog(string text)
        {
	        torlelixSelectedView.OpenLog(text);
        }

        public void Toggle()
        {
            bool state = !uiPanel.activeSelf;
            uiPanel.SetActive(state);
            
            // Hiding the panel also closes the selected log view.
            if(!state) torlelixSelectedView.Hide();
        }

        [UsedImplicitly]
        public void SaveAll()
        {
        }
        
        public void ShareLogs()
        {
	        NativeShare share = new NativeShare();
	        share.SetTitle("Send Logs...");
	        share.SetText("Log file.");
	        share.AddFile(SaveAndGetCurrentLogs(), "text/plain");
	        share.Share();
        }

        public void ShowSetup()
        {
	        WiFiSetup.ShowSetup();
        }

        private void OnGUI()
        {
            UpdateView();
        }

        private void UpdateView()
        {
	        // Nothing is refreshed, the indicator included, when ESManager does not exist or the
	        // debug UI is hidden.
	        if(Singleton<ESManager>.NoInstance() || debugUI == null || !debugUI.activeSelf) return;

            foreach (KeyValuePair<string, TorleLix> pair in ESManager.I.Torlelixs)
            {
                if (!uiItems.ContainsKey(pair.Key))
                {
                    uiItems[pair.Key] = AddItem(pair.Value);
                }
                else
                {
                    // Existing rows are rebound each pass because the object stored under a MAC
                    // may have been replaced.
                    uiItems[pair.Key].SetEA(ESManager.I.Torlelixs[pair.Key]);
                }
            }

            // The keys are copied so rows can be removed from uiItems inside the loop.
            List<string> itemMacs = uiItems.Keys.ToList();
            foreach (string mac in itemMacs)
            {
                if (ESManager.I.Torlelixs.ContainsKey(mac))
                {
                    uiItems[mac].UpdateView();
                }
                else
                {
                    Destroy(uiItems[mac].gameObject);
                    // A row's icon is a separate object, so it is destroyed on its own.
                    if(uiItems[mac].icon != null) Destroy(uiItems[mac].icon.gameObject);
                    uiItems.Remove(mac);
                }
            }
            
            // Active rows are grouped by indicator type and ordered by ascending WSLogType, so the
            // last group is the one with the greatest type value present, and that becomes the
            // indicator's type.
            IGrouping<WSLogType, KeyValuePair<string, ESMonitorItem>> grouping = uiItems
                .Where(pair => pair.Value.torlelix.IsActive)
                .GroupBy(pair => pair.Value.GetIndicatorType())
                .OrderBy(pairs => pairs.Key)
                .LastOrDefault();
            // The total is itemMacs, captured after new rows were added but before stale rows were
            // removed in this pass; the active count comes from ESManager.GetAllActive.
            indicator.SetText($"{ESManager.I.GetAllActive().Count}/{itemMacs.Count}");
            
            // With no active rows the indicator falls back to Normal.
            if(grouping != null) indicator.SetType(grouping.Key);
            else indicator.SetType(WSLogType.Normal);
        }

        private bool _init = false;
        private ESMonitorItem AddItem(TorleLix soroban)
        {
            ESMonitorItem item = Instantiate(itemPrefab, content);
            item.Init(soroban);
            return item;
        }

        public override void Start()
        {
            base.Start();
            Init();
            // Log sharing is only offered on Android.
            logShareButon.SetActive(platform == RuntimePlatform.Android);
            infoPanel.SetActive(false);
            // When DevConfig.IsDebugUI is false the UI stays hidden and UpdateView exits early.
            debugUI.SetActive(DevConfig.IsDebugUI);
        }

        private void Init()
        {
            // Subscriptions are added once; none of these handlers is ever removed.
            if(_init) return;
            _init = true;
            
            content.DestroyAllChildren();
            iconsParent.DestroyAllChildren("_");
            ESManager.I.OnMacConnecting += (soroban, mac) =>
            {
            	// Refreshing first creates the row for a newly seen device, so the MAC update is
            	// not dropped by ApplyToItem.
            	UpdateView();
                ApplyToItem(soroban, item => item.UpdateMac(mac));
            };
            ESManager.I.OnIpConnecting += (soroban, ip) =>
            {
                ApplyToItem(soroban, item => item.UpdateIp(ip));
            };
            ESManager.I.OnConnected += (soroban) =>
            {
                ApplyToItem(soroban, item =>
                {
                	item.UpdateNumber(soroban.Number);
                	item.UpdatePower(true);
                	// startWiFiConnectingMac and startWiFiConnecting are set from outside; on the
                	// matching connection the elapsed realtime seconds are logged once and the MAC
                	// is cleared.
                	if (startWiFiConnectingMac == soroban.MAC)
                	{
                		startWiFiConnectingMac = string.Empty;
                		Log($"Настройка {soroban.MAC}: подключено к wifi за {Time.realtimeSinceStartup - startWiFiConnecting} s.");
                	}
                });
            };
            ESManager.I.OnSend += (soroban, req) =>
            {
                ApplyToItem(soroban, item => item.AddSendEvent(MonitorEventType.Send, req));
            };
            ESManager.I.OnReceive += (soroban, data) =>
            {
                ApplyToItem(soroban, item => item.AddReceiveEvent(MonitorEventType.Receive, data));
            };
            ESManager.I.OnPingUpdated += (soroban, time) =>
            {
                ApplyToItem(soroban, item => item.UpdatePing(time));
            };
            ESManager.I.OnLogMessage += (soroban, type, message) =>
            {
	            // Above 500 entries the oldest is dropped before adding, so the list peaks at 501:
	            // at 500 nothing is removed and it grows to 501; at 501 one is removed and it
	            // returns to 501.
	            if (allLogs.Count > 500) allLogs.RemoveAt(0);
	            allLogs.Add(message);
	            
	            // While the all-logs view is open, messages are also appended live with no item.
	            if(allLogsToggle.isOn) torlelixSelectedView.AddLog(null, message);
	            
                ApplyToItem(soroban, item => item.AddLog(type, message));
            };
            ESManager.I.OnDigitsChanged += (soroban, digits) =>
            {
                ApplyToItem(soroban, item => item.UpdateDigits(digits));
            };
            ESManager.I.OnMyState += (soroban, response) =>
            {
                ApplyToItem(soroban, item => item.UpdateState(response));
            };
            
            ESManager.I.OnTimeSynched += (soroban, time) =>
            {
                DebugEx.Log($"{soroban.Title} time synched: {time:F3} s.");
            };
            
            ESManager.I.OnTestStateChanged += (soroban, state) =>
            {
	            // Entering WaitUserInput starts the on-screen wait timer.
	            if (state == TestStepState.WaitUserInput)
	            {
		            TestGame.TestGameHelper.ShowWaitUserInputTimer();
	            }
	            Log($"{soroban.Title} state changed:{state}");
            };
            ESManager.I.OnTestFlagChanged += (soroban, flag) =>
            {
	            // GM_STEP_STARTING stores a start time and GM_STEP shows the step timer.
	            if (flag == TestFlags.GM_STEP_STARTING)
	            {
		            TestGame.TestGameHelper.SaveGmStepStartTimer();
	            }
	            else if (flag == TestFlags.GM_STEP)
	            {
		            TestGame.TestGameHelper.ShowGmStepTimer();
	            }
	            Log($"{soroban.Title} TestFlag changed:{flag}");
			};
            ESManager.I.OnStepChanged += (soroban, step) =>
            {
	            Log($"{soroban.Title} Step changed:{step}");
			};
            ESManager.I.OnStepCorrect += (soroban, step, time) =>
            {
	            Log($"Верный ответ на шаг {step}: {time} ms.");
			};
            ESManager.I.OnStepHint += (soroban, step, time) =>
            {
	            Log($"Подсказка на шаг {step}: {time} ms.");
			};
        }
        
        void ApplyToAll(System.Action<ESMonitorItem> action)
        {
            foreach (KeyValuePair<string, ESMonitorItem> pair in uiItems)
            {
                // A null action is tolerated and does nothing for every row.
                action?.Invoke(pair.Value);
            }
        }

        void ApplyToItem(TorleLix soroban, System.Action<ESMonitorItem> action)
        {
            ESMonitorItem item = null;
            // A null device or MAC skips the lookup, so the action is not run.
            if(soroban?.MAC != null) uiItems.TryGetValue(soroban.MAC, out item);
            
            if (item != null)
            {
                action(item);
            }
        }

        private void SaveLog(string directory, ESMonitorItem item)
        {
            // "h" is a 12-hour clock with no AM/PM marker, and hour, minute and second are not
            // zero-padded, so two saves twelve hours apart can share a name.
            string date = System.DateTime.Now.ToString("ddMMyyyy_h_m_s");
            
            string filePath = System.IO.Path.Combine(directory, $"{item.GetFilename()}_{date}.log");
            string text = item.GetAllLogs();
            // Overwrites any file already at that path.
            System.IO.File.WriteAllText(filePath, text);
        }
        
        void Log(string text)
        {
            DebugEx.Log("[TorleLix] " + StringEx.AddColorTag(text, Colors.Yellow));
        }

        public GameObject logShareButon;
        /// <summary>
        /// In Time.realtimeSinceStartup seconds, compared in the OnConnected handler.
        /// </summary>
        internal float startWiFiConnecting;
        internal string startWiFiConnectingMac;
        public GameObject infoPanel;
        public Toggle allLogsToggle;
        public Toggle onlyNewLogsToggle;

        internal void ScreenLog(Api.Types.Operation[] operations)
        {
	        // operations must be non-null and non-empty; Aggregate without a seed throws
	        // InvalidOperationException on an empty sequence.
	        var startTimeText = operations.Select(o => $"{o.operation}({o.startTime}) ").Aggregate((x, y) => x + y);
	        var answerTimeText = operations.Select(o => $"{o.operation}({o.answerTime}) ").Aggregate((x, y) => x + y);
	        var bonusTimeText = operations.Select(o => $"{o.operation}({o.time}) ").Aggregate((x, y) => x + y);
	        var ticksText = string.Empty;
	        
	        // Three aligned lines: start times, answer times, and times with bonuses, each as
	        // operation(value) pairs.
	        var text = $"      Пример: {startTimeText}{ticksText}\nВремя ответа: {answerTimeText}\n  С бонусами: {bonusTimeText}";
	        screenLog.text = text;
	        DebugEx.Log(screenLog.text);
        }

        public void AllLogsToggle()
        {
	        if (allLogsToggle.isOn)
	        {
		        // Passing null opens the view without unchecking the toggle, then fills it with
		        // the stored messages.
		        OpenEAView(null);
		        torlelixSelectedView.UpdateView(allLogs);
	        }
	        else
	        {
		        torlelixSelectedView.Hide();
	        }
        }
        public void OnlyNewsLogToggle()
        {
	        
        }
    }

    [System.Serializable]
    public class EventIcon
    {
        public Sprite icon;
        public Color color = Color.black;
    }

    public class EventIconBase : MonoBehaviour
    {
        public Image icon;

        internal void SetIcon(MonitorEventType type)
        {
            // Depends on the ESMonitor singleton and on a sprite existing for the type.
            EventIcon eventIcon = ESMonitor.I.GetEventIcon(type);
            icon.sprite = eventIcon.icon;
            icon.color = eventIcon.color;
        }
    }
    
    public class EventItem : EventIconBase
    {
        public TextMeshProUGUI eventCode;
        public RectTransform rect;
        private Vector2 _startSize;

        public Vector2 Init(MonitorEventType type, string code)
        {
            SetIcon(type);
            eventCode.text = code;
            
            // Only animates when active in the hierarchy; otherwise _startSize keeps its previous
            // value (zero on first use) and is returned unchanged.
            if (gameObject.activeInHierarchy)
            {
                _startSize = rect.sizeDelta;
                // Width grows from zero back to the recorded size over 0.5 s through DOTween,
                // height unchanged.
                rect.sizeDelta = new Vector2(0f, _startSize.y);
                rect.DOSizeDelta(_startSize, 0.5f);
            }
            
            return _startSize;
        }

        public void OnClick()
        {
        }
    }
}
