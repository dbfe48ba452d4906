/*
 * Holds the app-wide state of the teacher client in static fields and keeps part of it in a local
 * SQLite file. Init starts InitDB once, and InitDB opens the database and creates the tables. It
 * then loads guests, groups, cached server groups and students, config strings and TorleLixStore
 * rows into memory and sets DatabaseInitialized. The add, cache and config writes update the
 * in-memory list or dictionary first and the matching table after. The online-student list lives
 * only in memory, and the student lookups read from the PreGamePanel through TProUIManager.
 */
using System;
using Cysharp.Threading.Tasks;
using System.Linq;
using Api;
using Api.Types;
using JetBrains.Annotations;
using Lean.Gui;
using SimpleWifi.Win32Wrapper;
using UnityEngine;
using System.Collections.Generic;
using MelraRa;
using Newtonsoft.Json;
using TeacherPro.DB;
using TeacherPro.UIPrefabs;
using UnityEngine.Serialization;
using Utils;

namespace TeacherPro
{
    public static class TProApp
    {
        /// <summary>
        /// Shared connection opened by InitDB. Calls through it before InitDB has assigned it fail.
        /// </summary>
        public static SQLite.SQLiteAsyncConnection db;
        /// <summary>
        /// Local guest students. The whole list is replaced by the table contents on load.
        /// </summary>
        public static List<Student> guests = new List<Student>();
        public static List<Group> groups = new List<Group>();
        /// <summary>
        /// User ids of connected students, kept free of duplicates by ConnectStudent and
        /// ConnectStudents.
        /// </summary>
        public static List<int> onlineStudents = new List<int>();

        /// <summary>
        /// When this is null, GetActiveStudentCount falls back to the cached students.
        /// </summary>
        [CanBeNull]
        internal static List<Student> AllStudents;

        private static DESEncryption enc = new DESEncryption();
        private static readonly CachedDateDecryptor _dateDecryptor = new(enc);

        /// <summary>
        /// The change event fires, and is logged with the current stack trace, only when the value
        /// differs. It fires before the backing field is assigned, so handlers that read UseTest1
        /// still see the old value.
        /// </summary>
        public static bool UseTest1
        {
            get { return UseTest;}
            set
            {
                if (UseTest != value)
                {
                    Session.OnOnlineChanged?.Invoke(value);
                    DebugEx.Log("UseTest1" + $" changed: {value}" + $"+\r\n            \"{Environment.StackTrace}\")");
                }

                UseTest = value;
            }
        }


        /// <summary>
        /// Set to true at the end of UpdateFromDB, after every table has been loaded. Init returns
        /// before that happens.
        /// </summary>
        public static bool DatabaseInitialized { get; private set; }
        

        #region ACTIONS

        /// <summary>
        /// The guest is listed in memory before the insert finishes. As async void, this method
        /// cannot be awaited, and callers cannot catch its errors.
        /// </summary>
        public static async void AddGuest(Group group, string name)
        {
            var student = new Student(group, name);
            guests.Add(student);
            await db.InsertAsync(student);
        }

        public static async void DeleteGuest(Student student)
        {
            // Every row with the guest's dbId is removed. Then the in-memory list is rebuilt
            // without it and the pre-game panel is refreshed.
            var students = await db.Table<Student>().Where(x => x.dbId == student.dbId).ToListAsync();
            foreach (var s in students)
            {
                await db.DeleteAsync(s);
            }

            guests = guests.Where(x => x.dbId != student.dbId).ToList();
            TProUIManager.I.GetPanel<PreGamePanel>().UpdateView();
        }

        /// <summary>
        /// Guests of the group are appended after the given students: students A and B plus guest G
        /// give A, B, G. Without students, only the guests are returned.
        /// </summary>
        internal static List<Student> GetWithGuests(Group group, List<Student> students = null)
        {
            var result = guests.Where(x => x.groupId == group.GroupId);
            if (students != null)
            {
                result = students.Concat(result);
            }

            return result.ToList();
        }

        internal static async void AddGroup(DateTime course_start_date, int course_type, string groupName, int lesson_day, string lesson_time, string price, int school_id, Action<bool> success)
        {
            // A price that does not parse, such as empty text, becomes 0. Parsing follows the
            // current culture's number format.
            float.TryParse(price, out var fPrice);
            var group = new Group()
            {
                dbTeacherId = Session.I.CurrentUserId,
                dbCourse_start_date = course_start_date,
                course_type = course_type.ToString(),
                dbName = groupName,
                lesson_day = lesson_day,
                lesson_time = lesson_time,
                price = fPrice,
                school_id = school_id
            };
            groups.Add(group);
            await db.InsertAsync(group);

            // success is called with true once the insert completes.
            success(true);
        }

        #endregion

        #region STUDENTS

        internal static void ConnectStudent(int userId)
        {
            // Only ids not already present are added, which keeps the list unique.
            if (!onlineStudents.Contains(userId))
            {
                onlineStudents.Add(userId);
            }
        }
        
