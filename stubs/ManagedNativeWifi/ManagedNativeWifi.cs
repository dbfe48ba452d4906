// Stands in for ManagedNativeWifi (NativeWifi, NativeWifiPlayer, AvailableNetworkGroupPack, NetworkIdentifier) over the shared OS Wi-Fi, SimpleWifi.Win32Wrapper.WifiAir.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SimpleWifi.Win32Wrapper;

namespace ManagedNativeWifi
{
    public class NetworkIdentifier
    {
        private readonly string ssid;

        public NetworkIdentifier(string ssid) => this.ssid = ssid;

        public override string ToString() => ssid;
    }

    public class AvailableNetworkGroupPack
    {
        public NetworkIdentifier Ssid { get; internal set; }
        public float Band { get; internal set; }
    }

    public static class NativeApi
    {
        public const uint WlanNotificationCodeScanComplete = 7;
    }

    public static class NativeWifi
    {
        public static IEnumerable<NetworkIdentifier> EnumerateConnectedNetworkSsids()
        {
            var ssid = WifiAir.Connected;
            return ssid == null ? Enumerable.Empty<NetworkIdentifier>() : new[] { new NetworkIdentifier(ssid) };
        }
    }

    public class NativeWifiPlayer
    {
        private uint scanState;

        // The air is read at once, so a scan is complete as soon as it starts.
        public void Scan() => scanState = NativeApi.WlanNotificationCodeScanComplete;

        public uint GetScanState() => scanState;

        /// <summary>
        /// The timeout and cancellationToken are ignored and the task is done at once, while
        /// ManagedNativeWifi's scan waits until the interfaces report the scan complete or the
        /// timeout passes.
        /// </summary>
        public Task ScanNetworksAsync(TimeSpan timeout, CancellationToken cancellationToken)
        {
            Scan();
            return Task.CompletedTask;
        }

        public IEnumerable<AvailableNetworkGroupPack> EnumerateAvailableNetworkGroups() =>
            WifiAir.Networks.Select(n => new AvailableNetworkGroupPack { Ssid = new NetworkIdentifier(n.Ssid), Band = n.Band }).ToList();
    }
}
