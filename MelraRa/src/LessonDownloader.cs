/*
 * Fetches lesson material from serverUrl + language + relative path, with LessonCache as the local
 * copy. Each public entry first runs a connectivity probe that sets _isOnline and continues in its
 * callback. GetLessonsCount gets the lesson list and records each lesson's remote version.
 * CreateLocation uses those versions to choose between the cached script and a fresh download.
 * DownloadAudio relies on the audioDownloaded flag set by CreateLocation, so CreateLocation must
 * run first for the same lesson.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using Utils;
using Debug = UnityEngine.Debug;

public class LessonDownloader : Singleton<LessonDownloader>
{
    public string text;
    public GameObject loader;
    private bool audioDownloaded;
    private bool textDownloaded;
    private bool lessonsDataDownloaded;

    private string urlLessonData = "LessonsData_update.json";
    private string urlCSV = "/lesson0/lesson0.csv";
    private string urlAudio = "/lesson1/audio/";
    public string format = ".mp3";

    private bool needUpdate = true;

    /// <summary>
    /// Filled by SetVersionsToDict. While empty, CheckNeedUpdateLesson treats every lesson as up to
    /// date.
    /// </summary>
    private Dictionary<string, float> lessonVersions = new Dictionary<string, float>();

    /// <summary>
    /// Overwritten by every connectivity probe, so the inspector value only holds until the first
    /// check.
    /// </summary>
    [SerializeField, Header("Для локальных тестов")] private bool _isOnline;

    private SystemLanguage _language;
    /// <summary>
    /// The language is followed through Session events, and the handler is removed when the scene
    /// unloads.
    /// </summary>
    void Awake()
    {
        if(Singleton<UIPrimeController>.CheckInstance())
            loader = Singleton<UIPrimeController>.I.lessonPanel.loader;
        else
            loader = Singleton<UILessonPanel>.I?.loader;
        _language = Session.Language;
        Session.OnLanguageChange += ResetLanguage;
        SchoolSceneManager.OnUnload += () => Session.OnLanguageChange -= ResetLanguage;
    }

    private void ResetLanguage()
    {
        _language = Session.Language;
    }

    /// <summary>
    /// School app only. Online, the lesson list is downloaded and cached first; offline, the
    /// cached list is read.
    /// </summary>
    public void GetLessonsCount(Action<List<ThemeItemJson>> callback)
    {
        if (Session.NO_LESSON)
        {
            DebugEx.LogWarning("Not school app.");
            return;
        }

        loader?.SetActive(true);
        CheckInternetConnection(() =>
        {
            if (_isOnline)
            {
                // Online, the list is always downloaded again and overwrites the cached copy
                // before it is parsed.
                StartCoroutine(Download("/" + urlLessonData, bytes =>
                {
                    Singleton<LessonCache>.I.SaveLessonsData(Encoding.UTF8.GetString(bytes));
                    ShowLessons(callback);
                }));
            }
            else if (Singleton<LessonCache>.I.CheckLessonsData())
            {
                ShowLessons(callback);
            }
        });
    }

    private void ShowLessons(Action<List<ThemeItemJson>> callback)
    {
        var themes = JsonConvert.DeserializeObject<List<ThemeItemJson>>(Singleton<LessonCache>.I.LoadLessonsData());
        SetVersionsToDict(themes);
        lessonsDataDownloaded = true;
        StartCoroutine(LoadAllowLessonCountCrt());
        loader?.SetActive(false);
        callback?.Invoke(themes);
    }

    /// <summary>
    /// Dictionary.Add throws if two lessons share a path.
    /// </summary>
    private void SetVersionsToDict(List<ThemeItemJson> themeItemsJson)
    {
        lessonVersions = new Dictionary<string, float>();
        foreach (var themeItem in themeItemsJson)
        {
            foreach (var lesson in themeItem.lessons)
            {
                lessonVersions.Add(lesson.path,lesson.version);
            }
        }
    }

    /// <summary>
    /// Fills text with the lesson script (code page 1251), from the cache unless the lesson has a
    /// newer version online, then calls back with the lesson's path.
    /// </summary>
    public void CreateLocation(string lessonName, Action<string> callback = null)
    {
        loader?.SetActive(true);
        CheckInternetConnection(() =>
        {
            var cache = Singleton<LessonCache>.I;
            // A missing status file yields false flags and a null version.
            cache.CheckLessonData(lessonName, out audioDownloaded, out textDownloaded, out var version);
            needUpdate = CheckNeedUpdateLesson(version, lessonName);
            // The cached script is used only when no newer version is online, the status says text
            // was downloaded, and the file exists.
            if (!needUpdate && textDownloaded && cache.CheckCSVFile(lessonName))
            {
                text = cache.LoadCSVFile(lessonName);
                callback?.Invoke(lessonName);
                return;
            }

            // The folder must exist before the script and status files are written into it.
            cache.CreateDirectory(lessonName);
            StartCoroutine(Download($"/{lessonName}/{lessonName}.csv", bytes =>
            {
                text = Encoding.GetEncoding(1251).GetString(bytes);
                cache.SaveCaheCSV(lessonName + "/" + lessonName, text);
                cache.data.textDownloaded = textDownloaded = true;
                // A new script marks audio as not downloaded, so DownloadAudio fetches the clips
                // again.
                cache.data.audioDownloaded = audioDownloaded = false;
                // cache.data.version was set by CheckNeedUpdateLesson when a remote version was
                // known.
                cache.SaveConcreteLessonData(lessonName);
                callback?.Invoke(lessonName);
            }));
        });
    }

    public void ChangeOnlineValue(bool value)
    {
        _isOnline = value;
    }

    /// <summary>
    /// Downloads each named clip into the lesson's cached audio folder unless it is there already,
    /// then loads the clips from the cache.
    /// </summary>
    public void DownloadAudio(string path, List<string> names, Action<List<AudioClip>, List<LessonState>> callback=null)
    {
        StartCoroutine(DownloadAudioCoroutine(path, names, callback));
    }

    IEnumerator DownloadAudioCoroutine(string path, List<string> names, Action<List<AudioClip>, List<LessonState>> callback)
    {
        var cache = Singleton<LessonCache>.I;
        // Downloads when the status flag is false or the lesson's audio folder is empty or
        // missing.
        if (!audioDownloaded || !cache.CheckAudioFiles(path + "/audio"))
        {
            foreach (var name in names.Distinct())
                yield return Download($"/{path}/audio/{name}{format}", bytes => cache.SaveCacheAudio(path + "/audio/", name, bytes));
            cache.data.audioDownloaded = audioDownloaded = true;
            cache.SaveConcreteLessonData(path);
        }
        loader?.SetActive(false);
        yield return cache.LoadAudioFiles(path + "/audio", names, callback);
    }

    /// <summary>
    /// The lesson files lie on the backend under the app's language.
    /// </summary>
    IEnumerator Download(string location, Action<byte[]> callback)
    {
        // For example serverUrl + "English" + "/lesson1/lesson1.csv", since the SystemLanguage
        // value prints as its name.
        using (UnityWebRequest webRequest = UnityWebRequest.Get(Api.ApiHelper.serverUrl + _language + location))
        {
            yield return webRequest.SendWebRequest();

            // On failure the callback is not invoked.
            if (webRequest.isNetworkError || webRequest.isHttpError)
            {
                DebugEx.LogError(webRequest.error + " " + webRequest.url);
                loader?.SetActive(false);
                yield break;
            }
            callback(webRequest.downloadHandler.data);
        }
    }
    void CheckInternetConnection(Action callback = null)
    {
        StartCoroutine(CheckInternetConnectionCoroutine(callback));

    }

    /// <summary>
    /// проверяет нужно ли обновлять урок. true - нужно
    /// </summary>
    /// <param name="localVersion"> сохранённая версия файла</param>
    /// <param name="lessonName">название урока</param>
    /// <returns></returns>
    public bool CheckNeedUpdateLesson(string localVersion, string lessonName)
    {
        bool result = true;
          
        if (_isOnline && lessonVersions.TryGetValue(lessonName, out float remoteVersion))
        {
            string version = remoteVersion.ToString();//из LessonsData.json
            

            if (localVersion != null)
            {
                result = !string.Equals(version, localVersion);
            }

            Singleton<LessonCache>.I.data.version = version;
        }
        else
        {
            result = false;//если в оффлайн то и не обновляем
        }

        return result;
    }

    IEnumerator LoadAllowLessonCountCrt()
    {
        // LoadAllowLessons runs synchronously in the coroutine's first step.
        Singleton<SaveLoadLessonsProgress>.I.LoadAllowLessons();
        yield break;
    }

    IEnumerator CheckInternetConnectionCoroutine(Action callback = null)
    {
        // The probe URL can be overridden with the "onlinecheck" command-line argument.
        string uri = ApplicationEx.TryGetCmdArg("onlinecheck", out var url) ? url : "https://www.google.com/";
        using (UnityWebRequest webRequest = UnityWebRequest.Get(uri))
        {
            yield return webRequest.SendWebRequest();

            if (webRequest.isNetworkError || webRequest.isHttpError)
            {
                _isOnline = false;
                if (callback!=null)//то есть вызывается из другого метода .Если не надо то не надо.
                {
                    UIChooseLesson.isCreatedLessons = false;
                }
            }
            else
            {
                _isOnline = true;
            }
        }
        // Runs after the probe whether it succeeded or not.
        callback?.Invoke();
    }
}
