/*
 * Collects Unity log messages into an in-memory buffer, writes the new part of that buffer to a
 * per-launch file, and turns web requests and responses into log lines. Init runs at load: it
 * records the main thread id, creates the log folders through InitFileName and subscribes the
 * handlers. OnLogMessageReceived appends to logs, and OnLogMessageReceivedThreaded moves messages
 * from other threads back to the main thread. The quitting handler calls DeInit, which
 * unsubscribes and flushes through UpdateLogs. UpdateLogs and GetCurrentLogs share currentLogsPos,
 * so each flush appends only the text added since the previous one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Api;
using Cysharp.Threading.Tasks;
using MelraRa;
using MelraRa.Utils;
using UnityEngine;
using UnityEngine.Networking;
using Utils;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace Utils
{
    public static class LogHelper
    {
        /// <summary>
        /// Managed id of the thread that ran Init; IsMainThread compares against it, so the check
        /// only means anything once Init has run on the main thread.
        /// </summary>
        private static int mainThread;
        /// <summary>
        /// Paths whose request bodies ProcessResponse leaves out, matched after the server prefix
        /// and query string are removed.
        /// </summary>
        private static readonly List<string> disabledLogs = new List<string>{
            "panel/error/save",
        };

        /// <summary>
        /// Responses from these paths that are longer than TruncatedLength are cut to their first
        /// TruncatedLength characters.
        /// </summary>
        private static readonly List<string> truncatedLogs = new List<string>{
            "panel/students",
            "panel/groups",
        };

        /// <summary>
        /// Responses from these URLs are cut only when they are longer than TruncatedLength and
        /// contain an embedded "data:image/" payload; they are compared with the URL after
        /// ApiHelper.serverUrl has been removed.
        /// </summary>
        private static readonly List<string> truncatedBankLogs = new List<string>{
                BankApi.ApiUrl + "products",
                BankApi.ApiUrl + "cart",
            };

        private const int TruncatedLength = 250;

        /// <summary>
        /// Holds every message OnLogMessageReceived accepts; UpdateLogs writes it to disk in
        /// increments, while SaveAndGetCurrentLogs and SendCurrentLogsToSoroban use the whole
        /// buffer.
        /// </summary>
        public static readonly StringBuilder logs = new StringBuilder();
        internal static string LogFolder = Path.Combine(Application.persistentDataPath, "Logs");
        internal static string ErrorLogFolder = Path.Combine(Application.persistentDataPath, "ErrorLogs");

        internal static string LogFile { get; private set; }
        public static string ESCompactFileName { get; private set; }

        internal static string LogFileName { get; private set; }
        internal static string ErrorLogFile { get; private set; }
        private static bool _init = false;
        private static string ESFullFileName;
        /// <summary>
        /// Number of characters of logs already appended to LogFile; GetCurrentLogs moves it to the
        /// buffer end after each copy.
        /// </summary>
        private static int currentLogsPos = 0;
        private static string LogESFolder;

        public static void ProcessResponse(UnityWebRequest req, float startTime, bool isCanceled = false)
        {
            var bodyString = string.Empty;
            // Reduces the URL to a bare path for matching against the lists above, so serverUrl +
            // "panel/students?page=2" becomes "panel/students".
            string url = req.url.Replace(ApiHelper.serverUrl, string.Empty);
            int index = url.IndexOf('?');
            if (index >= 0)
            {
                url = url.Substring(0, index);
            }

            try
            {
                // Asset-bundle handlers hold binary data, so no response text is read for them and
                // bodyString stays empty.
                if (!(req.downloadHandler is DownloadHandlerAssetBundle))
                {
                    string message = req.downloadHandler.text;
                    // A 1000-character panel/students response is logged as its first 250
                    // characters followed by "<message truncated 250/1000>".
                    if ((truncatedLogs.Contains(url) && message.Length > TruncatedLength) || 
                        (truncatedBankLogs.Contains(url) && message.Length > TruncatedLength && message.Contains("data:image/")))
                    {
                        bodyString = $"Response: {message.Substring(0, TruncatedLength)} <message truncated {TruncatedLength}/{message.Length}>";
                    }
                    else
                    {
                        bodyString = "Response: " + message;
                    }
                }
            }
            catch (Exception e)
            {
                // If reading the response fails, the exception message goes to user reporting and
                // the request is not logged at all.
                Unity.Cloud.UserReporting.Plugin.UnityUserReporting.CurrentClient.LogEvent(Unity.Cloud.UserReporting.UserReportEventLevel.Error, e.Message);
                return;
            }

            var requestBody = string.Empty;
            if (req.uploadHandler != null)
            {
                if (disabledLogs.Contains(url))
                {
                    requestBody = string.Empty;
                }
                else
                {
                    // The body is URL-unescaped and each &-separated field is put on its own line,
                    // so form fields read one per line in the log.
                    requestBody = UnityWebRequest.UnEscapeURL(Encoding.UTF8.GetString(req.uploadHandler.data));
                    requestBody = requestBody.Replace("&", "\n&");
                }
            }

            var requestBodyText = string.Empty;
            bool isError = req.isHttpError || req.isNetworkError;
            // In the editor, or on an error, the log only notes that an authorization header was
            // present; the header's value is not written.
            if (Application.isEditor || isError)
            {
                string authorization = req.GetRequestHeader("authorization");
                if (!string.IsNullOrEmpty(authorization))
                {
                    bodyString += "\nauthorization = ***";
                }
            }

            if (!string.IsNullOrEmpty(requestBody))
            {
                requestBodyText = $"Body: \"{requestBody}\"\n";
            }
            string downloaded = "↓".AddColorTag(Color.red, true) + (isCanceled ? "Canceled ".AddColorTag(Color.red, true) : string.Empty);
            // downloadedBytes / 1024 is integer division, so 3500 bytes shows as 3.00 kb; the
            // elapsed time is realtimeSinceStartup minus the startTime the caller captured.
            string time = $"({req.downloadedBytes / 1024:F2} kb.{Time.realtimeSinceStartup - startTime:F2} s)";
            // Errors go both to the log and to user reporting, with the status code, error text,
            // path, request body and response.
            if (isError)
            {
                string message = $"{downloaded}HttpError. ResponseCode: {req.responseCode} {time}\n" +
                                 "NetworkError: " + req.error + "Url: " + url + ", " + requestBodyText + bodyString;
                DebugEx.Log(message);
                Unity.Cloud.UserReporting.Plugin.UnityUserReporting.CurrentClient.LogEvent(Unity.Cloud.UserReporting.UserReportEventLevel.Error, message);
            }
            else
            {
                // A success is logged only when bodyString is non-empty, so successful
                // asset-bundle downloads are skipped unless the editor authorization marker was
                // added.
                if (!string.IsNullOrEmpty(bodyString))
                {
                    DebugEx.Log(downloaded + url +" "+ time + ", " + requestBodyText + bodyString);
                }
            }
        }

        /// <summary>
        /// Logs the warning locally and also sends it to user reporting with a "Warning: " prefix.
        /// </summary>
        public static void ReportWarning(string message)
        {
            DebugEx.LogWarning(message);
            Unity.Cloud.UserReporting.Plugin.UnityUserReporting.CurrentClient.LogEvent(Unity.Cloud.UserReporting.UserReportEventLevel.Warning, "Warning: " + message);
        }

        /// <summary>
        /// Sends the entire logs buffer, not only the unflushed part, to ErrorApi.Save under the
        /// given error id.
        /// </summary>
        public static void SendCurrentLogsToSoroban(string id_error)
        {
            ErrorApi.Save(id_error, string.Empty, logs.ToString());
        }

        /// <summary>
        /// Writes the whole buffer, overwriting any existing file, and returns the path. Without a
        /// name, it builds one from the save name and the local time in ddMMyyyy_h_m_s form, where
        /// h is the unpadded 12-hour hour.
        /// </summary>
        public static string SaveAndGetCurrentLogs(string fileName = "")
        {
            if(string.IsNullOrEmpty(fileName))
            {
                fileName = Saves.SaveManager.GetPath(Saves.SaveManager.SaveName + "_" + DateTime.Now.ToString("ddMMyyyy_h_m_s"), ".log");
            }
            File.WriteAllText(fileName, logs.ToString());
            return fileName;
        }

        /// <summary>
        /// Runs automatically when the runtime loads; the _init guard turns later calls into
        /// no-ops, so handlers are never subscribed twice.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
         public static void Init()
        {
            if(_init)
            {
                return;
            }
            _init = true;

            InitFileName();
            mainThread = Thread.CurrentThread.ManagedThreadId;
            // Player builds that are neither the editor nor a debug build drop stack traces from
            // Log and Warning messages; errors keep theirs.
            if (!Application.isEditor)
            {
                if (!Debug.isDebugBuild)
                {
                    Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.None);
                    Application.SetStackTraceLogType(LogType.Warning, StackTraceLogType.None);
                }
            }

            // Subscribed only after mainThread is set, so OnLogMessageReceivedThreaded compares
            // thread ids against a real value from the start.
            Application.logMessageReceived += OnLogMessageReceived;
            Application.logMessageReceivedThreaded += OnLogMessageReceivedThreaded;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            UniTaskScheduler.UnobservedTaskException += UniTaskScheduler_UnobservedTaskException;
            Application.quitting += Application_quitting;
            DebugEx.Log("AppVersion: " + Application.productName + " " + Application.version);
            DebugEx.Log("AppInfo: " + BuildInfo.GetBuildInfo());
            DebugEx.Log("Date and Time: " + DateTime.Now.ToString(CultureInfo.InvariantCulture));
        }

        private static void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            LogUnobservedTaskException(e.Exception);
        }

        private static void UniTaskScheduler_UnobservedTaskException(Exception ex)
        {
            LogUnobservedTaskException(ex);
        }

        /// <summary>
        /// Logs directly when already on the main thread; otherwise both log calls are deferred to
        /// the main thread through ThreadHelper, so the two lines stay together.
        /// </summary>
        private static void LogUnobservedTaskException(Exception ex)
        {
            if (LogHelper.IsMainThread())
            {
                DebugEx.LogError("UnobservedTaskException from main thread, see next line:");
                DebugEx.LogException(ex);
                return;
            }

            ThreadHelper.InvokeInMainThread(() =>
            {
                DebugEx.LogError("UnobservedTaskException, see next line:");
                DebugEx.LogException(ex);
            });
        }

        /// <summary>
        /// Unity raises this for messages from any thread. Main-thread messages are ignored here
        /// because OnLogMessageReceived already receives them. Others are logged again on the main
        /// thread with their original stack trace, at the level matching their type, with a prefix
        /// that is red in the editor.
        /// </summary>
        private static void OnLogMessageReceivedThreaded(string message, string stackTrace, LogType type)
        {
            if (!IsMainThread())
            {
                string st = "\n" + stackTrace;
                string msg = "Log from other Thread: ".AddColorTag(Color.red, true) + message + st;
                ThreadHelper.InvokeInMainThread(() =>
                {
                    switch (type)
                    {
                        case LogType.Exception:
                        case LogType.Error:
                            DebugEx.LogError(msg);
                            break;
                        case LogType.Warning:
                            DebugEx.LogWarning(msg);
                            break;
                        default:
                            DebugEx.Log(msg);
                            break;
                    }
                });
            }
        }

        public static bool IsMainThread()
        {
            return Thread.CurrentThread.ManagedThreadId == mainThread;
        }
        /// <summary>
        /// Marks ApiHelper as quitting before DeInit flushes the rest of the buffer to the log
        /// file.
        /// </summary>
        private static void Application_quitting()
        {
            ApiHelper.quitting = true;
            DeInit();
        }

        private static void OnLogMessageReceived(string condition, string stacktrace, LogType type)
        {
            // Messages starting with panel/error/save are never added to the buffer.
            if (condition.StartsWith("panel/error/save"))
            {
                return;
            }

            // Everything from the last "&transactionKey=" to the end is dropped. For a
            // 40-character message with the key at index 25, only the first 25 characters are
            // kept; at index 0 nothing is cut, because the check is index > 0.
            int index = condition.LastIndexOf("&transactionKey=", StringComparison.InvariantCulture);

            string message;
            if (index > 0)
            {
                message = condition.Substring(0, condition.Length - (condition.Length - index));
            }
            else
            {
                message = condition;
            }

            // Errors and exceptions keep their stack trace in the buffer and are also passed to
            // ErrorReporting when an instance exists.
            if (type == LogType.Exception || type == LogType.Error)
            {
                message += "\n" + stacktrace;
                ErrorReporting.I?.Report(new Exception(condition));
            }
            logs.AppendLine(message);
        }

        /// <summary>
        /// Removes the log, threaded-log, UniTask and quitting handlers, then writes any unflushed
        /// text through UpdateLogs.
        /// </summary>
        public static void DeInit()
        {
            Application.logMessageReceived -= OnLogMessageReceived;
            Application.logMessageReceivedThreaded -= OnLogMessageReceivedThreaded;
            UniTaskScheduler.UnobservedTaskException -= UniTaskScheduler_UnobservedTaskException;
            Application.quitting -= Application_quitting;
            UpdateLogs();
        }

        /// <summary>
        /// Builds a message from the full request URL and the untruncated response text, and
        /// creates a user report only when UserReportingScript_Ex exists and accepts the response
        /// code.
        /// </summary>
        public static void SendUserReportToSoroban(string summary, string category, UnityWebRequest request)
        {
            bool isHandlerIsNotAssetBundle = !(request.downloadHandler is DownloadHandlerAssetBundle);
            string responseBody = string.Empty;
            if (isHandlerIsNotAssetBundle)
            {
                responseBody = "Response: " + request.downloadHandler.text;
            }

            string message = $"HttpError. ResponseCode: {request.responseCode}\n" +
                "NetworkError: " + request.error +
                "Url: " + request.url + "\n" +
                responseBody;
            if (UserReportingScript_Ex.I != null && UserReportingScript_Ex.I.CheckCanSendReportCode(Convert.ToInt32(request.responseCode)))
            {
                UserReportingScript_Ex.I.CreateUserReport(summary, category, message);
            }
        }

        /// <summary>
        /// Names files after the launch time in ddMMyyyy_HHmmss.log form: slashes and colons are
        /// removed and the space becomes an underscore. LogFile and ErrorLogFile share that name in
        /// different folders, while the TorleLixs files use the day alone, so launches on the same
        /// day share them. Missing folders are created before old logs are pruned.
        /// </summary>
        public static void InitFileName()
        {
            LogFileName = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture).Replace("/", string.Empty).Replace(' ', '_').Replace(":", string.Empty) + ".log";

            string torleLixLogName = DateTime.Now.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture)
                .Replace("/", string.Empty).Replace(' ', '_').Replace(":", string.Empty);
            LogESFolder = Path.Combine(LogFolder, "TorleLixs");
            if (!Directory.Exists(LogFolder))
            {
                Directory.CreateDirectory(LogFolder);
            }

            if (!Directory.Exists(ErrorLogFolder))
            {
                Directory.CreateDirectory(ErrorLogFolder);
            }

            if (!Directory.Exists(LogESFolder))
            {
                Directory.CreateDirectory(LogESFolder);
            }

            LogFile = Path.Combine(LogFolder, LogFileName);
            ErrorLogFile = Path.Combine(ErrorLogFolder, LogFileName);
            ESCompactFileName = Path.Combine(LogESFolder, torleLixLogName + "_compact.log");
            ESFullFileName = Path.Combine(LogESFolder, torleLixLogName + "_full.log");
            ClearOldLog();
        }

        /// <summary>
        /// Appends only the text added since the last call: with logs at 500 characters and
        /// currentLogsPos at 200, 300 characters are written and the position becomes 500. In the
        /// editor rich-text tags are stripped first, and an empty LogFile triggers InitFileName.
        /// </summary>
        public static void UpdateLogs()
        {
            var contents = GetCurrentLogs(currentLogsPos, out currentLogsPos);
            if (Application.isEditor)
            {
                contents = contents.StripTags();
            }
            if (string.IsNullOrEmpty(LogFile))
            {
                InitFileName();
            }

            File.AppendAllText(LogFile, contents);
            UpdateTorleLixLogs(contents);
        }

        private static void UpdateTorleLixLogs(string contents)
        {
        }

        /// <summary>
        /// Deletes .log files directly inside LogFolder that were created more than 7 days ago;
        /// GetFiles with a pattern does not recurse, so the TorleLixs subfolder and ErrorLogFolder
        /// are left alone.
        /// </summary>
        private static void ClearOldLog()
        {
            var info = new DirectoryInfo(LogFolder);
            if (info.Exists)
            {
                var files = info.GetFiles("*.log");
                foreach (var file in files)
                {
                    var now = DateTime.UtcNow;
                    var allExistenceTime = now - file.CreationTimeUtc;
                    if (allExistenceTime.TotalDays > 7)
                    {
                        DebugEx.Log("Delete log:", file.FullName);
                        file.Delete();
                    }
                }
            }
        }

        /// <summary>
        /// Copies logs from offset to the current end and returns the new end through the out
        /// parameter; an offset equal to the length gives an empty string.
        /// </summary>
        internal static string GetCurrentLogs(int offset, out int currentLogsPos)
        {
            var count = logs.Length - offset;
            var contents = new char[count];
            logs.CopyTo(offset, contents, 0, count);
            currentLogsPos = logs.Length;
            return new string(contents);
        }
    }
}
