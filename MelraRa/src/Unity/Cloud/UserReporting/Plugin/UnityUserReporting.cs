// Stands in for the part of Unity User Reporting's plugin that the project calls: UnityUserReporting.CurrentClient.
using Unity.Cloud.UserReporting.Client;

namespace Unity.Cloud.UserReporting.Plugin
{
    /// <summary>
    /// The client is made on first use, so callers never see null.
    /// </summary>
    public static class UnityUserReporting
    {
        private static UserReportingClient currentClient;

        public static UserReportingClient CurrentClient => currentClient ??= new UserReportingClient();
    }
}
