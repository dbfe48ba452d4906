/*
 * Sorts errors as Torlelix, Network or Other; Torlelix is the default.
 */
namespace MelraRa.Utils
{
    public enum ErrorCategory
    {
        Torlelix,
        Network,
        Other
    }
}
