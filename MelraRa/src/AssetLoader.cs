/*
 * Downloads a character bundle (key "Ded") and an environment bundle (key "Static") and builds the
 * village from them, falling back to inspector defaults when they are unavailable. InitLoad starts
 * DownloadBundles, which fetches both bundles in turn, drives the Progress coroutine and ends by
 * invoking the caller's callback with true; switching to defaults invokes it with false instead.
 * InstantiateAssetBundles then spawns the character skin, additively loads the village scene found
 * in the Static bundle and picks a weather season from that scene's name. Reset and
 * ReloadBundleLoading stop the download and wipe bundles and cache, and ReloadBundleLoading
 * restarts with the last arguments.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Tymski;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Profiling;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Utils;
using static Utils.DebugEx;

public class AssetLoader : MonoBehaviour
{
    /// <summary>
    /// Reads as false whatever testDefaultScene holds, so DownloadBundles takes the default path
    /// only through null URIs or an old version; the inspector flag itself acts in Start.
    /// </summary>
    private bool TestDefaultScene { get { return false; } set { testDefaultScene = value; } }
    public bool testDefaultScene = false;

    [NonSerialized] public bool isBundleLoading = false;
    UnityEngine.Coroutine downloadCoroutine;

    /// <summary>
    /// Lowest accepted version for the Static bundle; DownloadBundles compares versions[1] against
    /// it and uses defaults when it is lower.
    /// </summary>
    public uint minBundleVersion;

    public uint testVersions;

    /// <summary>
    /// Character prefab used instead of the asset from the Ded bundle whenever useDefaultBundles is
    /// set.
    /// </summary>
    public GameObject DedSoroban;

    /// <summary>
    /// Scene loaded by LoadVillageScene when defaults are in use or no village scene is found in
    /// the Static bundle; its name is the file name of ScenePath without extension.
    /// </summary>
    public SceneReference defaultScene;

    public AnimationClip[] animationClips;

    /// <summary>
    /// Arguments of the most recent DownloadBundles call, kept so ReloadBundleLoading can restart
    /// it and UseDefaultBundles can report to the same callback.
    /// </summary>
    Action<bool> lastCallback;
    Uri[] lastUri;
    uint[] lastVersion;

    /// <summary>
    /// Loaded bundles keyed "Ded" and "Static"; DownloadBundles uses Add, which throws on a
    /// duplicate key, so the dictionary must be empty before another download.
    /// </summary>
    public Dictionary<string, AssetBundle> Bundles { get; private set; } = new Dictionary<string, AssetBundle>();
    [NonSerialized] public bool useDefaultBundles = false;
    /// <summary>
    /// Guard that makes DownloadBundles exit at once while set; only Reset and ReloadBundleLoading
    /// clear it.
    /// </summary>
    private bool startLoading = false;

    /// <summary>
    /// Compared with Session's LoadGamingScene in HandleBundleError to decide whether a failure
    /// falls back to defaults.
    /// </summary>
    private static bool bgLoading = true;
    [NonSerialized] public bool loadGameAfterBundle = false;

    /// <summary>
    /// Number of equal shares the loading bar is split into: 3 when the gaming scene is also
    /// loaded, otherwise 2; each bundle download fills one share.
    /// </summary>
    public float loadingParts => Singleton<Session>.I.LoadGamingScene ? 3 : 2;

    bool needProgress = false;
    internal bool waitLoading = false;
    internal bool bundleLoaded = false;
    /// <summary>
    /// Persisted as 1 or 0 in PlayerPrefs and saved at once; InstantiateAssetBundles sets it before
    /// building the village and clears it only when the village callback runs, so an interrupted
    /// build leaves it at 1.
    /// </summary>
    public static bool NeedCacheClear { get => PlayerPrefs.GetInt("NeedCacheClear") == 1; set { PlayerPrefs.SetInt("NeedCacheClear", (value ? 1 : 0)); PlayerPrefs.Save(); } }

    public string DefaultSceneName { get { return Path.GetFileNameWithoutExtension(defaultScene.ScenePath); } }

    public const string DedSorobanObjectName = "DedSoroban";
    const string VillageObjectName = "Village";
    const string VillageEnvironmentObjectName = "VillageEnvironment";

    internal const string SchoolSignObjectName = "SchoolSign";
    internal const string StaticEnvironmentObjectName = "StaticEnvironment";
    internal const string TreesObjectName = "Trees";
    internal const string LightsObjectName = "Lights";

    /// <summary>
    /// Reports true through the callback at once when bundles are already loaded; otherwise starts
    /// with a fresh dictionary and runs the download coroutine, whose handle is kept so Reset can
    /// stop it.
    /// </summary>
    public void InitLoad(Action<bool> callback, Uri[] uri, uint[] versions)
    {
        loadGameAfterBundle = false;

        if (Bundles?.Count > 0) { callback.Invoke(true); return; }

        Bundles = new Dictionary<string, AssetBundle>();

        isBundleLoading = true;
        downloadCoroutine = StartCoroutine(DownloadBundles(callback, uri, versions));
    }

    public void ForceClearCache()
    {
        // Unload(true) also destroys objects already loaded from each bundle, so instances built
        // from them lose those assets; null entries are skipped.
        foreach (var bundle in Bundles.Values)
        {
            if (bundle != null)
            {
                bundle.Unload(true);
            }
        }
        Bundles.Clear();

        useDefaultBundles = false;
        waitLoading = false;
        bundleLoaded = false;

        // Flags here and in Session are reset so later checks treat bundles as absent before the
        // cache and saves are wiped.
        Singleton<Session>.I.bundlesLoaded = false;

        AssetBundle.UnloadAllAssetBundles(true);

        ClearCache();

        Saves.SaveManager.RemoveSaveAndCache();
    }

    //Stop all loading
    public void Reset()
    {
        // Clearing startLoading lets a later DownloadBundles pass its guard; stopping the stored
        // coroutine keeps it from adding into the dictionary that ForceClearCache empties.
        startLoading = false;
        if (downloadCoroutine != null) StopCoroutine(downloadCoroutine);

        ForceClearCache();
    }

    /// <summary>
    /// Wraps Caching.ClearCache and logs the outcome; returns false, with a warning, when Unity
    /// cannot clear the cache.
    /// </summary>
    public static bool ClearCache()
    {
        if (Caching.ClearCache())
        {
            DebugEx.Log("Asset bundles cache cleared");
            return true;
        }

        LogHelper.ReportWarning("Unable to clear asset bundles cache");
        return false;
    }    

    /// <summary>
    /// Only args[0] is used, as the character's position and rotation; with no args the character
    /// is skipped but the village still loads. Needs the Ded bundle when defaults are off.
    /// </summary>
    public void InstantiateAssetBundles(Transform parent = null, Action instantiateCallback = null, params KeyValuePair<Vector3, Quaternion>[] args)
    {
        NeedCacheClear = true;

        GameObject dedPrefab = useDefaultBundles ? DedSoroban : Bundles["Ded"].LoadAsset<GameObject>(DedSorobanObjectName);

        if (dedPrefab != null && args.Length > 0)
        {
            // The skin is chosen from the Static bundle's name before the prefab is instantiated,
            // so the spawned character uses it.
            UpdateSkinFromBundle();

            Singleton<SkinManager>.I.InstantiateSkin(dedPrefab, args[0].Key, args[0].Value, parent);
        }

        // Runs after the village scene has loaded and receives the season derived from its name.
        InstantiateVillageAssetBundles((seasonId) => 
        {
            Singleton<WeatherController>.I?.SetWeatherEffect(seasonId);

            NeedCacheClear = false;

            instantiateCallback?.Invoke();
        });
    }

    void UpdateSkinFromBundle()
    {
        // Acts only when the Static bundle is loaded, defaults are off and GetSelectedSkin returns
        // false.
        if (Bundles?.Count > 0 && Bundles.ContainsKey("Static") && !useDefaultBundles && !Api.Village.OfflineStore.GetSelectedSkin())
        {
            // A destroyed or null bundle yields an empty name, which leads to skin 1; a bundle
            // named "village_snow" contains "snow" and selects skin 2. Matching is case-sensitive.
            string text = Bundles["Static"] ? Bundles["Static"].name : string.Empty;

            if (text.Contains("snow") || text.Contains("new_year"))
            {
                Api.Village.OfflineStore.SelectFatherSkin(2);
            }
            else
            {
                Api.Village.OfflineStore.SelectFatherSkin(1);
            }
        }
    }

    public void InstantiateVillageAssetBundles(Action<string> instantiateCallback = null)
    {
        LoadVillageScene((villageName) =>
        {
            instantiateCallback?.Invoke(GetSeasonId(villageName));
        }).Forget();
    }

    /// <summary>
    /// Checks are case-sensitive and run in order, so the last match wins: a name containing both
    /// "Snow" and "Autumn" gives "Autumn", and a name with none of them gives "Summer".
    /// </summary>
    static string GetSeasonId(string name)
    {
        string seasonId = "Summer";

        if (name.Contains("Snow"))
        {
            seasonId = "Snow";
        }

        if (name.Contains("Spring"))
        {
            seasonId = "Spring";
        }

        if (name.Contains("Autumn"))
        {
            seasonId = "Autumn";
        }

        return seasonId;
    }

    async UniTask LoadVillageScene(Action<string> callback = null)
    {
        // Looks for a scene in the Static bundle whose name contains "Village"; when it is absent
        // or defaults are on, the inspector's default scene is used.
        string villageName = FindSceneName(VillageObjectName);
        bool useDefault = useDefaultBundles || string.IsNullOrEmpty(villageName);
        string sceneName = useDefault ? DefaultSceneName : villageName;
            // If even the default scene has no name, loading is abandoned and the callback never
            // runs, so the weather is not set and NeedCacheClear stays set.
            if (string.IsNullOrEmpty(sceneName)) 
            {
                DebugEx.LogError($"Bundle with name {sceneName} not found!");
            return; 
        }

        // Subscribed before the load so the handler sees this scene's sceneLoaded event; the
        // handler removes itself on its first call.
        SceneManager.sceneLoaded += FixOcclusionCulling;

        //Launch async section behind scene
        await SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);

        // Passes the scene actually loaded, which is the default scene's name when the fallback
        // was taken.
        callback?.Invoke(sceneName);
    }

    /// <summary>
    /// Recomputes the expected village name and makes the loaded scene active only if it matches;
    /// it unsubscribes after any sceneLoaded event, matching or not.
    /// </summary>
    void FixOcclusionCulling(Scene scene, LoadSceneMode mode)
    {
        var sceneName = useDefaultBundles ? DefaultSceneName : FindSceneName(VillageObjectName);

        if (scene.name == sceneName) 
        {
            SceneManager.SetActiveScene(scene);
        }

        // Started through Api.ApiHelper rather than on this component.
        Api.ApiHelper.StartCoroutine(FixLight());

        SceneManager.sceneLoaded -= FixOcclusionCulling;
    }

    IEnumerator FixLight()
    {
        // Waits one frame, then makes the "Soroban" scene active if it is loaded, replacing the
        // village scene made active just before.
        yield return null;
        var scene = SceneManager.GetSceneByName("Soroban");
        if (scene.isLoaded) 
        {
            SceneManager.SetActiveScene(scene);
        }
        else 
        {
            DebugEx.LogWarning("Soroban scene is not loaded! Please ensure the 'Soroban' scene is included in the build settings and that it has been loaded before calling FixLight().");
        }
    }

    string FindSceneName(string bundleName)
    {
        // Returns null when the Static bundle is missing; otherwise takes the first scene path
        // whose file name contains bundleName and returns that file name without extension, e.g.
        // "Assets/Scenes/Village_Snow.unity" gives "Village_Snow".
        if (!Bundles.ContainsKey("Static")) return null;

        string asset = Bundles["Static"].GetAllScenePaths().FirstOrDefault(n => Path.GetFileNameWithoutExtension(n).Contains(bundleName));

        if (!string.IsNullOrEmpty(asset))
        {
	        string village =	Path.GetFileNameWithoutExtension(asset);
            if (asset != null) 
            {
                return village;
            }
            else 
            {
                DebugEx.LogWarning("Bundle with name " + bundleName + " not found!");
                return null; 
            }
        }
        else 
        {
            DebugEx.LogWarning("Bundle with name " + bundleName + " not found!");
            return null;
        }
    }

    public void InstantiateSchoolDed(Action callback, Vector3 dedPosition, Quaternion dedRotation)
    {
        // Also falls back to the inspector prefab when Bundles is null; when the prefab is null
        // nothing is spawned and the callback is not passed on.
        GameObject dedPrefab = useDefaultBundles || Bundles == null ? DedSoroban : Bundles["Ded"].LoadAsset<GameObject>(DedSorobanObjectName);

        if (dedPrefab != null)
        {
            UpdateSkinFromBundle();

            Singleton<SkinManager>.I.InstantiateSkin(dedPrefab, dedPosition, dedRotation, callback);
        }
    }

    /// <summary>
    /// Hides the loading panel, then returns without a fallback when bgLoading equals Session's
    /// LoadGamingScene; as bgLoading starts true and is never assigned in this class, a failure
    /// during a gaming-scene load leaves the caller's callback uncalled. Otherwise it switches to
    /// defaults, which reports false.
    /// </summary>
    void HandleBundleError(string text)
    {
        Singleton<UIPrimeController>.I.GoLoadingPanel(false);

        if ((!bgLoading && !Singleton<Session>.I.LoadGamingScene) || (bgLoading && Singleton<Session>.I.LoadGamingScene))
        {
            return;
        }

        UseDefaultBundles();
        Debug.LogError(text);
    }

    /// <summary>
    /// Relies on lastCallback having been stored by DownloadBundles, which does so on its first
    /// lines.
    /// </summary>
    void UseDefaultBundles()
    {
        useDefaultBundles = true;

        lastCallback.Invoke(false);
    }

    public void ReloadBundleLoading()
    {
        // Same teardown as Reset, then reruns the download with the stored arguments;
        // ForceClearCache empties Bundles so the Add calls cannot hit duplicate keys.
        startLoading = false;
        if (downloadCoroutine != null) StopCoroutine(downloadCoroutine);

        ForceClearCache();

        downloadCoroutine = StartCoroutine(DownloadBundles(lastCallback, lastUri, lastVersion));
    }

    IEnumerator DownloadBundles(Action<bool> callback, Uri[] uri, uint[] versions)
    {
        // Stored before the guard, so even a call that exits because a download is running
        // replaces the arguments ReloadBundleLoading will use.
        lastCallback = callback;
        lastUri = uri;
        lastVersion = versions;

        if (startLoading) yield break;

        startLoading = true;

        //Check version
        bool versionTooOld = versions[1] < minBundleVersion;
        // Any null URI, the test flag or a Static bundle version below minBundleVersion skips
        // downloading; versions needs at least two entries since versions[1] is read first.
        if (uri == null || uri.Any(u => u == null) || TestDefaultScene || versionTooOld)
        {
            if (versionTooOld) DebugEx.LogWarning($"Bundle version is too old! Current version: {versions[1]}, required minimum version: {minBundleVersion}");
            UseDefaultBundles();
            DebugEx.Log("USING DEFAULT BUNDLES");

            yield break;
        }

        // Unity's cache has to be ready before versioned bundle requests can use it.
        yield return new WaitUntil(() => Caching.ready);

        // Passing a version lets Unity reuse a cached copy of the Ded bundle stored under the same
        // version.
        var request = UnityWebRequestAssetBundle.GetAssetBundle(uri[0], versions[0]);
        DebugEx.Log($"GetAssetBundle: {uri[0]}");

        needProgress = true;
        // Progress polls this request each frame until it finishes or needProgress is cleared; the
        // first bundle fills 0 to 1/loadingParts of the bar.
        Api.ApiHelper.StartCoroutine(Progress(request));

        float startTime = Time.realtimeSinceStartup;

        yield return request.SendWebRequest();

        yield return new WaitUntil(() => request.isDone);

        LogHelper.ProcessResponse(request, startTime);

        // On failure the coroutine stops with startLoading still set and Bundles as they are, so
        // only Reset or ReloadBundleLoading can start another download.
        if (request.isNetworkError || request.isHttpError || request.error != null)
        {
            HandleBundleError(request.error + " at URI=" + request.url);
            LogHelper.ReportWarning(request.error);

            yield break;
        }

        var assetBundle = DownloadHandlerAssetBundle.GetContent(request);

        if(assetBundle == null)
        {
            HandleBundleError("Failed to unpack AssetBundle!");
            LogHelper.ReportWarning("Failed to unpack AssetBundle!");

            yield break;
        }

        needProgress = false;
        Bundles.Add("Ded", assetBundle);

        request = UnityWebRequestAssetBundle.GetAssetBundle(uri[1], versions[1]);

        needProgress = true;
        // The offset makes the second bar continue where the first ended: with 3 parts and half
        // downloaded it shows 1/3 + 0.5/3 = 0.5.
        Api.ApiHelper.StartCoroutine(Progress(request, 1f / loadingParts));

        startTime = Time.realtimeSinceStartup;

        yield return request.SendWebRequest();

        yield return new WaitUntil(() => request.isDone);

        LogHelper.ProcessResponse(request, startTime);

        if (request.isNetworkError || request.isHttpError || request.error != null)
        {
            HandleBundleError(request.error + " at URI=" + request.url);
            LogHelper.ReportWarning(request.error);

            yield break;
        }

        needProgress = false;
        assetBundle = DownloadHandlerAssetBundle.GetContent(request);

        if (assetBundle == null)
        {
            HandleBundleError("Failed to unpack AssetBundle!");
            LogHelper.ReportWarning("Failed to unpack AssetBundle!");

            yield break;
        }

        Bundles.Add("Static", assetBundle);

        yield return new WaitForEndOfFrame();

        bundleLoaded = true;

        // The background is matched to the downloaded environment through the Static bundle's
        // name, or an empty string if that bundle was destroyed.
        if (Singleton<BackgroundChanger>.CheckInstance())
        {
            if (Bundles?.Count > 0 && Bundles.ContainsKey("Static"))
            {
                Singleton<BackgroundChanger>.I.ChangeBackground(Bundles["Static"] ? Bundles["Static"].name : string.Empty);
            }
        }

        callback.Invoke(true);
    }

    /// <summary>
    /// Shows startProgress plus this request's fraction of one share, e.g. 2 parts and 40%
    /// downloaded gives 0.2 for the first bundle; stops when the request is done or needProgress is
    /// cleared.
    /// </summary>
    IEnumerator Progress(UnityWebRequest request, float startProgress = 0f)
    {
        while (needProgress && request?.isDone == false)
        {
            float progress = request.downloadProgress / loadingParts + startProgress;

            if (Singleton<UIPrimeController>.CheckInstance()) Singleton<UIPrimeController>.I.loadingPanel.Refresh(progress);

            if (Utils.DevConfig.IsTestMode) DebugEx.Log($"Assets loading: {progress * 100f}");

            yield return new WaitForEndOfFrame();
        }
    }

    void Start()
    {
        // The inspector test flag forces default bundles from the start, separately from the
        // TestDefaultScene property that DownloadBundles reads.
        if (testDefaultScene) useDefaultBundles = true;
    }
}
