using NaughtyAttributes;
using UnityEngine;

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

        // Master switches; all default off.
        public static bool Enabled, BootstrapInProduction, ShadowMode, AllowRawContext;

        public static string BackendUrl =
            "https://ingest.example/ea-telemetry/v1/eabacus-telemetry";

        public static string IngestKey = "YOUR_INGEST_KEY";
    }
}
