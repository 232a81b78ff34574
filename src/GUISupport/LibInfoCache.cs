using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using ABB.Robotics.RobotStudio;

namespace ValleTia.GUISupport
{
    /// <summary>
    /// Caches the document information of library files, read again when a file changes.
    /// </summary>
    public static class LibInfoCache
    {
        private class Entry
        {
            public DateTime WriteTime;
            public LibInfo Info;
        }

        private static readonly Dictionary<string, Entry> s_cache = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);

        public static void Init()
        {
            lock (s_cache)
                s_cache.Clear();
        }

        /// <summary>
        /// The library's caption (its title), comments and preview; null when the file is
        /// missing or cannot be read.
        /// </summary>
        public static LibInfo GetLibInfo(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return null;

            DateTime writeTime = File.GetLastWriteTimeUtc(path);
            lock (s_cache)
            {
                Entry entry;
                if (s_cache.TryGetValue(path, out entry) && entry.WriteTime == writeTime)
                    return entry.Info;
            }

            LibInfo info = null;
            try
            {
                DocumentInfo di = Task.Run(() => DocumentInfo.FromFileAsync(path)).Result;
                if (di != null)
                    info = new LibInfo(di.Title, di.Comments, di.Preview);
            }
            catch (Exception)
            {
            }

            lock (s_cache)
                s_cache[path] = new Entry { WriteTime = writeTime, Info = info };
            return info;
        }
    }
}
