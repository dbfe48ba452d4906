/*
 * Keeps one TorleLix per MAC in a private map and drives all of them from this singleton
 * component. Connect and its wrappers create or reuse entries, and Disconnect removes them and
 * tears down their sockets and requests. Update advances per-device timers, sends KeepAlive to
 * every device about every 0.2 s, and pings the shared web-socket API or refreshes its channel.
 * Task, colour, power-off and unassign calls fan out through ApplyToAll or ApplyToMAC. A MAC
 * reported as owned by another client is quarantined, together with its IP, for
 * QuarantineValiditySec, and entries expire lazily when checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Api;
using Api.Types;
using AR.Utils;
using MelraRa.ESLocalScanner;
using UnityEngine.Networking;
using MelraRa.UI;
using MelraRa.Utils;
using MelraRa.WebSocketHelper;
using JetBrains.Annotations;
using TeacherPro;
using UnityEngine;
using Utils;
using Cysharp.Threading.Tasks;
using Types = MelraRa.WebSocketHelper.Types;

namespace MelraRa
{
  /// <summary>
  /// Singleton manager that owns every TorleLix keyed by MAC and fans out commands, timers and
  /// notifications to them.
  /// </summary>
  public class ESManager : Singleton<ESManager>, IESEvents
  {
    /// <summary>
    /// How long, in realtime seconds, a MAC or IP stays blocked after AddToOwnerByOther. Expired
    /// entries are only dropped when CheckOwnedByOther or CheckOwnedByOtherForIp reads them.
    /// </summary>
    internal const float QuarantineValiditySec = 120f;

    public IReadOnlyDictionary<string, TorleLix> Torlelixs => torlelixs;
    
    /// <summary>
    /// Keyed by MAC. Entries are added only by Connect and removed only by Disconnect.
    /// </summary>
    private Dictionary<string, TorleLix> torlelixs = new Dictionary<string, TorleLix>();
    public Dictionary<string, bool> noUpdatedTorleLixs = new Dictionary<string, bool>();

    public Dictionary<string, bool> motoHoursExpiredTorleLixs = new Dictionary<string, bool>();

    /// <summary>
    /// Default sequence for SendTestTask, split on spaces into signed step values.
    /// </summary>
    public string example = "+1 +1";
    public int overrideMacsCount = 1;

    public bool suppressDuplicateLogs = true;
    public bool notShowInactiveTorleLixInLog = true;

    private float serverPingTime = 1.5f;
    private float updateChannelTime = 60f;

    public static float TICK_INTERVAL => 0.2f;

    public static Action OnLoaded;

    public GameObject esUI;
    public ESNotification abacusNotification;
    public GameObject connectingNotification;

    [Header("Debug")]
    public bool overrideSavedTorleLixs;
    public bool useFromLast;
    public List<string> overrideMacs;
    
    public bool notShowWsLogs;

    private float timer;
    private float serverPingTimer;
    private float updateChannelTimer;

    /// <summary>
    /// Measured from the moment Start ran, not from when the application launched.
    /// </summary>
    public static float timeSinceLoad => Time.realtimeSinceStartup - timeLoaded;

    /// <summary>
    /// All these queries are false whenever TorleLix is turned off, whatever the devices report.
    /// </summary>
    public bool IsConnectedAny => ESConfig.TorleLixOn && torlelixs?.Any(pair => pair.Value.IsConnected) == true;
    public bool IsTimeSynchedAny => ESConfig.TorleLixOn && torlelixs?.Any(pair => pair.Value.TimeSynched) == true;

    public bool IsSelectedConnected =>
      ESConfig.TorleLixOn && torlelixs?.Any(pair =>
        pair.Value.MAC == ESConfig.LastMAC && pair.Value.IsConnected) == true;

    [CanBeNull]
    public TorleLix Selected =>
      ESConfig.TorleLixOn && torlelixs.ContainsKey(ESConfig.LastMAC) ? torlelixs[ESConfig.LastMAC] : null;

    public bool IsConnectedAll => ESConfig.TorleLixOn && torlelixs?.All(pair => pair.Value.IsConnected) == true;

    private static float timeLoaded;
    /// <summary>
    /// Popups are allowed when there is no Session, when TorleLix is on, or when a user email is
    /// set.
    /// </summary>
    internal bool ShowPopups => Session.NoInstance() || ESConfig.TorleLixOn ||
                              !string.IsNullOrEmpty(Session.I.CurrentEmail);

    [NonSerialized] public bool Pause = false;
    /// <summary>
    /// Only the Network type produces an instance. Any other connection type returns null, and the
    /// name and Bluetooth address are not used for it.
    /// </summary>
    public TorleLix GetTorleLixForSetup(string name, string bluetoothAddress, WebSocketHelper.EsConnectionType connectionType)
    {
      switch (connectionType)
      {
        case WebSocketHelper.EsConnectionType.Network:
          return GetTorleLixForWiFiSetup(name);
      }

      return null;
    }

    
    /// <summary>
    /// The adapter is built with an empty MAC and is not added to the map, so Torlelixs, GetByMac
    /// and ApplyToAll do not see it.
    /// </summary>
    private TorleLix GetTorleLixForWiFiSetup(string ssid)
    {
      return new TorleLix(string.Empty, this, true)
      {
        SSID = ssid,
        ConnectionType = WebSocketHelper.EsConnectionType.Network
      };
    }

    public TorleLix ConnectByMac(string mac, string ip = "", int delay = 0,
      Action<TorleLix, bool> callback = null,
      bool forceReconnect = true,
      float lastReceiveTime = 0)
    {
      // Passes forceReconnect as given, so an already connected device is reconnected unless the
      // caller passes false.
      return Connect(mac, ip, delay, callback, forceReconnect, lastReceiveTime,
        true, WebSocketHelper.EsConnectionType.Network, "");
    }

    public TorleLix ConnectByServerStatus(ServerStatusCommand command)
    {
      // Creates or reuses the entry without connecting, then sets the state to IP updating and
      // connects straight to the IP the server reported.
      var soroban = Connect(command.mac, command.lIP, connectImmediately: false);
      soroban.tickFSM = TickFSMstate.IpUpdating;
      soroban.IsActive = true;
      soroban.ConnectByIP(command.lIP, command.localScan);
      ESDebug.Log(soroban, "Connect from server status: " + command.ToJson());
      return soroban;
    }

    /// <summary>
    /// Creates the entry on first use and reuses it afterwards, so there is one TorleLix per MAC.
    /// Throws on a null or empty mac.
    /// </summary>
    public TorleLix Connect(string mac, string ip, int delay = 0, Action<TorleLix, bool> callback = null,
      bool forceReconnect = true, float lastReceiveTime = 0,
      bool connectImmediately = true,
      WebSocketHelper.EsConnectionType connectionType = WebSocketHelper.EsConnectionType.Network,
      string bluetoothName = "")
    {
      // The empty check runs before any map access, so no entry is ever stored under an empty key.
      if (string.IsNullOrEmpty(mac))
        throw new ArgumentException("mac cannot be null or empty", nameof(mac));
      if (!torlelixs.ContainsKey(mac))
        torlelixs.Add(mac, new TorleLix(mac, string.Empty, this)
        {
          ConnectionType = connectionType
        });
      var torlelix = torlelixs[mac];
      // Only a positive lastReceiveTime overwrites the stored one, so the default of 0 keeps the
      // existing value.
      if (lastReceiveTime > 0)
        torlelix.LastReceiveTime = lastReceiveTime;
      OnMacConnecting?.Invoke(torlelix, mac);
      // The non-short-circuit OR is true when the device is disconnected or a reconnect is forced.
      // The callback runs only when no connection attempt is made. For example, connected,
      // forceReconnect false gives false, so the callback fires with true at once; disconnected
      // gives true, so a connect starts and the callback is not called.
      if (connectImmediately && (!torlelix.IsConnected | forceReconnect))
      {
        // With a delay, the connecting indicator is shown only when the deferred connect fires.
        if (delay == 0)
          Connect();
        else
          this.Invoke(() =>
          {
            Connect();
            ShowConnecting();
          }, delay);
      }
      else
        callback?.Invoke(torlelix, true);

      return torlelix;

      // Only Network connections open here. For other types the entry is registered but no socket
      // is opened.
      void Connect()
      {
        if (connectionType == WebSocketHelper.EsConnectionType.Network)
          torlelix.Connect(ip);
      }
    }

    public TorleLix ConnectByUrl(string mac, string url)
    {
      // connectImmediately is false so Connect does not also open a connection by IP before the
      // URL connection starts.
      var soroban =
        Connect(mac, url, connectionType: WebSocketHelper.EsConnectionType.Network, connectImmediately: false);
      soroban.ConnectByUrl(url);
      return soroban;
    }
    public void ConnectAndApplyToMac(string mac, Action<TorleLix> callback)
    {
      // forceReconnect is false, so the callback runs only when the device is already connected.
      // Otherwise a connect starts and the callback is dropped.
      ConnectByMac(mac, "", 0, (soroban, b) =>
      {
        callback?.Invoke(soroban);
      }, false);
    }

    public int GetLastDigits()
    {
      // Returns 0 when nothing is selected or TorleLix is off.
      return Selected?.digits ?? 0;
    }

    public void DisconnectByMac(string mac)
    {
      ApplyToMAC(mac, Disconnect);
    }
    
    /// <summary>Per-device random seal key, persisted in PlayerPrefs.</summary>
    internal static byte[] DeviceLocalSealKey()
    {
      // The key is kept across sessions in PlayerPrefs. A stored value that is not valid Base64
      // falls through and is replaced with a new key.
      var s = UnityEngine.PlayerPrefs.GetString("EaSealKey", "");
      if (!string.IsNullOrEmpty(s))
      {
        try
        {
          return Convert.FromBase64String(s);
        }
        catch (FormatException)
        {
        }
      }
      // 32 bytes from the cryptographic generator. They are saved before being returned, so later
      // calls read the same key back.
      var bytes = new byte[32];
      using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create())
        rng.GetBytes(bytes);
      UnityEngine.PlayerPrefs.SetString("EaSealKey", Convert.ToBase64String(bytes));
      UnityEngine.PlayerPrefs.Save();
      return bytes;
    }

    public void Disconnect(TorleLix soroban)
    {
      if (soroban == null)
        return;
      DebugEx.Log(("Disconnect:" + soroban.MAC).AddColorTag(Color.red));
      if (torlelixs.ContainsKey(soroban.MAC))
      {
        // Removes the entry only when the map still holds an adapter with the same Title. A
        // disconnect on a replaced instance must not evict its successor, but the teardown below
        // still runs on the instance that was passed in.
        if (torlelixs[soroban.MAC].Title == soroban.Title)
          torlelixs.Remove(soroban.MAC);
        else
          DebugEx.LogWarning("Disconnect on a superseded adapter ignored for the map: " + soroban.Title);
      }

      soroban.StopKeepAlive();
      // Everything after this runs whether or not the entry was in the map. The request helper and
      // socket links are cut in both directions so late replies find no owner.
      soroban.deleted = true;
      if (soroban.requestHelper != null)
      {
        soroban.requestHelper.ClearRequests();
        soroban.requestHelper.torlelix = null;
        soroban.requestHelper = null;
      }
      soroban.testStepGame?.DeInit();
      if (soroban.webSocket != null)
      {
        soroban.webSocket.ForceCloseAsync();
        soroban.webSocket.Deleted = true;
        soroban.webSocket.ResetCallback();
      }

      HideConnecting();
    }

    internal Color GetColorForPing(bool bad)
    {
      return bad ? Color.red : Color.green;
    }

    /// <summary>
    /// A null or empty array falls back to the space-separated "example" field.
    /// </summary>
    public void SendTestTask(string[] seq = null)
    {
      // With the default example "+1 +1", seq becomes ["+1", "+1"].
      if (seq == null || seq.Length == 0)
        seq = example.Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries);
      // SendEATask below reads sequence, timeoutCheck, timeoutHint and timeoutsMultipliers, so
      // these set the task's total timeout. With the default example this comes to 4000.
      var game = new TaskGame(3f)
      {
        sequence = seq,
        timeoutHint = 0,
        timeoutCheck = 2000,
        timeoutsMultipliers = new[] {1},
        testHash = ESUtils.GetHash()
      };
      SendEATask(game);
      // The stats panel is given the same game object, so it sees the options that SendEATask
      // filled in.
      var panel = Singleton<TProUIManager>.I?.GetPanel<StatGamePanel>();
      if (panel != null)
      {
        panel.SetGame(game);
      }
    }

    public void ApplyToAll(Action<TorleLix> action, Func<TorleLix, bool> predicate = null)
    {
      // A null predicate is passed through to ForEach as is. ApplyToMAC supplies a MAC equality
      // predicate through this path.
      torlelixs?.ForEach(action, predicate);
    }

    public void DisconnectAll()
    {
      ApplyToAll(soroban => DisconnectByMac(soroban.MAC));
    }

    [CanBeNull]
    public TorleLix GetByMac([CanBeNull] string mac)
    {
      if (string.IsNullOrEmpty(mac))
        return null;
      torlelixs.TryGetValue(mac, out var soroban);
      return soroban;
    }

    [CanBeNull]
    internal static TorleLix GetByIP(string ip)
    {
      if (string.IsNullOrEmpty(ip))
        return null;
      var instance = Singleton<ESManager>.I;
      if (instance == null)
        return null;
      return instance.torlelixs.Values.FirstOrDefault(x => x.ip == ip);
    }

    public void ApplyToMacs(IEnumerable<string> macs, Action<TorleLix> action)
    {
      foreach (var mac in macs)
        ApplyToMAC(mac, action);
    }

    public void ApplyToMAC(string mac, Action<TorleLix> action)
    {
      ApplyToAll(action, soroban => soroban.MAC == mac);
    }

    public List<TorleLix> GetAllActive()
    {
      return torlelixs?.Where(pair => pair.Value.IsActive).Select(pair => pair.Value).ToList();
    }

    public List<TorleLix> GetConnectedAll()
    {
      return torlelixs.Where(pair => pair.Value.IsConnected).Select(x => x.Value).ToList();
    }

    public List<string> GetConnectedAllMacs()
    {
      return torlelixs.Where(pair => pair.Value.IsConnected).Select(pair => pair.Value.MAC).ToList();
    }

    public void PowerOff(string mac)
    {
      ApplyToMAC(mac, soroban => soroban.BeginPowerOffTeardown());
    }

    public void PowerOffAll()
    {
      // Only devices in Connected mode are told to power off. ApplyToMAC used by PowerOff has no
      // such mode filter.
      ApplyToAll(soroban => soroban.BeginPowerOffTeardown(), soroban => soroban.mode == ESMode.Connected);
    }

    private void KeepAlive()
    {
      ApplyToAll(soroban => soroban.KeepAlive());
    }

    private void Awake()
    {
      // Another live instance wins, and this duplicate destroys its own GameObject before
      // registering any handlers.
      if (Singleton<ESManager>.CheckInstanceStatic(false) && Singleton<ESManager>.I != this)
      {
        Destroy(gameObject);
        return;
      }

      Singleton<ESManager>.SetInstance(this);
      DebugEx.Log("[TorleLix] BUILD conn-hardening 2026-07-13r9"
        + " [B1 B2 B4 B7 B8 staleD2-reclaim teardown-STATE-poll+TEARDOWN-WIDE-gengate(all-ingress,top,fail-closed)+OnOpen-contain+admission-seal boundedstart-progress]"
        + " telemetry-v2.1");
      DebugEx.Log("[TorleLix] CFG " + nameof(suppressDuplicateLogs) + "=" + suppressDuplicateLogs + " "
        + nameof(notShowInactiveTorleLixInLog) + "=" + notShowInactiveTorleLixInLog);

      // These handlers are attached once per surviving instance. They drive the connected popup
      // and the not-found dialog.
      OnConnected += ShowConnectPopup;
      OnConnectingError += ShowNotFoundError;
      TProApp.Init();
    }

    private void OnApplicationQuit()
    {
      TProApp.Close();
    }

    private void ShowConnectPopup(TorleLix torlelix)
    {
      HideConnecting();
      // The popup shows only for a device that has never connected before and is not yet in
      // Connected mode.
      if (torlelix.connectedCount == 0 && torlelix.mode != ESMode.Connected)
        ShowConnectPopup("MAC: " + torlelix.MAC);
    }

    public override void Start()
    {
      base.Start();
      OnLoaded?.Invoke();
      if (Telemetry.EAnomalyConfig.Enabled && Telemetry.EAnomalyConfig.BootstrapInProduction
          && Telemetry.EAnomalyMonitor.I == null)
      {
        // The anomaly spool lives under persistentDataPath and is sealed with the per-device key.
        // It starts only when enabled for production and no monitor exists yet.
        Telemetry.EAnomalyMonitor.BootDefault(Path.Combine(Application.persistentDataPath, "eanomaly-spool"), DeviceLocalSealKey());
      }
      if (DevConfig.UseSimulator)
        Utils.TorlelixSimLauncher.StartIfConfiguredAsync().Forget();
      // Outside the editor duplicate-log suppression is forced on, whatever the inspector value
      // is.
      if (!Application.isEditor)
        suppressDuplicateLogs = true;
      timeLoaded = Time.realtimeSinceStartup;
    }

    public void UnAssignAll()
    {
      ApplyToAll(soroban => soroban.UnAssign());
    }

    public void SendEATask(TaskGame game, string[] macs = null)
    {
      int[] intArray;
      // Multiply mode pairs operations and sends their products. For example, operations 3, 4, 2,
      // 5 give [12, 10], and sequence is rewritten to ["+12", "+10"].
      if (game.multiply)
      {
        var list = new List<int>();
        for (var i = 0; i < game.rawSequence.operations.Length; i += 2)
          list.Add(game.rawSequence.operations[i].GetNumber() * game.rawSequence.operations[i + 1].GetNumber());
        intArray = list.ToArray();
        game.sequence = intArray.Select((int i) => i > 0 ? $"+{i.ToString()}" : i.ToString()).ToArray();
      }
      else
      {
        var currentSum = 0;
        // Otherwise each entry is parsed and a running sum is sent. For example, ["+1", "+1",
        // "-3"] becomes [1, 2, -1].
        intArray = game.sequence.Select(i => currentSum += int.Parse(i)).ToArray();
      }

      float timeoutTask = 0;
      // Each step adds timeoutCheck times its multiplier, and steps past the multipliers array use
      // 1. For example, two steps with timeoutCheck 2000 and multipliers [1] give 2000 + 2000 =
      // 4000.
      for (var i = 0; i < game.sequence.Length; i++)
      {
        var multiplier = i < game.timeoutsMultipliers.Length ? game.timeoutsMultipliers[i] : 1;
        timeoutTask += game.timeoutCheck * multiplier;
      }
      // Hint time is added only when the multipliers sum to less than 10 and the task is not
      // inString. It adds timeoutHint once per step.
      if (game.timeoutsMultipliers.Sum() < 10)
        timeoutTask += game.inString ? 0 : game.sequence.Length * game.timeoutHint;

      ushort timeoutHint = game.timeoutHint;
      // In-mind tasks send only the final running value, with 1 when the sequence is empty. The
      // whole budget becomes one check with no hint, and the total is cast to ushort.
      if (game.inMind)
      {
        timeoutHint = 0;
        game.timeoutCheck = (ushort) timeoutTask;
        intArray = new[] {intArray.Length > 0 ? intArray[intArray.Length - 1] : 1};
        game.timeoutsMultipliers = new[] {1};
      }

      // The start time is in milliseconds since the Unix epoch, as the log line below formats it,
      // so endTime adds the total in milliseconds.
      var endTime = game.GetStartTime() + (ulong) timeoutTask;
      var testTaskOptions = new TestTaskOptions
      {
        sequence = intArray,
        startTime = game.GetStartTime(),
        timeoutHint = timeoutHint,
        timeoutCheck = game.timeoutCheck,
        timeoutsMultipliers = game.timeoutsMultipliers,
        inString = game.inString,
        testHash = game.testHash,
        endTime = endTime
      };
      game.options = testTaskOptions;
      DebugEx.Log($"Task start at {new DateTime(1970, 1, 1).AddMilliseconds(testTaskOptions.startTime):T}");
      // A null macs sends to every device in the map. Otherwise only the listed MACs receive the
      // task, and MACs not in the map are skipped.
      if (macs == null)
        ApplyToAll(soroban => soroban.SendTestTask(testTaskOptions));
      else
        ApplyToMacs(macs, soroban => soroban.SendTestTask(testTaskOptions));
    }

    public void StopEATask(string[] macs)
    {
      ApplyToMacs(macs, x => x.SendStopTestClass1());
    }

    public void SetColors(WebSocketHelper.ColorsEA colors)
    {
      ApplyToAll(soroban => soroban.SetColors(colors));
    }

    public void DisableHintAll()
    {
      ApplyToAll(soroban => soroban.DisableHint());
    }

    internal void SetColors(int value)
    {
      SetColors(new WebSocketHelper.ColorsEA(value));
    }

    internal void UnAssignByMac(string mac)
    {
      ApplyToMAC(mac, soroban =>
      {
        soroban.UnAssign(b =>
        {
          // Disconnects only when the unassign reports success.
          if (b == true)
            DisconnectByMac(mac);
        });
      });
    }

    internal void SendEATask(TaskGame game, [CanBeNull] string mac)
    {
      // A null or empty MAC sends nothing. It is not treated as "all devices", unlike the array
      // overload.
      if (!string.IsNullOrEmpty(mac))
        SendEATask(game, new[] {mac});
    }

    private void Update()
    {
      if (Input.GetKeyDown(KeyCode.Q) && Application.isEditor)
        DevConfig.reconnectNextRequest = true;
      // The manager timers use unscaled time, so they keep running when time scale is 0. Device
      // timers below get scaled deltaTime.
      timer += Time.unscaledDeltaTime;
      serverPingTimer += Time.unscaledDeltaTime;
      updateChannelTimer += Time.unscaledDeltaTime;
      ApplyToAll(soroban => { soroban.UpdateTimer(Time.deltaTime); });
      // The timer resets to 0 rather than subtracting, so the overshoot past 0.2 s is dropped each
      // tick.
      if (timer >= TICK_INTERVAL)
      {
        timer = 0f;
        KeepAlive();
      }

      // The channel refresh also restarts the ping timer and returns, so no ping is sent in the
      // same frame as a refresh.
      if (updateChannelTimer >= updateChannelTime)
      {
        serverPingTimer = 0;
        updateChannelTimer = 0;
        UtilsApi.wsApi.UpdateChannel();
        return;
      }

      if (serverPingTimer >= serverPingTime)
      {
        serverPingTimer = 0;
        UtilsApi.wsApi.KeepAlive();
      }
    }

    private void OnDestroy()
    {
      // A duplicate destroyed in Awake returns here, so the live instance's devices and socket are
      // left open.
      if (Singleton<ESManager>.I != this)
        return;
      DebugEx.Log("Destroy ESManager".AddColorTag(Color.red));
      DebugEx.Log(nameof(DevConfig.noCloseTorleLixs) + ": " + DevConfig.noCloseTorleLixs);
      // DevConfig.noCloseTorleLixs keeps device connections open on destroy, but the shared API
      // socket is closed either way.
      if (!DevConfig.noCloseTorleLixs)
        DisconnectAll();
      UtilsApi.wsApi.ForceCloseAsync();
    }

    public Action<TorleLix> OnConnected { get; set; }
    public Action<TorleLix, int> OnConnectingError { get; set; }
    public Action<TorleLix, bool> OnConnectionChanged { get; set; }
    public Action<TorleLix> OnDisconnect { get; set; }
    public Action<TorleLix, int> OnDigitsChanged { get; set; }
    public Action<TorleLix, Msg<Types.MyState>> OnMyState { get; set; }
    public Action<TorleLix, Msg<Types.ReadSSID>> OnReadSSID { get; set; }
    public Action<TorleLix, Msg<Types.SetModeAck>> OnSetModeAck { get; set; }
    public Action<TorleLix, Msg<Types.EStatus>> OnStatus { get; set; }
    public Action<TorleLix, Msg<TestClass1Ack>> OnTestClass1Ack { get; set; }
    public Action<TorleLix, Msg<Types.TestClass1Stats>> OnGetStat { get; set; }
    public Action<TorleLix, bool> OnPowerOff { get; set; }
    public Action<TorleLix, Msg<Types.TestClass1Summary>> OnGetSummary { get; set; }
    public Action<TorleLix, byte, sbyte> OnGetBatteryAndWiFi { get; set; }
    public Action<TorleLix, string> OnMacConnecting { get; set; }
    public Action<TorleLix, string> OnIpConnecting { get; set; }
    public Action<TorleLix, TorleLixRequest> OnSend { get; set; }
    public Action<TorleLix, Types.TorleLixBaseResponse> OnReceive { get; set; }
    public Action<TorleLix, float> OnPingUpdated { get; set; }
    public Action<TorleLix, float> OnLastReceiveUpdated { get; set; }
    public Action<TorleLix, WSLogType, string> OnLogMessage { get; set; }
    public Action<TorleLix, float> OnTimeSynched { get; set; }
    public Action<TorleLix, TestStepState> OnTestStateChanged { get; set; }
    public Action<TorleLix, Msg<Types.EStatus>> OnStatusStep { get; set; }
    public Action<TorleLix, Types.TestFlags> OnTestFlagChanged { get; set; }
    public Action<TorleLix, uint> OnStart { get; set; }
    public Action<TorleLix, int> OnStepChanged { get; set; }
    public Action<TorleLix, bool, int> OnLessonStateEnding { get; set; }
    public Action<TorleLix, bool> OnAssigned { get; set; }
    public Action<TorleLix, int, float> OnStepCorrect { get; set; }
    public Action<TorleLix, int, float> OnStepHint { get; set; }
    public Action<TorleLix, int> OnButtonPressed { get; set; }

    public void ShowConnecting()
    {
      if (connectingNotification != null)
        connectingNotification.SetActive(true);
    }

    public void HideConnecting()
    {
      if (connectingNotification != null)
        connectingNotification.SetActive(false);
    }

    public void ShowNotSetupError([CanBeNull] TorleLix torlelix, Action callback)
    {
      if (abacusNotification != null)
        abacusNotification.Show(Session.GetLanguageString("AbacusNotSetup"), torlelix?.MAC + "\n" + Session.GetLanguageString("AbacusNotSetupHint").Trim(),
          AbacusState.NotFound, callback, 0);
    }

    public void ShowSuccess()
    {
      if (abacusNotification != null)
        abacusNotification.Show(Session.GetLanguageString("AbacusSaved"), string.Empty, AbacusState.Connected, null, 3);
    }

    public void ShowConnectPopup(string text)
    {
      if (abacusNotification != null)
        abacusNotification.Show(Session.GetLanguageString("AbacusConnected"), text, AbacusState.Connected, null, 3);
    }

    internal void LogoutAll()
    {
      UnAssignAll();
      DisconnectAll();
      LocalScanManager.Stop();
    }

    private void ShowNotFoundError(TorleLix torlelix, int errorCount)
    {
      // Shown only after 10 or more errors, more than 60 s after the device was created, and while
      // needConnectionError is set.
      if (torlelix.needConnectionError && errorCount >= 10 && Time.realtimeSinceStartup - torlelix.createdTime > 60f)
      {
        // The flag is cleared before the teacher-app check, so the dialog is shown at most once
        // per device, and never in the teacher app.
        torlelix.needConnectionError = false;
        HideConnecting();
        if (Session.IS_TEACHER_APP) return;
        abacusNotification.Show(Session.GetLanguageString("AbacusNotFound"), "MAC: " + ESConfig.LastMAC + "\n" + Session.GetLanguageString("AbacusNotFoundHint"),
          AbacusState.NotFound, () => WiFiSetup.ShowSetup(null), 0);
      }
    }
    
    internal void PowerOffHandle(TorleLix soroban)
    {
      // The device is marked disconnected and the event fires before Disconnect removes it from
      // the map and scan cache.
      soroban.IsConnected = false;
      ESDebug.LogWarning(soroban, "Torlelix(" + soroban.Title + "): " + "Powering Off".AddColorTag(Color.red));
      OnPowerOff?.Invoke(soroban, true);
      LocalScanManager.DeleteFromCache(soroban.MAC);
      Disconnect(soroban);
    }
    
    internal readonly Dictionary<string, float> ownedByOtherIps = new Dictionary<string, float>();
    private Dictionary<string, float> ownedByOtherTorleLixs = new Dictionary<string, float>();

    internal void AddToOwnerByOther(string MAC, string reasonKey = "OwnedByOtherError")
    {
      // The notification shows only when the MAC has no quarantine entry, so repeated reports
      // inside the window refresh the time without another popup.
      if (!ownedByOtherTorleLixs.ContainsKey(MAC))
      {
        abacusNotification.Show(MAC, Session.GetLanguageString(reasonKey), AbacusState.NotFound,
          ESButton.ShowSettings, 0);
      }
      ownedByOtherTorleLixs[MAC] = Time.realtimeSinceStartup;
      // The IP is looked up before DisconnectByMac, because after the entry is removed GetByMac
      // returns null and the IP can't be quarantined.
      var ip = GetByMac(MAC)?.ip;
      if (!string.IsNullOrEmpty(ip))
        ownedByOtherIps[ip] = Time.realtimeSinceStartup;
      DebugEx.LogWarning(MAC + " OwnedByOther");
      DisconnectByMac(MAC);
    }

    internal bool CheckOwnedByOther(string MAC)
    {
      if (string.IsNullOrEmpty(MAC))
        return false;
      if (ownedByOtherTorleLixs.TryGetValue(MAC, out var time))
      {
        // An entry counts for 120 s. For example, an entry stored at 100 s still blocks at 219 s
        // and is removed and allowed at 220 s.
        if ((Time.realtimeSinceStartup - time) < QuarantineValiditySec)
          return true;
        ownedByOtherTorleLixs.Remove(MAC);
        return false;
      }
      return false;
    }

    /// <summary>
    /// IP quarantine is checked first. When it does not block, the MAC of the device currently at
    /// that IP is checked, and an unknown IP gives a null MAC, which returns false.
    /// </summary>
    internal bool CheckOwnedByOtherForIp(string ip)
    {
      if (!string.IsNullOrEmpty(ip)
          && ownedByOtherIps.TryGetValue(ip, out var time))
      {
        if ((Time.realtimeSinceStartup - time) < QuarantineValiditySec)
          return true;
        ownedByOtherIps.Remove(ip);
      }
      var mac = GetByIP(ip)?.MAC;
      return CheckOwnedByOther(mac);
    }
  }
}