        internal static void ConnectStudents(int[] users)
        {
            // Except drops ids that are already online and also repeats within the input: online
            // [1] and users [1, 2, 2] leave [2].
            users = users.Except(onlineStudents).ToArray();
            if (users.Length > 0)
            {
                onlineStudents.AddRange(users);
            }   
        }

        internal static void DisconnectStudent(int userId)
        {
            if (onlineStudents.Contains(userId))
            {
                onlineStudents.Remove(userId);
            }
        }

        internal static bool CheckOnline(int userId)
        {
            return onlineStudents.Contains(userId);
        }

        internal static string GetOnlineStatus(int userId)
        {
            if (!CheckOnline(userId))
            {
                return "Offline";
            }

            return "Online";
        }

        internal static void ResetOnlineUsers()
        {
            onlineStudents.Clear();
        }
        #endregion

        #region GROUPS

        internal static List<Group> GetWithGroups([CanBeNull] List<Group> groupList = null)
        {
            // Only groups belonging to the current user are kept, and they are placed after the
            // given list.
            var result = groups.Where(x => x.dbTeacherId == Session.I.CurrentUserId);
            if (groupList != null)
            {
                result = groupList.Concat(result);
            }

            return result.ToList();
        }

        /// <summary>
        /// Counts students whose course_id matches the group id. It uses AllStudents when set,
        /// otherwise the cached students, otherwise 0.
        /// </summary>
        internal static int GetActiveStudentCount(Group group)
        {
            if (AllStudents == null)
            {
                if (cacheStudents?.Count > 0)
                {
                    return cacheStudents.Count(x => x.course_id == group.GroupId);
                }

                return 0;
            }

            return AllStudents.Count(x => x.course_id == group.GroupId);
        }

        /// <summary>
        /// This lookup and GetStudent search the students shown on the pre-game panel and return
        /// null when none matches.
        /// </summary>
        public static Student GetStudentByMac(string mac)
        {
            var panel = TProUIManager.I.GetPanel<PreGamePanel>();
            return panel.GetStudents().FirstOrDefault(x => x.Mac == mac);
        }

        public static Student GetStudent(int userId)
        {
            var panel = TProUIManager.I.GetPanel<PreGamePanel>();
            return panel.GetStudents().FirstOrDefault(x => x.UserId == userId);
        }

        #endregion

        #region DB

        /// <summary>
        /// _init turns repeat calls into no-ops. InitDB runs as async void, so Init returns before
        /// the database is ready; DatabaseInitialized reports when loading has ended.
        /// </summary>
        public static void Init()
        {
            if (_init) return;
            _init = true;
            InitDB();
        }

        /// <summary>
        /// Callers cannot await the close, and db stays assigned afterwards.
        /// </summary>
        public static async void Close()
        {
            await db.CloseAsync();
        }

        private static async void InitDB()
        {
            // The file name is the product name with spaces removed plus .db, so a product called
            // My App gives MyApp.db under the persistent data path.
            string dbName = Application.productName.Replace(" ", "") + ".db";
            string dbPath = System.IO.Path.Combine(Application.persistentDataPath, dbName);

            // Start time for the load duration logged at the end of UpdateFromDB.
            _dbStartTime = Time.realtimeSinceStartup;
            // Opened without FullMutex, so the async connection runs one call at a time: with it,
            // sqlite-net skips its lock and an insert can take another table's rowid as its id.
            db = new SQLite.SQLiteAsyncConnection(dbPath, SQLite.SQLiteOpenFlags.ReadWrite | SQLite.SQLiteOpenFlags.Create, true);

         
            // Guest, group and cache tables exist only in the teacher app, while the config and
            // TorleLixStore tables are created in every build. CreateTableAsync keeps an existing
            // table and its rows.
            if (Session.IS_TEACHER_APP)
            {
                await db.CreateTableAsync<Student>();
                await db.CreateTableAsync<Group>();
                await db.CreateTableAsync<CacheGroup>();
                await db.CreateTableAsync<CacheStudent>();
            }

            await db.CreateTableAsync<StringsConfig>();
            await db.CreateTableAsync<TorleLixStore>();

            await UpdateFromDB();
            // The PlayerPrefs migration runs only after the stored rows are in memory.
            TorleLixsDB.MigrateFromPlayerPrefs();
            _inited = true;
        }

