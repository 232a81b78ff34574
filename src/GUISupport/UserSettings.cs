/*
 * Keeps key-value pairs and named string lists in memory. They are read from UserSettings.xml in
 * the user settings directory on first access, and the whole file is rewritten after each SetValue
 * or SetList. Every public method takes the same lock, so loads and saves from different threads
 * never overlap. Keys are compared without regard to case. A missing or unreadable file starts the
 * settings empty. IO and access errors while saving are dropped, so changes then live only in
 * memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace ValleTia.GUISupport
{
    /// <summary>
    /// The user's settings file: last used paths, most-recently-used lists and plain values,
    /// loaded on first use and written back on every change.
    /// </summary>
    internal static class UserSettings
    {
        private static readonly object s_lock = new object();
        /// <summary>
        /// Null until the first Load; it also serves as the loaded flag for both dictionaries.
        /// </summary>
        private static Dictionary<string, string> s_values;
        private static Dictionary<string, List<string>> s_lists;

        public static string FileName
        {
            get { return Path.Combine(AppConfiguration.UserSettingsDirectory, "UserSettings.xml"); }
        }

        public static string GetValue(string key)
        {
            lock (s_lock)
            {
                Load();
                string value;
                return s_values.TryGetValue(key, out value) ? value : null;
            }
        }

        public static void SetValue(string key, string value)
        {
            lock (s_lock)
            {
                Load();
                if (value == null)
                    s_values.Remove(key);
                else
                    s_values[key] = value;
                Save();
            }
        }

        public static string[] GetList(string key)
        {
            lock (s_lock)
            {
                Load();
                List<string> list;
                // Returns a copy, so callers cannot change the stored list. An unknown key gives
                // an empty array.
                return s_lists.TryGetValue(key, out list) ? list.ToArray() : new string[0];
            }
        }

        public static void SetList(string key, IEnumerable<string> items)
        {
            lock (s_lock)
            {
                Load();
                // Stores a copy of the items, so later changes to the caller's sequence do not
                // reach the settings.
                s_lists[key] = items.ToList();
                Save();
            }
        }

        private static void Load()
        {
            // The file is read only once per process, so later changes made to it by others are
            // not seen.
            if (s_values != null)
                return;

            // The dictionaries are created before the file is read. A failed read therefore leaves
            // them empty or partly filled, and it is not retried.
            s_values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            s_lists = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            try
            {
                if (!File.Exists(FileName))
                    return;
                XElement root = XElement.Load(FileName);
                foreach (XElement v in root.Elements("Value"))
                    s_values[(string)v.Attribute("key")] = v.Value;
                foreach (XElement l in root.Elements("List"))
                    s_lists[(string)l.Attribute("key")] = l.Elements("Item").Select(i => i.Value).ToList();
            }
            catch (Exception)
            {
                // A damaged settings file is replaced on the next save.
            }
        }

        private static void Save()
        {
            // The file has this shape: UserSettings holding Value elements, each with a key
            // attribute and its text, and List elements, each with a key attribute and Item
            // children.
            XElement root = new XElement("UserSettings",
                s_values.Select(kv => new XElement("Value", new XAttribute("key", kv.Key), kv.Value)),
                s_lists.Select(kv => new XElement("List", new XAttribute("key", kv.Key),
                    kv.Value.Select(i => new XElement("Item", i)))));
            try
            {
                // Creates the settings folder when it does not exist yet, so the first save can
                // succeed.
                Directory.CreateDirectory(Path.GetDirectoryName(FileName));
                root.Save(FileName);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
