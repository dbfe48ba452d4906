// Stands in for UnityEngine.SystemInfo: read from the machine the program runs on.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class SystemInfo
    {
        // The host's own OS, or a Windows 10 in the form Unity gives it while the Windows player is reported.
        public static string operatingSystem => (Application.platform == RuntimePlatform.WindowsPlayer ? "Windows 10  (10.0.19045)" : RuntimeInformation.OSDescription) +
            (Environment.Is64BitOperatingSystem ? " 64bit" : "");
        public static string processorType => RuntimeInformation.ProcessArchitecture.ToString();
        public static int processorCount => Environment.ProcessorCount;
        public static string deviceModel => Environment.MachineName;

        // Megabytes; Linux reports MemTotal in kB, elsewhere it stays unknown (0).
        public static int systemMemorySize
        {
            get
            {
                try { return int.Parse(File.ReadLines("/proc/meminfo").First().Split((char[])null, StringSplitOptions.RemoveEmptyEntries)[1]) / 1024; }
                catch { return 0; }
            }
        }
    }
}
