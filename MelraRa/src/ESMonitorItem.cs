/*
 * Represents one device row in a monitor for a TorleLix device. It shows a title of number,
 * firmware version, MAC and IP, plus ping, last-seen time, a power icon and a strip of recent
 * events. Event items come from ESMonitor's shared pool. Init also creates a companion ESIndicator
 * icon under ESMonitor's icons parent, keeps it in step through SetEA and the ping, type and event
 * updates, and destroys it in OnDestroy. Log lines are kept per row and forwarded to the selected
 * log view while the all-logs toggle is off.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MelraRa;
using MelraRa.ObnoLio;
using MelraRa.Utils;
using MelraRa.WebSocketHelper;
using MelraRa.WebSocketHelper.Types;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ESMonitorItem : MonoBehaviour
{
    public ESIndicator indicator;
    public ESIndicator icon;
    public Image statusImage;
    
    public Text abacusNumberText;

    public EventItem eventPrefab;
    public RectTransform eventsContent;

    public HorizontalLayoutGroup eventsLayout;

    public Text pingText;

    public GameObject powerOffIcon;
    
    [NonSerialized] public TorleLix torlelix;
    
    public Text lastSeenText;

    string _ip;
    string _mac;
    string _number;

    [NonSerialized] public List<string> logs = new List<string>();

    Vector2 _eventItemSize;

    int _digits;

    private string _version;
    private float _ping;

    /// <summary>
    /// The pool is shared through the ESMonitor singleton, so every row borrows and returns event
    /// items there.
    /// </summary>
    ObjectPool<EventItem> pool => Singleton<ESMonitor>.I.EventsPool;

    public void Init(TorleLix torlelix)
    {
        this.SetEA(torlelix);
        this.indicator.UpdateView();
        this.icon = Instantiate(Singleton<ESMonitor>.I.iconPrefab, Singleton<ESMonitor>.I.iconsParent);
        this.icon.SetEA(torlelix);
        this.icon.isIcon = true;
        this.icon.UpdateView();
        this.icon.esMonitorItem = this;
    }

    private void OnDestroy()
    {
        if (icon != null)
            Destroy(icon.gameObject);
    }

    public void SetEA(TorleLix torlelix)
    {
        this.torlelix = torlelix;
        this.indicator.SetEA(torlelix);

        if (this.icon != null)
            this.icon.SetEA(torlelix);
    }

    public void UpdateNumber(string number)
    {
        _number = number;
        UpdateTitle();
    }

    /// <summary>
    /// A negative time means unknown and prints "N/A"; a positive one resets the indicator to
    /// Normal. For example, 0.0235 shows "23.5ms". The icon's flag is true at one second or more.
    /// </summary>
    public void UpdatePing(float time)
    {
        _ping = time;

        if (_ping > 0)
            this.indicator.SetType(WSLogType.Normal);

        var pingString = _ping >= 0 ? $"{_ping * 1000:f1}ms" : "N/A";

        this.pingText.text = "Ping: " + pingString;

        if (icon != null)
            icon.SetPing(pingString, _ping >= 1);
    }

    public void UpdateMac(string mac)
    {
        _mac = mac;
        UpdateTitle();
    }

    public void UpdateIp(string ip)
    {
        _ip = ip;
        UpdateTitle();
    }

    /// <summary>
    /// Before the first event _eventItemSize is zero, so the count is width divided by spacing
    /// alone; afterwards the new item's Init supplies the size. For example, width 300, item 50 and
    /// spacing 10 gives 5, while width 200 gives 3, which is raised to 5. Needs icon from Init.
    /// </summary>
    public void AddEvent(MonitorEventType type, string code = "")
    {
        // How many items fit: content width divided by the last item's width plus the spacing.
        // The result is never below 5.
        var maxEventCount = (int)(this.eventsContent.sizeDelta.x / (_eventItemSize.x + eventsLayout.spacing));

        if (maxEventCount < 5)
            maxEventCount = 5;

        this.ClearEvents(maxEventCount);

        EventItem eventItem = this.pool.Instantiate(eventPrefab, this.eventsContent);
        
        this._eventItemSize = eventItem.Init(type, code);

        this.icon.ToggleIcon(type);
    }

    public void OnClick()
    {
        Singleton<ESMonitor>.I.OpenEAView(this);
    }

    /// <summary>
    /// The oldest line is dropped only when the count exceeds 500 before the add, so up to 501
    /// lines are kept. Any type other than Normal or Send overrides the indicator and icon type.
    /// </summary>
    public void AddLog(WSLogType type, string message)
    {
        if (logs.Count > 500)
        {
            logs.RemoveAt(0);
        }

        // Error and any higher log type also mark the ping as unknown.
        if (type >= WSLogType.Error)
        {
            this.UpdatePing(-1);
        }

        if (type != WSLogType.Normal && type != WSLogType.Send)
        {
            indicator.SetType(type);
            icon.SetType(type);
        }
        
        logs.Add(message);

        if (!Singleton<ESMonitor>.I.allLogsToggle.isOn)
            Singleton<ESMonitor>.I.torlelixSelectedView.AddLog(this.torlelix, message);
    }

    public string GetFilename()
    {
        // The trim removes the separator when a part is empty: a null number with MAC "AB" gives
        // "AB" rather than "_AB".
        return $"{_number}_{_mac}".Trim('_');
    }

    public string GetAllLogs()
    {
        var sb = new StringBuilder();
        
        logs.ForEach((s) =>
        {
            sb.AppendLine(s);
        });

        return sb.ToString();
    }

    public WSLogType GetIndicatorType()
    {
        return this.indicator.type;
    }

    public string GetTitle()
    {
        return $"{_number} {_mac} {_ip}".Trim();
    }

    public void UpdateDigits(int digits)
    {
        this._digits = digits;
        UpdateTitle();
    }

    public void UpdatePower(bool powerOn)
    {
        this.powerOffIcon.SetActive(!powerOn);
    }

    public void UpdateState(Msg<MyState> response)
    {
        _version = $"v{response.AppMsg.FirmwareVersion}." +
                   $"{response.AppMsg.FirmwareSubVersion}";
        
        UpdateTitle();
    }

    public void UpdateView()
    {
        this.UpdateLastSeen();
    }

    public void AddReceiveEvent(MonitorEventType type, TorleLixBaseResponse data)
    {
        // "X" prints hex with no padding, and the trim and pad make at least two digits: 10
        // becomes "0A" and 0 becomes "00", then "0x" is prefixed.
        var code = $"{data.dataId:X}".TrimStart('0').PadLeft(2, '0');
        this.AddEvent(type, "0x" + code);
    }

    public void AddSendEvent(MonitorEventType type, TorleLixRequest req)
    {
        string code = string.Empty;
        
        // When the request has no code, the event is added with an empty code.
        if (req.code.HasValue)
        {
            var str = $"{req.code:X}".TrimStart('0').PadLeft(2, '0');
            code = "0x" + str;
        }

        AddEvent(type, code);
    }

    void UpdateLastSeen()
    {
        // A negative LastActiveSeconds means never seen and prints "N/A"; otherwise it shows one
        // decimal, such as "3.2 sec".
        var lastSeenSeconds = torlelix.LastActiveSeconds >= 0 ? $"{torlelix.LastActiveSeconds:F1} sec" : "N/A";
        
        this.lastSeenText.text = "Seen: " + lastSeenSeconds;
    }

    void ClearEvents(int maxEventCount)
    {
        if (eventsContent.childCount >= maxEventCount)
        {
            // With 7 children and a maximum of 5, i runs 3, 2, 1, 0, sending the first four
            // children to the pool. The high-to-low order keeps lower indices stable if each
            // removal detaches its child.
            for (int i = eventsContent.childCount - maxEventCount + 1; i >= 0; i--)
            {
                pool.DestroyChildAt<EventItem>(this.eventsContent, i);
            }
        }
    }

    void UpdateTitle()
    {
        abacusNumberText.text = $"{this._number} {_version}\n{this._mac}\n{this._ip}".Trim();
    }

    private void Awake()
    {
        // Returns any children already under eventsContent to the pool, so the strip starts empty.
        pool.DestroyAllToPool(eventsContent);
    }
}
