/*
 * Builds storage paths for a scene config and asset bundles under /Bundles/{Application.version}
 * and downloads them with UnityWebRequest coroutines on this singleton. GetConfig and
 * GetFirebaseBundleLink hand their path to RequestLink with a callback that takes the resolved
 * Uri. The config callback fetches and parses JSON. TryDownloadScene chains the bundle link into
 * LoadCloudLevel and then GetBundleCrt.
 */
using System;
using System.Collections;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using Utils;

public class FirebaseHelper : Singleton<FirebaseHelper>
{
	public const string AssetBundlesFirebaseDirectory = "/Bundles";
	public const string AssetBundlesConfigFile = "sceneConfig.json";

	public void GetConfig(Action<LevelConfig> action)
	{
		// With Application.version "1.2" the path is /Bundles/1.2/sceneConfig.json.
		var location = $"{AssetBundlesFirebaseDirectory}/{Application.version}/{AssetBundlesConfigFile}";

		RequestLink(location, uri => { StartCoroutine(GetConfigCrt(uri.AbsoluteUri, action)); });
	}

	public void GetFirebaseBundleLink(string location, BundlePlatform platform, Action<Uri> uriCallback, Action callback = null)
	{
		// The platform enum's name becomes a folder, for example
		// /Bundles/1.2/StandaloneWindows64/{location}.
		location = $"{AssetBundlesFirebaseDirectory}/{Application.version}/{platform}/{location}";

		RequestLink(location, uriCallback);
	}

	void RequestLink(string location, Action<Uri> callback)
	{
        DebugEx.LogWarning("Not school app.");
    }

    public void LoadCloudLevel(Uri uri, string hash, Action callback = null)
    {
        // A null uri ends the call without invoking callback.
        if (uri == null)
            return;

        GetAssetBundle(uri.AbsoluteUri, hash, bundle =>
        {
            // callback fires only when a bundle actually loaded, so download failures never reach
            // it.
            if (bundle != null)
                callback?.Invoke();
        });
    }

    public void TryDownloadScene(LevelConfig config, Action callback)
    {
        // The Windows hash is paired with the StandaloneWindows64 folder; PlatformHashes.GetHash
        // returns that hash.
        var hash = config.hashes.GetHash();

        GetFirebaseBundleLink(config.bundleName, BundlePlatform.StandaloneWindows64, uri =>
        {
            LoadCloudLevel(uri, hash, callback);
        });
    }

	void GetAssetBundle(string url, string hash, Action<AssetBundle> action)
    {
        StartCoroutine(GetBundleCrt(url, hash, s => action?.Invoke(s)));
    }

    static IEnumerator GetBundleCrt(string url, string hash, Action<AssetBundle> action)
    {
        // Passing the hash lets Unity's asset-bundle cache key this download by that version.
        var uwr = UnityWebRequestAssetBundle.GetAssetBundle(url, Hash128.Parse(hash));

        // The loading panel is shown and bound to the request before it is sent, so progress is
        // tracked from zero.
        Singleton<UIPrimeController>.I.GoLoadingPanel();
        Singleton<UIPrimeController>.I.loadingPanel.Progress(ref uwr, 0);

        yield return uwr.SendWebRequest();

        if (uwr.isNetworkError || uwr.isHttpError)
        {
            action?.Invoke(null);
        }
        else
        {
            // GetContent can throw on unreadable bundle data. Both error paths report null to the
            // caller.
            try
            {
                var assetBundle = DownloadHandlerAssetBundle.GetContent(uwr);
                action?.Invoke(assetBundle);
            }
            catch (Exception ex)
            {
                action?.Invoke(null);

                DebugEx.LogException(ex);
            }
        }
    }

    static IEnumerator GetConfigCrt(string url, Action<LevelConfig> callback)
    {
        using (var uwr = UnityWebRequest.Get(url))
        {
            yield return uwr.SendWebRequest();

            // On error only the message is logged and callback is not invoked.
            if (uwr.isNetworkError || uwr.isHttpError)
                DebugEx.Log(uwr.error);
            else
            {
                var config = JsonConvert.DeserializeObject<LevelConfig>(uwr.downloadHandler.text);
                callback?.Invoke(config);
            }
        }
    }
}
