// Stands in for SimpleWifi.Win32Wrapper, the OS Wi-Fi that SimpleWifi and ManagedNativeWifi share: networks in range from "/wifi=ssid[:password[:band]],...", joined to the first at start.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SimpleWifi.Win32Wrapper
{
    internal static class WifiAir
    {
        internal class Network
        {
            public string Ssid, Password;
            public float Band;
        }

        public static readonly List<Network> Networks = (CmdArg.Get("wifi") ?? string.Empty)
            .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(s => s.Split(':'))
            .Select(p => new Network
            {
                Ssid = p[0],
                Password = p.Length > 1 ? p[1] : string.Empty,
                Band = p.Length > 2 && float.TryParse(p[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var band) ? band : 2.4f
            })
            .ToList();

        // Saved profiles: SSID -> the password that joined it.
        private static readonly Dictionary<string, string> Profiles = Networks.Take(1).ToDictionary(n => n.Ssid, n => n.Password);

        public static string Connected = Networks.FirstOrDefault()?.Ssid;

        /// <summary>
        /// Joins ssid with password, or with its saved profile when password is null. An open network takes any.
        /// </summary>
        public static bool Join(string ssid, string password)
        {
            lock (Profiles)
            {
                var network = Networks.FirstOrDefault(n => n.Ssid == ssid);
                if (network == null)
                    return false;
                if (password == null && !Profiles.TryGetValue(ssid, out password))
                    password = string.Empty;
                if (network.Password.Length > 0 && network.Password != password)
                    return false;
                Profiles[ssid] = password;
                Connected = ssid;
                return true;
            }
        }
    }
}
