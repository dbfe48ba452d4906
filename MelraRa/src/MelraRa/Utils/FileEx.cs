using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace MelraRa.Utils
{
    /// <summary>
    /// File helpers for the error log.
    /// </summary>
    public static class FileEx
    {
        public static Task AppendAllTextAsync(string path, string contents)
        {
            return File.AppendAllTextAsync(path, contents);
        }

        public static Task<string> ReadAllTextAsync(string path)
        {
            return File.ReadAllTextAsync(path);
        }

        /// <summary>
        /// The name with each character a file name cannot hold replaced by '_'.
        /// </summary>
        public static string NormalizeFileName(string name)
        {
            var invalid = Path.GetInvalidFileNameChars();
            return new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }
    }
}
