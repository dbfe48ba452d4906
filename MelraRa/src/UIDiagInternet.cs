/*
 * Runs connection diagnostics with the Crosstales online-check tools. StartDiagnostic resets the
 * texts and turns on endless online checks in mode 0, which uses the public check endpoints. Each
 * completed check switches the mode: after mode 0 it moves to mode 1, which checks only the app
 * server, and refreshes at once; after mode 1 it returns to mode 0. The checks therefore alternate
 * while the panel is enabled. Mode 0 results set the online status and start a speed test; mode 1
 * results show or hide the server warning.
 */
using Crosstales.OnlineCheck;
using Crosstales.OnlineCheck.Data;
using Crosstales.OnlineCheck.Tool;
using System;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class UIDiagInternet : MonoBehaviour
{
    public PingCheck pingCheck;
    public OnlineCheck onlineCheck;
    public SpeedTest speedCheck;
    public Text internetStatusText;
    public Text internetSpeedText;
    public Text sorobanPingText;
    public CustomCheck sorobanCustomCheck;
    public CustomCheck sorobanTestCustomCheck;

    string internetStatus;
    string speedStatus;
    string pingStatus;
    /// <summary>
    /// 0 means the general internet checks and 1 means the server-only custom check.
    /// </summary>
    int _checkMode;
    /// <summary>
    /// Result of the last mode 0 check. It decides whether a failed server check is reported as
    /// unstable or as no connection.
    /// </summary>
    bool online;

    void Start()
    {
        pingCheck.OnPingCompleted += PingCheckOnOnPingCompleted;
        onlineCheck.OnOnlineStatusChange += OnOnlineStatusChange;
        onlineCheck.OnOnlineCheckComplete += OnOnlineCheckComplete;
        speedCheck.OnTestCompleted += SpeedCheckOnOnTestCompleted;
    }

    void SetCheckMode(int mode)
    {
        _checkMode = mode;
        if (mode == 0)
        {
            onlineCheck.Apple = true;
            onlineCheck.Microsoft = true;
            onlineCheck.Google204 = true;
            onlineCheck.GoogleBlank = true;
            onlineCheck.Ubuntu = true;
            onlineCheck.CustomCheck = null;
        }
        else
        {
            onlineCheck.Apple = false;
            onlineCheck.Microsoft = false;
            onlineCheck.Google204 = false;
            onlineCheck.GoogleBlank = false;
            onlineCheck.Ubuntu = false;
            // The test-server check is chosen when the server URL contains "api-test.".
            if (Api.ApiHelper.serverUrl.Contains("api-test."))
                onlineCheck.CustomCheck = sorobanTestCustomCheck;
            else
                onlineCheck.CustomCheck = sorobanCustomCheck;
        }
    }

    private void OnOnlineCheckComplete(bool isconnected, NetworkReachability networkreachability)
    {
        OnOnlineStatusChange(isconnected);
        // The server check is refreshed only while this component is active; otherwise the mode
        // resets to 0.
        if (_checkMode == 0 && isActiveAndEnabled)
        {
            SetCheckMode(1);
            onlineCheck.Refresh();
        }
        else
            SetCheckMode(0);
    }

    public void StartDiagnostic()
    {
        SetCheckMode(0);
        SetDefault();
        UpdateView();
        onlineCheck.EndlessMode = true;
        // The ping handler is empty, so the ping result never changes the shown text.
        pingCheck.Ping("learning-center.example");
    }

    void SetDefault()
    {
        internetStatus = "";
        speedStatus = "";
    }

    private void OnOnlineStatusChange(bool isconnected)
    {
        if (_checkMode == 0)
        {
            internetStatus = isconnected ? "Online".AddColorTag(Color.green) : "Offline".AddColorTag(Color.red);

            if (isconnected)
                speedCheck.Test();
            online = isconnected;
        }
        else
        {
            // The server line is shown only when the server check fails. It says
            // "unstable_connection" if the general check was online and "no_connection" otherwise,
            // and a missing translation becomes empty text.
            sorobanPingText.gameObject.SetActive(!isconnected);
            if (!isconnected)
                pingStatus = Session.GetLanguageString(online ? "unstable_connection" : "no_connection") ?? "";
        }
        UpdateView();
    }

    private void PingCheckOnOnPingCompleted(string host, string ip, float time)
    {
    }

    private void SpeedCheckOnOnTestCompleted(string url, long datasize, double duration, double speed)
    {
        var mbps = SpeedTest.Instance.LastSpeedMBps;
        // The labels treat speed as bits per second. For example, 2,000,000 gives "2.000 Mbps" and
        // 2000 kbit/s, which turns green.
        speedStatus = $"{Session.GetLanguageString("connection_speed")} {mbps:N3} MBps ({speed / 1000000d:N3} Mbps)";

        // The threshold is 128 kbit/s. For example, 100,000 gives 100 kbit/s, so the text turns
        // red and the dialog shows "100.0 kbit/s".
        if ((speed / 1000) >= 128)
            speedStatus = speedStatus.AddColorTag(Color.green);
        else
        {
            speedStatus = speedStatus.AddColorTag(Color.red);
            // The dialog has no callbacks and only an OK button.
            UIPrimeController.GoConfirmPanel(null, null, $"{Session.GetLanguageString("low_connection_speed")}\n{speed / 1000:N1} kbit/s", Session.GetLanguageString("OkText"));
        }

        UpdateView();
    }

    private void UpdateView()
    {
        internetStatusText.text = internetStatus;
        internetSpeedText.text = speedStatus;
        sorobanPingText.text = pingStatus;
    }

    void OnDisable()
    {
        // Stops the repeating checks that StartDiagnostic turned on.
        onlineCheck.EndlessMode = false;
    }

    public void ChangePingText(string str)
    {
        // Only stores the text; it appears at the next UpdateView.
        pingStatus = Session.GetLanguageString(str) ?? "";
    }
}
