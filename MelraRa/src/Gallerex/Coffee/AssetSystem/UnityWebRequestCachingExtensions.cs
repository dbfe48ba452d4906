// ReSharper disable once CheckNamespace

using UnityEngine.Networking;

namespace Gallerex.Coffee.AssetSystem
{
	public static class UnityWebRequestCachingExtensions
	{
		public static void SetCacheable (this UnityWebRequest www, CacheableDownloadHandler handler)
        {
            // If an ETag is stored for this URL, it is sent as If-None-Match so the server can
            // answer 304 Not Modified. The handler is attached either way.
            var etag = CacheableDownloadHandler.GetCacheEtag (www.url);
            if (etag != null)
            {
                www.SetRequestHeader ("If-None-Match", etag);
            }

            www.downloadHandler = handler;
        }
	}
}
