// Host stand-in: document library (providers over folders on disk, browse and search, local copies).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;

namespace ABB.Robotics.RobotStudio.Documents
{

    /// <summary>
    /// How a location shows in its gallery menu: not at all, as nested menus (one per folder), or as
    /// one flat gallery of every document below it. The other names are the same two styles under
    /// the names the configuration pages and the built-in locations use.
    /// </summary>
    public enum GalleryStyle
    {
        None = 0,
        Menu = 1,
        Gallery = 2,
        Menus = Menu,
        Standard = Menu,
        Studio = Menu,
        Flat = Gallery,
        List = Gallery,
    }

    public enum LocalCopyStatus
    {
        UpToDate,
        UpdateAvailable,
        Error,
    }

    public enum MatchType
    {
        Equal,
        Smaller,
        Greater,
        Includes,
    }

    /// <summary>A placeholder (e.g. "%SOLUTION%") that stands for a folder in provider URLs.</summary>
    public class UrlSubstitution
    {
        private readonly Func<string> _url;

        public UrlSubstitution(string key, string url, string displayName)
            : this(key, () => url, displayName)
        {
        }

        public UrlSubstitution(string key, Func<string> url, string displayName)
        {
            Key = key;
            _url = url;
            DisplayName = displayName;
        }

        public string Key { get; }
        public string Url => _url();
        public string DisplayName { get; }
    }

    public class DocumentEventArgs : EventArgs
    {
        public DocumentEventArgs(DocumentInfo document, object tag)
        {
            Document = document;
            Tag = tag;
        }

        public DocumentInfo Document { get; }
        public object Tag { get; }
    }

    public class FolderEventArgs : EventArgs
    {
        public FolderEventArgs(FolderInfo folder, object tag)
        {
            Folder = folder;
            Tag = tag;
        }

        public FolderInfo Folder { get; }
        public object Tag { get; }
    }

    public class ResultEventArgs : EventArgs
    {
        public ResultEventArgs(object tag)
        {
            Tag = tag;
        }

        public object Tag { get; }
    }

    public class ConfigurationDialogEventArgs : EventArgs
    {
        public ConfigurationDialogEventArgs(IWin32Window owner)
        {
            Owner = owner;
        }

        public IWin32Window Owner { get; }
        public DialogResult Result { get; set; } = DialogResult.Cancel;
    }

    public class DocumentActivatedEventArgs : EventArgs
    {
        public DocumentActivatedEventArgs(DocumentInfo document)
        {
            Document = document;
        }

        public DocumentInfo Document { get; }
        public bool CancelActivation { get; set; }
    }

    /// <summary>A folder of a provider; <see cref="Url"/> is relative to the provider's root.</summary>
    public class FolderInfo
    {
        public FolderInfo(DocumentProvider provider, string url, string folderName)
        {
            Provider = provider;
            Url = url ?? string.Empty;
            FolderName = folderName;
        }

        public DocumentProvider Provider { get; }
        public string Url { get; }
        public string FolderName { get; }
        public bool Available => Provider != null && Provider.Available && Provider.FolderExists(Url);

        public override string ToString() => FolderName;
    }

    public class BrowseSpec
    {
        public BrowseSpec(DocumentProvider provider, string folderUrl, object tag)
        {
            Provider = provider;
            FolderUrl = folderUrl ?? string.Empty;
            Tag = tag;
        }

        public DocumentProvider Provider { get; }
        public string FolderUrl { get; }
        public object Tag { get; }
        public bool Abort { get; set; }

        public override string ToString()
        {
            return string.IsNullOrEmpty(FolderUrl) ? Provider.ToString() : Provider + Provider.FolderSeparator + FolderUrl;
        }
    }

    /// <summary>A search of one provider (or, with none, of every provider included in searches).</summary>
    public class SearchSpec
    {
        public SearchSpec(DocumentProvider provider, string folderUrl, Predicate<DocumentInfo> predicate, bool recursive, object tag)
        {
            Provider = provider;
            FolderUrl = folderUrl ?? string.Empty;
            Predicate = predicate;
            Recursive = recursive;
            Tag = tag;
        }

