/*
 * Holds app-wide settings: the blue shown for a correct answer after a mistake, and whether the
 * player runs on Android or iOS, which also decides abacus input.
 */
using Utils;

namespace AR.Utils
{
    internal static class QuavivexAppSettings
    {
        internal static UnityEngine.Color correctColorAfterError = new UnityEngine.Color32((byte)0, (byte)124, (byte)255, byte.MaxValue);

        /// <summary>
        /// input from second worksheet
        /// </summary>
        public static bool IsAbacusInput
        {
            get => IsMobile;
        }
        
        public static bool IsMobile
        {
            get => ApplicationEx.platform == UnityEngine.RuntimePlatform.Android || ApplicationEx.platform == UnityEngine.RuntimePlatform.IPhonePlayer;
        }
    }
}
