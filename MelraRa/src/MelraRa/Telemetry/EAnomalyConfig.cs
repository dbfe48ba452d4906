using NaughtyAttributes;
using UnityEngine;
using Utils;

namespace MelraRa.Telemetry
{
    public static class EAnomalyConfig
    {
        public static readonly bool IsDevBuild;
        static EAnomalyConfig()
        {
#if DEVELOPMENT_BUILD || UNITY_EDITOR
            IsDevBuild = true;
#else
            IsDevBuild = false;
#endif
        }

        // Master switches; all default off. "/telemetry" on the command line turns Enabled on.
        public static bool Enabled = ApplicationEx.HasCmdArg("telemetry"), BootstrapInProduction, ShadowMode, AllowRawContext;

        public static string BackendUrl = ApplicationEx.TryGetCmdArg("telemetryUrl", out var url) ? url :
            "https://ingest.example/ea-telemetry/v1/eabacus-telemetry";

        public static string IngestKey = "YOUR_INGEST_KEY";
    }
}
