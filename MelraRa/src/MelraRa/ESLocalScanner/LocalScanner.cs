using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Authentication;
using MelraRa.Utils;
using MelraRa.WebSocketApi;
using UnityEngine;
using UnityEngine.Networking;
using Utils;
using Socket = System.Net.Sockets.Socket;

namespace MelraRa.ESLocalScanner
{
  [DebuggerDisplay("{Ip}")]
  public class LocalScanner
  {
    public ScannerType Type { get; set; }
    public string Ip { get; set; }
    public string Url { get; set; }
    public bool IsDone { get; set; }
    public bool Skip { get; set; }

    public MessageData args { get; set; }
    public string MAC { get; set; }
    public WebSocketEx websocket { get; set; }
    public bool AllowReuseWebsocket { get; set; } = true;

    public LocalScanner(string url, ScannerType type = ScannerType.Auto)
    {
      var wsUrl = url.StartsWith("ws://", StringComparison.OrdinalIgnoreCase)
                  ? "http://" + url.Substring(5)
                  : url.StartsWith("wss://", StringComparison.OrdinalIgnoreCase)
                    ? "https://" + url.Substring(6)
                    : (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
                       !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                      ? "http://" + url
                      : url;
      Uri uri = new Uri(wsUrl);

      var ip = uri.Host;
      var port = uri.Port;
      var path = uri.AbsolutePath;

      // The host is expected to be a literal IP address; a host name fails this check.
      DebugEx.Assert(System.Net.IPAddress.TryParse(ip, out _), "validateIP " + ip);

      Ip = ip;
      var wsPort = port == 80 ? 8081 : port;
      var wsPath = string.Equals(path, "/", StringComparison.Ordinal) ? "/" : path;

      Url = $"ws://{ip}:{wsPort}{wsPath}";
      Type = type;
    }

    /// <summary>
    /// A probe counts as found only if it was not skipped, reported a MAC and its device is still
    /// not connected or owned by another.
    /// </summary>
    public bool IsAbacus => !Skip && !string.IsNullOrEmpty(MAC) && !IsNeedSkip();

    /// <summary>
    /// Appends host numbers to the network prefix and stops past 255. For example, with prefix
    /// "192.168.1.", start 1 and count 255, the result runs from .1 to .255. A prefix ending in
    /// ".88." is returned in descending order.
    /// </summary>
    public static List<string> CreateLocalRange(string baseIp, int start, int count, List<string> ignoreIps = null)
    {
      var addresses = new List<string>();

      if (!string.IsNullOrEmpty(baseIp))
      {
        var substring = MelraRa.Utils.WiFiEx.GetLocalNetwork(baseIp);

        for (var i = start; i < start + count; i++)
        {
          if (i > 255 || i < 0)
          {
            break;
          }

          var ip = substring + i;
          if (ignoreIps?.Contains(ip) == true)
          {
            continue;
          }

          addresses.Add(ip);
        }

        if (substring.EndsWith(".88."))
        {
          addresses.Reverse();
        }
      }

      return addresses;
    }

    public static List<string> CreateLocalRanges(List<string> ips, int start, int count,
                                                 List<string> ignoreIps = null
      )
    {
      var isTestMode = DevConfig.IsTestMode;
      var addresses = new List<string>();

      if (Application.platform == RuntimePlatform.IPhonePlayer)
      {
        ips.Add("172.20.10.0");
      }

      ips = ips.DistinctBy(ip => WiFiEx.GetLocalNetwork(ip)).ToList();
      foreach (var ip in ips)
      {
        var rangeStart = start;
        var rangeCount = count;
        if (Application.platform == RuntimePlatform.IPhonePlayer &&
            ip.StartsWith("172.20.10."))
        {
          // These assignments apply to this subnet only.
          rangeStart = 2;
          // Start 2 and count 14 cover hosts .2 to .15 of that subnet.
          rangeCount = 14;
        }

        addresses.AddRange(CreateLocalRange(ip, rangeStart, rangeCount, ignoreIps));
      }

      return addresses;
    }

    /// <summary>
    /// Looks the device up by address and also checks ownership by address and by MAC, so a device
    /// owned by another is skipped even when it is not known locally.
    /// </summary>
    public bool IsNeedSkip()
    {
      var torlelix = ESManager.GetByIP(Ip);
      if (torlelix?.IsConnected == true ||
          torlelix?.IsConnecting == true ||
          torlelix?.webSocket?.IsReconnecting == true ||
          Singleton<ESManager>.I.CheckOwnedByOtherForIp(Ip) ||
          Singleton<ESManager>.I.CheckOwnedByOther(torlelix?.MAC))
      {
        return true;
      }

      return false;
    }

    public void Run(bool skipConnected = true)
    {
      ESDebug.UpdateOfflineStartScanTime(Ip);

      if (skipConnected)
      {
        var torlelix = ESManager.GetByIP(Ip);
        if (IsNeedSkip())
        {
          DebugEx.LogWarning("Scan cancel, connected/quarantined: " +
                             $"{torlelix?.MAC} {torlelix?.Title} {Ip}", "");
          IsDone = true;
          Skip = true;
          // The skipped probe still carries the known MAC, but IsAbacus stays false because Skip
          // is set.
          MAC = torlelix?.MAC;
          return;
        }
      }

      Api.ApiHelper.SendRequestStringWS(Url,
        null,
        (ws, args) =>
        {
          // Set first, so any reply finishes the probe, even an empty one or a null args.
          IsDone = true;
          var bytes = args?.RawData;
          var b64 = (bytes?.Length > 0)
                    ? Convert.ToBase64String(bytes)
                    : string.Empty;
          if (bytes?.Length > 0)
            DebugEx.Log("Found from scanner: " + Ip + ": " + args.Data + ", " + b64);

          // Replies shorter than 29 bytes leave MAC null, so the probe ends as not found.
          if (bytes?.Length >= 29)
          {
            // The checksum is computed over the whole reply, and a result of zero is taken as a
            // valid frame.
            if (WebSocketHelper.Crc16.ComputeChecksum(bytes) == 0)
            {
              if (WebSocketHelper.WsParser.ParseDynamic<WebSocketHelper.Msg<WebSocketHelper.Types.MyState>>(bytes) is
                { } msg)
              {
                MAC = msg.AppMsg?.MAC;
                this.websocket = ws;
                this.args = args;

                TorleLix.Log(null, msg, bytes, string.Empty);

                if (msg.poweringOff)
                {
                  DebugEx.LogWarning("Warning: " + MAC + " poweringOff", "");
                  // Skip makes IsAbacus false, but the MAC and websocket stay recorded.
                  Skip = true;
                  ws?.CloseAsync();
                }

                if (!WebsocketProvider.ConnectFromScannerSupported)
                {
                  // The websocket is still stored, but it is closed and marked as not reusable.
                  AllowReuseWebsocket = false;
                  websocket.CloseAsync();
                  DebugEx.Log("Warning: ConnectFromScannerSupported is false, close websocket " + Ip);
                }

                ESDebug.UpdateOfflineFoundScanTime(Ip);
              }
            }
            else
            {
              DebugEx.LogError("Scanner " + Url + ": Wrong CRC");
              ws?.CloseAsync();
            }
          }

          ESDebug.UpdateOfflineEndScanTime(Ip);
        },
        5,
        wsTarget: Api.WsTarget.Scanner);
    }
  }
}
