using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
using UnityEngine;
using Utils;
using UnityEngine.Networking;
using System.Threading.Tasks;

public class LessonCache : Singleton<LessonCache>
{
    public string file_nameCSV;
    public string file_nameAudio;
    /// <summary>
    /// Name of the status JSON inside each lesson folder. SaveConcreteLessonData writes it and
    /// CheckLessonData reads it.
    /// </summary>
    public string file_nameJSON;

    /// <summary>
    /// When false, the save methods and CreateDirectory(string) return at once, and CheckCSVFile
    /// and CheckAudioFiles report false, so every lesson looks uncached.
    /// </summary>
    public bool needCahe = true;
    private string file_nameLessonsData = "LessonsData";

    public const string subpath = "LessonsCache";

    private static string cachePath;
    /// <summary>
    /// Built lazily on the first read. Setting it to null or empty makes the next read rebuild the
    /// default.
    /// </summary>
    public static string CachePath
    {
        get
        {
            if (string.IsNullOrEmpty(cachePath))
            {
                cachePath = Application.temporaryCachePath + "/" + subpath;
            }
            return cachePath;
        }

        set { cachePath = value; }
    }

    /// <summary>
    /// The status record for the lesson being handled. The downloader sets its flags and version,
    /// then SaveConcreteLessonData serialises it.
    /// </summary>
    [NonSerialized]
    public LessonData data = new LessonData();

    void Awake()
    {
        // The root folder must exist before LessonsData and config.json are written directly into
        // it.
        CreateDirectory();
        Utils.DebugEx.Log(CachePath);
    }

    void CreateDirectory()
    {
        DirectoryInfo dirInfo = new DirectoryInfo(CachePath);
        if (!dirInfo.Exists)
        {
           
            dirInfo.Create();
        }

    }
    /// <summary>
    /// The audio subfolder is created only together with a new lesson folder. A lesson folder that
    /// already exists is left as it is.
    /// </summary>
    public void CreateDirectory(string path)
    {
        if (!needCahe)
            return;

        DirectoryInfo root = new DirectoryInfo(CachePath+ "/" +path);
        if (!root.Exists)
        {
            root.Create();
            new DirectoryInfo(CachePath + "/" + path + "/" +"audio").Create();
        }
        
    }
     public void SaveCacheAudio(string path,string index,byte[] bytes)
    {
        if (!needCahe)
            return;

        // No separator is added, so the caller passes a path ending in "/": "lesson1/audio/" with
        // index "intro" gives .../lesson1/audio/intro, with no extension added.
        File.WriteAllBytes(CachePath + "/" + path +  index, bytes);
    }
    public void SaveCaheCSV(string path, string text)
    {
        if (!needCahe)
            return;

        // In code page 1251, as LoadCSVFile reads it back.
        File.WriteAllText(CachePath + "/" + path , text, Encoding.GetEncoding(1251));

    }
    public void SaveLessonsData(string text)
    {
        if (!needCahe)
            return;

        // Written with WriteAllText's default encoding, not code page 1251 like the CSV.
        File.WriteAllText(CachePath + "/" + file_nameLessonsData, text);

    }
    public void SaveConcreteLessonData(string path)
    {
        if (!needCahe)
            return;

        string insertPath = CachePath + "/" + path + "/" + file_nameJSON;
        // Serialises the shared data field rather than a parameter, so its flags and version must
        // already be set for this lesson.
        string data = JsonUtility.ToJson(this.data);
        File.WriteAllText(insertPath, data);
    }
    public bool CheckCSVFile(string path)
    {

        if (!needCahe)
            return false;

        // The script is looked up as <lesson>/<lesson>, the same relative path the downloader
        // passes to SaveCaheCSV.
        var fileInf = new FileInfo(CachePath + "/" + path + "/" + path);

        return fileInf.Exists;
    }
    /// <summary>
    /// True when the folder exists and holds at least one file. It does not check that every
    /// expected clip is present.
    /// </summary>
    public bool CheckAudioFiles(string path)
    {
        if (!needCahe)
            return false;

        bool check = false;
        DirectoryInfo diInfo = new DirectoryInfo(CachePath + "/" + path);
        if (diInfo.Exists)
        {
            var files = diInfo.GetFiles();
            if (files.Length == 0)
                check = false;
            else
            {
                check = true;
            }
        }
        else
        {
            check = false;
        }
        return check;
    }
    /// <summary>
    /// Any exception, such as a missing file or unreadable JSON, is caught and reported as nothing
    /// downloaded with a null version.
    /// </summary>
    public void CheckLessonData(string path, out bool checkAudio, out bool checkText, out string version)
    {
        LessonData json;
        try
        {
             json = JsonUtility.FromJson<LessonData>(File.ReadAllText(CachePath + "/" + path + "/" + file_nameJSON));
            checkText = json.textDownloaded;
            checkAudio = json.audioDownloaded;
            version = json.version;
        }
        catch
        {

            Utils.DebugEx.Log("File Not Founded");
            checkText = false;
            checkAudio = false;
            version = null;
        }

    }
    public bool CheckLessonsData()
    {
        var fileInf = new FileInfo(CachePath + "/" + file_nameLessonsData);

        return fileInf.Exists;
    }
    /// <summary>
    /// A non-null globalPath is read as given and bypasses the cache layout. Both branches decode
    /// with code page 1251, and a missing file is logged, shown on the lesson panel, and then
    /// thrown.
    /// </summary>
    public string LoadCSVFile(string path, string globalPath = null)
    {
        if (globalPath != null)
        {
            var Unicode = Encoding.GetEncoding(1251);
            var fileInf = new FileInfo(globalPath);

            return CheckFile(globalPath, Unicode, fileInf);
        }


        var Unicode2 = Encoding.GetEncoding(1251);
        var pathFile2 = CachePath + "/" + path + "/" + path;
        var fileInf2 = new FileInfo(pathFile2);

        return CheckFile(pathFile2, Unicode2, fileInf2);

        string CheckFile(string pathFile, Encoding ANSI, FileInfo fileInf)
        {
            if (fileInf.Exists)
            {
                return File.ReadAllText(pathFile, ANSI);
            }
            else
            {
                Utils.DebugEx.LogError("Нет такого файла " + pathFile + " ");
                Singleton<UILessonPanel>.I.ShowErrorText("Нет такого файла " + pathFile + " ");
                throw new Exception("Нет такого файла " + pathFile + " ");
            }
        }

    }

