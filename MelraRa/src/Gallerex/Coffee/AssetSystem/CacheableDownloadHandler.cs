// ReSharper disable once CheckNamespace
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace Gallerex.Coffee.AssetSystem
{
	/// <summary>
	/// Keeps each download with its ETag in the cache folder, so that a 304 Not Modified reply is
	/// answered from the cached bytes.
	/// </summary>
	public class CacheableDownloadHandler : DownloadHandlerScript
	{
		readonly UnityWebRequest m_WebRequest;
		readonly MemoryStream m_Stream = new MemoryStream();
		/// <summary>
		/// Set when the content completes, from the cache file on 304 or from the stream otherwise;
		/// null before that.
		/// </summary>
		byte[] m_Data;

		public CacheableDownloadHandler(UnityWebRequest www, byte[] preallocateBuffer) : base(preallocateBuffer)
		{
			m_WebRequest = www;
		}

		static string GetCachePath(string url)
		{
			// One file per URL, named by its Hash128, with the ETag kept beside it under an added
			// .etag suffix.
			return Path.Combine(Application.temporaryCachePath, "DownloadCache", Hash128.Compute(url).ToString());
		}

		public static string GetCacheEtag(string url)
		{
			var path = GetCachePath(url);
			// Null unless both the body and its ETag file exist, so a tag is only given when
			// cached bytes can back it.
			return File.Exists(path) && File.Exists(path + ".etag") ? File.ReadAllText(path + ".etag") : null;
		}

		protected override bool ReceiveData(byte[] data, int dataLength)
		{
			m_Stream.Write(data, 0, dataLength);
			return true;
		}

		protected override void CompleteContent()
		{
			var path = GetCachePath(m_WebRequest.url);
			// A 304 has no body; without the cached file the received stream is used.
			if (m_WebRequest.responseCode == 304 && File.Exists(path))
			{
				m_Data = File.ReadAllBytes(path);
				return;
			}

			m_Data = m_Stream.ToArray();
			var etag = m_WebRequest.GetResponseHeader("ETag");
			// Only 200 replies with an ETag are stored; other replies are returned but not cached.
			if (m_WebRequest.responseCode == 200 && !string.IsNullOrEmpty(etag))
			{
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllBytes(path, m_Data);
				File.WriteAllText(path + ".etag", etag);
			}
		}

		protected override byte[] GetData()
		{
			// Before CompleteContent runs, this hands out the bytes received so far.
			return m_Data ?? m_Stream.ToArray();
		}
	}
}
