// Stands in for Crosstales OnlineCheck (OnlineCheck, CustomCheck, PingCheck, SpeedTest); only loopback is contacted: public checks fetch "/onlinecheck=url", a CustomCheck its URL, the speed test "/speedtest=url".
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Crosstales.OnlineCheck.Data;
using UnityEngine;

namespace Crosstales.OnlineCheck
{
    internal static class Loopback
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        public static async Task<byte[]> Get(string url)
        {
            try
            {
                if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.IsLoopback)
                    return await Client.GetByteArrayAsync(uri);
            }
            catch (Exception) { }
            return null;
        }

        // The result is handed to the main thread.
        public static void Then<T>(this Task<T> task, Action<T> action) => task.ContinueWith(t => EngineHost.Post(() => action(t.Result)));
    }

    /// <summary>
    /// Checks when Refresh is asked or in EndlessMode, at most once per Interval seconds.
    /// </summary>
    public class OnlineCheck : MonoBehaviour
    {
        private const float Interval = 5f;

        public bool Apple, Microsoft, Google204, GoogleBlank, Ubuntu, EndlessMode;
        public CustomCheck CustomCheck;

        public event Action<bool> OnOnlineStatusChange;
        public event Action<bool, NetworkReachability> OnOnlineCheckComplete;

        private bool refresh, busy;
        private bool? online;
        private float lastCheck = float.NegativeInfinity;

        public void Refresh() => refresh = true;

        private void Update()
        {
            if (busy || !(refresh || EndlessMode) || Time.realtimeSinceStartup - lastCheck < Interval)
                return;
            refresh = false;
            busy = true;
            var url = CustomCheck != null ? CustomCheck.URL : Apple || Microsoft || Google204 || GoogleBlank || Ubuntu ? CmdArg.Get("onlinecheck") : null;
            Loopback.Get(url).Then(data => Done(data != null));
        }

        private void Done(bool connected)
        {
            busy = false;
            lastCheck = Time.realtimeSinceStartup;
            if (online != connected)
            {
                online = connected;
                OnOnlineStatusChange?.Invoke(connected);
            }
            OnOnlineCheckComplete?.Invoke(connected, connected ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable);
        }
    }
}

namespace Crosstales.OnlineCheck.Data
{
    public class CustomCheck : ScriptableObject
    {
        public string URL;
    }
}

namespace Crosstales.OnlineCheck.Tool
{
    public class PingCheck : MonoBehaviour
    {
        public event Action<string, string, float> OnPingCompleted;

        /// <summary>
        /// Only a loopback address is pinged; any other host reports no address and time -1.
        /// </summary>
        public void Ping(string host)
        {
            Task.Run(() =>
            {
                try
                {
                    if (IPAddress.TryParse(host, out var ip) && IPAddress.IsLoopback(ip))
                        return (host, ip.ToString(), (float)new System.Net.NetworkInformation.Ping().Send(ip, 1000).RoundtripTime);
                }
                catch (Exception) { }
                return (host, string.Empty, -1f);
            }).Then(r => OnPingCompleted?.Invoke(r.Item1, r.Item2, r.Item3));
        }
    }

    public class SpeedTest : MonoBehaviour
    {
        public static SpeedTest Instance { get; private set; }

        public double LastSpeedMBps { get; private set; }

        public event Action<string, long, double, double> OnTestCompleted;

        private void Awake() => Instance = this;

        /// <summary>
        /// Reports the url, bytes, seconds and bits per second; nothing when the file can't be had.
        /// </summary>
        public void Test()
        {
            var url = CmdArg.Get("speedtest");
            var watch = Stopwatch.StartNew();
            Loopback.Get(url).Then(data =>
            {
                if (data == null)
                    return;
                var seconds = watch.Elapsed.TotalSeconds;
                LastSpeedMBps = data.Length / seconds / 1000000d;
                OnTestCompleted?.Invoke(url, data.Length, seconds, data.Length * 8 / seconds);
            });
        }
    }
}
