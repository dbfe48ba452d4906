using System;
using UnityEngine;

namespace Bank
{
	public static class ImageHelper
	{
		/// <summary>
		/// Decodes a "data:image/...;base64," string into a sprite. As with Session.RequestSpriteByUrl,
		/// a size above 0 scales the image to size x size, and 0 keeps its own size.
		/// </summary>
		public static Sprite GetSpriteFromBaseUrl(string dataUrl, int size)
		{
			var texture = new Texture2D(1, 1);
			texture.LoadImage(Convert.FromBase64String(dataUrl.Substring(dataUrl.IndexOf(',') + 1)));
			if (size > 0)
			{
				TextureEx.Bilinear(texture, size, size);
				return Sprite.Create(texture, new Rect(0, 0, size, size), Vector2.one / 2f);
			}

			return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.one / 2f);
		}
	}
}
