// Stands in for UnityEngine.AssetBundle, Caching and Hash128: a downloaded bundle is named after its file and holds only the animation
// clips that the file lists, one a line: "AnimationClip <name> <length>"; an asked GameObject is a blank placeholder.
using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        public static void UnloadAllAssetBundles(bool unloadAllObjects) { }

        // The bundle holds no art: an asked GameObject (the only type the code asks for) is a blank placeholder with the asked
        // name, as missing art is, kept inactive as a prefab is.
        public T LoadAsset<T>(string name) where T : Object
        {
            if (typeof(T) != typeof(GameObject))
                return null;
            var placeholder = new GameObject(name);
            placeholder.SetActive(false);
            return placeholder as T;
        }
        internal string text = "";

        public T[] LoadAllAssets<T>() where T : Object =>
            text.Split('\n').Select(l => l.Trim().Split(' ')).Where(w => w.Length == 3 && w[0] == nameof(AnimationClip) && typeof(T).IsAssignableFrom(typeof(AnimationClip)))
                .Select(w => (T)(Object)new AnimationClip { name = w[1], length = float.Parse(w[2], CultureInfo.InvariantCulture) }).ToArray();
        public string[] GetAllAssetNames() => new string[0];
        public string[] GetAllScenePaths() => new string[0];
        public void Unload(bool unloadAllLoadedObjects) { }
    }

    // Nothing is cached between runs.
    public static class Caching
    {
        public static bool ready => true;
        public static bool ClearCache() => true;
        public static bool IsVersionCached(string url, int version) => false;
    }

    // 128 bits shown as 32 hex digits; Compute hashes the UTF-8 text with MD5.
    public struct Hash128
    {
        readonly ulong u0, u1;

        Hash128(ulong u0, ulong u1) { this.u0 = u0; this.u1 = u1; }

        public static Hash128 Compute(string data)
        {
            using (var md5 = MD5.Create())
            {
                var h = md5.ComputeHash(Encoding.UTF8.GetBytes(data ?? string.Empty));
                return new Hash128(BitConverter.ToUInt64(h, 0), BitConverter.ToUInt64(h, 8));
            }
        }

        public static Hash128 Parse(string hex)
        {
            hex = (hex ?? string.Empty).PadRight(32, '0');
            ulong.TryParse(hex.Substring(0, 16), NumberStyles.HexNumber, null, out var a);
            ulong.TryParse(hex.Substring(16, 16), NumberStyles.HexNumber, null, out var b);
            return new Hash128(a, b);
        }

        public override string ToString() => u0.ToString("x16") + u1.ToString("x16");
    }
}
