/*
 * Static helpers shared across scenes. They fill text components with localized strings keyed by
 * object name, load scenes asynchronously while driving the loading panel, and map a topic id to
 * plus, minus, homework and Olympic levels. They also open the store or a companion app for each
 * platform and normalize date strings.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using System.Xml.Serialization;
using TMPro;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using ManagedNativeWifi;
using System;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Globalization;

public static class GameHelper
{
    private const string iTunesLink = "http://itunes.apple.com/WebObjects/MZStore.woa/wa/viewSoftware?id=1494135858";

    public static void ResetTextLanguage() {
        UpdateTextLanguage();
    }

    /// <summary>
    /// Each TextMeshProUGUI, then each UI Text, found for parent uses its GameObject name as the
    /// language key. A non-empty result replaces the text; an empty one leaves the current text in
    /// place.
    /// </summary>
    public static void UpdateTextLanguage(GameObject parent = null) {
        TextMeshProUGUI[] objTmp = SorobanUtility.FindAllObjectsOfType<TextMeshProUGUI>(parent).ToArray();

        for (int i = 0; i < objTmp.Length; i++) {
            string str = Session.GetLanguageString(objTmp[i].name);
            if (str.Length > 0) objTmp[i].text = str;
        }

        UnityEngine.UI.Text[] objText = SorobanUtility.FindAllObjectsOfType<UnityEngine.UI.Text>(parent).ToArray();

        for (int i = 0; i < objText.Length; i++) {
            string str = Session.GetLanguageString(objText[i].name);
            if (str.Length > 0) objText[i].text = str;
        }
    }
    
    #region SceneLoad

    /// <summary>
    /// Build-settings scenes are matched by file name without extension. A name not found there
    /// takes the Firebase path: fetch the config, download the scene, then load config.sceneName,
    /// which may differ from the requested name.
    /// </summary>
    public static void SceneLoad(string sceneName, Action<AsyncOperation> returnAction = null) {
        Utils.DebugEx.Log("SceneLoad: " + sceneName);
        List<string> scenesInBuilding = new List<string>();
        for (int i = 0; i < SceneManager.sceneCountInBuildSettings; i++) {
            scenesInBuilding.Add(Path.GetFileNameWithoutExtension(SceneUtility.GetScenePathByBuildIndex(i)));
        }
        
        if (scenesInBuilding.Contains(sceneName)) {
            AsyncSceneLoad(sceneName, returnAction, LoadSceneMode.Single);
        } else {
            Utils.DebugEx.Log("Load scene " + sceneName + " from Firebase");
            Singleton<FirebaseHelper>.I.GetConfig((config) => {
                Singleton<FirebaseHelper>.I?.TryDownloadScene(config, () =>
                {
                    AsyncSceneLoad(config.sceneName, returnAction, LoadSceneMode.Single);
                });
            });   
        }
    }

    public static void SceneLoad(int sceneId, Action<AsyncOperation> returnAction) {
        AsyncSceneLoad(sceneId, returnAction, LoadSceneMode.Single);
    }

    public static void AdditiveSceneLoad(string sceneName, Action<AsyncOperation> returnAction) {
        AsyncSceneLoad(sceneName, returnAction, LoadSceneMode.Additive);
    }

    public static void AdditiveSceneLoad(int sceneId, Action<AsyncOperation> returnAction) {
        AsyncSceneLoad(sceneId, returnAction, LoadSceneMode.Additive);
    }
    #endregion

    #region Olympics Utils

    /// <summary>
    /// Topics up to 12 map to themselves; after that, each band of three or four topics adds one.
    /// For example, 13–16 give 13, 17–19 give 14, 38–41 give 21, and 48 or more give 24.
    /// </summary>
    public static int GetMaxPlusMinusId(int maxTopic) {
        int result = 0;

        if (maxTopic <= 12) result = maxTopic;
        else if (maxTopic <= 16) result = 13;
        else if (maxTopic <= 19) result = 14;
        else if (maxTopic <= 22) result = 15;
        else if (maxTopic <= 25) result = 16;
        else if (maxTopic <= 28) result = 17;
        else if (maxTopic <= 31) result = 18;
        else if (maxTopic <= 34) result = 19;
        else if (maxTopic <= 37) result = 20;
        else if (maxTopic <= 41) result = 21;
        else if (maxTopic <= 44) result = 22;
        else if (maxTopic <= 47) result = 23;
        else result = 24;

        return result;
    }

    /// <summary>
    /// Anything below 28 gives 0. From 28, each pair of topics adds one (28–29 give 1, 30–31 give
    /// 2), except the band 40–42, which gives 7. 51 and above give the cap of 12.
    /// </summary>
    public static int GetMaxPlusId(int maxTopic)
    {
        int result = 0;
        
        if (maxTopic >= 51) result = 12;
        else if (maxTopic >= 49) result = 11;
        else if (maxTopic >= 47) result = 10;
        else if (maxTopic >= 45) result = 9;
        else if (maxTopic >= 43) result = 8;
        else if (maxTopic >= 40) result = 7;
        else if (maxTopic >= 38) result = 6;
        else if (maxTopic >= 36) result = 5;
        else if (maxTopic >= 34) result = 4;
        else if (maxTopic >= 32) result = 3;
        else if (maxTopic >= 30) result = 2;
        else if (maxTopic >= 28) result = 1;
        else if (maxTopic >= 12) result = 0;
        
        return result;
    }

    /// <summary>
    /// Uses the same banding as GetMaxPlusId shifted up by one topic: 29–30 give 1, 41–43 give 7,
    /// 52 or more give 12, and anything below 29 gives 0.
    /// </summary>
    public static int GetMaxMinusId(int maxTopic)
    {
        int result = 0;
        
        if (maxTopic >= 52) result = 12;
        else if (maxTopic >= 50) result = 11;
        else if (maxTopic >= 48) result = 10;
        else if (maxTopic >= 46) result = 9;
        else if (maxTopic >= 44) result = 8;
        else if (maxTopic >= 41) result = 7;
        else if (maxTopic >= 39) result = 6;
        else if (maxTopic >= 37) result = 5;
        else if (maxTopic >= 35) result = 4;
        else if (maxTopic >= 33) result = 3;
        else if (maxTopic >= 31) result = 2;
        else if (maxTopic >= 29) result = 1;
        else if (maxTopic >= 12) result = 0;

        return result;
    }

    /// <summary>
    /// Returns the topic minus 12, clamped to 0..12: 5 gives 0, 20 gives 8, 30 gives 12.
    /// </summary>
    public static int GetMaxHomeworkId(int maxTopic)
    {
        int result = 0;
        if (maxTopic >= 12)
        {
            result = maxTopic - 12;
        }
        if (result > 12)
        {
            result = 12;
        }
        

        return result;
    }

    /// <summary>
    /// Returns 0 unless settings are available and the user is not a graduate. Up to 24, ids 8–11
    /// give 1, 12–20 give 2 and 21–24 give 3. Ids 53–56 give 4 and 57 or more give 5. Between 25
    /// and 52 the result is 3 once GetMaxPlusId reaches 9, else 2, so 46 gives 3 and 30 gives 2.
    /// </summary>
    public static int CalculateOlympicId(int maxId)
    {
        int result = 0;

        if (Singleton<Session>.I.SettingsAvailable && !Singleton<Session>.I.IsGraduate)
        {
            if (maxId <= 24)
            {
                if (maxId >= 21) result = 3;
                else if (maxId >= 12) result = 2;
                else if (maxId >= 8) result = 1;
            }
            else if (maxId >= 53)
            {
                if (maxId >= 57) result = 5; 
                else result = 4;
            }
            else if (GetMaxPlusId(maxId) >= 9) result = 3;
            else result = 2;
        }
        return result;
    }

    public static int GetOlympicId() {
        return CalculateOlympicId(Session.MaxTopicId);
    }

    #endregion

    /// <summary>
    /// Destroys every active GameObject without the Persistent tag. FindObjectsOfType skips
    /// inactive objects, and Destroy takes effect at the end of the frame.
    /// </summary>
    static void DeleteNonPersistentObjects() {
        UnityEngine.Object[] allObjects = UnityEngine.Object.FindObjectsOfType(typeof(GameObject));
        foreach (GameObject go in allObjects)
        {
            if (!go.CompareTag("Persistent")) UnityEngine.Object.Destroy(go);
        }
    }

    /// <summary>
    /// Keys are asset names, so two textures with the same name in the folder make Dictionary.Add
    /// throw.
    /// </summary>
    static Dictionary<string, Texture2D> LoadTextures(string folder) {
        Dictionary<string, Texture2D> d = new Dictionary<string, Texture2D>();
        UnityEngine.Object[] textures = Resources.LoadAll(folder, typeof(Texture2D));
        for (int i = 0; i < textures.Length; i++) {
            d.Add(textures[i].name, (Texture2D)textures[i]);
        }
        return d;
    }

    /// <summary>
    /// The loading panel is shown before the load starts, and returnAction fires from
    /// AsyncOperation.completed. Progress is reported only when a Session instance exists, because
    /// the coroutine needs it to run on.
    /// </summary>
    public static void AsyncSceneLoad(string sceneName, Action<AsyncOperation> returnAction, LoadSceneMode mode)
    {
        Singleton<UIPrimeController>.I?.GoLoadingPanel(true);

        AsyncOperation op = SceneManager.LoadSceneAsync(sceneName, mode);
        op.completed += returnAction;

        if (!Singleton<Session>.NoInstance()) {
            Singleton<Session>.I.StartCoroutine(Process(op, sceneName));
        }
    }

    static IEnumerator Process(AsyncOperation asyncOp, string sceneName) {
        while (!asyncOp.isDone) {
            float progress;
            // For the scene checked here, when loadGameAfterBundle is set, its load fills the last
            // third of the bar: progress 0 shows 0.667 and 0.9 shows 0.967.
            if (Singleton<Session>.I.AssetLoader.loadGameAfterBundle && sceneName == "Soroban") {
                progress = asyncOp.progress / 3 + 2f / 3;
            } else {
                progress = asyncOp.progress;
            }
            Singleton<UIPrimeController>.I?.loadingPanel.Refresh(progress);
            yield return new WaitForEndOfFrame();
        }
    }

    static void AsyncSceneLoad(int sceneId, Action<AsyncOperation> returnAction, LoadSceneMode mode)
    {
        // Unlike the string overload, this one dereferences UIPrimeController without a null
        // check, so an instance must exist. It also starts no progress coroutine.
        Singleton<UIPrimeController>.I.GoLoadingPanel(true);

        AsyncOperation op = SceneManager.LoadSceneAsync(sceneId, mode);
        op.completed += returnAction;
    }

    /// <summary>
    /// Waits one frame, then loads the fixed game scene with activation held back. Unity keeps
    /// progress at 0.9 until activation is allowed, which happens only when Space is pressed after
    /// that point. callback runs once the scene has activated.
    /// </summary>
    public static IEnumerator LoadGameScene(Action callback) {
        yield return null;

        AsyncOperation asyncOperation = SceneManager.LoadSceneAsync("Soroban");
        asyncOperation.allowSceneActivation = false;
        Utils.DebugEx.Log("Pro :" + asyncOperation.progress);

        //Wait until we are done loading the scene
        while (!asyncOperation.isDone) {
            Utils.DebugEx.Log("Pro :" + asyncOperation.progress);

            //Check if the load has finished
            if (asyncOperation.progress >= 0.9f && Input.GetKeyDown(KeyCode.Space)) {
                asyncOperation.allowSceneActivation = true;
            }
            yield return null;
        }
        callback?.Invoke();
    }
    /// <summary>
    /// Returns false for every bundle id.
    /// </summary>
    public static bool IsAppInstalled(string bundleID) {
        return false;
    }

    /// <summary>
    /// Asks the Android package manager for the fixed package's launch intent. A null intent, or an
    /// exception from the lookup, opens that package's Play Store page instead of starting the
    /// activity. The JNI wrappers are disposed afterwards to release their Java references.
    /// </summary>
    public static void LaunchAndroidApp() {
        string bundleId = "com.Soroban.QuavivexAR";
        AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject ca = up.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaObject packageManager = ca.Call<AndroidJavaObject>("getPackageManager");
        AndroidJavaObject launchIntent = null;
        try {
            launchIntent = packageManager.Call<AndroidJavaObject>("getLaunchIntentForPackage", bundleId);
        } catch (System.Exception) {
        }
        if (launchIntent == null)
            Application.OpenURL("market://details?id=" + bundleId); //if app is not installed open app in the play store
        else
            ca.Call("startActivity", launchIntent);

        up.Dispose();
        ca.Dispose();
        packageManager.Dispose();
        launchIntent?.Dispose();
    }

    /// <summary>
    /// Prefers the app's custom URL scheme when IOSCanOpenURL reports it can be opened; otherwise
    /// uses the App Store link.
    /// </summary>
    public static void LaunchIOSApp() {
        string url = iTunesLink;
        string custonUrl = "com.Soroban.QuavivexAR://";
        if (IOSCanOpenURL.CheckUrl(custonUrl)) {
            url = custonUrl;
        }
        Application.OpenURL(url);
    }

    /// <summary>
    /// iPhone and macOS players get the App Store link, Android gets the Play Store page for this
    /// app's identifier, and any other platform gets the Session URL for Ukrainian.
    /// </summary>
    public static void OpenMarket() {
        if (Utils.ApplicationEx.platform == RuntimePlatform.IPhonePlayer || Utils.ApplicationEx.platform == RuntimePlatform.OSXPlayer) {
            Application.OpenURL(iTunesLink);
        } else if (Utils.ApplicationEx.platform == RuntimePlatform.Android) {
            Application.OpenURL("market://details?id=" + Application.identifier);
        } else {
            Application.OpenURL(Singleton<Session>.I.GetUrlByLanguage(SystemLanguage.Ukrainian));
        }
    }

    /// <summary>
    /// Null or empty input returns empty. A full invariant-culture parse is tried first; if it
    /// fails and a 'T' follows the first character, only the part before the 'T' is parsed. Output
    /// is day/month/four-digit year, and input that still fails to parse comes back unchanged.
    /// </summary>
    public static string FormatDate(string date) {
        if (string.IsNullOrEmpty(date))
            return string.Empty;

        DateTime dateTime;
        if (DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime))
            return dateTime.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);

        int indexOfT = date.IndexOf('T');

        if (DateTime.TryParse(indexOfT > 0 ? date.Substring(0, indexOfT) : date, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime))
            return dateTime.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);

        return date;
    }
}
