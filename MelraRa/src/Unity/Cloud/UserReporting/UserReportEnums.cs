/*
 * Display hints for user reports and event severity levels from Info to Error.
 */
namespace Unity.Cloud.UserReporting
{
    public enum UserReportAppearanceHint
    {
        Normal,
        Landscape,
        Portrait,
        Large
    }

    public enum UserReportEventLevel
    {
        Info,
        Success,
        Warning,
        Error
    }
}
