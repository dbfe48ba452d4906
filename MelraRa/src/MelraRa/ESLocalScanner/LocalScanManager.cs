/*
 * Scans the local network for devices over websockets, using a Unity coroutine. Scan builds an
 * address queue, either from a /scanIps command-line argument or by expanding every local subnet.
 * It then starts a coroutine that pulls addresses through GetNextScanner, serving manual ones
 * first, and keeps a bounded number of LocalScanner probes in flight. Each time a probe finishes,
 * CheckResponse removes it; a probe that reported a MAC is stored in a MAC-keyed cache and
 * announced through OnFound, OnTorleLixFoundNew and any matching MacFinder. A Scan request made
 * during a running scan is parked and replayed by Update once ScanActive turns false. Stop sets
 * _forceStop, so the coroutine closes in-flight websockets and exits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MelraRa.Utils;
using UnityEngine;
using Utils;

namespace MelraRa.ESLocalScanner
{
  public static class LocalScanManager
  {
    public static Action<bool> OnScanChanged;
    public static Action<ScanResult> OnFound;
    public static Action OnEnd;
    public static Action<string> OnTorleLixFoundNew;
    public static Action<float, int> OnScanProgress; // progress [0-100], count found

    /// <summary>
    /// OnScanChanged fires only on an actual change of value, but every assignment of false raises
    /// OnEnd and tells the registered finders, even when the scan was already inactive.
    /// </summary>
    public static bool ScanActive
    {
      get => _scanActive;
      set
      {
        var prev = _scanActive;
        _scanActive = value;
        if (_scanActive != prev)
        {
          OnScanChanged?.Invoke(_scanActive);
        }

        if (!value)
        {
          OnEnd?.Invoke();

          // Notify all finders
          foreach (var kvp in macFinders)
          {
            if (macFinders.TryGetValue(kvp.Key, out var finder))
            {
              finder.OnEnd();
            }
          }

          // Finders are dropped after being told the scan ended, so each scan starts with none
          // registered.
          macFinders.Clear();
        }
      }
    }

    private const int scannersMax = 10;
    /// <summary>
    /// Keyed by the MAC that CheckResponse compares with scanner.MAC; a finder with a matching key
    /// receives the result and keeps the open websocket.
    /// </summary>
    public static Dictionary<string, Api.MacFinder> macFinders = new Dictionary<string, Api.MacFinder>(); // "findMac : MacFinder"

    //base
    private static List<string> autoIpList;
    private static List<string> manualIpList = new List<string>();

    /// <summary>
    /// Keyed by MAC, so a device found again replaces its entry. The cache outlives individual
    /// scans until Reset or DeleteFromCache.
    /// </summary>
    private static readonly Dictionary<string, ScanResult> _resultsCache = new Dictionary<string, ScanResult>();
    private static bool _scanActive;
    private static bool _needScan;
    private static int _cachedScanCount;
    /// <summary>
    /// Maximum number of probes in flight. It is fixed when scanCount is given, and otherwise
    /// recomputed after every wakeup of the coroutine.
    /// </summary>
    private static int _processingCount = 1;
    private static Coroutine _scanCoroutine;

    //processing
    private static List<LocalScanner> _processing; //Scanners for checking one IP (to prevent websocket congestion)
    /// <summary>
    /// Size of the automatic queue when the scan started; it is the denominator for both progress
    /// figures.
    /// </summary>
    private static int _startCount;
    private static bool _forceStop; // Stop scan immediately (close all websockets)

    // Timer
    private static int counter = 0;
    private static float _timer;
    private static float esLogChangeTime;

        /// <summary>
        /// Entry point. firstScanIp is moved into the manual queue, so it is probed before any
        /// automatic address, even when a scan is already running.
        /// </summary>
        public static void Scan(int scanCount = -1, string firstScanIp = "")
    {
      // /scanIps=a,b on the command line probes just these addresses instead of the local subnets.
      var ips = ApplicationEx.TryGetCmdArg("scanIps", out var scanIps) ? scanIps.Split(',').ToList() : WiFiEx.GetIPs();

      // With /scanIps a last known address outside them is not probed either.
      if (!string.IsNullOrEmpty(firstScanIp) && !manualIpList.Contains(firstScanIp) && (scanIps == null || ips.Contains(firstScanIp)))
      {
        AddIpToManualScan(firstScanIp);
      }
      
      // During a running scan only the latest scanCount is kept; Update replays it later with no
      // firstScanIp.
      if (_scanActive)
      {
        _cachedScanCount = scanCount;
        _needScan = true;
        return;
      }

      Api.ApiHelper.JsonInit();

      DebugEx.LogObject(ips);
      DebugEx.Log("LocalIPs: " + string.Join(", ", ips));

      // With /scanIps the listed addresses are probed as given, minus manual ones. Otherwise each
      // local address is expanded to hosts 1 to 255 of its subnet.
      var ranges = scanIps != null ? ips.Except(manualIpList).ToList() : LocalScanner.CreateLocalRanges(ips, 1, 255, manualIpList);

      var isTestMode = DevConfig.IsTestMode;

      // Set before the coroutine starts, so a Scan call arriving meanwhile is deferred rather than
      // starting a second scan.
      ScanActive = true;
      autoIpList = ranges;

      if (_scanCoroutine != null)
      {
        Api.ApiHelper.StopCoroutine(_scanCoroutine);
      }

      _scanCoroutine = Api.ApiHelper.StartCoroutine(Scan(scanCount));
    }

    public static void Stop()
    {
      _forceStop = true;

      _needScan = false;
      DebugEx.Log("Scanner stop");
      ScanActive = false;
      macFinders.Clear();
    }

    public static List<ScanResult> GetAllResults() => _resultsCache.Values.OrderByDescending(x => x.time).ToList();
    public static List<ScanResult> GetAllMacStrings() => GetAllResults();
    
    public static List<LocalScanner> GetActiveScanners()
    {
      return _processing;
    }
    
    public static int GetScanCount()
    {
      return _processing?.Count ?? 0;
    }

    public static float GetScanProgress()
    {
      if (_startCount == 0)
      {
        return 100;
      }

      // Counts only the automatic queue. For example, with 254 addresses at start and 127 left,
      // the result is (1 - 127/254) * 100 = 50.
      return (1 - (float) (autoIpList?.Count ?? 0) / _startCount) * 100;
    }

    internal static ScanResult GetResultByMac(string mac)
    {
      // An entry that fails CheckTime is not returned, but it stays in the cache.
      if (!string.IsNullOrEmpty(mac) &&
          _resultsCache.TryGetValue(mac, out var cached) &&
          cached.CheckTime(out var delta))
      {
        DebugEx.Log("Return from cache: " + cached.ToLogFormat() + ". TimeDelta: " + delta);
        return cached;
      }

      return null;
    }

    internal static void DeleteFromCache(string mac)
    {
      _resultsCache.Remove(mac);
    }

    /// <summary>
    /// Deferred scans start only when this method is called while no scan is active.
    /// </summary>
    internal static void Update()
    {
      if (_needScan && !ScanActive)
      {
        _needScan = false;
        Scan(_cachedScanCount, "");
      }
    }

    internal static void Reset()
    {
      _resultsCache.Clear();
    }

    private static void AddIpToManualScan(string ip)
    {
      // Removing the address from the automatic queue keeps it from being probed twice.
      if (autoIpList?.Contains(ip) == true)
      {
        autoIpList = autoIpList
            .Where(x => x != ip)
            .ToList();
      }

      if (manualIpList?.Contains(ip) == false)
      {
        manualIpList.Add(ip);
      }
    }

    static IEnumerator Scan(int scanCount)
    {
      _forceStop = false;
      _startCount = autoIpList.Count;

      var startTime = Time.realtimeSinceStartup;

      _processing = new List<LocalScanner>();
      ESDebug.PrintSavedTorleLixInfo();
      DebugEx.Log("Start scan.");
      
      var isTestMode = DevConfig.IsTestMode;
      // A negative scanCount starts at 10 parallel probes and lets the loop adapt the limit; any
      // other value stays fixed.
      _processingCount = scanCount < 0 ? scannersMax : scanCount;

      // The loop runs while addresses are queued or probes are still in flight.
      while (!_forceStop && (autoIpList.Count > 0 || manualIpList.Count > 0 || _processing.Count > 0))
      {
        if (_processing.Count < _processingCount)
        {
          for (var i = _processing.Count; i < _processingCount; i++)
          {
            var scanner = GetNextScanner();
            if (scanner == null)
            {
              break;
            }

            // An address already being probed is discarded here, not requeued.
            if (!_processing.Exists(x => x.Ip == scanner.Ip))
            {
              _processing.Add(scanner);
              scanner.Run();
            }
          }
        }

        // Resumes once at least one probe is done. Run can mark a probe done immediately when it
        // skips a connected device.
        yield return new WaitUntil(() => (_processing.Exists(s => s.IsDone)));

        var progress = 100 - (float) autoIpList.Count / _startCount * 100;

        if (scanCount < 0)
        {
          var scannersMaxTest = Singleton<TeacherPro.Lessons.LessonManager>.CheckInstance(true) &&
                                Singleton<TeacherPro.Lessons.LessonManager>.I.IsActive()
                                  ? 3
                                  : scannersMax;
          // Ramps up with the number of addresses already taken from the queue. For example, 20
          // taken gives (int)(20 * 0.15) = 3, then (3 + 1) * 2 = 8, capped at 3 while a lesson is
          // active and at 10 otherwise. At the start the limit is 2.
          _processingCount = Mathf.Clamp(((int)((_startCount - autoIpList.Count) * 0.15) + 1 ) * 2, 1, scannersMaxTest);
        }

        CheckResponse(ref _processing);

        OnScanProgress?.Invoke(progress, _resultsCache.Count);
      }

      DebugEx.Log($"Scan end: {Time.realtimeSinceStartup - startTime} s. Found: {_resultsCache.Count}/{_startCount}:\n" + _resultsCache.ToLogFormat());

      ESDebug.PrintSavedTorleLixInfo();

      ScanActive = false;
    }

    static LocalScanner GetNextScanner()
    {
      // Manual addresses are served first, in the order they were added.
      if (manualIpList.Count > 0)
      {
        var ip = manualIpList[0];
        manualIpList.RemoveAt(0);
        var scanner = new LocalScanner(ip, ScannerType.Manual);
        return scanner;
      }

      if (autoIpList.Count > 0)
      {
        var ip = autoIpList[0];
        autoIpList.RemoveAt(0);
        var scanner = new LocalScanner(ip);
        return scanner;
      }

      counter++;
      if (counter >= 3)
      {
        counter = 0;
      }

      return null;
    }

    static void CheckResponse(ref List<LocalScanner> processing)
    {
      // Iterating backwards keeps the remaining indices valid after RemoveAt.
      for (var i = processing.Count - 1; i >= 0; i--)
      {
        var scanner = processing[i];

        // On a forced stop, every websocket is closed and the probes are left in the list; the
        // outer loop then exits on _forceStop.
        if (_forceStop)
        {
          scanner.websocket?.CloseAsync();
          scanner.websocket?.ResetCallback();
          scanner.websocket = null;
          continue;
        }

        if (!scanner.IsDone)
        {
          continue;
        }

        if (scanner.IsAbacus)
        {
          // A device counts as new when its MAC is unseen or it now answers from a different
          // address.
          var serialIsNew = !_resultsCache.ContainsKey(scanner.MAC) || _resultsCache[scanner.MAC].Ip != scanner.Ip;
          var result = new ScanResult(scanner);
          _resultsCache[scanner.MAC] = result;
          if (serialIsNew)
          {
            OnTorleLixFoundNew?.Invoke(scanner.MAC);
          }

          if (macFinders.TryGetValue(scanner.MAC, out var finder))
          {
            finder.OnFound(result);
          }
          else
          {
            // Without a finder to take over the connection, the probe's websocket is closed here.
            scanner.websocket?.CloseAsync();
            scanner.websocket?.ResetCallback();
            scanner.websocket = null;
          }

          OnFound?.Invoke(result);
        }

        // Every finished probe leaves the list, whether or not it found a device.
        processing.RemoveAt(i);
      }
    }
  }
}
