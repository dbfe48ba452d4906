/*
 * MonoBehaviour that, on Awake, shows build text loaded from the "app_build_info" resource in a
 * TextMeshPro field.
 */
using TMPro;
using UnityEngine;

namespace Utils
{
    class BuildInfo : MonoBehaviour
    {
        public TextMeshProUGUI buildInfoText;
        private static string info;

        void Awake()
        {
            this.buildInfoText.text = GetBuildInfo();
        }

        /// <summary>
        /// The text, or the fallback message when the asset is missing, is cached in a static
        /// field, so the resource is loaded once per run and a missing asset is not tried again.
        /// </summary>
        public static string GetBuildInfo()
        {
            if (info == null)
            {
                TextAsset res = Resources.Load<TextAsset>("app_build_info");
                info = res != null ? res.text : "Build info not found";
            }

            return info;
        }
    }
}
