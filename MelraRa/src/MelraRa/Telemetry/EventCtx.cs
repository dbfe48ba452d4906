/*
 * Carries one telemetry event's kind, monotonic time, data-or-command byte, optional frame
 * summary, supersession flag and generation, which starts at -1.
 */
namespace MelraRa.Telemetry
{
    /// <summary>Context of a single telemetry event.</summary>
    public sealed class EventCtx
    {
        public string Kind;
        public long NowMono;
        public byte DataOrCmd;
        public bool KnownDataId;
        public FrameSummary Frame;
        public bool Superseded;
        public int EventGeneration = -1;
    }
}
