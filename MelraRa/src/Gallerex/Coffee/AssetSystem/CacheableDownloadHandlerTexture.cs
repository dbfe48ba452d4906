// ReSharper disable once CheckNamespace
using UnityEngine;
using UnityEngine.Networking;

namespace Gallerex.Coffee.AssetSystem
{
	public class CacheableDownloadHandlerTexture : CacheableDownloadHandler
	{
		Texture2D m_Texture;

		public  CacheableDownloadHandlerTexture(UnityWebRequest www, byte[] preallocateBuffer) : base(www, preallocateBuffer)
		{
		}

		public Texture2D texture
		{
			get
			{
				// The texture is decoded only on first access and then reused. LoadImage resizes
				// the 1×1 placeholder to the image from GetData, and false leaves the texture
				// readable.
				if (m_Texture == null)
				{
					m_Texture = new Texture2D(1, 1);
					m_Texture.LoadImage(GetData(), false);
				}
				return m_Texture;
			}
		}
	}
}
