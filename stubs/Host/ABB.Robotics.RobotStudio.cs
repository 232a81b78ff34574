// Host stand-in: the host's core object model (projects, project objects, undo, selection,
// options, the output log, the screen recorder) that the add-in uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace ABB.Robotics.RobotStudio
{

    /// <summary>Raises host events one handler at a time; a handler that throws is logged and the next one runs.</summary>
    internal static class HostEvent
    {
        public static void Raise(Delegate handlers, object sender, EventArgs e)
        {
            if (handlers == null)
                return;
            foreach (Delegate d in handlers.GetInvocationList())
            {
                try
                {
                    d.DynamicInvoke(sender, e);
                }
                catch (System.Reflection.TargetInvocationException ex)
                {
                    Logger.AddMessage(new ExceptionLogMessage("An event handler failed", ex.InnerException ?? ex));
                }
            }
        }
    }

    // ---------------------------------------------------------------- project objects

    public enum ProjectObjectChangeType
    {
        PropertyChange,
        AttributeChange,
        AddChild,
        Remove,
        ChildrenChanged,
        ParentChanged,
        Rename,
        Modify,
        Updated,
        StateChanged,
        UIVisibleChanged,
        Disposing,
        AddItems,
        RemoveItems,
    }

    public class ProjectObjectChangedEventArgs : EventArgs
    {
        public ProjectObjectChangedEventArgs(ProjectObject changedObject, ProjectObjectChangeType changeType)
        {
            ChangedObject = changedObject;
            ChangeType = changeType;
        }

        public ProjectObject ChangedObject { get; }
        public ProjectObjectChangeType ChangeType { get; }
    }

    public delegate void ProjectObjectChangedEventHandler(object sender, ProjectObjectChangedEventArgs e);

    public class ProjectObjectPropertyChangedEventArgs : EventArgs
    {
        public ProjectObjectPropertyChangedEventArgs(ProjectObject changedObject, string propertyName, object oldValue, object newValue)
        {
            ChangedObject = changedObject;
            PropertyName = propertyName;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public ProjectObject ChangedObject { get; }
        public string PropertyName { get; }

        public object OldValue { get; }
        public object NewValue { get; }
    }

    /// <summary>
    /// Base of every object in a project tree: a name, a parent, children and attributes.
    /// Changes are reported through the static <see cref="ProjectObjectChanged"/> event and recorded
    /// in the active undo step.
    /// </summary>
    public class ProjectObject
    {
        private string _name;
        private ProjectObject _parent;
        private bool _uiVisible = true;
        internal readonly List<ProjectObject> ChildObjects = new List<ProjectObject>();
        internal IList ParentCollection;
        internal readonly HashSet<object> HidingTags = new HashSet<object>();

        public ProjectObject()
        {
            Attributes = new AttributeCollection(this);
        }

        public static event ProjectObjectChangedEventHandler ProjectObjectChanged;

        public virtual string Name
        {
            get { return _name; }
            set
            {
                if (_name == value)
                    return;
                string old = _name;
                _name = value;
                Project.UndoContext.RecordChange(() => Name = old, () => Name = value);
                OnChanged(ProjectObjectChangeType.Rename);
            }
        }

        /// <summary>The name shown to the user; the type's display name when the object has none.</summary>
        public virtual string DisplayName
        {
            get { return string.IsNullOrEmpty(_name) ? TypeDisplayName : _name; }
        }

        public virtual string TypeDisplayName
        {
            get { return GetType().Name; }
        }

        /// <summary>The owning object; setting it links this object into the parent's children (collections do this on Add/Remove).</summary>
        public ProjectObject Parent
        {
            get { return _parent; }
            internal set { SetParent(value, ParentCollection); }
        }

        public virtual bool UIVisible
        {
            get { return _uiVisible; }
            set
            {
                if (_uiVisible == value)
                    return;
                _uiVisible = value;
                OnChanged(ProjectObjectChangeType.UIVisibleChanged);
            }
        }

        public AttributeCollection Attributes { get; }

        /// <summary>The project this object belongs to: the nearest project among itself and its parents.</summary>
        public Project ContainingProject
        {
            get
            {
                for (ProjectObject o = this; o != null; o = o.Parent)
                {
                    if (o is Project p)
                        return p;
                }
                return null;
            }
        }

        /// <summary>False when a tag that holds this object is hidden.</summary>
        public bool TagVisible()
        {
            return HidingTags.Count == 0;
        }

        /// <summary>Marks this object as hidden (or no longer hidden) by a tag; tags call this when their visibility or members change.</summary>
        internal void SetHiddenByTag(object tag, bool hidden)
        {
            bool changed = hidden ? HidingTags.Add(tag) : HidingTags.Remove(tag);
            if (changed)
                OnChanged(ProjectObjectChangeType.UIVisibleChanged);
        }

        public IEnumerable<ProjectObject> GetAllParents(bool includeSelf)
        {
            for (ProjectObject o = includeSelf ? this : Parent; o != null; o = o.Parent)
                yield return o;
        }

        public T GetInternalParentOfType<T>() where T : class
        {
            for (ProjectObject o = Parent; o != null; o = o.Parent)
            {
                if (o is T t)
                    return t;
            }
            return null;
        }

        public override string ToString()
        {
            return DisplayName;
        }

        /// <summary>Sets the parent and links the child list; called by the collections that hold objects.</summary>
        internal void SetParent(ProjectObject parent, IList collection)
        {
            if (_parent != null && _parent != parent)
                _parent.ChildObjects.Remove(this);
            _parent = parent;
            ParentCollection = parent == null ? null : collection;
            if (parent != null && !parent.ChildObjects.Contains(this))
                parent.ChildObjects.Add(this);
        }

        /// <summary>Raises ProjectObjectChanged for <paramref name="obj"/>; for the host's own collections and objects.</summary>
        internal static void RaiseChanged(ProjectObject obj, ProjectObjectChangeType changeType)
        {
            obj.OnChanged(changeType);
        }

        /// <summary>Reports a change of this object and marks its project dirty.</summary>
        protected internal void OnChanged(ProjectObjectChangeType changeType)
        {
            Project project = ContainingProject;
            if (project != null && changeType != ProjectObjectChangeType.Disposing)
                project.IsDirty = true;
            HostEvent.Raise(ProjectObjectChanged, this, new ProjectObjectChangedEventArgs(this, changeType));
        }
    }

    /// <summary>
    /// A list of project objects owned by one object: adding sets the parent (taking the object out
    /// of its old list), removing clears it; both are undoable and reported.
    /// </summary>
    public class ProjectObjectCollection<T> : Collection<T> where T : ProjectObject
    {
        public ProjectObjectCollection(ProjectObject owner)
        {
            Owner = owner;
        }

        public ProjectObject Owner { get; }

        protected override void InsertItem(int index, T item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            if (Contains(item))
                return;
            if (item.ParentCollection != null && item.ParentCollection != this)
                item.ParentCollection.Remove(item);
            index = System.Math.Min(index, Count);
            base.InsertItem(index, item);
            item.SetParent(Owner, this);
            Project.UndoContext.RecordChange(() => Remove(item), () => Add(item));
            item.OnChanged(ProjectObjectChangeType.AddChild);
            Owner.OnChanged(ProjectObjectChangeType.ChildrenChanged);
        }

        protected override void RemoveItem(int index)
        {
            T item = this[index];
            base.RemoveItem(index);
            item.SetParent(null, null);
            Project.UndoContext.RecordChange(() => Insert(System.Math.Min(index, Count), item), () => Remove(item));
            item.OnChanged(ProjectObjectChangeType.Remove);
            Owner.OnChanged(ProjectObjectChangeType.ChildrenChanged);
        }

        protected override void SetItem(int index, T item)
        {
            RemoveItem(index);
            InsertItem(index, item);
        }

        protected override void ClearItems()
        {
            for (int i = Count - 1; i >= 0; i--)
                RemoveItem(i);
        }
    }

    /// <summary>Named values stored on a project object. Keys added with an access id belong to a command.</summary>
    public class AttributeCollection
    {
        private readonly ProjectObject _owner;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly Dictionary<string, string> _accessIds = new Dictionary<string, string>();

        public AttributeCollection(ProjectObject owner)
        {
            _owner = owner;
        }

        public object this[string key]
        {
            get { return _values.TryGetValue(key, out object v) ? v : null; }
            set { Add(key, value); }
        }

        public void Add(string key, object value)
        {
            _values.TryGetValue(key, out object old);
            bool had = _values.ContainsKey(key);
            _values[key] = value;
            Project.UndoContext.RecordChange(() => { if (had) _values[key] = old; else _values.Remove(key); }, () => _values[key] = value);
            _owner?.OnChanged(ProjectObjectChangeType.AttributeChange);
        }

        public void Add(string key, object value, string accessId)
        {
            Add(key, value);
            _accessIds[key] = accessId;
        }

        public bool Remove(string key)
        {
            if (!_values.TryGetValue(key, out object old))
                return false;
            _values.Remove(key);
            _accessIds.Remove(key);
            Project.UndoContext.RecordChange(() => _values[key] = old, () => _values.Remove(key));
            _owner?.OnChanged(ProjectObjectChangeType.AttributeChange);
            return true;
        }

        public bool ContainsAttributeKey(string key)
        {
            return _values.ContainsKey(key);
        }

        public bool HasAttributeAccessId(string key)
        {
            return _accessIds.ContainsKey(key);
        }

        public string[] GetAttributeKeys()
        {
            return _values.Keys.ToArray();
        }

        public int Count
        {
            get { return _values.Count; }
        }
    }

    // ---------------------------------------------------------------- projects

    public enum ProjectType
    {
        Station,
        Library,
        Solution,
    }

    public class ProjectFileEventArgs : EventArgs
    {
        public ProjectFileEventArgs(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; }
    }

    public class ProjectFileLockedEventArgs : EventArgs
    {
        public ProjectFileLockedEventArgs(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; }
        public bool Cancel { get; set; }
    }

    public class ReferencedProjectFileNotFoundEventArgs : EventArgs
    {
        public ReferencedProjectFileNotFoundEventArgs(string fileName, ProjectType containingProjectType)
        {
            FileName = fileName;
            ContainingProjectType = containingProjectType;
        }

        /// <summary>The missing file; a handler sets it to a replacement, or sets Cancel to stop the load.</summary>
        public string FileName { get; set; }
        public ProjectType ContainingProjectType { get; }
        public bool Cancel { get; set; }
    }

    public class ReferencedProjectFileNotSameEventArgs : EventArgs
    {
        public ReferencedProjectFileNotSameEventArgs(string fileName, ProjectType containingProjectType)
        {
            FileName = fileName;
            ContainingProjectType = containingProjectType;
        }

        public string FileName { get; set; }
        public ProjectType ContainingProjectType { get; }
        public bool Cancel { get; set; }
    }

    public class AutoSaveAvailableEventArgs : EventArgs
    {
        public AutoSaveAvailableEventArgs(string fileName, string autoSaveFileName)
        {
            FileName = fileName;
            AutoSaveFileName = autoSaveFileName;
        }

        public string FileName { get; }
        public string AutoSaveFileName { get; }
        public bool Cancel { get; set; }
        public bool LoadAutoSaveData { get; set; }
    }

    public class ProjectVersionEventArgs : EventArgs
    {
        public ProjectVersionEventArgs(string projectType, Version saveVersion, bool compatible)
        {
            ProjectType = projectType;
            SaveVersion = saveVersion;
            Compatible = compatible;
        }

        public string ProjectType { get; }
        public Version SaveVersion { get; }
        public bool Compatible { get; }
        public bool Cancel { get; set; }
    }

    public class OpenStationEventArgs : EventArgs
    {
        public OpenStationEventArgs(string path, bool loadGeo, bool commitJointValues)
        {
            Path = path;
            LoadGeo = loadGeo;
            CommitJointValues = commitJointValues;
        }

        public string Path { get; }
        public bool LoadGeo { get; }
        public bool CommitJointValues { get; }
    }

    /// <summary>
    /// A document of the host (a station, a library): the root of an object tree with a file.
    /// Holds the active project, the undo context and the file events raised while loading.
    /// </summary>
    public class Project : ProjectObject
    {
        private static Project s_activeProject;

        public static event EventHandler ActiveProjectChanged;
        public static event EventHandler<ProjectFileEventArgs> BeforeLoadProjectFile;
        public static event EventHandler<ProjectFileLockedEventArgs> ProjectFileLocked;
        public static event EventHandler<ReferencedProjectFileNotFoundEventArgs> ReferencedProjectFileNotFound;
        public static event EventHandler<ReferencedProjectFileNotSameEventArgs> ReferencedProjectFileNotSame;
        public static event EventHandler<AutoSaveAvailableEventArgs> AutoSaveAvailable;
        public static event EventHandler<ProjectVersionEventArgs> ProjectFileDifferentVersion;

        public static UndoManager UndoContext { get; } = new UndoManager();

        public static Project ActiveProject
        {
            get { return s_activeProject; }
            set
            {
                if (s_activeProject == value)
                    return;
                s_activeProject = value;
                HostEvent.Raise(ActiveProjectChanged, null, EventArgs.Empty);
            }
        }

        /// <summary>A project's name is one of its properties: a rename is also reported as a property change.</summary>
        public override string Name
        {
            get { return base.Name; }
            set
            {
                if (base.Name == value)
                    return;
                base.Name = value;
                OnChanged(ProjectObjectChangeType.PropertyChange);
            }
        }

        /// <summary>The file the project was loaded from or last saved to; null for a new project.</summary>
        public string FileName { get; set; }

        public virtual FileInfo FileInfo
        {
            get { return string.IsNullOrEmpty(FileName) ? null : new FileInfo(FileName); }
            internal set { FileName = value?.FullName; }
        }

        public bool ReadOnly { get; set; }

        public bool IsDirty { get; set; }

        /// <summary>Title, author, revision and history stored with the project file.</summary>
        public DocumentInfo DocumentInfo { get; } = new DocumentInfo();

        /// <summary>Saves to the project's file; false when it has none.</summary>
        public virtual bool Save()
        {
            if (string.IsNullOrEmpty(FileName))
                return false;
            WriteFile(FileName);
            IsDirty = false;
            return true;
        }

        /// <summary>Saves to <paramref name="fileName"/>, which becomes the project's file.</summary>
        public virtual bool SaveAs(string fileName)
        {
            WriteFile(fileName);
            FileName = fileName;
            if (string.IsNullOrEmpty(Name))
                Name = Path.GetFileNameWithoutExtension(fileName);
            IsDirty = false;
            return true;
        }

        /// <summary>Writes a copy to <paramref name="fileName"/>; the project keeps its own file.</summary>
        public virtual void SaveCopyAs(string fileName)
        {
            WriteFile(fileName);
        }

        /// <summary>Closes the project: it stops being the active one and reports that it is going away.</summary>
        public virtual bool Close()
        {
            OnChanged(ProjectObjectChangeType.Disposing);
            if (ActiveProject == this)
                ActiveProject = null;
            return true;
        }

        /// <summary>The file an autosave of <paramref name="fileName"/> goes to.</summary>
        public static string GetAutoSaveFileName(string fileName)
        {
            return fileName + ".autosave";
        }

        /// <summary>Writes the project to its autosave file beside the project file.</summary>
        public bool AutoSave()
        {
            if (string.IsNullOrEmpty(FileName))
                return false;
            try
            {
                WriteFile(GetAutoSaveFileName(FileName));
                return true;
            }
            catch (Exception ex)
            {
                Diagnostics.ApplicationLogger.LogException(ex, false);
                return false;
            }
        }

        /// <summary>Writes the object tree (type, name and attributes of each object) as XML.</summary>
        protected internal virtual void WriteFile(string fileName)
        {
            XElement root = WriteObject(this);
            root.AddFirst(DocumentInfo.ToXml());
            new XDocument(root).Save(fileName);
        }

        private static XElement WriteObject(ProjectObject obj)
        {
            var e = new XElement("Object", new XAttribute("Type", obj.GetType().FullName), new XAttribute("Name", obj.Name ?? string.Empty));
            foreach (string key in obj.Attributes.GetAttributeKeys())
                e.Add(new XElement("Attribute", new XAttribute("Key", key), new XAttribute("Value", Convert.ToString(obj.Attributes[key], CultureInfo.InvariantCulture) ?? string.Empty)));
            foreach (ProjectObject child in obj.ChildObjects)
                e.Add(WriteObject(child));
            return e;
        }

        // Raised by the loaders of the stand-in before and while a project file is read.
        internal static void OnBeforeLoadProjectFile(string fileName)
        {
            HostEvent.Raise(BeforeLoadProjectFile, null, new ProjectFileEventArgs(fileName));
        }

        internal static bool OnProjectFileLocked(string fileName)
        {
            var e = new ProjectFileLockedEventArgs(fileName);
            HostEvent.Raise(ProjectFileLocked, null, e);
            return !e.Cancel;
        }

        internal static ReferencedProjectFileNotFoundEventArgs OnReferencedProjectFileNotFound(string fileName, ProjectType containing)
        {
            var e = new ReferencedProjectFileNotFoundEventArgs(fileName, containing);
            HostEvent.Raise(ReferencedProjectFileNotFound, null, e);
            return e;
        }

        internal static ReferencedProjectFileNotSameEventArgs OnReferencedProjectFileNotSame(string fileName, ProjectType containing)
        {
            var e = new ReferencedProjectFileNotSameEventArgs(fileName, containing);
            HostEvent.Raise(ReferencedProjectFileNotSame, null, e);
            return e;
        }

        internal static AutoSaveAvailableEventArgs OnAutoSaveAvailable(string fileName)
        {
            var e = new AutoSaveAvailableEventArgs(fileName, GetAutoSaveFileName(fileName));
            HostEvent.Raise(AutoSaveAvailable, null, e);
            return e;
        }

        internal static bool OnProjectFileDifferentVersion(string projectType, Version saveVersion, bool compatible)
        {
            var e = new ProjectVersionEventArgs(projectType, saveVersion, compatible);
            HostEvent.Raise(ProjectFileDifferentVersion, null, e);
            return !e.Cancel;
        }
    }

    /// <summary>Facts about the running host application.</summary>
    public static class RobotStudioAPI
    {
        /// <summary>The host's version; project files record the version that saved them.</summary>
        public static Version Version { get; } = HostVersion();

        private static Version HostVersion()
        {
            // The stand-in's assembly carries no version number (0.0.0.0), so it counts as 1.0.
            Version v = typeof(RobotStudioAPI).Assembly.GetName().Version;
            return v == null || v == new Version(0, 0, 0, 0) ? new Version(1, 0, 0, 0) : v;
        }

        /// <summary>Set while the application shuts down: objects are going away and must not be used.</summary>
        public static bool IsCondemned { get; set; }
    }

    /// <summary>A solution: a folder that holds stations, libraries, controller systems and backups.</summary>
    public static class Solution
    {
        public const string FileExtension = ".rssln";

        /// <summary>The folder of the open solution, or null.</summary>
        public static string ActiveSolutionFolder { get; set; }

        /// <summary>Creates the solution folder (with Stations, Libraries, Systems and Backups) and its solution file, and makes it active.</summary>
        public static string Create(string folder, string name)
        {
            Directory.CreateDirectory(folder);
            foreach (string sub in new[] { "Stations", "Libraries", "Systems", "Backups" })
                Directory.CreateDirectory(Path.Combine(folder, sub));
            string file = Path.Combine(folder, name + FileExtension);
            new XDocument(new XElement("Solution", new XAttribute("Name", name))).Save(file);
            ActiveSolutionFolder = folder;
            return file;
        }
    }

    public class DocumentHistoryEntry
    {
        public DocumentHistoryEntry(string comment, string user)
            : this(comment, user, DateTime.Now)
        {
        }

        public DocumentHistoryEntry(string comment, string user, DateTime time)
        {
            Comment = comment;
            User = user;
            Time = time;
        }

        public string Comment { get; }
        public string User { get; }
        public DateTime Time { get; }
    }

    /// <summary>What is known about a document: the values stored in it and where it comes from.</summary>
    public class DocumentInfo
    {
        public string Title { get; set; }
        public string Author { get; set; }
        public string Revision { get; set; }
        public string Comments { get; set; }
        public string FileName { get; set; }
        public string Url { get; set; }
        public string Rating { get; set; }
        public string DocumentType { get; set; }
        /// <summary>The kind of project the document holds, e.g. "Station" or "Library".</summary>
        public string Type { get; set; }
        public Image Preview { get; set; }
        public DateTime LastWrite { get; set; }
        public long FileSize { get; set; }
        public bool Online { get; set; }
        public bool Downloaded { get; set; }
        public bool Available { get; set; } = true;
        public Documents.DocumentProvider Provider { get; set; }
        public List<DocumentHistoryEntry> History { get; } = new List<DocumentHistoryEntry>();

        /// <summary>The element a project file stores these values in (history included).</summary>
        public XElement ToXml()
        {
            var e = new XElement("DocumentInfo",
                new XAttribute("Title", Title ?? string.Empty), new XAttribute("Author", Author ?? string.Empty),
                new XAttribute("Revision", Revision ?? string.Empty), new XAttribute("Comments", Comments ?? string.Empty),
                new XAttribute("Type", Type ?? string.Empty));
            if (Preview != null)
            {
                using (var ms = new MemoryStream())
                {
                    Preview.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    e.Add(new XElement("Preview", Convert.ToBase64String(ms.ToArray())));
                }
            }
            foreach (DocumentHistoryEntry h in History)
                e.Add(new XElement("History", new XAttribute("Comment", h.Comment ?? string.Empty), new XAttribute("User", h.User ?? string.Empty),
                    new XAttribute("Time", h.Time.ToString("o", CultureInfo.InvariantCulture))));
            return e;
        }

        /// <summary>Reads the values written by ToXml.</summary>
        public static DocumentInfo FromXml(XElement e)
        {
            var info = new DocumentInfo
            {
                Title = (string)e.Attribute("Title"),
                Author = (string)e.Attribute("Author"),
                Revision = (string)e.Attribute("Revision"),
                Comments = (string)e.Attribute("Comments"),
                Type = (string)e.Attribute("Type"),
            };
            XElement preview = e.Element("Preview");
            if (preview != null)
                info.Preview = Image.FromStream(new MemoryStream(Convert.FromBase64String(preview.Value)));
            foreach (XElement h in e.Elements("History"))
                info.History.Add(new DocumentHistoryEntry((string)h.Attribute("Comment"), (string)h.Attribute("User"),
                    DateTime.Parse((string)h.Attribute("Time"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)));
            return info;
        }

        /// <summary>"Station" for .rsstn, "Library" for .rslib, otherwise the extension without the dot.</summary>
        public static string TypeFromExtension(string extension)
        {
            switch ((extension ?? string.Empty).ToLowerInvariant())
            {
                case ".rsstn": return "Station";
                case ".rslib": return "Library";
                default: return (extension ?? string.Empty).TrimStart('.');
            }
        }

        /// <summary>Reads the document values of a project file, plus its name, size and time.</summary>
        public static System.Threading.Tasks.Task<DocumentInfo> FromFileAsync(string fileName)
        {
            return System.Threading.Tasks.Task.Run(() =>
            {
                var fi = new FileInfo(fileName);
                XElement e = XDocument.Load(fileName).Root.DescendantsAndSelf("DocumentInfo").FirstOrDefault();
                DocumentInfo info = e != null ? FromXml(e) : new DocumentInfo();
                info.FileName = fi.Name;
                info.Url = fi.FullName;
                info.FileSize = fi.Length;
                info.LastWrite = fi.LastWriteTime;
                info.DocumentType = fi.Extension.TrimStart('.');
                if (string.IsNullOrEmpty(info.Type))
                    info.Type = TypeFromExtension(fi.Extension);
                return info;
            });
        }
    }

    // ---------------------------------------------------------------- undo

    /// <summary>How CancelUndoStep ends the open step; the step stays open until the caller's EndUndoStep.</summary>
    public enum CancelUndoStepType
    {
        /// <summary>Undoes the changes of the current step and empties it.</summary>
        Rollback,
        /// <summary>Keeps the changes of the current step, which can then not be undone.</summary>
        DoNotRollback,
        /// <summary>Keeps the changes and forgets the step.</summary>
        Discard,
        /// <summary>Keeps the changes and forgets the step.</summary>
        AbortCurrentStep,
        /// <summary>Closes every open step, keeps the changes and clears the undo history.</summary>
        CancelAll,
    }

    /// <summary>
    /// The project's undo context (Project.UndoContext; named apart from the property, which the add-in
    /// imports with `using static`). Undo steps: changes made between BeginUndoStep and EndUndoStep form one step; steps nest,
    /// an inner step becomes part of the outer one. Changes are recorded as undo/redo actions.
    /// </summary>
    public class UndoManager
    {
        private sealed class Step
        {
            public string Description;
            public readonly List<KeyValuePair<Action, Action>> Records = new List<KeyValuePair<Action, Action>>();
        }

        private readonly Stack<Step> _open = new Stack<Step>();
        private readonly Stack<Step> _undo = new Stack<Step>();
        private readonly Stack<Step> _redo = new Stack<Step>();
        private bool _replaying;

        public event EventHandler Undone;
        public event EventHandler Redone;

        public bool IsInUndoStep
        {
            get { return _open.Count > 0; }
        }

        public bool CanUndo
        {
            get { return !IsInUndoStep && _undo.Count > 0; }
        }

        public bool CanRedo
        {
            get { return !IsInUndoStep && _redo.Count > 0; }
        }

        public string UndoDescription
        {
            get { return _undo.Count > 0 ? _undo.Peek().Description : null; }
        }

        public void BeginUndoStep()
        {
            BeginUndoStep(null);
        }

        public void BeginUndoStep(string description)
        {
            _open.Push(new Step { Description = description });
        }

        /// <summary>Reopens the last finished step, so the next changes are undone together with it.</summary>
        public void AppendToUndoStep(string description)
        {
            if (_open.Count == 0 && _undo.Count > 0)
                _open.Push(_undo.Pop());
            else
                BeginUndoStep(description);
        }

        public void EndUndoStep()
        {
            if (_open.Count == 0)
                return;
            Step step = _open.Pop();
            if (_open.Count > 0)
            {
                _open.Peek().Records.AddRange(step.Records);
            }
            else if (step.Records.Count > 0)
            {
                _undo.Push(step);
                _redo.Clear();
            }
        }

        public void CancelUndoStep(CancelUndoStepType type)
        {
            if (type == CancelUndoStepType.CancelAll)
            {
                _open.Clear();
                _undo.Clear();
                _redo.Clear();
                return;
            }
            if (_open.Count == 0)
                return;
            // The step stays open: the caller's EndUndoStep (in its finally) closes it, now empty.
            Step step = _open.Peek();
            if (type == CancelUndoStepType.Rollback)
                Replay(step, true);
            step.Records.Clear();
        }

        /// <summary>Records one change of the open step; changes made outside a step cannot be undone.</summary>
        public void RecordChange(Action undo, Action redo)
        {
            if (_replaying || _open.Count == 0)
                return;
            _open.Peek().Records.Add(new KeyValuePair<Action, Action>(undo, redo));
        }

        public bool Undo()
        {
            if (!CanUndo)
                return false;
            Step step = _undo.Pop();
            Replay(step, true);
            _redo.Push(step);
            HostEvent.Raise(Undone, this, EventArgs.Empty);
            return true;
        }

        public bool Redo()
        {
            if (!CanRedo)
                return false;
            Step step = _redo.Pop();
            Replay(step, false);
            _undo.Push(step);
            HostEvent.Raise(Redone, this, EventArgs.Empty);
            return true;
        }

        private void Replay(Step step, bool undo)
        {
            _replaying = true;
            try
            {
                if (undo)
                {
                    for (int i = step.Records.Count - 1; i >= 0; i--)
                        step.Records[i].Key();
                }
                else
                {
                    foreach (var r in step.Records)
                        r.Value();
                }
            }
            finally
            {
                _replaying = false;
            }
        }
    }

    // ---------------------------------------------------------------- selection

    public enum SelectionReason
    {
        Default,
        Alternate,
    }

    public class SelectionEventArgs : EventArgs
    {
        public SelectionEventArgs(object selectionObject, SelectionReason reason)
        {
            SelectionObject = selectionObject;
            Reason = reason;
        }

        public object SelectionObject { get; }
        public SelectionReason Reason { get; }
    }

    public delegate void SelectionEventHandler(object sender, SelectionEventArgs e);

    /// <summary>The objects the user has selected, in selection order.</summary>
    public class SelectionCollection : IEnumerable<object>
    {
        private readonly List<object> _items = new List<object>();

        public event SelectionEventHandler ObjectAdded;
        public event SelectionEventHandler ObjectRemoved;

        public int Count
        {
            get { return _items.Count; }
        }

        /// <summary>The selected object when exactly one is selected, otherwise null.</summary>
        public object SingleSelectedObject
        {
            get { return _items.Count == 1 ? _items[0] : null; }
        }

        public void Add(object obj)
        {
            Add(obj, SelectionReason.Default);
        }

        public void Add(object obj, SelectionReason reason)
        {
            if (obj == null || _items.Contains(obj))
                return;
            _items.Add(obj);
            HostEvent.Raise(ObjectAdded, this, new SelectionEventArgs(obj, reason));
        }

        public bool Remove(object obj)
        {
            if (!_items.Remove(obj))
                return false;
            HostEvent.Raise(ObjectRemoved, this, new SelectionEventArgs(obj, SelectionReason.Default));
            return true;
        }

        public void Clear()
        {
            foreach (object obj in _items.ToArray())
                Remove(obj);
        }

        public bool Contains(object obj)
        {
            return _items.Contains(obj);
        }

        /// <summary>The distinct types of the selected objects.</summary>
        public Type[] GetTypes()
        {
            return _items.Select(o => o.GetType()).Distinct().ToArray();
        }

        public IEnumerator<object> GetEnumerator()
        {
            return _items.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public static class Selection
    {
        public static SelectionCollection SelectedObjects { get; } = new SelectionCollection();
    }

    // ---------------------------------------------------------------- output log

    public enum LogMessageSeverity
    {
        Information,
        Warning,
        Error,
    }

    public class LogMessageActivatedEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    /// <summary>One line of the output window. Activating it (double click) raises MessageActivated.</summary>
    public class LogMessage
    {
        public LogMessage(string text)
            : this(text, LogMessageSeverity.Information)
        {
        }

        public LogMessage(string text, LogMessageSeverity severity)
        {
            Text = text;
            Severity = severity;
            Time = DateTime.Now;
        }

        public event EventHandler<LogMessageActivatedEventArgs> MessageActivated;

        public string Text { get; }
        public LogMessageSeverity Severity { get; }
        public DateTime Time { get; }

        /// <summary>Raises MessageActivated; true when a handler handled it.</summary>
        public bool Activate()
        {
            var e = new LogMessageActivatedEventArgs();
            HostEvent.Raise(MessageActivated, this, e);
            return e.Handled;
        }

        public override string ToString()
        {
            return Text;
        }
    }

    public class ExceptionLogMessage : LogMessage
    {
        public ExceptionLogMessage(string text, Exception exception)
            : base(exception == null ? text : text + " (" + exception.Message + ")", LogMessageSeverity.Error)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }

    /// <summary>The host's output log: keeps every message and tells listeners (the output window) about new ones.</summary>
    public static class Logger
    {
        private static readonly List<LogMessage> s_messages = new List<LogMessage>();

        /// <summary>Raised for every message added (the output window listens).</summary>
        public static event Action<LogMessage> MessageAdded;
        public static event EventHandler Cleared;

        public static LogMessage[] Messages
        {
            get { lock (s_messages) return s_messages.ToArray(); }
        }

        public static void AddMessage(string text)
        {
            AddMessage(new LogMessage(text));
        }

        public static void AddMessage(LogMessage message)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));
            lock (s_messages)
                s_messages.Add(message);
            System.Diagnostics.Trace.WriteLine("[" + message.Severity + "] " + message.Text);
            Action<LogMessage> handlers = MessageAdded;
            if (handlers == null)
                return;
            foreach (Action<LogMessage> h in handlers.GetInvocationList())
            {
                // A failing listener must not log again (that would recurse), so it is only traced.
                try
                {
                    h(message);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Output listener failed: " + ex);
                }
            }
        }

        public static void Clear()
        {
            lock (s_messages)
                s_messages.Clear();
            HostEvent.Raise(Cleared, null, EventArgs.Empty);
        }
    }

    public class ExceptionEventArgs : EventArgs
    {
        public ExceptionEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }

    public delegate void ExceptionEventHandler(object sender, ExceptionEventArgs e);

    // ---------------------------------------------------------------- quantities

    public enum BuiltinQuantity
    {
        None,
        Length,
        Distance,
        Angle,
        Time,
        Speed,
        Mass,
    }

    // ---------------------------------------------------------------- options

    public class SectionChangedEventArgs : EventArgs
    {
        public SectionChangedEventArgs(string section)
        {
            Section = section;
        }

        /// <summary>Category and first key segment, e.g. "RobotStudio.Recorder".</summary>
        public string Section { get; }
    }

    public delegate void SectionChangedEventHandler(object sender, SectionChangedEventArgs e);

    /// <summary>
    /// The host's option store: values by category and key. Defaults come from Options.xml beside
    /// the host; values the user sets are kept in a user file and survive a restart.
    /// </summary>
    public static class Options
    {
        public const string DefaultsFileName = "Options.xml";

        private static Dictionary<string, object> s_defaults;
        private static Dictionary<string, object> s_values;
        private static string s_userFile;

        public static event SectionChangedEventHandler SectionChanged;

        /// <summary>Set by an option page whose change takes effect only after a restart.</summary>
        public static bool RestartRequired { get; set; }

        /// <summary>The file the user's values are saved to; set before first use to use another one.</summary>
        public static string UserFile
        {
            get
            {
                if (s_userFile == null)
                    s_userFile = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "ValleTiaHost", "Options.user.xml");
                return s_userFile;
            }
            set
            {
                s_userFile = value;
                s_values = null;
            }
        }

        public static object GetValue(string category, string key)
        {
            EnsureLoaded();
            string k = Key(category, key);
            if (s_values.TryGetValue(k, out object v))
                return v;
            return s_defaults.TryGetValue(k, out v) ? v : null;
        }

        public static object GetDefaultValue(string category, string key)
        {
            EnsureLoaded();
            return s_defaults.TryGetValue(Key(category, key), out object v) ? v : null;
        }

        public static void SetDefaultValue(string category, string key, object value)
        {
            EnsureLoaded();
            s_defaults[Key(category, key)] = value;
        }

        /// <summary>Stores a value and saves the user file; a real change raises SectionChanged.</summary>
        public static void SetValue(string category, string key, object value)
        {
            EnsureLoaded();
            if (object.Equals(GetValue(category, key), value))
                return;
            s_values[Key(category, key)] = value;
            Save();
            int dot = key.IndexOf('.');
            string section = category + "." + (dot < 0 ? key : key.Substring(0, dot));
            HostEvent.Raise(SectionChanged, null, new SectionChangedEventArgs(section));
        }

        private static string Key(string category, string key)
        {
            return category + "|" + key;
        }

        private static void EnsureLoaded()
        {
            if (s_defaults == null)
            {
                s_defaults = new Dictionary<string, object>();
                string dir = Path.GetDirectoryName(typeof(Options).Assembly.Location);
                string file = Path.Combine(dir, DefaultsFileName);
                if (File.Exists(file))
                    Read(file, s_defaults);
                else
                    System.Diagnostics.Trace.WriteLine("Option defaults not found: " + file);
            }
            if (s_values == null)
            {
                s_values = new Dictionary<string, object>();
                try
                {
                    if (File.Exists(UserFile))
                        Read(UserFile, s_values);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Option user file unreadable: " + ex.Message);
                }
            }
        }

        private static void Read(string file, Dictionary<string, object> into)
        {
            foreach (XElement cat in XDocument.Load(file).Root.Elements("Category"))
            {
                string category = (string)cat.Attribute("Name");
                foreach (XElement opt in cat.Elements("Option"))
                    into[Key(category, (string)opt.Attribute("Key"))] = Parse((string)opt.Attribute("Type"), (string)opt.Attribute("Value") ?? string.Empty);
            }
        }

        private static void Save()
        {
            var root = new XElement("Options");
            foreach (var group in s_values.GroupBy(kv => kv.Key.Substring(0, kv.Key.IndexOf('|'))))
            {
                var cat = new XElement("Category", new XAttribute("Name", group.Key));
                foreach (var kv in group)
                {
                    string type = TypeName(kv.Value);
                    if (type == null)
                        continue;
                    cat.Add(new XElement("Option", new XAttribute("Key", kv.Key.Substring(kv.Key.IndexOf('|') + 1)),
                        new XAttribute("Type", type), new XAttribute("Value", Format(kv.Value))));
                }
                root.Add(cat);
            }
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(UserFile));
                new XDocument(root).Save(UserFile);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Options not saved: " + ex.Message);
            }
        }

        private static object Parse(string type, string text)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            switch (type)
            {
                case "bool": return bool.Parse(text);
                case "int": return int.Parse(text, inv);
                case "double": return double.Parse(text, inv);
                case "color":
                    string[] p = text.Split(',');
                    return Color.FromArgb(int.Parse(p[0], inv), int.Parse(p[1], inv), int.Parse(p[2], inv), int.Parse(p[3], inv));
                case "path":
                    // "{MyDocuments}/Recordings": a special folder name in braces, then a relative path.
                    if (text.StartsWith("{") && text.IndexOf('}') > 0)
                    {
                        int end = text.IndexOf('}');
                        var folder = (System.Environment.SpecialFolder)Enum.Parse(typeof(System.Environment.SpecialFolder), text.Substring(1, end - 1));
                        string rest = text.Substring(end + 1).TrimStart('/', '\\');
                        string basePath = System.Environment.GetFolderPath(folder);
                        return rest.Length == 0 ? basePath : Path.Combine(basePath, rest.Replace('/', Path.DirectorySeparatorChar));
                    }
                    return text;
                default: return text;
            }
        }

        private static string TypeName(object value)
        {
            if (value is bool) return "bool";
            if (value is int) return "int";
            if (value is double) return "double";
            if (value is Color) return "color";
            if (value is string) return "string";
            return null;
        }

        private static string Format(object value)
        {
            if (value is Color c)
                return string.Join(",", c.A, c.R, c.G, c.B);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    // ---------------------------------------------------------------- screen recorder

    public enum ScreenRecorderFileFormat
    {
        Avi,
        Wmv,
        Windows_Media_Format,
        MP4,
    }

    public enum RecorderState
    {
        Stopped,
        Running,
    }

    public class CompressorInfo
    {
        public CompressorInfo(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Records a window to a video file. The stand-in's container is plain: a header line with
    /// format, codec, frame rate, size and cursor flag, then per frame a line
    /// "frame &lt;seconds&gt; &lt;width&gt;x&lt;height&gt; &lt;bytes&gt;" followed by that many bytes of PNG, a picture of the
    /// window's client area taken when the frame was added (scaled down to MaxWidth/MaxHeight).
    /// </summary>
    public static class ScreenRecorder
    {
        private static FileStream s_file;
        private static IntPtr s_window;
        private static System.Windows.Forms.Timer s_timer;
        private static DateTime s_startTime;
        private static bool s_realTime;

        public static event ExceptionEventHandler EncoderException;

        public static bool Enabled { get; set; } = true;
        public static RecorderState State { get; private set; }
        public static ScreenRecorderFileFormat FileFormat { get; set; } = ScreenRecorderFileFormat.MP4;
        public static string Compression { get; set; }
        public static int FrameRate { get; set; } = 20;
        public static int MaxWidth { get; set; }
        public static int MaxHeight { get; set; }
        public static double StartTime { get; set; }
        public static double StopTime { get; set; }
        public static bool IncludeMouseCursor { get; set; }
        public static long TotalFrames { get; private set; }
        public static long DroppedFrames { get; private set; }

        /// <summary>Seconds of video recorded so far.</summary>
        public static double CurrentTime
        {
            get { return FrameRate > 0 ? (double)TotalFrames / FrameRate : 0; }
        }

        public static CompressorInfo[] GetCompressors(ScreenRecorderFileFormat format)
        {
            switch (format)
            {
                case ScreenRecorderFileFormat.Avi: return new[] { new CompressorInfo("MJPG"), new CompressorInfo("XVID") };
                case ScreenRecorderFileFormat.Wmv:
                case ScreenRecorderFileFormat.Windows_Media_Format: return new[] { new CompressorInfo("WMV3") };
                default: return new[] { new CompressorInfo("H264") };
            }
        }

        /// <summary>Starts recording <paramref name="window"/> into <paramref name="fileName"/>; in real time a timer adds the frames.</summary>
        public static void Start(string fileName, IntPtr window, bool realTime)
        {
            if (State != RecorderState.Stopped)
                throw new InvalidOperationException("The recorder is already running.");
            s_file = new FileStream(fileName, FileMode.Create, FileAccess.Write);
            s_window = window;
            s_realTime = realTime;
            TotalFrames = 0;
            DroppedFrames = 0;
            s_startTime = DateTime.Now;
            Size size = FrameSize(WindowControl()?.ClientSize ?? Size.Empty);
            WriteLine(string.Format(CultureInfo.InvariantCulture, "frames format={0} codec={1} fps={2} size={3}x{4} cursor={5}",
                FileFormat, Compression, FrameRate, size.Width, size.Height, IncludeMouseCursor));
            State = RecorderState.Running;
            if (realTime && FrameRate > 0)
            {
                s_timer = new System.Windows.Forms.Timer { Interval = System.Math.Max(1, 1000 / FrameRate) };
                s_timer.Tick += (s, e) => AddFrame();
                s_timer.Start();
            }
        }

        /// <summary>Adds one frame: a picture of the recorded window.</summary>
        public static void AddFrame()
        {
            if (State != RecorderState.Running)
                return;
            try
            {
                if (s_realTime)
                {
                    // Frames a slow timer missed count as dropped.
                    long expected = (long)((DateTime.Now - s_startTime).TotalSeconds * FrameRate);
                    if (expected > TotalFrames + DroppedFrames + 1)
                        DroppedFrames = expected - TotalFrames - 1;
                }
                byte[] png = Picture(out Size size);
                WriteLine(string.Format(CultureInfo.InvariantCulture, "frame {0:0.000} {1}x{2} {3}", CurrentTime, size.Width, size.Height, png.Length));
                s_file.Write(png, 0, png.Length);
                TotalFrames++;
            }
            catch (Exception ex)
            {
                StopCore();
                HostEvent.Raise(EncoderException, null, new ExceptionEventArgs(ex));
            }
        }

        public static void Stop()
        {
            if (State == RecorderState.Stopped)
                return;
            StopCore();
        }

        private static void StopCore()
        {
            if (s_timer != null)
            {
                s_timer.Stop();
                s_timer.Dispose();
                s_timer = null;
            }
            s_file?.Dispose();
            s_file = null;
            State = RecorderState.Stopped;
        }

        private static void WriteLine(string line)
        {
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(line + "\n");
            s_file.Write(bytes, 0, bytes.Length);
        }

        private static System.Windows.Forms.Control WindowControl()
        {
            return s_window == IntPtr.Zero ? null : System.Windows.Forms.Control.FromHandle(s_window);
        }

        /// <summary>The window's size scaled down, keeping its proportions, to fit MaxWidth x MaxHeight (0 = no limit).</summary>
        private static Size FrameSize(Size size)
        {
            double scale = 1;
            if (MaxWidth > 0 && size.Width > MaxWidth)
                scale = (double)MaxWidth / size.Width;
            if (MaxHeight > 0 && size.Height * scale > MaxHeight)
                scale = (double)MaxHeight / size.Height;
            return new Size(System.Math.Max(1, (int)(size.Width * scale)), System.Math.Max(1, (int)(size.Height * scale)));
        }

        /// <summary>A window on screen is copied from the screen; one not shown is drawn into the picture.</summary>
        private static byte[] Picture(out Size size)
        {
            System.Windows.Forms.Control c = WindowControl();
            Size full = c != null && c.ClientSize.Width > 0 && c.ClientSize.Height > 0 ? c.ClientSize : new Size(1, 1);
            size = FrameSize(full);
            using (var shot = new Bitmap(full.Width, full.Height))
            using (var frame = new Bitmap(size.Width, size.Height))
            {
                if (c != null && c.Visible && c.FindForm()?.Visible == true)
                {
                    using (Graphics g = Graphics.FromImage(shot))
                        g.CopyFromScreen(c.PointToScreen(Point.Empty), Point.Empty, full);
                }
                else if (c != null)
                    c.DrawToBitmap(shot, new Rectangle(Point.Empty, full));
                using (Graphics g = Graphics.FromImage(frame))
                {
                    g.DrawImage(shot, new Rectangle(Point.Empty, size));
                    if (IncludeMouseCursor && c != null)
                    {
                        Point p = c.PointToClient(System.Windows.Forms.Control.MousePosition);
                        if (new Rectangle(Point.Empty, full).Contains(p))
                            System.Windows.Forms.Cursors.Arrow.Draw(g, new Rectangle((int)(p.X * size.Width / (double)full.Width), (int)(p.Y * size.Height / (double)full.Height), 16, 16));
                    }
                }
                using (var ms = new MemoryStream())
                {
                    frame.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    return ms.ToArray();
                }
            }
        }
    }
}
