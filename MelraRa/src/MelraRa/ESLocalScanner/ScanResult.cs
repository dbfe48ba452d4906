using MelraRa.ESLocalScanner;
using MelraRa.WebSocketApi;
using Newtonsoft.Json;
using UnityEngine;

namespace MelraRa
{
  /// <summary>
  /// A device found by a finished LocalScanner, or a saved one from TorleLixsDB (FromConfig), by MAC.
  /// </summary>
  public class ScanResult
  {
    // How long a found IP is trusted without a new scan; ESScanner asks again every 10 s.
    private const float CacheLifetime = 60f;

    public string MAC { get; set; }
    public string Ip { get; set; }
    public float time { get; set; }
    public bool FromConfig { get; set; }

    [JsonIgnore] public WebSocketEx websocket { get; set; }
    [JsonIgnore] public MessageData args { get; set; }

    public ScanResult(LocalScanner scanner)
    {
      MAC = scanner.MAC;
      Ip = scanner.Ip;
      websocket = scanner.websocket;
      args = scanner.args;
      time = Time.realtimeSinceStartup;
    }

    public ScanResult(TorleLixStore store)
    {
      MAC = store.mac;
      Ip = store.ip;
      FromConfig = true;
    }

    /// <summary>
    /// True while the result is fresh; a saved device was never seen by a scan and is never fresh.
    /// </summary>
    public bool CheckTime(out float delta)
    {
      delta = Time.realtimeSinceStartup - time;
      return !FromConfig && delta <= CacheLifetime;
    }

    /// <summary>
    /// The dropdown option text: SchoolAbacusPanel selects the option equal to ESConfig.LastMAC and
    /// reads the MAC back from it.
    /// </summary>
    public string GetName() => MAC;
  }
}
