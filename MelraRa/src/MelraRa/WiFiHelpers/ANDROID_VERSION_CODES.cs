/*
 * Internal Android API level constant: Q equals API level 29.
 */
namespace MelraRa.WiFiHelpers
{
    internal enum ANDROID_VERSION_CODES
    {
        Q = 29,
    }
}
