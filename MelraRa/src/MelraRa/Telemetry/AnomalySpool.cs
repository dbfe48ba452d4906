/*
 * Stores finished telemetry batches as files in one directory. Each batch is written to a .tmp
 * file and flushed to disk, then renamed to .ready with a six-digit increasing counter prefix, so
 * an ordinal sort of the names gives write order. Readers list and delete .ready files, and the
 * oldest files are evicted once the total size exceeds the cap. RecoverOnStart removes .tmp files
 * that were never renamed and resyncs the counter.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace MelraRa.Telemetry
{
    public sealed class AnomalySpool
    {
        readonly string _dir;
        readonly int _capBytes;
        /// <summary>
        /// Highest prefix used so far; it is seeded from the existing .ready files, so numbering
        /// continues after a restart.
        /// </summary>
        int _counter;

        public AnomalySpool(string dir, int capBytes)
        {
            _dir = dir;
            _capBytes = capBytes;
            Directory.CreateDirectory(dir);
            _counter = MaxPrefix();
        }

        public AnomalySpool(string dir) : this(dir, AnomalyLimits.SpoolTotalBytes) { }

        /// <summary>
        /// installId "ab", sessionId "cd" and seq 3 give "ab_cd_3".
        /// </summary>
        public static string BatchKey(string installId, string sessionId, int seq) =>
            $"{Safe(installId)}_{Safe(sessionId)}_{seq}";

        public string SealIncident(byte[] bytes, string batchKey)
        {
            _counter++;
            var name = $"{_counter:D6}_{Safe(batchKey)}";
            var tmp = Path.Combine(_dir, name + ".tmp");
            var ready = Path.Combine(_dir, name + ".ready");

            using (var fs = new FileStream(tmp, FileMode.Create, FileAccess.Write))
            {
                fs.Write(bytes, 0, bytes.Length);
                fs.Flush(flushToDisk: true);             // долговечность до rename
            }
            if (File.Exists(ready)) File.Delete(ready);  // File.Move не перезаписывает существующий target
            File.Move(tmp, ready);
            // Eviction runs after the rename, so the new file counts toward the cap.
            Evict();
            return ready;
        }

        /// <summary>Готовое к отправке: только .ready, лексикографический порядок.</summary>
        public IEnumerable<string> ReadyFiles()
        {
            // Because this is an iterator, the directory is listed when enumeration starts, not
            // when ReadyFiles is called.
            var files = ReadySorted();
            for (int i = 0; i < files.Count; i++)
                yield return files[i];
        }

        /// <summary>
        /// A missing file or a failed delete is ignored.
        /// </summary>
        public void Delete(string readyPath)
        {
            try { if (File.Exists(readyPath)) File.Delete(readyPath); } catch { }
        }

        /// <summary>Crash-safety на старте процесса: недоказанный .tmp → удалить.</summary>
        public void RecoverOnStart()
        {
            if (!Directory.Exists(_dir)) return;
            foreach (var f in Directory.GetFiles(_dir, "*.tmp"))
                try { File.Delete(f); } catch { }
            _counter = MaxPrefix();
        }

        int MaxPrefix()
        {
            int max = 0;
            foreach (var f in Directory.GetFiles(_dir, "*.ready"))
            {
                var n = Path.GetFileName(f);
                int underscore = n.IndexOf('_');
                // Names whose text before the first underscore is not an int are skipped; an empty
                // directory yields 0, so the first file gets prefix 000001.
                if (underscore > 0 && int.TryParse(n.Substring(0, underscore), out var p) && p > max) max = p;
            }
            return max;
        }

        void Evict()
        {
            var files = ReadySorted();
            long total = 0;
            for (int i = 0; i < files.Count; i++) total += new FileInfo(files[i]).Length;
            int drop = 0;
            // The oldest files go first; a file that fails to delete is still passed over, and its
            // size stays in the total.
            while (total > _capBytes && drop < files.Count)
            {
                try
                {
                    var len = new FileInfo(files[drop]).Length;
                    File.Delete(files[drop]);
                    total -= len;
                }
                catch { }
                drop++;
            }
        }

        List<string> ReadySorted()
        {
            var l = new List<string>(Directory.GetFiles(_dir, "*.ready"));
            l.Sort(StringComparer.Ordinal);
            return l;
        }

        static string Safe(string s)
        {
            // Any character other than a letter, digit or '-' becomes '_', so "a.b c" becomes
            // "a_b_c"; null or empty input becomes "x".
            if (string.IsNullOrEmpty(s)) return "x";
            var c = s.ToCharArray();
            for (int i = 0; i < c.Length; i++)
                if (!(char.IsLetterOrDigit(c[i]) || c[i] == '-')) c[i] = '_';
            return new string(c);
        }
    }
}
