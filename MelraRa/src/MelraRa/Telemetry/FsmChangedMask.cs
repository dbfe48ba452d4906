namespace MelraRa.Telemetry
{
    /// <summary>
    /// Named bits of AnomalyFsmStep.ChangedMask; the same bits FlightRecorder.Diff sets.
    /// </summary>
    public static class FsmChangedMask
    {
        public const int Mode = FlightRecorder.M_MODE;
        public const int TickFSM = FlightRecorder.M_TICK;
    }
}
