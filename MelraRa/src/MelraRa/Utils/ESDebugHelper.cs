/*
 * Keeps a one-shot flag: reading ForceNtpTime returns its value and clears it, so a single read
 * consumes each set.
 */
namespace MelraRa.Utils
{
    public class ESDebugHelper
    {
        private static bool forceNtpTime;

        public static bool ForceNtpTime
        {
            get
            {
                var ret = forceNtpTime;
                forceNtpTime = false;
                return ret;
            }
            set => forceNtpTime = value;
        }
    }
}
