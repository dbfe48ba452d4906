/*
 * Shows one device's state as a coloured indicator, together with its title, a position number,
 * ping text and brief send/receive icons. SetType raises severity at once but delays a drop: the
 * lower type waits in _targetType until UpdateIndicator has counted UpdateTimeout seconds. OnGUI
 * drives that countdown and the title refresh only while a device is attached through SetEA.
 * UpdateView maps the type to green, orange or red, and forces red when the attached device is
 * inactive.
 */
using System;
using AR.Utils;
using DG.Tweening;
using MelraRa.Utils;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace MelraRa.ObnoLio
{
  public class ESIndicator : EventIconBase
  {
    public Image sendIcon;
    public Image receiveIcon;

    public const float UpdateTimeout = 2;

    [CanBeNull]
    public Text indicatorText;

    [CanBeNull]
    public TextMeshProUGUI numberText;

    [CanBeNull]
    public TextMeshProUGUI pingText;

    [CanBeNull]
    public TextMeshProUGUI indicatorMeshProUGUI;

    public Color defaultColor = Color.grey;
    public Image indicator;

    [NonSerialized]
    public WSLogType type;

    float _timer;
    string _text;
    bool _enableTimer;
    WSLogType _targetType;
    [CanBeNull]
    TorleLix torlelix;
    internal bool isIcon;
    internal ESMonitorItem esMonitorItem;


    void Start()
    {
      if (sendIcon != null && receiveIcon != null)
      {
        var sendEvent = Singleton<ESMonitor>.I.GetEventIcon(MonitorEventType.Send);
        sendIcon.sprite = sendEvent.icon;
        sendIcon.color = sendEvent.color;
        
        var receiveEvent = Singleton<ESMonitor>.I.GetEventIcon(MonitorEventType.Receive);
        receiveIcon.sprite = receiveEvent.icon;
        receiveIcon.color = receiveEvent.color;
      }
    }

    void OnGUI()
    {
      // The number is the sibling index plus 1 unless this is an icon. For example, the third
      // child shows "3".
      numberText.text = (transform.GetSiblingIndex() + (isIcon ? 0 : 1)).ToString();
      if (torlelix != null)
      {
        UpdateIndicator();
        SetText(torlelix.ShortTitle);
      }
    }

    public void SetType(WSLogType type)
    {
      if (torlelix?.mode == WebSocketHelper.ESMode.Setup)
      {
        type = WSLogType.Normal;
      }
      // Compares enum values, so the declared order of WSLogType defines severity. An equal or
      // higher type cancels any pending drop.
      if (type >= this.type)
      {
        this.type = type;
        _enableTimer = false;
        UpdateView();
      }
      else
      {
        _targetType = type;
        // A further lower call during the countdown only replaces the target. For example, a drop
        // at 0 s and another at 1.5 s both resolve at 2 s.
        StartTimer();
      }
    }

    public void SetText(string text)
    {
      _text = text;
      if (indicatorText != null)
      {
        indicatorText.text = _text;
      }

      if (indicatorMeshProUGUI != null)
      {
        indicatorMeshProUGUI.text = _text;
      }
    }

    public void UpdateIndicator()
    {
      if (_enableTimer)
      {
        _timer += Time.deltaTime;
      }

      if (_timer >= UpdateTimeout)
      {
        type = _targetType;
        _enableTimer = false;
        _timer = 0f;
        UpdateView();
      }
    }

    public void UpdateView()
    {
      if (indicator == null)
      {
        return;
      }

      // Error is written into type itself, so a later lower type must wait out the delay.
      if (torlelix != null && !torlelix.IsActive)
      {
        type = WSLogType.Error;
      }

      // Types other than these four leave the colour unchanged.
      switch (type)
      {
        case WSLogType.Normal:
        case WSLogType.Received:
          indicator.color = Colors.ForestGreen;
          break;

        case WSLogType.Warning:
          indicator.color = Colors.DarkOrange;
          break;

        case WSLogType.Error:
          indicator.color = Color.red;
          break;
      }
    }

    public void SetEA(TorleLix torlelix)
    {
      this.torlelix = torlelix;
    }

    void StartTimer()
    {
      if (!_enableTimer)
      {
        _timer = 0f;
        _enableTimer = true;
      }
    }

    public void OnClick()
    {
      Singleton<ESMonitor>.I.Toggle();
      esMonitorItem?.OnClick();
    }

    internal void ToggleIcon(MonitorEventType type)
    {
      var monoBehaviour = Api.ApiHelper.helper;

      switch (type)
      {
        default:
          return;

        case MonitorEventType.Send:
          sendIcon.gameObject.SetActive(true);
          // Hides the icon again after one second, provided the icon still exists.
          monoBehaviour.Invoke(() =>
          {
            if (sendIcon != null)
            {
              sendIcon.gameObject.SetActive(false);
            }
          }, 1f);
          break;

        case MonitorEventType.Receive:
          receiveIcon.gameObject.SetActive(true);
          monoBehaviour.Invoke(() =>
          {
            if (receiveIcon != null)
            {
              receiveIcon.gameObject.SetActive(false);
            }
          }, 1f);
          break;
      }
    }

    internal void SetPing(string ping, bool bad)
    {
      pingText.text = ping;
      pingText.color = Singleton<ESManager>.I.GetColorForPing(bad);
    }
  }
}
