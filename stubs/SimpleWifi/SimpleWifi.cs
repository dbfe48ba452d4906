// Stands in for SimpleWifi (Wifi, AccessPoint, AuthRequest): access points and joins over the shared WifiAir.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SimpleWifi.Win32Wrapper;

namespace SimpleWifi
{
    public class Wifi
    {
        public List<AccessPoint> GetAccessPoints() => WifiAir.Networks.Select(n => new AccessPoint(n.Ssid)).ToList();
    }

    public class AccessPoint
    {
        public string Name { get; }

        internal AccessPoint(string name) => Name = name;

        /// <summary>
        /// With overwriteProfile the request's password is tried and saved; otherwise the saved profile is used.
        /// The result comes on a pool thread.
        /// </summary>
        public void ConnectAsync(AuthRequest request, bool overwriteProfile, Action<bool> onConnectComplete)
        {
            var password = overwriteProfile ? request.Password ?? string.Empty : null;
            Task.Run(() => onConnectComplete?.Invoke(WifiAir.Join(Name, password)));
        }
    }

    public class AuthRequest
    {
        public string Password { get; set; }

        public AuthRequest(AccessPoint accessPoint) { }
    }
}