    /// <summary>
    /// Throws when the list is missing, so offline callers check CheckLessonsData first.
    /// </summary>
    public string LoadLessonsData()
    {
        var pathFile = CachePath + "/" + file_nameLessonsData;
        var fileInf = new FileInfo(pathFile);
        
        if (fileInf.Exists)
        {
            return File.ReadAllText(pathFile);
        }
        else
        {
            Utils.DebugEx.LogError("Нет такого файла " + pathFile + " ");
            throw new Exception("Нет такого файла " + pathFile + " ");
        }
    }

    /// <summary>
    /// Writes even when needCahe is false. The static overload below is instead skipped when
    /// Session.NO_LESSON is set.
    /// </summary>
    public void SaveAppSettings(float voiceVol, float soundVol)
    {
        SettingsConfig config = new SettingsConfig(voiceVol, soundVol);
        string prefs = JsonUtility.ToJson(config);
        DebugEx.Log(prefs);

        File.WriteAllText(CachePath + "/" + "config.json", prefs);
        
    }
    public static void SaveAppSettings(SettingsConfig config)
    {
        if (Session.NO_LESSON)
            return;

        string prefs = JsonUtility.ToJson(config);
        
        File.WriteAllText(CachePath + "/" + "config.json", prefs);
    }

    /// <summary>
    /// If config.json is missing or unreadable, the defaults (both volumes 1) are returned.
    /// </summary>
    public SettingsConfig LoadAppSettings()
    {
        SettingsConfig prefs = new SettingsConfig();
        try
        {
             prefs = JsonUtility.FromJson<SettingsConfig>(File.ReadAllText(CachePath + "/" + "config.json"));
            
        }
        catch
        {
            Utils.DebugEx.Log("файла настроек нет");
        }

        return prefs;
        
    }
    /// <summary>
    /// Loads the named clips in list order, one request at a time, so repeated names yield repeated
    /// clips. On the first empty response it logs, stops and never invokes the callback. On success
    /// the callback gets the clips and LessonsController's states.
    /// </summary>
    public IEnumerator LoadAudioFiles(string path, List<string> names, System.Action<List<AudioClip>,List<LessonState>> callback=null)
    {
        bool error = false;
        List<AudioClip> lessonClips = new List<AudioClip>();

        string savePath = CachePath + "/" + path;
         var info =  new DirectoryInfo(savePath);
        var everyFile = info.GetFiles();
 
        for (var iterFiles = 0; iterFiles < names.Count; iterFiles++)
        {
            using (var request = UnityEngine.Networking.UnityWebRequestMultimedia.GetAudioClip("file://" + savePath + "/" + names[iterFiles], AudioType.MPEG))
            {
                yield return request.SendWebRequest();


                var audioBytes = request.downloadHandler.data;
                if (audioBytes.Length == 0)
                {
                    Utils.DebugEx.LogError("такого аудиофайла нет: "+ names[iterFiles]);
                    error = true;
                    break;
                }
                AudioClip audioClip = NAudioPlayer.FromMp3Data(audioBytes);
                audioClip.name = names[iterFiles];
                lessonClips.Add(audioClip);
            }
        }
        
        if(!error)
        callback?.Invoke(lessonClips,Singleton<LessonsController>.I.states);
    }
    /// <summary>
    /// Decodes every .mp3 file in an absolute folder path and logs how many were decoded. Files
    /// with other extensions are requested but then skipped.
    /// </summary>
    public IEnumerator LoadAudioFiles(string path)
    {

        List<AudioClip> lessonClips = new List<AudioClip>();

        var info = new DirectoryInfo(path);

        var everyFile = info.GetFiles();

        for (var iterFiles = 0; iterFiles < everyFile.Length; iterFiles++)
        {
            using (var request = UnityEngine.Networking.UnityWebRequestMultimedia.GetAudioClip("file://" + path + "/" + everyFile[iterFiles].Name, AudioType.MPEG))
            {
                yield return request.SendWebRequest();


                var audioBytes = request.downloadHandler.data;
                AudioClip audioClip;
                if (everyFile[iterFiles].Extension != ".mp3")
                {
                    Utils.DebugEx.LogError("не тот формат: " + "file://" + path + "/" + everyFile[iterFiles].Name);
                    continue;
                }
                audioClip = NAudioPlayer.FromMp3Data(audioBytes);
                audioClip.name = everyFile[iterFiles].Name;
                lessonClips.Add(audioClip);

            }
        }
        Utils.DebugEx.Log(lessonClips.Count);
 

    }


