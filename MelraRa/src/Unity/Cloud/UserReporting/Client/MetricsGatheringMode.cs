/*
 * Whether metrics are gathered automatically, manually or not at all.
 */
namespace Unity.Cloud.UserReporting.Client
{
    public enum MetricsGatheringMode
    {
        Automatic,
        Manual,
        Disabled
    }
}
