/*
 * Keeps the current homework state in static properties and talks to the panel and second-server
 * homework endpoints: fetching the homework list, requesting task sequences, committing each
 * finished sequence and writing final results. Finished sequences arrive through
 * CommitHomeworkGameSeq or the two simulator methods, all of which end in CommitSeq or
 * CommitMultSeq. Those build a form dictionary, post it to commit-seq and, for successful
 * simulator runs, also grant village rewards. WriteResult needs currentHomework to be set first
 * and may set CompleteDay.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Api.Types;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Saves;
using Utils;
using GameSequence = Api.Types.GameSequence;
using Homework = Api.Types.Homework;

namespace Api
{
    class HomeworkApi
    {
        /// <summary>
        /// Read by WriteResult and by the non-simulator commit paths, so it must be set before they
        /// run; ClearHomeworks nulls it.
        /// </summary>
        public static Homework currentHomework { get; set; }

        /// <summary>
        /// Filled by UpdateLastMindSuccess; GetQuestSequence and CommitSimulatorSeq fall back to
        /// defaults when it is null.
        /// </summary>
        public static Homework LastMindHomework { get; set; }

        public static bool NoTutorial { get; set; }

        public static bool CompletedAllHomework { get; set; }
        /// <summary>
        /// Set to true by WriteResult when no other homework follows on the same date; nothing here
        /// sets it back to false.
        /// </summary>
        public static bool CompleteDay { get; set; }

        /// <summary> Time spent in the game for all homework </summary>
        public static int AllHomeworkPlaytime { get; set; }

        /// <summary>
        /// Deserializes the reply into HomeworkList, calls InitJson on it, logs the entries and
        /// hands back its results list, or null when the reply is null.
        /// </summary>
        public static void Get(Action<List<Homework>> callback)
        {
            Action<HomeworkList> action = (result =>
            {
                result?.InitJson();
                Utils.DebugEx.LogHomeworks(result?.results);
                callback?.Invoke(result?.results);
            }); 
            
            ApiHelper.GetAndJson("panel/homework/student", action);
        }

        public static void CheckHomeworkExits(int homework_id, Action<Homework> callback)
        {
            // Puts the id in the path, e.g. 17 gives "{server2Url}homeworks/student/17/exist".
            var url = string.Format("{0}homeworks/student/{1}/exist", ApiHelper.server2Url, homework_id);
            ApiHelper.Get(url, callback, auth: AutorizationHeader.Bearer);
        }

        public static void GetCycleInfo(Action<CycleInfo> callback)
        {
            ApiHelper.Get("panel/student/cycleinfo", callback);
        }

        public static void GetSequence(Homework homework, Action<GameSequence> callback)
        {
            // Starts from the homework's own JSON fields and adds symmetry as lowercase text only
            // when those fields lack it.
            var dictionary = homework.GetJsonDictionary();

            if (!dictionary.ContainsKey("symmetry"))
                dictionary["symmetry"] = ApiUtils.ToBoolString(homework.symmetric);

            ApiHelper.Post("panel/homework/getSequance", dictionary, callback, "results", true);
        }

        /// <summary>
        /// Posts to the same endpoint as GetSequence, but with only four fields taken from the
        /// typed properties instead of the stored JSON.
        /// </summary>
        public static void GetStat(Homework homework, Action<GameSequence> callback)
        {
            ApiHelper.Post("panel/homework/getSequance", new Dictionary<string, string>()
            {
                {"user_id", homework.user_id.ToString()},
                {"game_type", homework.game_type},
                {"width", homework.width.ToString()},
                {"game_topic", homework.game_topic},
            }, callback, "results", true);
        }

        public static void GetMultSequence(Homework homework, Action<string> callback)
        {
            var dictionary = homework.GetJsonDictionary();
            
            // allowed_multipliers is filled from GetAllowedMultipliers only when the stored JSON
            // has no such key; the callback receives the result as a string.
            if (!dictionary.ContainsKey("allowed_multipliers"))
                dictionary["allowed_multipliers"] = homework.GetAllowedMultipliers();

            ApiHelper.Post("panel/homework/getSequance", dictionary, callback, "results", true);
        }

        /// <summary>
        /// Entry point for homework play: Mult sequences go to the mult commit path and every other
        /// game type goes to the standard one, both using currentHomework.
        /// </summary>
        public static void CommitHomeworkGameSeq(GameSequence sequence, bool success)
        {
            if (sequence.gameType == GameType.Mult)
                CommitHomeworkMultSeq(sequence, success);
            else
                CommitHomeworkSeq(sequence, success);
        }

        public static void CommitSimulatorSeq(StatisticsRequest request)
        {
            // Builds a one-off homework from the simulator request. The topic comes from
            // LastMindHomework when it has a non-blank topic, and otherwise from the request's old
            // game type and theme. eabacus is true when calculate is 0.
            var homework = new Homework
            {
                game_topic = string.IsNullOrWhiteSpace(LastMindHomework?.game_topic) ? 
                                 AccessStatus.OldTopicToNew(request.gameType, request.theme) : LastMindHomework.game_topic,
                width = request.digits,
                inline = request.oneString,
                eabacus = request.calculate == 0
            };
            homework.SetOldGameType(request.gameType);
            // Speed is scaled by 1000 and rounded, e.g. 1.5 gives 1500.
            GameSequence sequence = new GameSequence(request.seq, (request.speed * 1000f).RoundToInt());

            // A result of 1 counts as success; simulator is true, so a success also triggers
            // village rewards.
            CommitSeq(homework, sequence, request.result == 1, true);
        }

        public static void CommitSimulatorMultSeq(MultStatisticsRequest request)
        {
            var homework = new Homework();
            homework.game_type = "Mult";
            // The topic is "M" plus the factor, e.g. factor 7 gives "M7"; the commit below always
            // passes success as true.
            homework.game_topic = "M" + request.factor;
            GameSequence sequence = new GameSequence($"{request.abacus} x {request.factor}");
            
            CommitMultSeq(homework, sequence, request.digits, request.show_time, true, true);
        }

        public static void WriteResult(List<HomeworkResult> homeworkResults, Action<PayloadBase> callback)
        {
            // Fetches the homework list first. If currentHomework is still in it, results are
            // posted directly. Otherwise the server is asked whether the homework exists: results
            // are posted only when it does, and the callback gets null when it does not.
            Get((list) =>
            {
                if (list?.Exists(homework => homework.id == currentHomework.id) == true)
                {
                    WriteResult(false);
                    return;
                }
                
                CheckHomeworkExits(currentHomework.id, (homework) =>
                {
                    if (homework != null)
                        WriteResult(true);
                    else
                        callback?.Invoke(null);
                });

                void WriteResult(bool fromSaved)
                {
                    var homeworkResultsJson = JsonConvert.SerializeObject(homeworkResults);
                    ApiHelper.Post("panel/homework/student", new Dictionary<string, string>()
                    {
                        {"homework_id", currentHomework.id.ToString()},
                        {"results", homeworkResultsJson},
                        {"transactionKey", ApiHelper.TransactionKey}
                    }, callback, "results", true);

                    // Only when the homework was found in the list: the other homeworks are sorted
                    // by order, and CompleteDay is set when none remain or when the next one has a
                    // different date string.
                    if (fromSaved == false)
                    {
                        var nextHomework = list?.Where(homework => homework.id != currentHomework.id).OrderBy(homework => homework.order).ToArray();
                        if ((nextHomework != null && nextHomework.Length == 0) ||
                            nextHomework.FirstOrDefault()?.GetDateString() != currentHomework.GetDateString())
                            CompleteDay = true;
                    }
                }
            });
        }

        public static void BackupCurrentHomework(Homework homework, float timer, List<HomeworkResult> results)
        {
            // Copies the homework id, raw JSON, both timers and the results into the current save
            // and writes it; a failed write only logs a warning and reports nothing to the caller.
            SaveFile save = SaveManager.currentSave;
            save.last_homework_id = homework.id;
            save.last_homework_json = homework._json;
            save.last_homework_timer = timer;
            save.last_homework_all_timer = AllHomeworkPlaytime;
            save.last_homework_result = results;
            if (!save.Save())
                DebugEx.LogWarning("Failed to save homework progress");
        }

        static void CommitHomeworkSeq(GameSequence sequence, bool success)
        {
            CommitSeq(currentHomework, sequence, success);
        }

        static void CommitHomeworkMultSeq(GameSequence sequence, bool success)
        {
            CommitMultSeq(currentHomework, sequence, 0,  0, success);
        }

        static void CommitSeq(Homework homework, GameSequence sequence, bool success, bool simulator = false)
        {
            // Commits are skipped when Session reports no instance, before any data is built.
            if (Session.NoInstance())
                return;
            
            var op = new CommitOperations(sequence.operations);
            var operationsJson = op.GetJson();
            Dictionary<string, string> save;
            
            // Simulator commits build every field from the typed properties. Homework commits
            // start from the stored JSON, so only the keys assigned after this branch are forced.
            if (simulator)
                save = new Dictionary<string, string>
                {
                    {"game_type", homework.HomeworkType.ToString()},
                    {"width", homework.width.ToString()},
                    {"topic", homework.game_topic},
                    {"operations", operationsJson},
                    {"eabacus", homework.eabacus.ToBoolString()},
                    {"inline", homework.inline.ToBoolString()},
                    {"symmetric", homework.symmetric.ToBoolString()},
                    {"rounding", homework.rounding.ToBoolString()},
                    {"base", homework.@base.ToString()}, 
                    {"task_type", (simulator ? 2 : 1).ToString()},
                    {"success", success.ToBoolString()},
                };
            else 
                save = homework.GetJsonDictionary();
            // topic is added only if it is missing, while operations, task_type and success always
            // overwrite the JSON values; task_type is 2 for the simulator and 1 for homework.
            if (!save.ContainsKey("topic"))
                save["topic"] = homework.game_topic;
            save["operations"] = operationsJson;
            save["task_type"] = (simulator ? 2 : 1).ToString();
            save["success"] = success.ToBoolString();
            
            // Posted with a null callback, so the reply is not read here.
            ApiHelper.Post<string>("panel/homework/commit-seq", save, default, "results", true);

            if (simulator && success)
            {
                VillageApi.RewardsSeq(homework.game_topic, op.operations, homework.width);
            }
        }

        private static void CommitMultSeq(Homework homework, GameSequence sequence, int digits, float showTime,
            bool success, bool simulator = false)
        {
            // The multiplication value goes under "operation", singular, unlike CommitSeq;
            // homework commits pass 0 for both digits and showTime.
            string sequenceJson = JsonConvert.SerializeObject(sequence.multValue);
            
            Dictionary<string, string> save;
            
            if (simulator)
                save = new Dictionary<string, string>
                {
                    {"game_type", homework.HomeworkType.ToString()},
                    {"operation", sequenceJson},
                    {"eabacus", homework.eabacus.ToBoolString()},
                    {"inline", homework.inline.ToBoolString()},
                    {"symmetric", homework.symmetric.ToBoolString()},
                    {"rounding", homework.rounding.ToBoolString()},
                    {"base", homework.@base.ToString()}, 
                    {"task_type", (simulator ? 2 : 1).ToString()},
                    {"success", success.ToBoolString()},
                };
            else 
                save = homework.GetJsonDictionary();
            save["operation"] = sequenceJson;
            save["task_type"] = (simulator ? 2 : 1).ToString();
            save["success"] = success.ToBoolString();
            
            ApiHelper.Post<string>("panel/homework/commit-seq", save, default, "results", true);
            
            if (simulator && success)
            {
                VillageApi.RewardsMultSeq(homework.game_topic, sequence, digits, showTime);
            }
        }

        public static void UpdateLastMindSuccess()
        {
            // In test mode, when a LastMindHomework already exists, the request is skipped and the
            // existing one is kept.
            if (DevConfig.IsTestMode && LastMindHomework != null)
                return;
            
            ApiHelper.Get<JToken>(ApiHelper.server2Url + "homeworks/last-mind-success", (result) =>
            {
                try
                {
                    if (result["payload"] != null && !string.IsNullOrEmpty(result["payload"].ToString()))
                    {
                        // A payload without game_topic gets it copied from topic before
                        // deserializing, so either field name fills game_topic.
                        if (result["payload"]["game_topic"] == null)
                        {
                            result["payload"]["game_topic"] = result["payload"]["topic"];
                        }
                        LastMindHomework = result["payload"].ToObject<Homework>();
                        if (LastMindHomework != null)
                        {
                            // Keeps the raw payload in _json alongside the typed fields.
                            LastMindHomework._json = result["payload"];
                        }
                        else
                        {
                            LastMindHomework = null;
                        }
                    }
                    else
                        LastMindHomework = null;
                }
                catch (Exception e)
                {
                    // Any failure while reading the payload clears LastMindHomework and logs the
                    // exception instead of letting it propagate.
                    LastMindHomework = null;
                    DebugEx.LogException(e);
                }
            }, auth: AutorizationHeader.Bearer);
        }

        public static void GetQuestSequence(Action<GameSequence> callback)
        {
            if (LastMindHomework != null)
            {
                LastMindHomework.GetSequance(callback);
            }
            else
            {
                GetDefaultQuestHomework().GetSequance(callback);
            }
        }

        internal static Homework GetDefaultQuestHomework()
        {
            // Fixed fallback homework: game type Ded, topic S2, width 1 and eabacus on; InitJson
            // is called before it is returned, as Get does for fetched lists.
            Homework homework = new Homework()
            {
                game_type = "Ded", game_topic = "S2", width = 1, eabacus = true
            };
            homework.InitJson();
            return homework;
        }

        internal static void ClearHomeworks()
        {
            currentHomework = null;
            LastMindHomework = null;
        }
    }

    static class HomeworkApiTest
    {
        public static void InitTest()
        {
            InitTestData();
            // The JSON copy is built from the serialized typed fields, so the JSON-based request
            // paths see the same values as the properties.
            HomeworkApi.currentHomework._json = JObject.Parse(JsonConvert.SerializeObject(HomeworkApi.currentHomework));
        }

        internal static GameSequence GetTestSeq()
        {
            GameSequence seq = new GameSequence();

            seq.operations = new Operation[]
            {
                new Operation(1, 1000),
                new Operation(1, 1000)
            };
            return seq;
        }

        private static void InitTestData()
        {
            // Sample homework whose date is today's date, formatted in the invariant culture.
            HomeworkApi.currentHomework = new Homework()
                {
                    user_id = 2976,
                    game_type = "Ded",
                    width = 2,
                    symmetric = false,
                    inline = false,
                    eabacus = true,
                    rounding = false,
                    @base = 400,
                    game_topic = "S3",
                    playtime = 4 * 60,
                    start_number = 30,
                    date = DateTime.Today.ToString(CultureInfo.InvariantCulture)
                };
        }
        
        
        private static void InitMultTestData()
        {
            HomeworkApi.currentHomework = new Homework()
            {
                id = 35984225,
                created = "2021-12-08T14:12:42.47684Z",
                updated = "2021-12-08T14:12:42.47684Z",
                user_id = 7195201,
                date = "2021-12-11T00:00:00Z",
                game_type = "Mult",
                game_topic = "M11",
                width = 3,
                inline = false,
                eabacus = false,
                symmetric = false,
                rounding = false,
                @base = 0,
                order = 2,
                playtime = 90,
                min_time = 0,
                max_time = 0,
                start_time = 0,
                start_number = 0,
            };
        }
    }
}