    /// <summary>
    /// Polls each request with Task.Yield instead of a coroutine. Each clip's name drops the last
    /// four characters, so "intro.mp3" becomes "intro".
    /// </summary>
    public async Task<List<AudioClip>> Test(string path)
    {
        List<AudioClip> lessonClips = new List<AudioClip>();

        var info = new DirectoryInfo(path);

        var everyFile = info.GetFiles();

        for (var iterFiles = 0; iterFiles < everyFile.Length; iterFiles++)
        {
            using (var request = UnityEngine.Networking.UnityWebRequestMultimedia.GetAudioClip("file://" + path + "/" + everyFile[iterFiles].Name, AudioType.MPEG))
            {
                request.SendWebRequest();

                while (!request.isDone)
                {
                    await Task.Yield();
                }

                var audioBytes = request.downloadHandler.data;
                AudioClip audioClip;
                if (everyFile[iterFiles].Extension == ".mp3")
                {

                    audioClip = NAudioPlayer.FromMp3Data(audioBytes);
                    audioClip.name = everyFile[iterFiles].Name.Substring(0, everyFile[iterFiles].Name.Length - 4);
                    lessonClips.Add(audioClip);
                }

            }
        }

        return lessonClips;
    }

}
/// <summary>
/// Status record stored as the per-lesson JSON. The version stays "0.0" until it is set.
/// </summary>
[System.Serializable]
public class LessonData
{
    public bool audioDownloaded;
    public bool textDownloaded;
    public string version = "0.0";
    public LessonData()
    {

    }
    public LessonData(string version, bool audioDownloaded, bool textDownloaded)
    {
        this.version = version;
        this.audioDownloaded = audioDownloaded;
        this.textDownloaded = textDownloaded;
    }
}
/// <summary>
/// Volume settings persisted as config.json; both volumes default to 1.
/// </summary>
[System.Serializable]
public class SettingsConfig
    {
        public float voiceVolume = 1;
        public float soundsVolume = 1;

        public SettingsConfig()
            { }
        public SettingsConfig(float voice, float sound)
        {
            voiceVolume = voice;
            soundsVolume = sound;
        }
    }
