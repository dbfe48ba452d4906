using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Utils
{
    /// <summary>
    /// Scene component that files user reports of failed requests. A response code is reported at
    /// most once per reportInterval seconds, and each report is written to the UserReports folder.
    /// </summary>
    public class UserReportingScript_Ex : Singleton<UserReportingScript_Ex>
    {
        [SerializeField] private float reportInterval = 60f;

        private readonly Dictionary<int, float> lastReportTimes = new Dictionary<int, float>();

        public bool CheckCanSendReportCode(int code)
        {
            if (lastReportTimes.TryGetValue(code, out var time) && Time.realtimeSinceStartup - time < reportInterval)
            {
                return false;
            }

            lastReportTimes[code] = Time.realtimeSinceStartup;
            return true;
        }

        public void CreateUserReport(string summary, string category, string message)
        {
            var folder = Path.Combine(Application.persistentDataPath, "UserReports");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, $"{DateTime.Now:yyyyMMdd_HHmmss_fff}_{category}.txt"), $"{summary}\n{category}\n{message}");
            DebugEx.LogWarning($"User report: {summary} ({category})");
        }
    }
}