        public DocumentProvider Provider { get; }
        public string FolderUrl { get; }
        public Predicate<DocumentInfo> Predicate { get; }
        public bool Recursive { get; }
        public object Tag { get; }
        public bool Abort { get; set; }

        public bool Match(DocumentInfo document)
        {
            return Predicate == null || Predicate(document);
        }
    }

    /// <summary>A node of a search expression: an and/or group of children, or a leaf test.</summary>
    public class PredicateNode
    {
        public enum Type
        {
            Nothing,
            And,
            Or,
        }

        private readonly Predicate<DocumentInfo> _predicate;

        public PredicateNode(Type nodeType)
        {
            NodeType = nodeType;
        }

        public PredicateNode(Predicate<DocumentInfo> predicate)
        {
            _predicate = predicate;
        }

        public Type NodeType { get; set; }
        public bool Invert { get; set; }
        public List<PredicateNode> Children { get; } = new List<PredicateNode>();

        public bool Match(DocumentInfo document)
        {
            bool result;
            if (_predicate != null)
                result = _predicate(document);
            else if (NodeType == Type.And)
                result = Children.All(c => c.Match(document));
            else if (NodeType == Type.Or)
                result = Children.Any(c => c.Match(document));
            else
                result = false;
            return result != Invert;
        }
    }

    /// <summary>Matches one named field of a document ("author:", "size&gt;", "date&lt;", ...).</summary>
    public class NamedField
    {
        public NamedField(string field, string value, MatchType matchType)
        {
            Field = field;
            Value = value ?? string.Empty;
            MatchType = matchType;
        }

        public string Field { get; }
        public string Value { get; }
        public MatchType MatchType { get; }

