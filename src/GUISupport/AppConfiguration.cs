using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;

namespace ValleTia.GUISupport
{
    /// <summary>
    /// Application-wide configuration: feature level, application folders, the main window
    /// caption and the per-user settings (last used paths and most-recently-used lists).
    /// </summary>
    public static class AppConfiguration
    {
        private const int DefaultMRUCount = 10;

        /// <summary>
        /// Read from the appSetting "FeatureLevel" (an enum name); Free when missing or unknown.
        /// </summary>
        public static FeatureLevel FeatureLevel
        {
            get
            {
                FeatureLevel level;
                string value = ConfigurationManager.AppSettings["FeatureLevel"];
                if (!string.IsNullOrEmpty(value) && Enum.TryParse(value.Trim(), true, out level) && Enum.IsDefined(typeof(FeatureLevel), level))
                    return level;
                return FeatureLevel.Free;
            }
        }

        public static string ApplicationName
        {
            get { return Setting("ApplicationName") ?? Application.ProductName; }
        }

        /// <summary>
        /// The installation's data folder (graphics, fonts, templates).
        /// </summary>
        public static string DataDirectory
        {
            get { return Setting("DataDirectory") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data"); }
        }

        /// <summary>
        /// The libraries that come with the installation.
        /// </summary>
        public static string ABBLibraryDirectory
        {
            get { return Setting("LibraryDirectory") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Library"); }
        }

        /// <summary>
        /// The application's folder in the user's documents.
        /// </summary>
        public static string UserRobotStudioDirectory
        {
            get { return Setting("UserDirectory") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ApplicationName); }
        }

        public static string UserProjectDirectory
        {
            get { return Setting("UserProjectDirectory") ?? Path.Combine(UserRobotStudioDirectory, "Projects"); }
        }

        internal static string UserSettingsDirectory
        {
            get { return Setting("UserSettingsDirectory") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ApplicationName); }
        }

        /// <summary>
        /// Shows the active project's name in the main window's caption.
        /// </summary>
        public static void UpdateMainWindowCaption()
        {
            Form main = UIEnvironment.MainWindow as Form;
            if (main == null)
                return;

            Project project = Project.ActiveProject;
            string caption = project != null && !string.IsNullOrEmpty(project.Name)
                ? project.Name + " - " + ApplicationName
                : ApplicationName;

            if (main.InvokeRequired)
                main.BeginInvoke(new Action(() => main.Text = caption));
            else
                main.Text = caption;
        }

        /// <summary>
        /// The folder of the given type; created when <paramref name="create"/> is set.
        /// </summary>
        public static string GetDocumentFolder(FolderType type, bool create)
        {
            string folder = FolderPath(type);
            if (create && !Directory.Exists(folder))
            {
                try
                {
                    Directory.CreateDirectory(folder);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
            return folder;
        }

        /// <summary>
        /// The user's folder of the given type followed by the installation's folders of that
        /// type, and any extra folders listed (';'-separated) in the appSetting "Folders.<type>".
        /// </summary>
        public static IEnumerable<string> GetDocumentFolders(FolderType type, bool create)
        {
            List<string> folders = new List<string> { GetDocumentFolder(type, create) };
            switch (type)
            {
                case FolderType.Library:
                case FolderType.MyLibrary:
                    folders.Add(ABBLibraryDirectory);
                    break;
                case FolderType.CAD:
                case FolderType.MyGeometry:
                    folders.Add(Path.Combine(DataDirectory, "Geometry"));
                    break;
            }

            string extra = Setting("Folders." + type);
            if (extra != null)
                folders.AddRange(extra.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));

            return folders.Where(Directory.Exists).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        public static string GetLastUsedPath(string key, string defaultPath)
        {
            string path = UserSettings.GetValue("LastUsedPath." + key);
            return !string.IsNullOrEmpty(path) && Directory.Exists(path) ? path : defaultPath;
        }

        public static void SetLastUsedPath(string key, string path)
        {
            UserSettings.SetValue("LastUsedPath." + key, path);
        }

        public static string[] GetMRUList(string key)
        {
            return UserSettings.GetList("MRU." + key);
        }

        public static void AddMRUItem(string key, string item)
        {
            AddMRUItem(key, item, DefaultMRUCount);
        }

        /// <summary>
        /// Puts the item first in the list, removing an earlier entry of it, and keeps at most
        /// <paramref name="maxCount"/> items.
        /// </summary>
        public static void AddMRUItem(string key, string item, int maxCount)
        {
            List<string> list = GetMRUList(key).Where(i => !string.Equals(i, item, StringComparison.OrdinalIgnoreCase)).ToList();
            list.Insert(0, item);
            UserSettings.SetList("MRU." + key, list.Take(Math.Max(1, maxCount)));
        }

        public static void RemoveMRUItem(string key, string item)
        {
            UserSettings.SetList("MRU." + key, GetMRUList(key).Where(i => !string.Equals(i, item, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// The localized variant of a file for the current UI culture: the same file name in a
        /// sub-folder named after the culture ("de-DE") or its language ("de"). The given path
        /// when there is none.
        /// </summary>
        public static string FindLocalizedFile(string path)
        {
            if (string.IsNullOrEmpty(path))
                return path;

            string dir = Path.GetDirectoryName(path) ?? string.Empty;
            string file = Path.GetFileName(path);
            for (CultureInfo culture = CultureInfo.CurrentUICulture; !string.IsNullOrEmpty(culture.Name); culture = culture.Parent)
            {
                string localized = Path.Combine(dir, culture.Name, file);
                if (File.Exists(localized))
                    return localized;
            }
            return path;
        }

        private static string FolderPath(FolderType type)
        {
            string user = UserRobotStudioDirectory;
            switch (type)
            {
                case FolderType.Personal:
                    return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                case FolderType.Documents:
                case FolderType.RobotStudio:
                    return user;
                case FolderType.UserProject:
                    return UserProjectDirectory;
                case FolderType.Station:
                    return Path.Combine(user, "Stations");
                case FolderType.StationSubDirectory:
                    return StationFolder() ?? Path.Combine(user, "Stations");
                case FolderType.Library:
                case FolderType.MyLibrary:
                    return Path.Combine(user, "Libraries");
                case FolderType.CAD:
                case FolderType.MyGeometry:
                    return Path.Combine(user, "Geometry");
                case FolderType.CustomSoftware:
                    return Path.Combine(user, "Custom Software");
                case FolderType.UserProgram:
                    return Path.Combine(user, "Programs");
                case FolderType.Cache:
                    return Path.Combine(UserSettingsDirectory, "Cache");
                default:
                    throw new ArgumentOutOfRangeException("type");
            }
        }

        /// <summary>
        /// The folder of the active project's file, when it has been saved.
        /// </summary>
        private static string StationFolder()
        {
            Project project = Project.ActiveProject;
            if (project == null || project.FileInfo == null)
                return null;
            return project.FileInfo.DirectoryName;
        }

        private static string Setting(string key)
        {
            string value = ConfigurationManager.AppSettings[key];
            return string.IsNullOrEmpty(value) ? null : value;
        }
    }
}
