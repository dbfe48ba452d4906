/*
 * Displays a scrolling list of log lines, either for one ESMonitorItem or for a supplied list of
 * all logs. Show binds the item, resets the stripe index, rebuilds rows from the item's logs and
 * scrolls to the bottom. Incoming lines go through the public AddLog filter. The private AddLog
 * trims the list, instantiates a LogItemView row and scrolls. OpenLog shows one line in full in a
 * separate panel.
 */
using System.Collections.Generic;
using MelraRa;
using MelraRa.ObnoLio;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Utils;

public class ESLogView : MonoBehaviour
{
    public Text title;
    public LogItemView logItemViewPrefab;
    public ScrollRect logsRect;

    public GameObject selectedLogPanel;
    public TMP_InputField selectedLogText;
    ESMonitorItem _eaView;
    int _logIndex;

    public void Show(ESMonitorItem eaView)
    {
        selectedLogPanel.SetActive(false);
        this.gameObject.SetActive(true);
        this._eaView = eaView;
        this._logIndex = 0;

        this.UpdateView();

        // A vertical normalized position of 0 is the bottom of a ScrollRect, so the newest lines
        // are in view.
        this.logsRect.normalizedPosition = new Vector2(this.logsRect.normalizedPosition.x, 0);
    }

    /// <summary>
    /// With the all-logs toggle off, a line is shown only when its device's MAC matches the bound
    /// item's; two null devices also match. This path expects _eaView to have been set by Show.
    /// </summary>
    public void AddLog([CanBeNull] TorleLix soroban, string message)
    {
        if (Singleton<ESMonitor>.I.allLogsToggle.isOn)
        {
            AddLog(message);
        }
        else if (_eaView.torlelix?.MAC == soroban?.MAC)
        {
            AddLog(message);
        }
    }

    private void UpdateView()
    {
        this.logsRect.content.transform.DestroyAllChildren();

        if (_eaView != null)
        {
            foreach (var eaViewLog in _eaView.logs)
            {
                this.AddLog(eaViewLog);
            }
            
            title.text = _eaView.GetTitle();
        }  
    }

    internal void UpdateView(List<string> allLogs)
    {
        this.logsRect.content.transform.DestroyAllChildren();

        foreach (var eaViewLog in allLogs)
        {
            this.AddLog(eaViewLog);
        }
        
        title.text = "All";
    }

    /// <summary>
    /// ClampChildCount(500) runs before each row is added. _logIndex keeps counting across appends,
    /// so the alternating row backgrounds stay consistent.
    /// </summary>
    void AddLog(string text)
    {
        this.logsRect.content.transform.ClampChildCount(500);

        LogItemView logItemView = Instantiate(logItemViewPrefab, this.logsRect.content.transform);

        logItemView.UpdateView(text, _logIndex++);

        logsRect.ScrollToBottom();
    }

    public void OpenLog(string text)
    {
        selectedLogPanel.SetActive(true);
        selectedLogText.text = text;
    }

    public void Hide()
    {
        // Deactivating the parent as well closes the whole container that holds this view.
        this.transform.parent.gameObject.SetActive(false);
        this.gameObject.SetActive(false);
    }
}