        /// <summary>
        /// Each null check keeps the previous in-memory list when a query yields null.
        /// </summary>
        private static async UniTask UpdateFromDB()
        {
            if (Session.IS_TEACHER_APP)
            {
                var students = await db.Table<Student>().ToListAsync();
                if (students != null)
                {
                    guests = students;
                }

                var groups = await db.Table<Group>().ToListAsync();
                if (groups != null)
                {
                    TProApp.groups = groups;
                }

                var cachedGroups = await db.Table<CacheGroup>().ToListAsync();
                if (cachedGroups != null)
                {
                    cacheGroups = cachedGroups;
                }

                var cachedStudents = await db.Table<CacheStudent>().ToListAsync();
                if (cachedStudents != null)
                {
                    cacheStudents = cachedStudents;
                    foreach (var c in cacheStudents)
                    {
                        // Loaded cache rows get dbId 0 in memory. Objects returned by
                        // GetGroupsFromCache and GetStudentFromCache are treated the same way.
                        c.dbId = 0;
                    }
                }
            }
            
            // This runs after the teacher tables are loaded and before the config strings and
            // TorleLix rows.
            DevConfig.RunStartupTest();

            var configs = await db.Table<StringsConfig>().ToListAsync();
            if (configs != null)
            {
                foreach (var c in configs)
                {
                    // Rows with a null key are skipped, and a repeated key keeps the last row
                    // read.
                    if (c.key != null)
                    {
                        TProApp.configs[c.key] = c.value;
                    }
                }
            }

            var torlelixsRaw = await db.Table<TorleLixStore>().ToListAsync();
            if (torlelixsRaw != null)
            {
                // The list is replaced and its listeners are notified before the scanner runs.
                TorleLixsDB.torlelixs = torlelixsRaw.ToList();
                TorleLixsDB.TorlelixsUpdated?.Invoke();
                MelraRa.Utils.ESDebug.PrintSavedTorleLixInfo();
                // The awaited database calls may resume off Unity's main thread, so the scanner is
                // touched only after switching back.
                await UniTask.SwitchToMainThread();
                if (ESScanner.CheckInstance(true))
                {
                    ESScanner.I.ScanAll();
                }
            }

            DatabaseInitialized = true;
            // Logs the seconds elapsed since InitDB began opening the database.
            DebugEx.Log($"DB init: {Time.realtimeSinceStartup - _dbStartTime}");
        }

        private static bool _init = false;
        internal static async void Update() { }

        /// <summary>
        /// The in-memory cache is replaced first; then the table is emptied and refilled in one
        /// transaction, which the second InsertAllAsync argument requests. A null list only logs
        /// and leaves both the cache and the table as they were.
        /// </summary>
        internal static async UniTask CacheGroup(List<Group> groups)
        {
            if (groups != null)
            {
                cacheGroups = groups.ConvertAll(x => new CacheGroup(x));
                await db.DeleteAllAsync<CacheGroup>();
                await db.InsertAllAsync(cacheGroups, true);
            }
            else
            {
                DebugEx.Log($"CacheGroup == null");
            }
        }

        /// <summary>
        /// Starts empty, unlike cacheStudents, which stays null until it is loaded or cached.
        /// </summary>
        private static List<CacheGroup> cacheGroups = new List<CacheGroup>();

        /// <summary>
        /// Returns the current user's cached groups converted to Group with dbId 0, or an empty
        /// list when none match.
        /// </summary>
        internal static List<Group> GetGroupsFromCache()
        {
            var result = cacheGroups.Where(x => x.dbTeacherId == Session.I.CurrentUserId).ToList().ConvertAll(x => (Group)x);
            foreach (var d in result)
            {
                d.dbId = 0;
            }

            return result;
        }

        internal static async UniTask CacheAllStudent(List<Student> students)
        {
            if (students != null)
            {
                cacheStudents = students.ConvertAll(x => new CacheStudent(x));
                await db.DeleteAllAsync<CacheStudent>();
                await db.InsertAllAsync(cacheStudents, true);
            }
            else
            {
                DebugEx.Log($"CacheAllStudent == null");
            }
        }

        /// <summary>
        /// Returns null when the cache is null or empty, but an empty list when it has rows and
        /// none belong to groupId.
        /// </summary>
        internal static List<Student> GetStudentFromCache(int groupId)
        {
            if (cacheStudents?.Any() == true)
            {
                var result = cacheStudents.Where(x => x.course_id == groupId).ToList().ConvertAll(x => (Student)x);
                foreach (var d in result)
                {
                    d.dbId = 0;
                }

                return result;
            }

            return null;
        }

        private static List<CacheStudent> cacheStudents;

        #endregion


        #region CONFIG

        /// <summary>
        /// Key-value strings mirrored from the StringsConfig table.
        /// </summary>
        private static readonly Dictionary<string, string> configs = new();

        /// <summary>
        /// A missing key gives defaultValue, which is empty text unless another value is passed.
        /// </summary>
        internal static string GetKey(string key, string defaultValue = "")
        {
            if (configs.TryGetValue(key, out string value))
            {
                return value;
            }
            return defaultValue;
        }

        /// <summary>
        /// The dictionary changes at once, so a read right after sees the new value even before the
        /// background write ends.
        /// </summary>
        internal static async void UpdateKey(string key, string value)
        {
            configs[key] = value;
            await db.InsertOrReplaceAsync(new StringsConfig(key, value));
        }

        #endregion

        private static float _dbStartTime;

        #region TESTS

        private static float _timer = 0;
        private static bool UseTest = false;
        private static string hash;
        private static bool _inited;

        #endregion
    }
}