        public bool Match(DocumentInfo document)
        {
            object fieldValue = DocumentFields.Get(document, Field);
            if (fieldValue == null)
                return false;
            int cmp;
            if (fieldValue is long size)
            {
                if (!long.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out long v))
                    return MatchType == MatchType.Includes && size.ToString(CultureInfo.InvariantCulture).Contains(Value);
                cmp = size.CompareTo(v);
            }
            else if (fieldValue is DateTime date)
            {
                if (!DateTime.TryParse(Value, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime v))
                    return false;
                cmp = MatchType == MatchType.Equal || MatchType == MatchType.Includes ? date.Date.CompareTo(v.Date) : date.CompareTo(v);
            }
            else
            {
                string s = fieldValue.ToString();
                if (MatchType == MatchType.Includes)
                    return s.IndexOf(Value, StringComparison.CurrentCultureIgnoreCase) >= 0;
                cmp = string.Compare(s, Value, StringComparison.CurrentCultureIgnoreCase);
            }
            switch (MatchType)
            {
                case MatchType.Smaller: return cmp < 0;
                case MatchType.Greater: return cmp > 0;
                default: return cmp == 0;
            }
        }
    }

    /// <summary>Matches a term found in any text field of a document.</summary>
    public class AnyField
    {
        public AnyField(string term)
        {
            Term = term ?? string.Empty;
        }

        public string Term { get; }

        public bool Match(DocumentInfo document)
        {
            return DocumentFields.TextFields
                .Select(f => DocumentFields.Get(document, f) as string)
                .Any(s => s != null && s.IndexOf(Term, StringComparison.CurrentCultureIgnoreCase) >= 0);
        }
    }

    /// <summary>The searchable fields of a document by name, and documents read from files.</summary>
    internal static class DocumentFields
    {
        internal static readonly string[] TextFields = { "title", "author", "revision", "comments", "filename", "type", "url" };

        internal static object Get(DocumentInfo d, string field)
        {
            switch ((field ?? string.Empty).ToLowerInvariant())
            {
                case "title": return d.Title;
                case "author": return d.Author;
                case "revision": return d.Revision;
                case "comments": case "comment": return d.Comments;
                case "filename": case "name": case "file": return d.FileName;
                case "type": return string.IsNullOrEmpty(d.Type) ? d.DocumentType : d.Type;
                case "url": case "path": return d.Url;
                case "rating": return d.Rating;
                case "size": case "filesize": return d.FileSize;
                case "date": case "lastwrite": case "modified": return d.LastWrite;
                default: return null;
            }
        }

        /// <summary>The document at <paramref name="path"/>: name, size, time, and the values a project file stores.</summary>
        internal static DocumentInfo FromFile(DocumentProvider provider, string path, bool online)
        {
            DocumentInfo info = null;
            string ext = Path.GetExtension(path).ToLowerInvariant();
            if (ext == ".rsstn" || ext == ".rslib" || ext == ".xml")
            {
                try
                {
                    info = DocumentInfo.FromFileAsync(path).Result;
                }
                catch (Exception)
                {
                }
            }
            if (info == null)
            {
                var fi = new FileInfo(path);
                info = new DocumentInfo
                {
                    FileName = fi.Name,
                    FileSize = fi.Exists ? fi.Length : 0,
                    LastWrite = fi.Exists ? fi.LastWriteTime : DateTime.MinValue,
                    DocumentType = fi.Extension.TrimStart('.'),
                    Type = DocumentInfo.TypeFromExtension(fi.Extension),
                };
            }
            if (string.IsNullOrEmpty(info.Title))
                info.Title = Path.GetFileNameWithoutExtension(path);
            info.Url = Path.GetFullPath(path);
            info.Provider = provider;
            info.Online = online;
            info.Available = File.Exists(path);
            return info;
        }
    }

    /// <summary>A place documents come from.</summary>
    public abstract class DocumentProvider
    {
        protected DocumentProvider()
        {
        }

        protected DocumentProvider(string id, string url, string displayName, string filter)
        {
            Id = id;
            Url = url;
            DisplayName = displayName;
            Filter = filter;
        }

        /// <summary>Raised to show the configuration dialog of a provider (the sender).</summary>
        public static event EventHandler<ConfigurationDialogEventArgs> ShowConfigurationDialog;

        public string Id { get; set; } = Guid.NewGuid().ToString("N");
        public string DisplayName { get; set; } = string.Empty;
        public virtual string Url { get; set; } = string.Empty;
        public string Filter { get; set; } = "*.*";
        public string GalleryMenu { get; set; } = string.Empty;
        public GalleryStyle GalleryStyle { get; set; }
        public bool IncludeInSearch { get; set; } = true;
        public bool Locked { get; set; }
        public bool Persistent { get; set; } = true;
        public string FolderSeparator => Path.DirectorySeparatorChar.ToString();

        public abstract string TypeDisplayName { get; }
        public abstract bool Available { get; }
        public abstract Image Icon { get; }

        public DialogResult OnShowConfigurationDialog(IWin32Window owner)
        {
            var e = new ConfigurationDialogEventArgs(owner);
            HostEvent.Raise(ShowConfigurationDialog, this, e);
            return e.Result;
        }

        public string GetParentUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
                return string.Empty;
            int i = url.TrimEnd('/', '\\').LastIndexOfAny(new[] { '/', '\\' });
            return i < 0 ? string.Empty : url.Substring(0, i);
        }

        public FolderInfo GetFolderInfo(string url)
        {
            string name = string.IsNullOrEmpty(url) ? DisplayName : url.Substring(GetParentUrl(url).Length).TrimStart('/', '\\');
            return new FolderInfo(this, url, name);
        }

        public override string ToString() => DisplayName;

        internal virtual bool FolderExists(string url) => Available;

        /// <summary>Lists the folder: sub-folders and the documents that pass the filter.</summary>
        internal virtual void Browse(string folderUrl, Func<bool> abort, Action<FolderInfo> folder, Action<DocumentInfo> document)
        {
        }

        /// <summary>The file a document of this provider is read from; null when it is not on disk.</summary>
        internal virtual string GetSourcePath(string url) => null;

        internal virtual XElement ToXml()
        {
            return new XElement("Provider",
                new XAttribute("type", GetType().FullName),
                new XAttribute("id", Id ?? string.Empty),
                new XAttribute("name", DisplayName ?? string.Empty),
                new XAttribute("url", Url ?? string.Empty),
                new XAttribute("filter", Filter ?? string.Empty),
                new XAttribute("galleryMenu", GalleryMenu ?? string.Empty),
                new XAttribute("galleryStyle", GalleryStyle.ToString()),
                new XAttribute("includeInSearch", IncludeInSearch),
                new XAttribute("locked", Locked));
        }

        internal virtual void ReadXml(XElement e)
        {
            Id = (string)e.Attribute("id") ?? Id;
            DisplayName = (string)e.Attribute("name") ?? string.Empty;
            Url = (string)e.Attribute("url") ?? string.Empty;
            Filter = (string)e.Attribute("filter") ?? "*.*";
            GalleryMenu = (string)e.Attribute("galleryMenu") ?? string.Empty;
            GalleryStyle = Enum.TryParse((string)e.Attribute("galleryStyle"), out GalleryStyle style) ? style : GalleryStyle.None;
            IncludeInSearch = (bool?)e.Attribute("includeInSearch") ?? true;
            Locked = (bool?)e.Attribute("locked") ?? false;
        }

        protected static bool PassesFilter(string fileName, string filter)
        {
            if (string.IsNullOrWhiteSpace(filter))
                return true;
            foreach (string pattern in filter.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string p = pattern.Trim();
                if (p == "*" || p == "*.*")
                    return true;
                if (p.StartsWith("*.") && fileName.EndsWith(p.Substring(1), StringComparison.OrdinalIgnoreCase))
                    return true;
                if (string.Equals(p, fileName, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }
    }

    /// <summary>Documents in a folder on disk (URLs may hold placeholders such as %SOLUTION%).</summary>
    public class FileSystemDocumentProvider : DocumentProvider
    {
        private static string _typeDisplayName = "File System";
        private static Image _icon, _remoteIcon, _unavailableIcon;

        public FileSystemDocumentProvider()
        {
        }

        public FileSystemDocumentProvider(string id, string url, string displayName, string filter)
            : base(id, url, displayName, filter)
        {
        }

        public static void InitResources(string typeDisplayName, Image icon, Image remoteIcon, Image unavailableIcon)
        {
            _typeDisplayName = typeDisplayName;
            _icon = icon;
            _remoteIcon = remoteIcon;
            _unavailableIcon = unavailableIcon;
        }

        /// <summary>A folder documents are copied to before use; empty for none.</summary>
        public string LocalDirectory { get; set; } = string.Empty;

        public bool IsPackageInstallSource { get; set; }

        public override string TypeDisplayName => _typeDisplayName;

        /// <summary>The provider's folder with the placeholders replaced.</summary>
        public string RootPath => DocumentManager.ExpandUrl(Url);

        public override bool Available => !string.IsNullOrEmpty(RootPath) && Directory.Exists(RootPath);

        public override Image Icon => !Available ? _unavailableIcon : RootPath.StartsWith(@"\\") ? _remoteIcon : _icon;

        internal override bool FolderExists(string url) => Available && Directory.Exists(Path.Combine(RootPath, url ?? string.Empty));

        internal override string GetSourcePath(string url) => Available ? Path.Combine(RootPath, url ?? string.Empty) : null;

        internal override void Browse(string folderUrl, Func<bool> abort, Action<FolderInfo> folder, Action<DocumentInfo> document)
        {
            string dir = Path.Combine(RootPath, folderUrl ?? string.Empty);
            if (!Directory.Exists(dir))
                return;
            foreach (string sub in Directory.GetDirectories(dir).OrderBy(d => d, StringComparer.CurrentCultureIgnoreCase))
            {
                if (abort())
                    return;
                string name = Path.GetFileName(sub);
                folder(new FolderInfo(this, string.IsNullOrEmpty(folderUrl) ? name : Path.Combine(folderUrl, name), name));
            }
            foreach (string file in Directory.GetFiles(dir).OrderBy(f => f, StringComparer.CurrentCultureIgnoreCase))
            {
                if (abort())
                    return;
                string name = Path.GetFileName(file);
                if (!PassesFilter(name, Filter))
                    continue;
                document(DocumentFields.FromFile(this, file, false));
            }
        }

        internal override XElement ToXml()
        {
            var e = base.ToXml();
            e.Add(new XAttribute("localDirectory", LocalDirectory ?? string.Empty), new XAttribute("packageInstallSource", IsPackageInstallSource));
            return e;
        }

        internal override void ReadXml(XElement e)
        {
            base.ReadXml(e);
            LocalDirectory = (string)e.Attribute("localDirectory") ?? string.Empty;
            IsPackageInstallSource = (bool?)e.Attribute("packageInstallSource") ?? false;
        }
    }

    /// <summary>A sub-folder of the active solution.</summary>
    public class SolutionDocumentProvider : FileSystemDocumentProvider
    {
        public SolutionDocumentProvider(string id, string subFolder, string displayName, string filter)
            : base(id, Path.Combine("%SOLUTION%", subFolder), displayName, filter)
        {
            SubFolder = subFolder;
        }

        public string SubFolder { get; }

        public override bool Available => !string.IsNullOrEmpty(DocumentManager.ExpandUrl("%SOLUTION%")) && base.Available;
    }

    /// <summary>Documents on a web server. No network service is reachable here, so it is never available.</summary>
    public class OnlineDocumentProvider : DocumentProvider
    {
        private static string _typeDisplayName = "Online";
        private static Image _icon, _linkIcon, _folderIcon;

        public OnlineDocumentProvider()
        {
        }

        public OnlineDocumentProvider(string id, string url, string displayName, string filter)
            : base(id, url, displayName, filter)
        {
        }

        public static void InitResources(string typeDisplayName, Image icon, Image linkIcon, Image folderIcon)
        {
            _typeDisplayName = typeDisplayName;
            _icon = icon;
            _linkIcon = linkIcon;
            _folderIcon = folderIcon;
        }

        public override string TypeDisplayName => _typeDisplayName;
        public override bool Available => false;
        public override Image Icon => _icon ?? _folderIcon;
    }

    /// <summary>The online apps store; unavailable here like every online provider.</summary>
    public class RobotAppsDocumentProvider : OnlineDocumentProvider
    {
        public RobotAppsDocumentProvider(string id, string url, string displayName, string filter)
            : base(id, url, displayName, filter)
        {
        }

        public override string TypeDisplayName => "Apps";
    }

    public class DocumentProviderCollection : IEnumerable<DocumentProvider>
    {
        private readonly List<DocumentProvider> _providers = new List<DocumentProvider>();

        public int Count => _providers.Count;

        public DocumentProvider this[string id] => _providers.FirstOrDefault(p => p.Id == id);

        public void Add(DocumentProvider provider)
        {
            if (Contains(provider.Id))
                throw new ArgumentException("A provider with id '" + provider.Id + "' already exists.");
            _providers.Add(provider);
        }

        public bool Remove(DocumentProvider provider) => _providers.Remove(provider);

        public bool Remove(string id) => _providers.RemoveAll(p => p.Id == id) > 0;

        public bool Contains(string id) => _providers.Any(p => p.Id == id);

        public IEnumerator<DocumentProvider> GetEnumerator() => _providers.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The document library: its providers, browsing and searching them, and local copies.</summary>
    public static class DocumentManager
    {
        public static event EventHandler<ExceptionEventArgs> Error;
        public static event EventHandler<DocumentEventArgs> DocumentResult;
        public static event EventHandler<FolderEventArgs> FolderResult;
        public static event EventHandler<FolderEventArgs> Progress;
        public static event EventHandler<ResultEventArgs> SearchComplete;
        public static event EventHandler<ResultEventArgs> BrowseComplete;

        public static DocumentProviderCollection Providers { get; } = new DocumentProviderCollection();

        public static List<UrlSubstitution> UrlSubstitutions { get; } = new List<UrlSubstitution>();

        /// <summary>The provider types a user can add (those with a parameterless constructor).</summary>
        public static IEnumerable<Type> ProviderTypes { get; } = new[] { typeof(FileSystemDocumentProvider), typeof(OnlineDocumentProvider) };

        /// <summary>Where the persistent providers are kept between sessions.</summary>
        public static string SettingsFile { get; set; } = Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "HostStandIn", "DocumentProviders.xml");

        public static bool Initialized { get; private set; }

        public static void Initialize()
        {
            Initialized = true;
            if (!File.Exists(SettingsFile))
                return;
            foreach (var provider in LoadProviders(SettingsFile))
            {
                if (!Providers.Contains(provider.Id))
                    Providers.Add(provider);
            }
        }

        public static void Shutdown()
        {
            if (!Initialized)
                return;
            Initialized = false;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
                ExportProviders(SettingsFile, Providers.Where(p => p.Persistent).ToList());
            }
            catch (Exception ex)
            {
                RaiseError(ex);
            }
        }

        /// <summary>Replaces the placeholders of <see cref="UrlSubstitutions"/> in the URL.</summary>
        public static string ExpandUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
                return url;
            foreach (var sub in UrlSubstitutions)
            {
                if (url.IndexOf(sub.Key, StringComparison.OrdinalIgnoreCase) >= 0)
                    url = ReplaceIgnoreCase(url, sub.Key, sub.Url ?? string.Empty);
            }
            return url;
        }

        public static IEnumerable<DocumentProvider> LoadProviders(string fileName)
        {
            var result = new List<DocumentProvider>();
            try
            {
                foreach (var e in XDocument.Load(fileName).Root.Elements("Provider"))
                {
                    var type = typeof(DocumentManager).Assembly.GetType((string)e.Attribute("type") ?? string.Empty);
                    var ctor = type != null && typeof(DocumentProvider).IsAssignableFrom(type) ? type.GetConstructor(Type.EmptyTypes) : null;
                    if (ctor == null)
                        continue;
                    var provider = (DocumentProvider)ctor.Invoke(null);
                    provider.ReadXml(e);
                    result.Add(provider);
                }
            }
            catch (Exception ex)
            {
                RaiseError(ex);
            }
            return result;
        }

        public static void ExportProviders(string fileName, IEnumerable<DocumentProvider> providers)
        {
            new XDocument(new XElement("DocumentProviders", providers.Select(p => p.ToXml()))).Save(fileName);
        }

        /// <summary>The library document a file is the local copy of; null when it is no local copy.</summary>
        public static DocumentInfo GetLocalCopyInfo(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return null;
            string full = Path.GetFullPath(fileName);
            foreach (var provider in Providers.OfType<FileSystemDocumentProvider>())
            {
                string relative = RelativeTo(provider.LocalDirectory, full);
                if (relative == null)
                    continue;
                string source = provider.GetSourcePath(relative);
                return DocumentFields.FromFile(provider, source ?? Path.Combine(provider.RootPath ?? string.Empty, relative), false);
            }
            return null;
        }

        public static LocalCopyStatus GetLocalCopyStatus(DocumentInfo info)
        {
            string source = info?.Url;
            string local = LocalPathOf(info);
            if (source == null || !File.Exists(source))
                return LocalCopyStatus.Error;
            if (local != null && (!File.Exists(local) || File.GetLastWriteTimeUtc(source) > File.GetLastWriteTimeUtc(local)))
                return LocalCopyStatus.UpdateAvailable;
            return LocalCopyStatus.UpToDate;
        }

        /// <summary>The path to use the document from: its local copy (fetched when missing or older), or the file itself.</summary>
        public static string GetLocalCopy(DocumentInfo info)
        {
            if (!(info?.Provider is FileSystemDocumentProvider))
                return null;
            string source = info.Url;
            string local = LocalPathOf(info);
            if (local == null)
                return source;
            if (source != null && File.Exists(source) && (!File.Exists(local) || File.GetLastWriteTimeUtc(source) > File.GetLastWriteTimeUtc(local)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(local));
                File.Copy(source, local, true);
            }
            return local;
        }

        public static void RaiseDocumentActivated(DocumentActivatedEventArgs e)
        {
        }

        /// <summary>Lists a folder of a provider, raising the results before it returns.</summary>
        public static void BrowseSync(BrowseSpec spec)
        {
            RunBrowse(spec, (raise, args) => raise(args));
        }

        /// <summary>Lists a folder in the background; results are raised on the caller's thread.</summary>
        public static void BeginBrowse(BrowseSpec spec)
        {
            var post = PosterForCurrentThread();
            Task.Run(() => RunBrowse(spec, post));
        }

        /// <summary>Searches in the background; results are raised on the caller's thread.</summary>
        public static void BeginSearch(SearchSpec spec)
        {
            var post = PosterForCurrentThread();
            Task.Run(() => RunSearch(spec, post));
        }

        private static void RunBrowse(BrowseSpec spec, Action<Action<EventArgs>, EventArgs> raise)
        {
            try
            {
                spec.Provider.Browse(spec.FolderUrl, () => spec.Abort,
                    f => raise(a => HostEvent.Raise(FolderResult, null, (FolderEventArgs)a), new FolderEventArgs(f, spec.Tag)),
                    d => raise(a => HostEvent.Raise(DocumentResult, null, (DocumentEventArgs)a), new DocumentEventArgs(d, spec.Tag)));
            }
            catch (Exception ex)
            {
                raise(a => RaiseError(((ErrorArgs)a).Exception), new ErrorArgs(ex));
            }
            raise(a => HostEvent.Raise(BrowseComplete, null, (ResultEventArgs)a), new ResultEventArgs(spec.Tag));
        }

        private static void RunSearch(SearchSpec spec, Action<Action<EventArgs>, EventArgs> raise)
        {
            try
            {
                var providers = spec.Provider != null ? new[] { spec.Provider } : Providers.Where(p => p.IncludeInSearch).ToArray();
                foreach (var provider in providers.Where(p => p.Available))
                {
                    var folders = new Queue<FolderInfo>();
                    folders.Enqueue(new FolderInfo(provider, spec.FolderUrl, provider.DisplayName));
                    while (folders.Count > 0 && !spec.Abort)
                    {
                        var folder = folders.Dequeue();
                        raise(a => HostEvent.Raise(Progress, null, (FolderEventArgs)a), new FolderEventArgs(folder, spec.Tag));
                        provider.Browse(folder.Url, () => spec.Abort,
                            f => { if (spec.Recursive) folders.Enqueue(f); },
                            d => { if (spec.Match(d)) raise(a => HostEvent.Raise(DocumentResult, null, (DocumentEventArgs)a), new DocumentEventArgs(d, spec.Tag)); });
                    }
                }
            }
            catch (Exception ex)
            {
                raise(a => RaiseError(((ErrorArgs)a).Exception), new ErrorArgs(ex));
            }
            raise(a => HostEvent.Raise(SearchComplete, null, (ResultEventArgs)a), new ResultEventArgs(spec.Tag));
        }

        private static Action<Action<EventArgs>, EventArgs> PosterForCurrentThread()
        {
            var context = SynchronizationContext.Current;
            if (context == null)
                return (raise, args) => raise(args);
            return (raise, args) => context.Post(_ => raise(args), null);
        }

        /// <summary>Where the local copy of a document of a provider with a local folder lives; null without one.</summary>
        private static string LocalPathOf(DocumentInfo info)
        {
            var provider = info?.Provider as FileSystemDocumentProvider;
            if (provider == null || string.IsNullOrEmpty(provider.LocalDirectory) || info.Url == null)
                return null;
            string relative = RelativeTo(provider.RootPath, info.Url) ?? Path.GetFileName(info.Url);
            return Path.Combine(provider.LocalDirectory, relative);
        }

        /// <summary>The path below <paramref name="folder"/>, or null when it is not below it.</summary>
        private static string RelativeTo(string folder, string path)
        {
            if (string.IsNullOrEmpty(folder) || string.IsNullOrEmpty(path))
                return null;
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase) ? full.Substring(root.Length) : null;
        }

        private static void RaiseError(Exception ex)
        {
            HostEvent.Raise(Error, null, new ExceptionEventArgs(ex));
        }

        private static string ReplaceIgnoreCase(string text, string key, string value)
        {
            int i;
            while ((i = text.IndexOf(key, StringComparison.OrdinalIgnoreCase)) >= 0)
                text = text.Substring(0, i) + value + text.Substring(i + key.Length);
            return text;
        }

        private sealed class ErrorArgs : EventArgs
        {
            public ErrorArgs(Exception exception)
            {
                Exception = exception;
            }

            public Exception Exception { get; }
        }
    }
}
