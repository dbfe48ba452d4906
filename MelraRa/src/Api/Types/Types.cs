/*
 * JSON data model for the arithmetic games and homework. An Operation holds one signed number as
 * text together with a time in milliseconds. GameSequence builds arrays of Operations from several
 * input forms and computes sums, products and display lines. HomeworkResult and Statistic turn a
 * played sequence into records whose seq entries take the form "operation;milliseconds", which
 * GetAverageTime reads back. SorobanGameSettings parses its game_type string into a GameType and
 * maps old and new type names, and Homework adds sequence loading, localized labels and a flat
 * string dictionary built from its own JSON.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Utils;
using Object = UnityEngine.Object;

namespace Api.Types
{
    [Serializable]
    public class Payload<T> : PayloadBase
    {

    }
  
    public class PayloadBase
    {
        public string transactionKey;
        public string token;
        public string error;
        public string id_error;
    }
    [Serializable]
    class Payloads<T>
    {
        public bool status;
        public Payload<T> payload;
    }

    [Serializable]
    class Status
    {
        public bool status;
    }
    class Office
    {
        public int geo_id;

        /// <summary>
        /// title is private, so this attribute is what lets Newtonsoft fill it from JSON.
        /// </summary>
        [JsonProperty]
        private string title;

        public string GetGeoTitle()
        {
            return this.title.GetGeoText(Session.Language);
        }
    }

    static class Utils
    {
        /// <summary>
        /// Returns empty for null or empty text, or for text with no "|||" separator. Otherwise the
        /// language's position in langs picks the part: "a|||b|||c" with English gives "c". An
        /// empty chosen part falls back to the first non-empty part, and Array.Find yields null if
        /// every part is empty. A language missing from langs, or one whose index is past the part
        /// count, gives empty.
        /// </summary>
        public static string GetGeoText(this string text, SystemLanguage lang)
        {
            if (string.IsNullOrEmpty(text) || text.IndexOf("|||") < 0)
            {
                return string.Empty;
            }

            string[] parts = text.Split(new[] {"|||"}, StringSplitOptions.None);
            int index = langs.IndexOf(lang);
            if (index >= 0 && index < langs.Count && index < parts.Length)
            {
                string value = parts[index];
                if (string.IsNullOrEmpty(value))
                {
                    value = Array.Find(parts, x => x.Length > 0);
                }

                return value;
            }

            return string.Empty;
        }

        /// <summary>
        /// The order sets the part index in geo strings. IndexOf returns the first match, so
        /// Afrikaans selects part 4 (counting from zero) and Romanian part 6.
        /// </summary>
        private static List<SystemLanguage> langs = new List<SystemLanguage>
        {
            SystemLanguage.Russian,
            SystemLanguage.Ukrainian,
            SystemLanguage.English,
            SystemLanguage.Italian,
            SystemLanguage.Afrikaans,
            SystemLanguage.Afrikaans,
            SystemLanguage.Romanian
        };
    }

    /// <summary>
    /// operation is signed text such as "+5" or "-3", and time is in milliseconds. startTime keeps
    /// the value time had when it was set, so a repeat can restore it. startTime, correct and
    /// answerTime are JsonIgnore, so only operation and time go through JSON.
    /// </summary>
    public class Operation
    {
        public string operation;
        public int time;
        [JsonIgnore]
        public int startTime;
        [JsonIgnore]
        public bool correct;
        [JsonIgnore]
        internal int answerTime;

        public Operation()
        {
        }

        public Operation(int value, int time)
        {
            CreateFromInt(value, time);
        }

        /// <summary>
        /// The text must be a whole integer, else int.Parse throws. this.time still holds its
        /// default of 0 here, so time and startTime both end up 0; "7" gives operation "+7".
        /// </summary>
        public Operation(string value)
        {
            CreateFromInt(int.Parse(value), this.time);
        }

        public float GetSeconds()
        {
            return time / 1000f;
        }

        /// <summary>
        /// Any minus sign marks the number negative, and all '-' characters are stripped before
        /// parsing; otherwise '+' signs are stripped. "-3" gives -3 and "+5" gives 5.
        /// </summary>
        public int GetNumber()
        {
            if (operation.Contains("-"))
                return -int.Parse(operation.Replace("-", ""));
            return int.Parse(operation.Replace("+", ""));
        }

        /// <summary>
        /// Non-negative values get an explicit '+' (0 becomes "+0"), while negatives keep their own
        /// '-'. Both time and startTime are set to t.
        /// </summary>
        void CreateFromInt(int value, int t)
        {
            operation = value >= 0 ? "+" + value : "" + value;
            startTime = time = t;
        }
    }

    public class GameSequence
    {
        public string topic;
        public Operation[] operations;
        public Dictionary<string, int> stat;
        public string multValue;
        public GameType gameType = GameType.Ded;

        public GameSequence()
        {

        }

        /// <summary>
        /// The regex pulls out each signed integer, so "3+5-2" yields +3, +5 and -2, and a '+'
        /// between digits only separates them. freq is stored as the time unchanged.
        /// </summary>
        public GameSequence(string strOperations, int freq)
        {
            List<Operation> operations = new List<Operation>();
            List<string> list = new List<string>();

            var strArr = new Regex("-?\\d+").Matches(strOperations);
            if (strArr.Count > 0)
            {
                foreach (Match match in strArr)
                {
                    list.Add(match.Value);
                }
            }

            foreach (string s in list)
            {
                operations.Add(new Operation(int.Parse(s), freq));
            }

            this.operations = operations.ToArray();
        }

        /// <summary>
        /// freq is in seconds here and is multiplied by 1000, so freq 2 gives each operation a time
        /// of 2000.
        /// </summary>
        public GameSequence(List<int> operations, int freq)
        {
            List<Operation> list = new List<Operation>();
            foreach (int operation in operations)
            {
                list.Add(new Operation(operation, freq * 1000));
            }

            this.operations = list.ToArray();
        }

        /// <summary>
        /// Entries are either "number" or "number:milliseconds". "7:1500" gives +7 with time 1500,
        /// and "4" with checkTime 1.2 gives time 1200. The TryParse results are not checked, so an
        /// unparsable part becomes 0.
        /// </summary>
        public GameSequence(List<string> operations, float checkTime)
        {
            List<Operation> list = new List<Operation>();
            foreach (string operation in operations)
            {
                int number;
                int time;
                if (operation.Contains(":"))
                {
                    string[] strs = operation.Split(':');
                    int.TryParse(strs[0], out number);
                    int.TryParse(strs[1], out time);
                }
                else
                {
                    int.TryParse(operation, out number);
                    time = Convert.ToInt32(checkTime * 1000);
                }

                list.Add(new Operation(number, time));
            }

            this.operations = list.ToArray();
        }

        /// <summary>
        /// Each string such as "6x7" is split on 'x' into one Operation per factor, adding +6 and
        /// +7, both with time 0. The factors must be plain integers, else int.Parse throws.
        /// </summary>
        public GameSequence(IEnumerable<string> multValues)
        {
            gameType = GameType.Mult;
            List<Operation> list = new List<Operation>();
            foreach (string multValue in multValues)
            {
                foreach (string str in multValue.Split('x'))
                {
                    list.Add(new Operation(str));
                }
            }

            this.operations = list.ToArray();
        }

        /// <summary>
        /// Works like the list form for one value, but also keeps the raw string in multValue for
        /// GetLine and GetCorrectLine.
        /// </summary>
        public GameSequence(string mult) : this(new List<string> {mult})
        {
            multValue = mult;
        }

        /// <summary>
        /// A null array gives an empty sequence; time is used as given.
        /// </summary>
        public GameSequence([CanBeNull] int[] seq, int time)
        {
            List<Operation> list = new List<Operation>();
            if (seq != null)
            {
                foreach (int i in seq)
                {
                    list.Add(new Operation(i, time));
                }
            }

            this.operations = list.ToArray();
        }

        /// <summary>
        /// time is in milliseconds. It is turned into seconds here and the List&lt;string&gt;
        /// constructor multiplies it back, so entries with no ':' part get this time.
        /// </summary>
        public GameSequence(IEnumerable<string> sequence, int time) : this(sequence.ToList(), time / 1000f)
        {
        }

        /// <summary>
        /// Sums the milliseconds and converts to seconds: times 1000 and 1500 give 2.5.
        /// </summary>
        public float GetTotalTime()
        {
            return this.operations.Sum(operation => operation.time) / 1000f;
        }

        /// <summary>
        /// Games other than Mult sum the signed numbers. Mult multiplies every factor, not pair by
        /// pair, so factors 2, 3, 4 and 5 give 120. Aggregate throws on an empty Mult sequence.
        /// </summary>
        public int GetResult()
        {
            if (gameType != GameType.Mult)
                return this.operations.Sum(operation => operation.GetNumber());

            return operations
                .Select(operation => operation.GetNumber())
                .Aggregate((product, number) => product * number);
        }

        /// <summary>
        /// Assumes an even count of pairs; with an odd count, index + 1 goes out of range.
        /// </summary>
        public int[] GetMultResults()
        {
            // Factors are read in pairs: 2, 3, 4 and 5 give [6, 20].
            var results = new int[operations.Length / 2];
            int i = 0;
            for (int index = 0; index < operations.Length; index += 2)
            {
                results[i++] = operations[index].GetNumber() * operations[index + 1].GetNumber();
            }

            return results;
        }

        /// <summary>
        /// Needs at least two operations, and multiplies the last pair.
        /// </summary>
        public int GetLastMultResult()
        {
            int count = operations.Length;
            return operations[count - 2].GetNumber() * operations[count - 1].GetNumber();
        }

        /// <summary>
        /// Returns 0 for an empty sequence instead of throwing.
        /// </summary>
        public int GetMultNumber()
        {
            Operation operation = operations.FirstOrDefault();
            if (operation != null)
                return operation.GetNumber();
            return 0;
        }

        public int GetMultTwoNumber()
        {
            if (operations.Length > 1)
                return operations[1].GetNumber();
            return 0;
        }

        /// <summary>
        /// For Mult the stored text is returned as it is. Otherwise each number gets a leading
        /// space and its sign, and Trim drops the first space: 5, -3 and 2 give "+5 -3 +2".
        /// </summary>
        public string GetLine()
        {
            if (gameType == GameType.Mult)
            {
                return multValue ?? "";
            }

            string result = "";
            for (var index = 0; index < operations.Length; index++)
            {
                int i = operations[index].GetNumber();
                result += ((i < 0) ? " -" : " +") + $"{Math.Abs(i)}";
            }
            return result.Trim();
        }

        /// <summary>
        /// Mult sequences give one string per pair of factors, joined by multSeparator. Other
        /// sequences give each operation's raw text or, when inline is set, the single GetLine
        /// string.
        /// </summary>
        public List<string> GetSequenceStrings(bool inline = false, string multSeparator="x")
        {
            List<string> list = new List<string>();
            if (gameType == GameType.Mult)
            {
                for (int i = 0; i < operations.Length; i += 2)
                {
                    list.Add(operations[i].GetNumber() + multSeparator + operations[i + 1].GetNumber());
                }

                return list;
            }

            if (!inline)
            {
                return this.operations.Select(operation => operation.operation).ToList();
            }

            return new List<string> {this.GetLine()};
        }

        internal void AddOperation(Operation operation)
        {
            // Builds a new array with one more element, so anything still holding the old array
            // does not see the addition.
            this.operations = this.operations.Concat(new[] {operation}).ToArray();
        }

        /// <summary>
        /// Same layout as GetLine, but each term is wrapped in a green or red color tag according
        /// to its correct flag.
        /// </summary>
        internal string GetCorrectLine()
        {
            if (gameType == GameType.Mult)
            {
                return multValue ?? "";
            }
            
            string result = "";
            for (var index = 0; index < this.operations.Length; index++)
            {
                Operation operation = this.operations[index];
                int i = operation.GetNumber();
                var text = ((i < 0) ? " -" : " +") + $"{Math.Abs(i)}";
                if (operation.correct)
                {
                    text = text.AddColorTag(Colors.Green);
                }
                else
                {
                    text = text.AddColorTag(Colors.Red);
                }
                result += text;
            }

            return result.Trim();
        }

        internal bool IsAllCorrect()
        {
            // An empty sequence counts as all correct.
            return this.operations.All(opertaion => opertaion.correct);
        }

        /// <summary>
        /// Call with repeat false before play to record each time into startTime. With repeat true
        /// the times are reset from startTime, and an operation whose startTime is 0 keeps its
        /// current time.
        /// </summary>
        internal void InitStartTime(bool repeat)
        {
            foreach (Operation operation in this.operations)
            {
                if (repeat)
                {
                    if (operation.startTime > 0)
                        operation.time = operation.startTime;
                }
                else
                    operation.startTime = operation.time;
            }
        }
    }

    public class HomeworkResult
    {
        public string[] seq;
        public string answer = "0";
        public bool result;
        public int time;
        public bool repeat;

        public HomeworkResult()
        {
        }

        /// <summary>
        /// Sequences other than Mult store each operation as "text;startTime", for example
        /// "+5;1000", so startTime is used rather than time. Mult stores one entry made of
        /// multValue and the current homework's multTime in milliseconds. result is true only when
        /// the answer equals GetResult and no hint was used, and time is rounded to an integer.
        /// </summary>
        public HomeworkResult(GameSequence sequence, int result, float time, bool hint, bool repeat)
        {
            if (sequence.gameType != GameType.Mult)
            {
                this.seq = sequence.operations.Select(operation => operation.operation + ";" + operation.startTime).ToArray();
            }
            else
            {
                this.seq = new string[] {sequence.multValue + ";" + HomeworkApi.currentHomework.multTime * 1000};
            }

            this.answer = result.ToString();
            this.result = sequence.GetResult() == result && !hint;
            this.time = (int) Mathf.Round(time);
            this.repeat = repeat;
        }
    }


    public class Statistic : SorobanGameSettings
    {
        public bool result;
        public int time;
        public string[] seq;
        public bool isSimulator;
        public int correctAnswers;
        public int incorrectAnswers;
        
        public Statistic()
        {
        }

        /// <summary>
        /// Builds a simulator record from a StatItem. The date is written with a round-trip style
        /// pattern that includes the offset, and speed is cut to an int.
        /// </summary>
        public Statistic(StatItem statItem)
        {
            this.game_type = statItem.gameType.ToString();
            this.result = statItem.isCorrect;
            this.date = statItem.dateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffffffK");
            this.time = (int) statItem.speed;
            this.correctAnswers = statItem.correctAnswers;
            this.incorrectAnswers = statItem.incorrectAnswers;
            this.isSimulator = true;
        }

        /// <summary>
        /// GuessNumber returns time unchanged. Other records that are not Mult and have a seq
        /// average the numbers after the last ';' in each entry: "+5;1000" and "-3;2000" give 1500,
        /// and an empty seq gives 0/0, which is NaN. Without a seq, and for Mult, time is
        /// multiplied by 1000.
        /// </summary>
        public float GetAverageTime()
        {
            int time = 0;
            if (HomeworkType == GameType.GuessNumber)
            {
                return this.time;
            }

            if (HomeworkType != GameType.Mult)
            {
                if (seq != null)
                {
                    foreach (string entry in seq)
                    {
                        time += int.Parse(entry.Split(';').Last());
                    }

                    return (float) time / (float) seq.Length;
                }

                return this.time * 1000;
            }

            return this.time * 1000;
        }
    }

    public class SorobanGameSettings
    {
        public string date;
        public string game_type;
        public string game_topic;

        public int width;
        public bool inline;
        public bool eabacus;
        public bool symmetric;
        public bool rounding;
        public int @base;

        /// <summary>
        /// Parses game_type ignoring case; null or unknown text falls back to Ded.
        /// </summary>
        public GameType HomeworkType
        {
            get
            {
                GameType result;
                if (!Enum.TryParse(this.game_type, true, out result))
                    return GameType.Ded;
                return result;
            }
        }

        /// <summary>
        /// Maps current type names to the older ones, and SetOldGameType applies the reverse
        /// mapping; any type outside the four pairs passes through unchanged.
        /// </summary>
        public static GameType GetOldHomeworkType(GameType gameType)
        {
            switch (gameType)
            {
                case GameType.Ded:
                    return GameType.PlusMinus;
                case GameType.Flash:
                    return GameType.Plus;
                case GameType.FlashMinus:
                    return GameType.Minus;
                case GameType.Mult:
                    return GameType.Multiply;
                default:
                    return gameType;
            }
        }

        public GameType GetOldHomeworkType()
        {
            return GetOldHomeworkType(HomeworkType);
        }

        /// <summary>
        /// Stores the current name for an old type, so Plus stores "Flash"; any other value leaves
        /// game_type as it was.
        /// </summary>
        public void SetOldGameType(GameType gameType)
        {
            switch (gameType)
            {
                case GameType.PlusMinus:
                    this.game_type = GameType.Ded.ToString();
                    break;
                case GameType.Plus:
                    this.game_type = GameType.Flash.ToString();
                    break;
                case GameType.Minus:
                    this.game_type = GameType.FlashMinus.ToString();
                    break;
                case GameType.Multiply:
                    this.game_type = GameType.Mult.ToString();
                    break;
            }
        }

        /// <summary>
        /// A width of 0 is read as 1.
        /// </summary>
        public int Width
        {
            get
            {
                if (width != 0)
                    return width;
                return 1;
            }
        }

        /// <summary>
        /// Throws when date is missing or unparsable, whereas GetDayOnly falls back to today.
        /// </summary>
        public DateTime GetDate()
        {
            return DateTime.Parse(this.date);
        }

        public DateTime GetDayOnly()
        {
            DateTime time;
            if (!DateTime.TryParse(this.date, out time))
            {
                time = DateTime.Today;
            }

            return new DateTime(time.Year, time.Month, time.Day);
        }

        /// <summary>
        /// Widths up to 5 are cast straight to the Capacity enum, so Width 3 gives (Capacity)3;
        /// anything wider gives Capacity.One.
        /// </summary>
        public Capacity GetCapacity()
        {
            if (Width <= 5)
            {
                return (Capacity) Width;
            }

            return Capacity.One;
        }
    }

    [Serializable]
    public class Homework : SorobanGameSettings
    {
        public int id;
        public string created;
        public string updated;
        public int user_id;
        public int start_time;
        public int playtime;
        public int min_time;
        public int max_time;
        public int order;
        public int? start_number;
        public int? hw_age;
        [JsonIgnore] public JToken _json;

        /// <summary>
        /// Four per unit of width; HomeworkResult multiplies it by 1000, so Width 2 gives 8000
        /// there.
        /// </summary>
        public int multTime => Width * 4;

        /// <summary>
        /// Mult homework fetches its string through GetMultSequence and wraps it with
        /// GameSequence(string), which keeps multValue. Other types hand the callback straight to
        /// GetSequence.
        /// </summary>
        public void GetSequance(Action<GameSequence> callback)
        {
            if (HomeworkType == GameType.Mult)
            {
                HomeworkApi.GetMultSequence(this, s => { callback?.Invoke(new GameSequence(s)); });
            }
            else
            {
                HomeworkApi.GetSequence(this, callback);
            }
        }

        /// <summary>
        /// playtime is added as seconds to DateTime's minimum value, and only minutes and seconds
        /// are printed, so 3725 seconds shows "02:05" and the hours are dropped.
        /// </summary>
        public string GetPlayTime()
        {
            DateTime date = new DateTime();
            date = date.AddSeconds(playtime);
            return date.ToString("mm:ss", CultureInfo.InvariantCulture);
        }

        public string GetGameTypeLocalization()
        {
            switch (HomeworkType)
            {
                case GameType.Ded:
                    return Session.GetLanguageString("MiniGameName0");
                case GameType.Flash:
                    return Session.GetLanguageString("MiniGameName1");
                case GameType.FlashMinus:
                    return Session.GetLanguageString("MiniGameName2");
                case GameType.Mult:
                    return Session.GetLanguageString("MiniGameName4");
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// "FB" is tested before the single letters because it also starts with "F". The level is
        /// the number after the prefix, so "FB12" gives level 12, and "B3" gives the topicLevel2
        /// text plus " 3". An unknown first letter leaves the label empty, and a non-numeric
        /// remainder makes Int32.Parse throw.
        /// </summary>
        public string GetGameTopicLocalization()
        {
            string result = string.Empty;
            int level;
            if (game_topic.StartsWith("FB"))
            {
                level = GetLevel("FB");
                result = Session.GetLanguageString("topicLevel4");
            }
            else
            {
                if (game_topic.StartsWith("S"))
                {
                    result = Session.GetLanguageString("topicLevel1");
                }
                else if (game_topic.StartsWith("F"))
                {
                    result = Session.GetLanguageString("topicLevel3");
                }
                else if (game_topic.StartsWith("B"))
                {
                    result = Session.GetLanguageString("topicLevel2");
                }
                else if (game_topic.StartsWith("M"))
                {
                    result = Session.GetLanguageString("MiniGameName4");
                }

                level = GetLevel("S");
            }

            return $"{result} {level}";
        }

        /// <summary>
        /// InitJson must run first, because _json is read here. Strings are copied, booleans go
        /// through ToBoolString, and anything else becomes its compact JSON with surrounding quotes
        /// trimmed, so 5 gives "5" and null gives "null". When "age" is absent it is added from
        /// hw_age, giving "" if hw_age is null.
        /// </summary>
        internal Dictionary<string, string> GetJsonDictionary()
        {
            var homeworks = new Dictionary<string, string>();
            foreach (JToken item in this._json)
            {
                var prop = (JProperty) item;
                switch (prop.Value.Type)
                {
                    case JTokenType.String:
                        homeworks[prop.Name] = prop.Value.ToString();
                        break;
                    case JTokenType.Boolean:
                        var val = prop.Value.ToString(Formatting.None);
                        homeworks[prop.Name] = (val == "true").ToBoolString();
                        break;
                    default:
                        homeworks[prop.Name] = prop.Value.ToString(Formatting.None).Trim('\"');
                        break;
                }
            }

            if (!homeworks.ContainsKey("age"))
                homeworks.Add("age", this.hw_age.ToString());

            return homeworks;
        }

        /// <summary>
        /// Parses whatever follows the prefix length; with "S" that always skips exactly one
        /// character.
        /// </summary>
        private int GetLevel(string topicLevel)
        {
            return Int32.Parse(this.game_topic.Substring(topicLevel.Length));
        }

        /// <summary>
        /// Wraps the single multiplier in a JSON array: topic "M7" gives "[7]".
        /// </summary>
        public string GetAllowedMultipliers()
        {
            return JsonConvert.SerializeObject(new[] {GetAllowedMultiplier()});
        }

        public int GetAllowedMultiplier()
        {
            return Int32.Parse(this.game_topic.Substring(1));
        }

        public string GetDateString()
        {
            return GameHelper.FormatDate(this.date);
        }

        /// <summary>
        /// Serializes this object and parses the result back as a JObject; _json itself is
        /// JsonIgnore, so it is not nested inside.
        /// </summary>
        internal void InitJson()
        {
            this._json = JObject.Parse(JsonConvert.SerializeObject(this));
        }
    };
}
