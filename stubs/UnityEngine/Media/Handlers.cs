// Stands in for UnityEngine.Networking upload and download handlers: bytes kept in memory.
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class UploadHandler
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) => this.data = data;
    }

    public class DownloadHandler
    {
        readonly MemoryStream buffer = new MemoryStream();

        public byte[] data => GetData();
        public string text => GetText();

        protected virtual byte[] GetData() => buffer.ToArray();
        protected virtual string GetText() => Encoding.UTF8.GetString(GetData() ?? new byte[0]);

        protected virtual bool ReceiveData(byte[] data, int dataLength)
        {
            buffer.Write(data, 0, dataLength);
            return true;
        }

        protected virtual void ReceiveContentLengthHeader(ulong contentLength) { }
        protected virtual void CompleteContent() { }

        // Called once the whole body has arrived, on the main thread.
        internal void Feed(byte[] body)
        {
            ReceiveContentLengthHeader((ulong)body.Length);
            if (body.Length > 0)
                ReceiveData(body, body.Length);
            CompleteContent();
        }
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class DownloadHandlerScript : DownloadHandler
    {
        public DownloadHandlerScript() { }
        public DownloadHandlerScript(byte[] preallocatedBuffer) { }
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D tex;

        public Texture2D texture
        {
            get
            {
                if (tex == null)
                {
                    tex = new Texture2D(2, 2);
                    tex.LoadImage(data);
                }
                return tex;
            }
        }
    }

    public class DownloadHandlerAssetBundle : DownloadHandler
    {
        readonly string uri;
        AssetBundle bundle;

        internal DownloadHandlerAssetBundle(string uri) => this.uri = uri;

        public static AssetBundle GetContent(UnityWebRequest www)
        {
            var h = www.downloadHandler as DownloadHandlerAssetBundle;
            if (h == null || www.error != null || h.data.Length == 0)
                return null;
            // The bundle holds only the URI's file name and the body read as UTF-8 text, unlike
            // Unity, which loads the bundle's assets from the bytes.
            return h.bundle ?? (h.bundle = new AssetBundle { name = Path.GetFileNameWithoutExtension(new System.Uri(h.uri).AbsolutePath), text = Encoding.UTF8.GetString(h.data) });
        }
    }
}
