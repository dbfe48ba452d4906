/*
 * ErrorReport describes one reported problem and gives it a title and a localized description.
 * ErrorReporting is a scene singleton that holds a short list of reports, shows their count on a
 * badge, and uploads log text through ErrorApi.SaveAsync. Uploads of the current log are throttled
 * to one attempt every 10 seconds. A failed upload appends the text to a local log file, and
 * Update retries it after 30 seconds. On Awake, log files left from earlier runs, except the
 * current one, are uploaded and deleted. logOffset and fileOffset record how far the log text has
 * been uploaded and written to the file.
 */
using Cysharp.Threading.Tasks;
using Api;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TeacherPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Api.Types;

namespace MelraRa.Utils
{
    /// <summary>
    /// Its properties have internal setters, so reports are filled in within this assembly.
    /// </summary>
    public class ErrorReport
    {
        public ErrorCategory Category { get; internal set; }
        public TorleLix Soroban { get; internal set; }
        public LogType Type { get; internal set; }
        public bool IsReported { get; internal set; }

        public string GetTitle()
        {
            // A report tied to a device is titled with that device's MAC; otherwise the title is
            // the category name.
            if (Soroban != null)
            {
                return $"[{Soroban.MAC}]";
            }

            return $"[{Category}]";
        }

        public string GetDescription()
        {
            // Only Network has its own message key. Torlelix and every other category use the same
            // "error_request" key.
            switch (Category)
            {
                case ErrorCategory.Torlelix:
                    return Session.GetLanguageString("error_request", "");
                case ErrorCategory.Network:
                    return Session.GetLanguageString("InternetConnectionFailure", "");
                default:
                    return Session.GetLanguageString("error_request", "");
            }
        }
    }

    /// <summary>
    /// Every Report overload ends up in UploadCurrentLogAsync, and the throttling there decides
    /// whether an upload happens now or is retried from Update.
    /// </summary>
    public class ErrorReporting : Singleton<ErrorReporting>
    {
        [SerializeField] GameObject errorButton;
        [SerializeField] TMPro.TextMeshProUGUI errorText;
        [SerializeField] Image erorTextBg;
        [SerializeField] Color warningColor;
        [SerializeField] Color errorColor;
        /// <summary>
        /// This is the minimum gap between two upload attempts, measured from the start of the
        /// previous attempt.
        /// </summary>
        private TimeSpan uploadInterval = new TimeSpan(0, 0, 10);
        /// <summary>
        /// This is the offset up to which log text has been uploaded; it only advances after a
        /// successful upload.
        /// </summary>
        private int logOffset;
        /// <summary>
        /// This is the offset up to which log text has been appended to the local file after failed
        /// uploads.
        /// </summary>
        private int fileOffset;
        private float _timer;
        private DateTime _lastUploadedTime;
        private bool _uploading;
        private bool _forceUpload;
        /// <summary>
        /// The message of this exception is sent with every later content upload until another
        /// exception replaces it.
        /// </summary>
        private Exception _currentEx;
        private readonly List<ErrorReport> errors = new List<ErrorReport>();
        private static readonly object _lock = new object();

        public void Report(ErrorReport report)
        {
            // One entry is removed only when the count is already above 10, so the list peaks at
            // 11. For example, 11 entries drop to 10 and then return to 11.
            if (errors.Count > 10)
            {
                errors.RemoveAt(0);
            }

            errors.Add(report);
            UpdateErrorText();
            // Each report also triggers an upload attempt, which may only set the retry flag if
            // one ran recently.
            UploadCurrentLogAsync().Forget();
        }

        public void Report(ErrorCategory category, LogType type, [CanBeNull] TorleLix soroban = null)
        {

            var r = new ErrorReport
            {
                Category = category,
                Type = type,
                Soroban = soroban
            };

            Report(r);
            // The window is refreshed only while it is open; a closed window reads the list again
            // in ShowWindow.
            var win = TProUIManager.I.GetWindow<ErrorReportingWindow>();
            if (win.gameObject.activeSelf)
            {
                win.UpdateView(errors);
            }
        }

        public void ReportNetworkLost()
        {
            Report(ErrorCategory.Network, LogType.Error);
        }

        internal void Report(Exception ex)
        {
            // The exception is stored first so that the upload started next can send its message.
            _currentEx = ex;
            UploadCurrentLogAsync().Forget();
        }

        internal void Report(string message)
        {

        }

        internal void ReportAssert(bool condition, string message)
        {
            if (!condition)
            {
                var ex = new Exception("Assert failed: " + message);
                Report(ex);
            }
        }

        internal void CheckSequence(GameSequence currentSequence)
        {
            // An exception is raised only when the sequence fails the example check.
            bool validExample = SorobanUtility.CheckExample(currentSequence.topic, currentSequence);
            if (!validExample)
            {
                string t = TProUIManager.I.GetPanel<GameSettingsPanel>().GetThemeString();
                // x is true when any of the three checks is false, and it is printed as Status in
                // the message.
                bool x = !IndexEx.CheckUser() || !ApiHelper.Test1 || !TProApp.UseTest1;

                var msg = $"Sequence is incorrect: " +
                          $"{currentSequence.GetLine()}, themes: {t}\n" +
                          $"Status: {x}";

                Report(new Exception(msg));
            }
        }

