/*
 * Reads and writes PlayerPrefs under the GenerateMD5 result of the caller's key with "Ex"
 * appended, instead of the raw key.
 */
using UnityEngine;

namespace Utils
{
    internal class PlayerPrefEx
    {
        internal static void SetFloat(string key, float value)
        {
            key += "Ex";
            PlayerPrefs.SetFloat(SecurePlayerPrefs.GenerateMD5(key), value);
        }

        internal static float GetFloat(string key, float defaultValue = 0)
        {
            key += "Ex";
            return PlayerPrefs.GetFloat(SecurePlayerPrefs.GenerateMD5(key), defaultValue);
        }

        internal static void SetString(string key, string value)
        {
            key += "Ex";
            PlayerPrefs.SetString(SecurePlayerPrefs.GenerateMD5(key), value);
        }

        internal static string GetString(string key, string defaultValue = "")
        {
            key += "Ex";
            return PlayerPrefs.GetString(SecurePlayerPrefs.GenerateMD5(key), defaultValue);
        }

        public static ulong GetULong(string key, ulong defaultValue = 0)
        {
            // The stored value is a string; an empty result falls back to the raw, unsuffixed
            // PlayerPrefs key, and text that cannot be parsed returns defaultValue.
            string ulong_value = GetString(key);
            if (ulong_value.Length == 0)
            {
                ulong_value = PlayerPrefs.GetString(key, defaultValue.ToString());
            }

            if (ulong.TryParse(ulong_value, out ulong value))
            {
                return value;
            }
            else
            {
                return defaultValue;
            }
        }
    }
}
