using System.Collections.Generic;
using Newtonsoft.Json;
using TeacherPro.DB;
using UnityEngine;

namespace MelraRa
{
    /// <summary>
    /// The saved abacus: its MAC and the on/off switch are kept in PlayerPrefs, its record comes from
    /// TorleLixsDB. The device list of older versions is read only to move it into the database.
    /// </summary>
    public static class ESConfig
    {
        private const string LastMacKey = "LastMAC";
        private const string TorleLixOnKey = "TorleLixOn";
        private const string OldConfigsKey = "EaConfigs";
        private const string OldLastConfigKey = "LastEaConfig";

        /// <summary>
        /// On until switched off: the teacher app never sets it and scans only while it is on.
        /// </summary>
        public static bool TorleLixOn
        {
            get => PlayerPrefs.GetInt(TorleLixOnKey, 1) == 1;
            set => PlayerPrefs.SetInt(TorleLixOnKey, value ? 1 : 0);
        }

        /// <summary>
        /// Null when no abacus is chosen.
        /// </summary>
        public static string LastMAC => PlayerPrefs.HasKey(LastMacKey) ? PlayerPrefs.GetString(LastMacKey) : null;

        /// <summary>
        /// The database record of the chosen abacus, or a record with only its MAC while the
        /// database does not know it yet.
        /// </summary>
        public static TorleLixStore LastConfig
        {
            get
            {
                var mac = LastMAC;
                if (mac == null)
                    return null;
                return TorleLixsDB.GetTorleLix(mac) ?? new TorleLixStore { mac = mac };
            }
        }

        public static string LastEANumber => LastConfig?.number;

        public static void UpdateLastConfig(string mac)
        {
            PlayerPrefs.SetString(LastMacKey, mac);
        }

        public static void SetLastConfig(string mac)
        {
            UpdateLastConfig(mac);
        }

        public static void DeleteLastConfig()
        {
            PlayerPrefs.DeleteKey(LastMacKey);
        }

        public static List<TorleLixStore> GetEaConfigs()
        {
            var json = PlayerPrefs.GetString(OldConfigsKey, string.Empty);
            return string.IsNullOrEmpty(json)
                ? new List<TorleLixStore>()
                : JsonConvert.DeserializeObject<List<TorleLixStore>>(json);
        }

        public static TorleLixStore LastConfigOld
        {
            get
            {
                var json = PlayerPrefs.GetString(OldLastConfigKey, string.Empty);
                return string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<TorleLixStore>(json);
            }
        }

        public static void DeleteAllTorleLixs()
        {
            PlayerPrefs.DeleteKey(OldConfigsKey);
            PlayerPrefs.DeleteKey(OldLastConfigKey);
        }
    }
}
