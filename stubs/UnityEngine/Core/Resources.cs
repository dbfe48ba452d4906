// Stands in for Unity's UnityEngine.Resources and TextAsset: assets read from the folder EngineHost.ResourcesPath
// (TextAsset from text files, other asset types as placeholders named after any other file).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset(string text) => this.text = text;
        public string text { get; }
        public override string ToString() => text;
    }

    public static class Resources
    {
        static readonly string[] TextExtensions = { ".txt", ".json", ".csv", ".bytes", ".xml", ".html", ".htm", ".yaml", ".md" };
        static readonly Dictionary<(string, Type), Object> Cache = new Dictionary<(string, Type), Object>();

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type systemTypeInstance)
        {
            var full = Path.Combine(EngineHost.ResourcesPath, path.Replace('\\', '/'));
            var dir = Path.GetDirectoryName(full);
            var file = Directory.Exists(dir)
                ? Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Equals(Path.GetFileName(full), StringComparison.OrdinalIgnoreCase) && Fits(f, systemTypeInstance))
                : null;
            return file == null ? null : Asset(file, systemTypeInstance);
        }

        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var dir = Path.Combine(EngineHost.ResourcesPath, path.Replace('\\', '/'));
            return !Directory.Exists(dir) ? new Object[0] : Directory.GetFiles(dir, "*", SearchOption.AllDirectories)
                .Where(f => Fits(f, systemTypeInstance)).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => Asset(f, systemTypeInstance)).Where(o => o != null).ToArray();
        }

        /// <summary>
        /// A text file counts only when TextAsset itself is asked for, so a request for Object or
        /// any other type never returns one. Unity returns a text asset for any type it fits.
        /// </summary>
        static bool Fits(string file, Type type) =>
            !file.EndsWith(".meta") && TextExtensions.Contains(Path.GetExtension(file).ToLowerInvariant()) == (type == typeof(TextAsset));

        static Object Asset(string file, Type type)
        {
            lock (Cache)
            {
                if (Cache.TryGetValue((file, type), out var o)) return o;
                if (type == typeof(TextAsset)) o = new TextAsset(File.ReadAllText(file));
                else
                {
                    // Other asset types are built with the constructor that has the fewest
                    // parameters, each given null or its default value. They hold none of the
                    // file's content, only its name, and a type whose constructor throws gives
                    // null.
                    var ctor = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .OrderBy(c => c.GetParameters().Length).FirstOrDefault();
                    try { o = (Object)ctor?.Invoke(ctor.GetParameters().Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray()); }
                    catch (TargetInvocationException) { }
                }
                if (o != null) o.name = Path.GetFileNameWithoutExtension(file);
                return Cache[(file, type)] = o;
            }
        }
    }
}
