/*
 * Detectors map an event or a sweep time, plus device and fleet context, to an AnomalyRecord.
 */
namespace MelraRa.Telemetry
{
    public interface IEventDetector
    {
        AnomalyRecord OnEvent(EventCtx e, DeviceContext d, FleetContext f);
    }

    public interface ISweepDetector
    {
        AnomalyRecord OnSweep(long nowMono, DeviceContext d, FleetContext f);
    }
}
