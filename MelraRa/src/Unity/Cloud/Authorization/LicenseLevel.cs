/*
 * License levels in steps of ten, from None at 0 to Pro at 30.
 */
namespace Unity.Cloud.Authorization
{
    public enum LicenseLevel
    {
        None = 0,
        Personal = 10,
        Plus = 20,
        Pro = 30,
    }
}
