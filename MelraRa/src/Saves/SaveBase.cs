/*
 * GameTypesSaves keeps game statistics as lists of eight-field string rows grouped by game type.
 * It builds each row from either a StatisticsRequest or a MultStatisticsRequest. SaveBase provides
 * persistence: it stamps the save date, serializes the whole object to indented JSON, optionally
 * encrypts it, and writes it to the path given by SetPath. SetPath must run before Save or Reset,
 * since both use that path.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Utils;

namespace Saves
{
    [Serializable]
    public class GameTypesSaves : SaveBase
    {
        public Dictionary<GameType, List<string[]>> stat;

        public void Add([CanBeNull] StatisticsRequest statReq, [CanBeNull] MultStatisticsRequest multStatReq)
        {
            // Milliseconds since the Unix epoch in UTC; one second past the epoch gives 1000.
            var ms = (long)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds;
            // A null statReq means a Multiply row, and multStatReq must then be non-null.
            var gType = statReq != null ? statReq.gameType : GameType.Multiply;

            // The dictionary and the per-type list are created on first use, so a freshly loaded
            // save with no stats still works.
            if (stat == null) stat = new Dictionary<GameType, List<string[]>>();
            if (!stat.ContainsKey(gType)) stat.Add(gType, new List<string[]>());

            var statList = stat[gType];
            string[] newStatLine;
            // All three row shapes start with a 1-based index (the third row gets "3") and the
            // time. The old API stores the topic via GetMaxTopic and the newer path uses themeStr.
            // Both store actions minus one. Multiply rows fill the last three fields with the
            // constants "1", "1", "0".
            if (gType != GameType.Multiply && Session.IsOldApi)
                newStatLine = new[]
                {
                    // "unique", "times", "parameters.Topic", "parameters.Speed", "parameters.Digits", "questions count", "score", "exampleType"
                    (statList.Count + 1).ToString(), ms.ToString(), SorobanUtility.GetMaxTopic(statReq.gameType, statReq.theme.data).ToString(), 
                        statReq.speed.ToString(CultureInfo.InvariantCulture), statReq.digits.ToString(), (statReq.actions - 1).ToString(), 
                        statReq.result.ToString(), statReq.calculate.ToString()
                };
            else if (gType != GameType.Multiply)
                newStatLine = new[]
                {
                    // "unique", "times", "parameters.Topic", "parameters.Speed", "parameters.Digits", "questions count", "score", "exampleType"
                    (statList.Count + 1).ToString(), ms.ToString(), statReq.themeStr, 
                        statReq.speed.ToString(CultureInfo.InvariantCulture), statReq.digits.ToString(), (statReq.actions - 1).ToString(),
                        statReq.result.ToString(), statReq.calculate.ToString()
                };
            else
                newStatLine = new[]
                {
                    (statList.Count + 1).ToString(), ms.ToString(), multStatReq.digits.ToString(), 
                        multStatReq.factor.ToString(), multStatReq.time.ToString(CultureInfo.InvariantCulture), 
                        "1", "1", "0"
                };

            statList.Add(newStatLine);
        }

        public StatResponse GetStat(GameType gameType)
        {
            // Returns null, not an empty response, when nothing was recorded for that game type.
            if (stat != null && stat.ContainsKey(gameType))
                return new StatResponse { data = stat[gameType].Select(strings => new StatData { fields = strings }).ToArray() };
            return null;
        }
    }

    public class SaveBase
    {
        public string name;
        public string saveDate;

        protected string _path;
        private bool _isEncrypt;

        [JsonIgnore]
        public DateTime SaveDate
        {
            get
            {
                // Parsed with the invariant culture to match the format Save writes; a null or
                // unparsable value falls back to 1 January 1999.
                if (DateTime.TryParse(saveDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result))
                    return result;

                return new DateTime(1999, 1, 1);
            }
        }

        public bool Save()
        {
            // Set before serialization so the stamp ends up in the file, written in UTC with
            // invariant formatting.
            saveDate = DateTime.Now.ToUniversalTime().ToString(CultureInfo.InvariantCulture);
            UpdateSettings();

            // Serializes the runtime object, so public fields of derived saves are included.
            // SaveDate is excluded by JsonIgnore, and the non-public _path and _isEncrypt are not
            // written by Newtonsoft's defaults.
            var str = JsonConvert.SerializeObject(this, Formatting.Indented);
            var text = string.Empty;
            if (_isEncrypt) text = SaveManager.Encrypt(str);
            try
            {
                // Write errors are logged and reported as false instead of being thrown.
                File.WriteAllText(_path, _isEncrypt ? text : str);
                DebugEx.Log("Game saved: " + _path);
                return true;
            }
            catch (Exception e)
            {
                DebugEx.LogError("Game save error: " + e.Message);
                return false;
            }
        }

        public void UpdateSettings()
        {
        }

        public virtual void SetDefaults()
        {
        }

        public virtual void SetPath(string name, string path, bool isEncrypt)
        {
            this.name = name;
            _path = path;
            _isEncrypt = isEncrypt;
        }

        public virtual void Reset()
        {
            // Removes the file on disk if present, then restores in-memory defaults through the
            // overridable SetDefaults.
            if (File.Exists(_path)) File.Delete(_path);
            SetDefaults();
        }
    }
}
