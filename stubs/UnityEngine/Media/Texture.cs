// Stands in for UnityEngine textures (Texture, Texture2D, WebCamTexture), Sprite and ScreenCapture: sizes and pixels kept in memory, nothing drawn.
using System;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        internal byte[] imageBytes;

        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        Color[] Pixels => pixels != null && pixels.Length == width * height ? pixels : pixels = new Color[width * height];

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                Array.Copy(Pixels, (y + j) * width + x, result, j * blockWidth, blockWidth);
            return result;
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                Array.Copy(colors, j * blockWidth, Pixels, (y + j) * width + x, blockWidth);
        }

        public void SetPixels32(Color32[] colors)
        {
            for (int i = 0; i < Pixels.Length; i++)
                pixels[i] = colors[i];
        }

        public bool Resize(int width, int height)
        {
            this.width = width;
            this.height = height;
            return true;
        }

        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        // Nothing is decoded; the bytes are kept, and a PNG header gives the size.
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            if (data == null || data.Length == 0)
                return false;
            imageBytes = data;
            if (data.Length >= 24 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
                Resize(data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19], data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23]);
            // Any non-empty bytes count as loaded, even if they are no image, where Unity returns
            // false; bytes that are not PNG leave the size as it was.
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }

    public static class ScreenCapture
    {
        /// <summary>
        /// The texture's pixels are all default colours of screen size, unlike Unity, which fills
        /// them from the rendered frame.
        /// </summary>
        public static Texture2D CaptureScreenshotAsTexture() => new Texture2D(Screen.width, Screen.height);
    }

    public struct WebCamDevice
    {
        public string name;
    }

    // A camera is attached only with /camera=<picture.pgm> (binary grey PGM, top row first): every frame shows that picture.
    public class WebCamTexture : Texture
    {
        static readonly string Picture = Array.Find(Environment.GetCommandLineArgs(), a => a.StartsWith("/camera="))?.Substring(8);
        Color32[] frame;

        public static WebCamDevice[] devices => Picture == null ? new WebCamDevice[0] : new[] { new WebCamDevice { name = "camera" } };

        public WebCamTexture(string deviceName) { width = height = 16; }

        public int requestedWidth { get; set; }
        public int requestedHeight { get; set; }

        public void Play()
        {
            if (Picture == null || frame != null)
                return;
            var data = System.IO.File.ReadAllBytes(Picture);
            var pos = 0;
            string Token()
            {
                while (char.IsWhiteSpace((char)data[pos])) pos++;
                var start = pos;
                while (!char.IsWhiteSpace((char)data[pos])) pos++;
                return System.Text.Encoding.ASCII.GetString(data, start, pos - start);
            }
            if (Token() != "P5")
                throw new FormatException(Picture + " is not a binary PGM");
            width = int.Parse(Token());
            height = int.Parse(Token());
            Token();
            pos++;
            frame = new Color32[width * height];
            for (int i = 0; i < frame.Length; i++)
                frame[i] = new Color32(data[pos + i], data[pos + i], data[pos + i], 255);
        }

        public void Pause() { }
        public void Stop() { }
        public Color32[] GetPixels32() => frame ?? new Color32[width * height];
    }
}
