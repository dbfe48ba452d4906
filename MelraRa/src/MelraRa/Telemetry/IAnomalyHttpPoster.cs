/*
 * Sends an AnomalyPostRequest and passes its AnomalyPostResult to the done callback.
 */
using System;

namespace MelraRa.Telemetry
{
    public interface IAnomalyHttpPoster
    {
        void Post(AnomalyPostRequest request, Action<AnomalyPostResult> done);
    }
}
