/*
 * Main save record holding the last homework state, the live and offline village configs, chat,
 * season and weather ids, walk-time data and quests. SetDefaults gives it empty lists and fresh
 * village configs. ApplyAll runs ApplySave and then ApplySettings, both empty here, and logs the
 * loaded path.
 */
using System;
using System.Collections.Generic;
using Api.Types;
using JetBrains.Annotations;
using Newtonsoft.Json.Linq;
using Utils;
using DateTime = System.DateTime;

namespace Saves
{
    [Serializable]
    public class SaveFile : SaveBase
    {
        public int last_homework_id;
        public string last_message_text;

        public JToken last_homework_json;
        public float last_homework_timer;
        public float last_homework_all_timer;
        public List<HomeworkResult> last_homework_result;
        public ulong dateOnline;

        public VillageConfig village;
        public VillageConfig offlineConfig;
        public string chatId;
        public string seasonId;
        public string weatherId;
        
        public DateTime walkTimeExpirationDate;
        /// <summary>
        /// Nullable so a save without a stored remaining walk time can be told apart from zero.
        /// </summary>
        public float? walkTimeRemaining;

        public int questsCompleted;
        public List<QuestData> quests;

        [UsedImplicitly]
        public SaveFile() { }

        public override void SetDefaults()
        {
            last_homework_result = new List<HomeworkResult>();

            village = new VillageConfig();
            offlineConfig = new VillageConfig();

            // Only the live village gets an empty buildings list; offlineConfig and the other
            // VillageConfig collections stay null.
            village.buildings = new List<BuildingData>();
            quests = new List<QuestData>();
        }

        

        public void ApplyAll()
        {
            ApplySave();
            ApplySettings();
            
            DebugEx.Log("Game loaded: " + _path);
        }

        public void ApplySettings()
        {
        }

        private void ApplySave()
        {
        }
    }
}