        #region Unity Events

        private void Awake()
        {
            // The badge stays hidden until the first report, and log files from earlier runs are
            // sent in the background.
            errorButton.SetActive(false);
            ProcessLogsAsync().Forget();
        }

        private void Update()
        {
            // The timer keeps counting even when no retry is pending. A retry flag set after a
            // long quiet spell therefore fires on the next frame; otherwise it waits until 30
            // seconds have passed since the last retry.
            _timer += Time.deltaTime;
            if (_forceUpload && _timer >= 30)
            {
                _timer = 0;
                UploadCurrentLogAsync().Forget();
            }
        }
        #endregion

        #region Private Methods

        private void UpdateErrorText()
        {
            var errorCount = errors.Count;
            if (errorCount > 0)
            {
                // A single Error-type report turns the badge to the error colour; otherwise it
                // uses the warning colour.
                var hasError = errors.Any(x => x.Type == LogType.Error);
                erorTextBg.color = hasError ? errorColor : warningColor;
                errorText.text = $"{errorCount}";
                errorButton.SetActive(true);
            }
            else
            {
                errorButton.SetActive(false);
            }
        }

        public void ShowWindow()
        {
            TProUIManager.I.OpenWindow<ErrorReportingWindow>().UpdateView(errors);
        }

        private void ProcessLogs()
        {
            ProcessLogsAsync().Forget();
        }
        #endregion

        private async UniTask UploadCurrentLogAsync()
        {
            DateTime now = DateTime.UtcNow;
            // When a run is already going, or the last attempt started less than 10 seconds ago,
            // this only sets the retry flag that Update acts on.
            if (_uploading || (now - _lastUploadedTime < uploadInterval))
            {
                _forceUpload = true;
                return;
            }
            _forceUpload = false;
            // The time is recorded at the start of the attempt, so a failure also delays the next
            // attempt by 10 seconds.
            _lastUploadedTime = now;
            _uploading = true;
            // 只上传新增的 log 到 server
            var logName = GetCurrentLogName();

            // The text is read from logOffset, so after failures each new attempt resends
            // everything written since the last success.
            var content = LogHelper.GetCurrentLogs(logOffset, out int newOffset);
            var result = await UploadLogContentAsync(logName, content);

            if (result)
            {
                // After a successful upload, the local file's contents are already on the server,
                // so the file is deleted.
                logOffset = newOffset;
                UpdateReports();
                DeleteCurrentLog();
            }
            else
            {
                // Log text from a failed upload that is not yet in the log file is saved there, and
                // a retry is scheduled.
                if (fileOffset > logOffset) content = LogHelper.GetCurrentLogs(fileOffset, out newOffset);
                // Example: a first failure writes the text from 0 to N1 and sets fileOffset to N1.
                // A second failure rereads from N1 and appends only the text from N1 to N2.
                await WriteToFileAsync(content);
                fileOffset = newOffset;
                _forceUpload = true;
            }

            DebugEx.Log($"UploadCurrentLog completed. success: {result}, newOffset: {logOffset}");
            // The flag is cleared on both outcomes, because the upload and write helpers catch
            // their own exceptions.
            _uploading = false;
        }

        private void UpdateReports()
        {
            foreach (var error in errors)
            {
                error.IsReported = true;
            }

            // CheckInstance guards against a missing UI manager, for example during teardown.
            if (TProUIManager.CheckInstance())
                TProUIManager.I.GetWindow<ErrorReportingWindow>()?.UpdateView();
        }

        public void ClearErrors()
        {
            errors.Clear();
            var errorWin = TProUIManager.I.GetWindow<ErrorReportingWindow>();
            if (errorWin.gameObject.activeSelf)
            {
                errorWin.UpdateView(errors);
            }

            // The window is closed even if it was not active, and the badge is hidden because the
            // list is now empty.
            errorWin.Close();
            UpdateErrorText();
        }


        private async UniTask WriteToFileAsync(string content)
        {
            var logPath = GetLogPath();
            try
            {
                // A write failure is only logged. The caller still advances fileOffset, so that
                // text is then missing from the file.
                await FileEx.AppendAllTextAsync(logPath, content);
                DebugEx.Log($"Wrote log content to file: {logPath}");
            }
            catch (Exception ex)
            {
                DebugEx.LogError($"Failed to write log content to file {logPath}: {ex.Message}");
            }
        }

        private void DeleteCurrentLog()
        {
            var logPath = GetLogPath();
            try
            {
                // A missing file is not an error.
                if (File.Exists(logPath))
                {
                    File.Delete(logPath);
                    DebugEx.Log($"Deleted log file: {logPath}");
                }
            }
            catch (Exception ex)
            {
                DebugEx.LogError($"Failed to delete log file {logPath}: {ex.Message}");
            }
        }

