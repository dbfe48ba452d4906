/*
 * Looks up the local host's addresses through DNS and picks the first IPv4 one, either returning
 * null or throwing when there is none.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace MelraRa.WiFiHelpers
{
    public static class MacScanner
    {
        /// <summary>
        /// Returns the first IPv4 address of the local host, or null if the host has none.
        /// </summary>
        public static string NetworkGateway()
        {
            string ip = null;

            foreach (IPAddress f in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
            {
                if (f.AddressFamily == AddressFamily.InterNetwork)
                {
                    ip = f.ToString();
                    break;
                }
            }

            return ip;
        }


        /// <summary>
        /// Same lookup as NetworkGateway, but throws instead of returning null when no IPv4 address
        /// exists.
        /// </summary>
        public static string GetLocalIPAddress()
        {
            var host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ip.ToString();
                }
            }

            throw new System.Exception("No network adapters with an IPv4 address in the system!");
        }
    }
}
