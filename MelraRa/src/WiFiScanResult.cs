/*
 * Describes one scanned network, built from native scan JSON, ManagedNativeWifi groups or
 * identifiers, or a plain SSID. Is5G decides the band per platform from the SSID suffix, band or
 * frequency. IsValidName rejects listed names, and GetWiFiType maps the capabilities string to a
 * security label.
 */
using System.Collections.Generic;
using System.Linq;
using MelraRa.WebSocketHelper;
using ManagedNativeWifi;
using UnityEngine;
using Utils;

public class WiFiScanResult
{
    /// <summary>
    /// Matching uses List.Contains, so names must match exactly and case-sensitively.
    /// </summary>
    public static List<string> blockNames = new()
    {
        "torlelix",
        "torlelix-l",
        "torlelix1",
        "torlelix2"
    };

    public string capabilities;

    public EsConnectionType ConnectionType;

    public string mac;

    public int frequency;

    public bool? isNetwork5gHz;

    internal string ip;

    public string SSID { get; set; }
    public string BluetoothName { get; set; }
    public string BluetoothAddress { get; set; }

    public WiFiScanResult()
    {
    }
    
    public WiFiScanResult(AvailableNetworkGroupPack s)
    {
        SSID = s.Ssid.ToString();
        if (s.Band>0)
        {
            // A band of exactly 2.4 gives false, and any other positive band such as 5 gives true;
            // a band of 0 or less leaves the value null.
            isNetwork5gHz = !(s.Band == 2.4f);
        }
    }
    
    public WiFiScanResult(NetworkIdentifier identifier)
    {
        SSID = identifier.ToString();
    }
    
    public WiFiScanResult(string ssid)
    {
        SSID = ssid;
    }

    public bool Is5G
    {
        get
        {
            switch (Utils.ApplicationEx.platform)
            {
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    // On desktop only the name is checked; for example, "Home-5G" counts as 5 GHz.
                    return SSID.EndsWith("5g", System.StringComparison.OrdinalIgnoreCase);
                
                case RuntimePlatform.Android:
                    // On Android the explicit flag wins first, then the frequency, then the name
                    // suffix.
                    if (isNetwork5gHz == true)
                        return true;
                    
                    // Bounds are exclusive in MHz; 5180 passes, while 2412 falls through to the
                    // name check.
                    if (frequency > 4900 && frequency < 5900) 
                        return true;
                    
                    return SSID.EndsWith("5g", System.StringComparison.OrdinalIgnoreCase);
                default:
                    // Any other platform never reports 5 GHz.
                    return false;
            }
        }
    }

    public bool IsValidName
    {
        // Checks the quote-stripped name, so a quoted "torlelix" is still blocked.
        get { return CheckSsid(GetSSID()); }
    }

    public static bool CheckSsid(string ssid)
    {
        return !blockNames.Contains(ssid);
    }

    public string GetSSID()
    {
        if (Utils.ApplicationEx.platform == RuntimePlatform.Android ||
            Utils.ApplicationEx.platform == RuntimePlatform.WindowsEditor)
        {
            // Removes double quotes from both ends, so "\"Home\"" becomes Home.
            return SSID.Trim('\"');
        }

        return SSID;
    }

    internal string GetWiFiType()
    {
        // Null or empty capabilities are treated as an open network.
        if (string.IsNullOrEmpty(capabilities))
        {
            return "none";
        }
        
        // Checks go from strongest to weakest because "WPA" also matches WPA2 and WPA3 strings;
        // for example, "[WPA2-PSK][WPA3-SAE]" gives wpa3.
        if (capabilities.Contains("WPA3"))
        {
            return "wpa3";
        }

        if (capabilities.Contains("WPA2"))
        {
            return "wpa2";
        }

        if (capabilities.Contains("WPA"))
        {
            return "wpa";
        }

        if (capabilities.Contains("WEP"))
        {
            return "wep";
        }

        return "none";
    }
}