        private async UniTask ProcessLogsAsync()
        {
            // This holds the result of the last file handled, not the result of all files.
            bool lastUploaded = false;

            var folder = new DirectoryInfo(LogHelper.ErrorLogFolder);
            if (folder.Exists)
            {
                var logFiles = folder.GetFiles("*.log");
                foreach (var logFile in logFiles)
                {
                    var fileName = Path.GetFileNameWithoutExtension(logFile.FullName);

                    // 略過目前最新的 log，保留給 ScreenLogger 繼續寫入
                    if (fileName == GetCurrentLogName()) continue;

                    // Each older file is deleted only after its own upload succeeds; failed files
                    // stay for a later run.
                    lastUploaded = await UploadLogFileAsync(logFile.FullName);
                    if (lastUploaded)
                    {
                        try
                        {
                            logFile.Delete();
                        }
                        catch (Exception ex)
                        {
                            DebugEx.LogError($"Failed to delete log file {logFile.FullName}: {ex.Message}");
                        }
                    }

                    // In the editor, only the first file that is not the current one is processed
                    // on each run.
                    if (Application.isEditor)
                        break;
                }
            }

            // All reports are marked as reported when the final file handled succeeded.
            if (lastUploaded)
            {
                foreach (var error in errors)
                {
                    error.IsReported = true;
                }
            }
        }

        private async UniTask<bool> UploadLogFileAsync(string fullName)
        {
            try
            {
                var logName = Path.GetFileNameWithoutExtension(fullName);
                // The whole file is read into memory and sent with an empty message.
                var logContent = await FileEx.ReadAllTextAsync(fullName);

                DebugEx.Log($"Read log file: {fullName}, size: {logContent.Length} bytes");
                DebugEx.Log($"Uploading log file: {logName}");
                // Success is what SaveAsync returns; an exception counts as failure.
                var result = await ErrorApi.SaveAsync(logName, string.Empty, logContent, this.GetCancellationTokenOnDestroy());
                DebugEx.Log($"Uploaded log file: {fullName}, result: {result}");
                return result;
            }
            catch (Exception ex)
            {
                DebugEx.LogWarning($"Failed to upload log file {fullName}: {ex.Message}");
                return false;
            }
        }

        private async UniTask<bool> UploadLogContentAsync(string logName, string logContent)
        {
            try
            {
                DebugEx.Log($"Uploading log content: {logName}, size: {logContent.Length} bytes");
                // The token is cancelled when this object is destroyed. A cancellation or any
                // other exception returns false, which sends the caller down the write-to-file
                // path.
                return await ErrorApi.SaveAsync(logName, _currentEx?.Message, logContent, this.GetCancellationTokenOnDestroy());
            }
            catch (OperationCanceledException)
            {
                DebugEx.LogWarning($"Upload log content cancelled: {logName}");
                return false;
            }
            catch (Exception ex)
            {
                DebugEx.LogError($"Failed to upload log content {logName}: {ex.Message}");
                return false;
            }
        }

        private static string GetCurrentLogName()
        {
            // With no session or no email, the name uses "Guest".
            var email = Session.I?.CurrentEmail ?? "Guest";
            // The name combines the error-log base name, the normalized email and the app version.
            // A change of user or version therefore starts a new file, and older names count as
            // leftovers in ProcessLogsAsync.
            return $"{Path.GetFileNameWithoutExtension(LogHelper.ErrorLogFile)}_{FileEx.NormalizeFileName(email)}_{Application.version}";
        }

        private static string GetLogPath()
        {
            // This is the same file that WriteToFileAsync appends to and DeleteCurrentLog removes.
            return Path.Combine(LogHelper.ErrorLogFolder, $"{GetCurrentLogName()}.log");
        }

        #region Editor Methods
        [NaughtyAttributes.Button(null, NaughtyAttributes.EButtonEnableMode.Playmode)]
        public void AddTorleLixErrorTest()
        {
            // With no devices, FirstOrDefault gives a default pair whose Value is null, so the
            // report is titled by its category.
            Report(ErrorCategory.Torlelix, LogType.Error, Singleton<ESManager>.I.Torlelixs.FirstOrDefault().Value);
        }

        [NaughtyAttributes.Button(null, NaughtyAttributes.EButtonEnableMode.Playmode)]
        public void AddNetworkErrorTest()
        {
            Report(ErrorCategory.Network, LogType.Warning);
        }

        [NaughtyAttributes.Button(null, NaughtyAttributes.EButtonEnableMode.Playmode)]
        public void UploadAllLogs()
        {
            ProcessLogs();
        }

        [NaughtyAttributes.Button(null, NaughtyAttributes.EButtonEnableMode.Playmode)]
        public void ThrowError()
        {
            // This throws on the calling thread.
            throw new Exception("Test Exception for Error Reporting");
        }
        #endregion
    }


}
