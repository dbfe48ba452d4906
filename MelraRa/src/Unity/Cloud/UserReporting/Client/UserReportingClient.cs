// Stands in for the part of Unity User Reporting's client that the project calls: LogEvent.
using System.Collections.Generic;

namespace Unity.Cloud.UserReporting.Client
{
    /// <summary>
    /// Keeps the latest events for the next report.
    /// </summary>
    public class UserReportingClient
    {
        private const int MaxEvents = 100;
        private readonly Queue<string> events = new Queue<string>();

        public void LogEvent(UserReportEventLevel level, string message)
        {
            lock (events)
            {
                events.Enqueue($"{level}: {message}");
                if (events.Count > MaxEvents)
                    events.Dequeue();
            }
        }
    }
}
