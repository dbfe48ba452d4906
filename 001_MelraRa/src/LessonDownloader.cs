using System;
using System.Collections;
using System.Collections.Generic;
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

    private Dictionary<string, float> lessonVersions = new Dictionary<string, float>();

    /// <summary>
    /// Can also be set by hand in the inspector or by ChangeOnlineValue. Otherwise it is set by the
    /// connectivity check.
    /// </summary>
    [SerializeField, Header("Для локальных тестов")] private bool _isOnline;

    private SystemLanguage _language;
    void Awake()
    {
        if(Singleton<UIPrimeController>.CheckInstance())
            loader = Singleton<UIPrimeController>.I.lessonPanel.loader;
        else
            loader = Singleton<UILessonPanel>.I?.loader;
        _language = Session.Language;
        // Unsubscribes on scene unload, so the static event does not keep this object alive.
        Session.OnLanguageChange += ResetLanguage;
        SchoolSceneManager.OnUnload += () => Session.OnLanguageChange -= ResetLanguage;
    }

    private void ResetLanguage()
    {
        _language = Session.Language;
    }

    public void GetLessonsCount(Action<List<ThemeItemJson>> callback)
    {
        DebugEx.LogWarning("Not school app.");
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

    public void CreateLocation(string lessonName, Action<string> callback = null)
    {
        DebugEx.LogWarning("Not school app.");
    }

    public void ChangeOnlineValue(bool value)
    {
        _isOnline = value;
    }

    public void DownloadAudio(string path, List<string> names, Action<List<AudioClip>, List<LessonState>> callback=null)
    {
        DebugEx.LogWarning("Not school app.");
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
          
        if (_isOnline)
        {
            string version = lessonVersions[lessonName].ToString();//из LessonsData.json
            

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
        Singleton<SaveLoadLessonsProgress>.I.LoadAllowLessons();
        yield break;
    }

    /// <summary>
    /// Any network or HTTP error marks the device offline. isCreatedLessons is reset only when a
    /// callback was passed. The callback runs whether or not the device is online.
    /// </summary>
    IEnumerator CheckInternetConnectionCoroutine(Action callback = null)
    {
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
        callback?.Invoke();
    }
}
