// Host stand-in: station object model (stations, components, geometry, RAPID data, simulator) the add-in uses.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using ABB.Robotics.Math;
using RobotStudio.Services.RobApi;

namespace ABB.Robotics.RobotStudio.Stations
{

    /// <summary>Owned objects of a station object, also found by name.</summary>
    public class StationObjectCollection<T> : ProjectObjectCollection<T> where T : ProjectObject
    {
        public StationObjectCollection(ProjectObject owner) : base(owner)
        {
        }

        public T this[string name]
        {
            get { return this.FirstOrDefault(o => string.Equals(o.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (T item in items.ToList())
                Add(item);
        }
    }

    /// <summary>Objects referred to (not owned) by a project object, e.g. collision groups.</summary>
    public class ProjectObjectReferenceCollection<T> : Collection<T> where T : ProjectObject
    {
        public ProjectObjectReferenceCollection(ProjectObject owner)
        {
            Owner = owner;
        }

        public ProjectObject Owner { get; }

        protected override void InsertItem(int index, T item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            base.InsertItem(index, item);
            ProjectObject.RaiseChanged(Owner, ProjectObjectChangeType.ChildrenChanged);
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            ProjectObject.RaiseChanged(Owner, ProjectObjectChangeType.ChildrenChanged);
        }
    }

    public static class GraphicComponentExtensions
    {
        /// <summary>The components and, depth first, everything the child selector yields below them.</summary>
        public static IEnumerable<GraphicComponent> Descendants(this IEnumerable<GraphicComponent> components, Func<GraphicComponent, IEnumerable<GraphicComponent>> children)
        {
            foreach (GraphicComponent gc in components)
            {
                yield return gc;
                foreach (GraphicComponent d in children(gc).Descendants(children))
                    yield return d;
            }
        }
    }

    public interface IHasGraphicComponents
    {
        GraphicComponentCollection GraphicComponents { get; }
    }

    public interface IHasFrames
    {
        StationObjectCollection<Frame> Frames { get; }
    }

    public interface IHasTransform
    {
        Transform Transform { get; }
    }

    /// <summary>An object with a graphic representation in the 3D view.</summary>
    public interface IGfxObject : ABB.Robotics.GenericGraphics.IGfxObject
    {
        bool Visible { get; set; }
    }

    public interface IMechanismLink
    {
        Mechanism Mechanism { get; }
    }

    /// <summary>Pose of an object: a matrix local to its parent and the global one derived from it.</summary>
    public class Transform
    {
        private readonly ProjectObject _owner;
        private Matrix4 _matrix = Matrix4.Identity;

        public Transform(ProjectObject owner)
        {
            _owner = owner;
        }

        public Matrix4 Matrix
        {
            get { return _matrix; }
            set
            {
                // The product is a new matrix: the transform never shares its values with the caller's.
                Matrix4 old = _matrix;
                _matrix = Matrix4.Identity * value;
                Project.UndoContext.RecordChange(() => Matrix = old, () => Matrix = value);
                ProjectObject.RaiseChanged(_owner, ProjectObjectChangeType.Modify);
            }
        }

        public Matrix4 GlobalMatrix
        {
            get { return ParentGlobal * _matrix; }
            set { Matrix = ParentGlobal.Inverse() * value; }
        }

        private Matrix4 ParentGlobal
        {
            get
            {
                IHasTransform parent = _owner?.Parent as IHasTransform;
                return parent != null ? parent.Transform.GlobalMatrix : Matrix4.Identity;
            }
        }
    }

    // ---------------------------------------------------------------- station

    public class Station : Project, IHasGraphicComponents, IHasFrames, IHasTransform
    {
        private RsTask _activeTask;
        private RsTask _defaultTask;
        private ProjectObject _ucs;

        public Station()
        {
            Transform = new Transform(this);
            GraphicComponents = new GraphicComponentCollection(this);
            Frames = new StationObjectCollection<Frame>(this);
            CollisionSets = new StationObjectCollection<CollisionSet>(this);
            Attachments = new StationObjectCollection<Attachment>(this);
            Tags = new StationObjectCollection<ProjectObjectTag>(this);
            Irc5Controllers = new StationObjectCollection<RsIrc5Controller>(this);
            Cameras = new StationObjectCollection<Camera>(this);
            Markups = new StationObjectCollection<Markup>(this);
            Lights = new StationObjectCollection<Light>(this);
            ClipPlanes = new StationObjectCollection<ClipPlane>(this);
            ParticleSystems = new StationObjectCollection<ProjectObject>(this);
            PointClouds = new StationObjectCollection<PointCloud>(this);
            PhysicsConstraints = new StationObjectCollection<global::RobotStudio.API.Internal.PhysicsConstraint>(this);
            Documents = new StationObjectCollection<ProjectDocument>(this);
            Tasks = new StationObjectCollection<RsTask>(this);
        }

        /// <summary>The active project when it is a station; setting it activates the station.</summary>
        public static Station ActiveStation
        {
            get { return Project.ActiveProject as Station; }
            set { Project.ActiveProject = value; }
        }

        public Transform Transform { get; }
        public GraphicComponentCollection GraphicComponents { get; }
        public StationObjectCollection<Frame> Frames { get; }
        public StationObjectCollection<CollisionSet> CollisionSets { get; }
        public StationObjectCollection<Attachment> Attachments { get; }
        public StationObjectCollection<ProjectObjectTag> Tags { get; }
        public StationObjectCollection<RsIrc5Controller> Irc5Controllers { get; }
        public StationObjectCollection<Camera> Cameras { get; }
        public StationObjectCollection<Markup> Markups { get; }
        public StationObjectCollection<Light> Lights { get; }
        public StationObjectCollection<ClipPlane> ClipPlanes { get; }
        public StationObjectCollection<ProjectObject> ParticleSystems { get; }
        public StationObjectCollection<PointCloud> PointClouds { get; }
        public StationObjectCollection<global::RobotStudio.API.Internal.PhysicsConstraint> PhysicsConstraints { get; }
        public StationObjectCollection<ProjectDocument> Documents { get; }

        /// <summary>The station's own tasks (not owned by a controller).</summary>
        public StationObjectCollection<RsTask> Tasks { get; }

        /// <summary>The station task new station-level data goes to: the one set, else the first station task.</summary>
        public RsTask DefaultTask
        {
            get { return _defaultTask != null && _defaultTask.Parent == this ? _defaultTask : Tasks.FirstOrDefault(); }
            set
            {
                if (value != null && !Tasks.Contains(value))
                    Tasks.Add(value);
                _defaultTask = value;
                RaiseChanged(this, ProjectObjectChangeType.PropertyChange);
            }
        }

        public RsTask ActiveTask
        {
            get { return _activeTask ?? DefaultTask; }
            set
            {
                _activeTask = value;
                RaiseChanged(this, ProjectObjectChangeType.PropertyChange);
            }
        }

        /// <summary>The user coordinate system: a frame or a work object's object frame.</summary>
        public ProjectObject UCS
        {
            get { return _ucs; }
            set
            {
                _ucs = value;
                HostEvent.Raise(UCSChanged, this, EventArgs.Empty);
            }
        }

        public event EventHandler UCSChanged;

        /// <summary>Loads a station written by Save/SaveAs; the station is not activated.</summary>
        public static Station Load(string fileName)
        {
            return Load(fileName, true);
        }

        /// <summary>
        /// Loads a station (without the parts' geometry when <paramref name="loadGeometry"/> is false),
        /// asking through the project events about a lock, autosave data and linked libraries.
        /// </summary>
        public static Station Load(string fileName, bool loadGeometry)
        {
            Project.OnBeforeLoadProjectFile(fileName);
            bool locked;
            string source = ProjectFileLoading.BeforeLoad(fileName, out locked);
            XElement root;
            try
            {
                root = XDocument.Load(source).Root;
            }
            catch (System.Xml.XmlException ex)
            {
                // The host reports a file it cannot read as a station as an I/O failure.
                throw new IOException("'" + fileName + "' is not a station file.", ex);
            }
            ProjectObjectXml.CheckVersion(root, "Station");
            Station station;
            LibraryLocations.StationFolder = Path.GetDirectoryName(Path.GetFullPath(fileName));
            try
            {
                station = ProjectObjectXml.Read<Station>(root);
            }
            finally
            {
                LibraryLocations.StationFolder = null;
            }
            LibraryLocations.ResolveSystemPaths(station, Path.GetDirectoryName(Path.GetFullPath(fileName)));
            // The host starts the station's controllers: each started one is connected to its system folder.
            foreach (RsIrc5Controller controller in station.Irc5Controllers.Where(c => c.SystemState == SystemState.Started))
                controller.ControllerConnection = new ControllerConnection(new RobControllerConnection(controller.SystemId, controller.SystemPath));
            if (!loadGeometry)
                ProjectFileLoading.RemoveGeometry(station);
            station.FileName = Path.GetFullPath(fileName);
            if (string.IsNullOrEmpty(station.Name))
                station.Name = Path.GetFileNameWithoutExtension(fileName);
            station.ReadOnly = locked;
            station.IsDirty = source != fileName;
            if (!locked)
                ProjectFileLoading.TakeLock(station);
            Solution.ActiveSolutionFolder = ProjectFileLoading.SolutionFolderOf(station.FileName);
            return station;
        }

        public override bool Save()
        {
            if (!base.Save())
                return false;
            ProjectFileLoading.DeleteAutoSave(FileName);
            return true;
        }

        public override bool SaveAs(string fileName)
        {
            base.SaveAs(fileName);
            FileName = Path.GetFullPath(fileName);
            ReadOnly = false;
            ProjectFileLoading.DeleteAutoSave(FileName);
            ProjectFileLoading.TakeLock(this);
            Solution.ActiveSolutionFolder = ProjectFileLoading.SolutionFolderOf(FileName) ?? Solution.ActiveSolutionFolder;
            return true;
        }

        public override bool Close()
        {
            ProjectFileLoading.ReleaseLock(this);
            if (FileName != null && Solution.ActiveSolutionFolder != null && ProjectFileLoading.SolutionFolderOf(FileName) == Solution.ActiveSolutionFolder)
                Solution.ActiveSolutionFolder = null;
            return base.Close();
        }

        protected internal override void WriteFile(string fileName)
        {
            new XDocument(ProjectObjectXml.Write(this)).Save(fileName);
        }
    }

    // ---------------------------------------------------------------- components and geometry

    public class GraphicComponent : ProjectObject, IHasTransform, IGfxObject
    {
        private bool _visible = true;
        private global::RobotStudio.Services.Physics.PhysicsMotionControl _motionControl;

        public GraphicComponent()
        {
            Transform = new Transform(this);
        }

        public Transform Transform { get; }
        public GraphicComponentLibrary Library { get; internal set; }
        public ClipPlane ClipPlane { get; set; }
        public global::RobotStudio.Services.Physics.PhysicsMotionControl PhysicsMotionControl
        {
            get { return _motionControl; }
            set
            {
                _motionControl = value;
                global::RobotStudio.Services.Physics.PhysicsService.RaiseComponentMotionControlChanged(this);
            }
        }

        public bool Highlighted { get; private set; }

        public bool Visible
        {
            get { return _visible; }
            set
            {
                _visible = value;
                RaiseChanged(this, ProjectObjectChangeType.StateChanged);
            }
        }

        /// <summary>The component's own child components (none for a plain component).</summary>
        public IEnumerable<GraphicComponent> ChildInstances
        {
            get { return (this as IHasGraphicComponents)?.GraphicComponents ?? Enumerable.Empty<GraphicComponent>(); }
        }

        public void Highlight(bool highlight)
        {
            Highlighted = highlight;
        }

        /// <summary>Makes the component a library: a new library project that holds this component's definition.</summary>
        public GraphicComponentLibrary MoveDefinitionToLibrary()
        {
            var lib = new GraphicComponentLibrary { Name = Name };
            lib.RootComponent = this;
            Library = lib;
            RaiseChanged(this, ProjectObjectChangeType.StateChanged);
            return lib;
        }

        public void DisconnectFromLibrary()
        {
            Library = null;
            RaiseChanged(this, ProjectObjectChangeType.StateChanged);
        }

        public DocumentInfo GetDocumentInfo()
        {
            return Library?.DocumentInfo;
        }

        public virtual ProjectObject Copy()
        {
            var copy = (GraphicComponent)Activator.CreateInstance(GetType());
            copy.Name = Name;
            copy.Transform.Matrix = Transform.Matrix;
            copy.Visible = Visible;
            copy.Library = Library;
            var children = this as IHasGraphicComponents;
            if (children != null)
            {
                foreach (GraphicComponent child in children.GraphicComponents)
                    ((IHasGraphicComponents)copy).GraphicComponents.Add((GraphicComponent)child.Copy());
            }
            var frames = this as IHasFrames;
            if (frames != null)
            {
                foreach (Frame f in frames.Frames)
                    ((IHasFrames)copy).Frames.Add(f.Copy());
            }
            return copy;
        }
    }

    public class GraphicComponentCollection : StationObjectCollection<GraphicComponent>
    {
        public GraphicComponentCollection(ProjectObject owner) : base(owner)
        {
        }

        /// <summary>Removes a component; with dispose the component is also told it is gone.</summary>
        public bool Remove(GraphicComponent component, bool dispose)
        {
            bool removed = Remove(component);
            if (removed && dispose)
                ProjectObject.RaiseChanged(component, ProjectObjectChangeType.Disposing);
            return removed;
        }
    }

    public class GraphicComponentGroup : GraphicComponent, IHasGraphicComponents, IHasFrames
    {
        public GraphicComponentGroup()
        {
            GraphicComponents = new GraphicComponentCollection(this);
            Frames = new StationObjectCollection<Frame>(this);
        }

        public GraphicComponentCollection GraphicComponents { get; }
        public StationObjectCollection<Frame> Frames { get; }
    }

    public class SmartComponent : GraphicComponentGroup
    {
        public bool IsProtected { get; set; }
        public string Description { get; set; }

        /// <summary>A base smart component of the host's own library: it keeps its library link.</summary>
        public bool IsBaseComponent { get; set; }
    }

    public class Mechanism : GraphicComponent, IHasGraphicComponents, IHasFrames
    {
        public Mechanism()
        {
            GraphicComponents = new GraphicComponentCollection(this);
            Frames = new StationObjectCollection<Frame>(this);
        }

        public GraphicComponentCollection GraphicComponents { get; }
        public StationObjectCollection<Frame> Frames { get; }
        public MechanismType MechanismType { get; set; }

        /// <summary>The RAPID task that moves this mechanism, if any.</summary>
        public RsTask Task { get; set; }
    }

    public enum MechanismType
    {
        SerialDevice,
        TooldataProvider,
        HeadReorientator,
        Track,
        ExternalAxis,
        Conveyor,
        Other
    }

    public class PartMechanismLink : Part, IMechanismLink
    {
        public Mechanism Mechanism { get { return Parent as Mechanism; } }
    }

    public class GroupMechanismLink : GraphicComponentGroup, IMechanismLink
    {
        public Mechanism Mechanism { get { return Parent as Mechanism; } }
    }

    public class Part : GraphicComponent
    {
        public Part()
        {
            Bodies = new StationObjectCollection<Body>(this);
            Mesh = new PartMesh();
        }

        public StationObjectCollection<Body> Bodies { get; }
        public PartMesh Mesh { get; }

        /// <summary>The geometry file the part was imported from (linked geometry).</summary>
        public string Source { get; set; }
        public DateTime SourceDateTime { get; set; }

        public bool HasGeometry
        {
            get { return Bodies.Count > 0; }
        }

        /// <summary>
        /// Loads a part from a geometry file with the built-in converter for its extension; a file
        /// no converter reads gives a part with one body named after the file.
        /// </summary>
        public static Part Load(string fileName)
        {
            string ext = Path.GetExtension(fileName);
            GraphicConverter conv = GraphicConverter.BuiltIn.FirstOrDefault(c => c.SupportsImport && c.Extensions.Contains(ext, StringComparer.OrdinalIgnoreCase));
            Part part = conv != null ? conv.Import(fileName) : new Part();
            part.Name = Path.GetFileNameWithoutExtension(fileName);
            part.SourceDateTime = File.GetLastWriteTimeUtc(fileName);
            if (part.Bodies.Count == 0)
                part.Bodies.Add(new Body { Name = part.Name });
            return part;
        }

        public override ProjectObject Copy()
        {
            var copy = (Part)base.Copy();
            copy.Source = Source;
            copy.SourceDateTime = SourceDateTime;
            foreach (Body b in Bodies)
                copy.Bodies.Add((Body)b.Copy());
            return copy;
        }
    }

    public class GeoPart : Part
    {
    }

    /// <summary>The tessellated graphics of a part, one mesh per detail level.</summary>
    public class PartMesh
    {
        private readonly Dictionary<DetailLevels, MeshPart> _meshes = new Dictionary<DetailLevels, MeshPart>();

        public MeshPart this[DetailLevels level]
        {
            get { MeshPart m; return _meshes.TryGetValue(level, out m) ? m : null; }
            set { _meshes[level] = value; }
        }

        public int Revision { get; private set; }

        /// <summary>Drops empty meshes and counts the rebuild.</summary>
        public void Rebuild()
        {
            foreach (var key in _meshes.Where(kv => kv.Value == null || kv.Value.Bodies.Count == 0).Select(kv => kv.Key).ToList())
                _meshes.Remove(key);
            Revision++;
        }
    }

    public class MeshPart
    {
        public List<Body> Bodies { get; } = new List<Body>();
    }

    public enum DetailLevels
    {
        Coarse,
        Medium,
        Fine
    }

    public class Body : ProjectObject, IHasTransform
    {
        public Body()
        {
            Transform = new Transform(this);
        }

        public Transform Transform { get; }
        public List<Shell> Shells { get; } = new List<Shell>();

        public ProjectObject Copy()
        {
            var copy = new Body { Name = Name };
            copy.Transform.Matrix = Transform.Matrix;
            foreach (Shell s in Shells)
            {
                var sc = new Shell();
                foreach (Face f in s.Faces)
                    sc.Faces.Add(new Face { Name = f.Name, Body = copy });
                foreach (Wire w in s.Wires)
                    sc.Wires.Add(new Wire { Name = w.Name, Body = copy });
                copy.Shells.Add(sc);
            }
            return copy;
        }
    }

    public class Shell
    {
        public List<Face> Faces { get; } = new List<Face>();
        public List<Wire> Wires { get; } = new List<Wire>();
    }

    public class Face : ProjectObject, global::RobotStudio.API.Internal.IGeometryObject
    {
        public Body Body { get; set; }
    }

    public class Wire : ProjectObject, global::RobotStudio.API.Internal.IGeometryObject
    {
        public Body Body { get; set; }
    }

    public class Frame : ProjectObject, IHasTransform
    {
        private bool _visible = true;

        public Frame()
        {
            Name = "Frame";
            Transform = new Transform(this);
            FrameSize = 0.1;
        }

        public Transform Transform { get; }
        public double FrameSize { get; set; }
        public bool ShowName { get; set; }

        internal Frame Copy()
        {
            var copy = new Frame { Name = Name, FrameSize = FrameSize, ShowName = ShowName, Visible = Visible };
            copy.Transform.Matrix = Transform.Matrix;
            return copy;
        }

        public bool Visible
        {
            get { return _visible; }
            set
            {
                _visible = value;
                RaiseChanged(this, ProjectObjectChangeType.StateChanged);
            }
        }
    }

    public class CollisionSet : ProjectObject
    {
        public CollisionSet()
        {
            FirstGroup = new ProjectObjectReferenceCollection<GraphicComponent>(this);
            SecondGroup = new ProjectObjectReferenceCollection<GraphicComponent>(this);
            Active = true;
        }

        public bool Active { get; set; }
        public ProjectObjectReferenceCollection<GraphicComponent> FirstGroup { get; }
        public ProjectObjectReferenceCollection<GraphicComponent> SecondGroup { get; }
    }

    public enum CollisionSetObjectType
    {
        A,
        B
    }

    public class Attachment : ProjectObject
    {
        public ProjectObject AttachmentParent { get; set; }
        public ProjectObject AttachmentChild { get; set; }
    }

    public class Camera : ProjectObject
    {
    }

    public class Markup : ProjectObject
    {
        public string Text { get; set; }
    }

    public class Light : ProjectObject
    {
        public LightType Type { get; set; }
        public bool Enabled { get; set; } = true;
    }

    public enum LightType
    {
        Default,
        Directional,
        Point,
        Spot
    }

    public class ClipPlane : ProjectObject, IHasTransform
    {
        public ClipPlane()
        {
            Transform = new Transform(this);
        }

        public Transform Transform { get; }
    }

    public class PointCloud : ProjectObject
    {
        public string Source { get; set; }
    }

    public class Cable : GraphicComponent
    {
        public List<CableSegment> Segments { get; } = new List<CableSegment>();
    }

    public class CableSegment
    {
        public ProjectObject AttachedTo { get; set; }
    }

    public class RigidBodyInformation
    {
        public double Mass { get; set; }
        public double Velocity { get; set; }
    }

    /// <summary>A named set of station objects; the members stay where they are.</summary>
    public class ProjectObjectTag : ProjectObject
    {
        private readonly List<ProjectObject> _objects = new List<ProjectObject>();
        private bool _visible = true;

        public ProjectObjectTag()
        {
            Name = "Tag";
        }

        public bool Visible
        {
            get { return _visible; }
            set
            {
                if (_visible == value)
                    return;
                _visible = value;
                foreach (ProjectObject obj in _objects)
                    obj.SetHiddenByTag(this, !value);
                RaiseChanged(this, ProjectObjectChangeType.StateChanged);
            }
        }

        public ProjectObject[] GetObjects()
        {
            return _objects.ToArray();
        }

        public bool ContainsObject(ProjectObject obj)
        {
            return _objects.Contains(obj);
        }

        public void AddObject(ProjectObject obj)
        {
            if (obj == null || _objects.Contains(obj))
                return;
            _objects.Add(obj);
            if (!_visible)
                obj.SetHiddenByTag(this, true);
            Project.UndoContext.RecordChange(() => RemoveObject(obj), () => AddObject(obj));
            RaiseChanged(this, ProjectObjectChangeType.PropertyChange);
        }

        public void AddObjects(IEnumerable<ProjectObject> objects)
        {
            foreach (ProjectObject obj in objects)
                AddObject(obj);
        }

        public void RemoveObject(ProjectObject obj)
        {
            if (!_objects.Remove(obj))
                return;
            obj.SetHiddenByTag(this, false);
            Project.UndoContext.RecordChange(() => AddObject(obj), () => RemoveObject(obj));
            RaiseChanged(this, ProjectObjectChangeType.PropertyChange);
        }
    }

    // ---------------------------------------------------------------- conveyors

    public class Conveyor : GraphicComponentGroup
    {
        public Conveyor()
        {
            Layout = new ConveyorLayout(this);
        }

        public ConveyorLayout Layout { get; }
    }

    public class ConveyorLayout
    {
        public ConveyorLayout(Conveyor conveyor)
        {
            ConveyorConnections = new StationObjectCollection<ConveyorConnection>(conveyor);
        }

        public ConveyorObjectSource ObjectSource { get; set; }
        public StationObjectCollection<ConveyorConnection> ConveyorConnections { get; }
    }

    public class ConveyorConnection : ProjectObject
    {
        public ProjectObject ConnectedObject { get; set; }

        public string GetTooltip()
        {
            return ConnectedObject != null ? Name + " -> " + ConnectedObject.Name : Name;
        }
    }

    public class ConveyorObjectSource : ProjectObject
    {
        private readonly List<ConveyorObjectPrototype> _children = new List<ConveyorObjectPrototype>();

        public IEnumerable<ConveyorObjectPrototype> Children
        {
            get { return _children; }
        }

        /// <summary>Adds a component as a new object prototype of the source.</summary>
        public ConveyorObjectPrototype AddPart(GraphicComponent component)
        {
            var proto = new ConveyorObjectPrototype { Name = component.Name, GraphicComponent = component };
            proto.Parent = this;
            _children.Add(proto);
            RaiseChanged(this, ProjectObjectChangeType.ChildrenChanged);
            return proto;
        }
    }

    public class ConveyorObjectPrototype : ProjectObject
    {
        public GraphicComponent GraphicComponent { get; set; }
        public double Pitch { get; set; }
    }

    public class ConveyorObject : GraphicComponent
    {
    }

    // ---------------------------------------------------------------- libraries

    public class GraphicComponentLibrary : Project
    {
        private GraphicComponent _root;

        /// <summary>The component this library defines (a child of the library).</summary>
        public GraphicComponent RootComponent
        {
            get { return _root; }
            set
            {
                _root = value;
                if (value != null && value.Parent == null)
                    value.Parent = this;
            }
        }

        /// <summary>Loads a library written by SaveAs; the loaded definition is read-only.</summary>
        public static GraphicComponentLibrary Load(string fileName)
        {
            Project.OnBeforeLoadProjectFile(fileName);
            XElement root = XDocument.Load(fileName).Root;
            ProjectObjectXml.CheckVersion(root, "Library");
            var lib = ProjectObjectXml.Read<GraphicComponentLibrary>(root);
            lib.FileName = Path.GetFullPath(fileName);
            lib.ReadOnly = true;
            lib.IsDirty = false;
            if (lib.RootComponent != null)
                lib.RootComponent.Library = lib;
            return lib;
        }

        protected internal override void WriteFile(string fileName)
        {
            new XDocument(ProjectObjectXml.Write(this)).Save(fileName);
        }
    }

    /// <summary>Builds library variants from a template file next to a library.</summary>
    public static class LibraryCompiler
    {
        public class Options
        {
            public bool RemoveGeometry { get; set; }
            public bool OptimizeGraphics { get; set; }
        }

        /// <summary>
        /// Looks up <paramref name="fileName"/> in the template (an element with name="..." and
        /// source="..." relative to the template); copies the source to the output folder under that name.
        /// </summary>
        public static bool CompileVariant(string templateFile, string fileName, string outputFolder, Options options, object progress)
        {
            // The options and progress arguments are ignored in this stub, and the source file is
            // copied unchanged, whereas the host builds the variant according to the options
            // given.
            XDocument doc = XDocument.Load(templateFile);
            XElement variant = doc.Descendants().FirstOrDefault(e =>
                string.Equals((string)e.Attribute("name"), fileName, StringComparison.OrdinalIgnoreCase) && e.Attribute("source") != null);
            if (variant == null)
                return false;
            string source = Path.Combine(Path.GetDirectoryName(templateFile), (string)variant.Attribute("source"));
            if (!File.Exists(source))
                return false;
            File.Copy(source, Path.Combine(outputFolder, fileName), true);
            return true;
        }
    }

    [Flags]
    public enum GeoImportOptions
    {
        None = 0,
        NoPartMerge = 1,
        ImportHidden = 2,
        LinkGeometry = 4,
        SurfaceModel = 8
    }

    // ---------------------------------------------------------------- geometry converters

    /// <summary>A geometry file format; the converter service lists the built-in ones.</summary>
    public class GraphicConverter
    {
        private CancellationToken _cancellationToken;

        public GraphicConverter(string displayName, string[] extensions, bool supportsImport, bool supportsExport)
        {
            DisplayName = displayName;
            Extensions = extensions;
            SupportsImport = supportsImport;
            SupportsExport = supportsExport;
        }

        /// <summary>The converters of the stand-in host.</summary>
        public static IEnumerable<GraphicConverter> BuiltIn { get; } = new GraphicConverter[] { new StlConverter() };

        public string DisplayName { get; }

        /// <summary>File extensions with the dot, e.g. ".stl".</summary>
        public string[] Extensions { get; }
        public bool SupportsImport { get; }
        public bool SupportsExport { get; }

        public string FileFormatFilter
        {
            get
            {
                string patterns = string.Join(";", Extensions.Select(e => "*" + e));
                return DisplayName + " (" + patterns + ")|" + patterns;
            }
        }

        protected CancellationToken CancellationToken
        {
            get { return _cancellationToken; }
        }

        public virtual bool CanExport(ProjectObject obj)
        {
            return SupportsExport && (obj is Station || obj is GraphicComponent || obj is Body);
        }

        public virtual string GetExportFilter(ProjectObject obj)
        {
            return FileFormatFilter;
        }

        public virtual IEnumerable<string> GetExportExtensions(ProjectObject obj)
        {
            return Extensions;
        }

        public virtual bool SupportsCancel()
        {
            return true;
        }

        public void SetCancellationToken(CancellationToken token)
        {
            _cancellationToken = token;
        }

        public virtual Part Import(string fileName)
        {
            throw new NotSupportedException(DisplayName + " files cannot be imported.");
        }

        public virtual void Export(ProjectObject obj, string fileName, GraphicExportSettings settings)
        {
            throw new NotSupportedException(DisplayName + " files cannot be exported.");
        }

        /// <summary>The bodies below an object (the object itself if it is a body).</summary>
        protected static IEnumerable<Body> BodiesOf(ProjectObject obj, bool includeInvisible)
        {
            if (obj is Body)
                return new[] { (Body)obj };
            var gc = obj as GraphicComponent;
            if (gc != null && !gc.Visible && !includeInvisible)
                return Enumerable.Empty<Body>();
            var part = obj as Part;
            IEnumerable<Body> own = part != null ? part.Bodies : Enumerable.Empty<Body>();
            var children = (obj as IHasGraphicComponents)?.GraphicComponents ?? Enumerable.Empty<GraphicComponent>();
            return own.Concat(children.SelectMany(c => BodiesOf(c, includeInvisible))).ToList();
        }
    }

    /// <summary>ASCII STL stand-in: each "solid NAME" ... "endsolid" block is one body.</summary>
    public class StlConverter : GraphicConverter
    {
        public StlConverter() : base("STL", new[] { ".stl" }, true, true)
        {
        }

        public override Part Import(string fileName)
        {
            var part = new Part { Name = Path.GetFileNameWithoutExtension(fileName) };
            // Only the solid lines are read in this stub and facet lines are skipped, so imported
            // bodies hold no geometry, unlike an STL import in the host, which builds triangles
            // from the facets.
            foreach (string line in File.ReadLines(fileName))
            {
                CancellationToken.ThrowIfCancellationRequested();
                string l = line.Trim();
                if (l.StartsWith("solid", StringComparison.OrdinalIgnoreCase))
                {
                    string name = l.Substring(5).Trim();
                    part.Bodies.Add(new Body { Name = name.Length > 0 ? name : part.Name });
                }
            }
            return part;
        }

        public override void Export(ProjectObject obj, string fileName, GraphicExportSettings settings)
        {
            bool invisible = (settings as GenericGraphicExportSettings)?.IncludeInvisibleObjects ?? false;
            using (var w = new StreamWriter(fileName))
            {
                // Each body is written as an empty solid with no facet lines in this stub, whereas
                // an STL export writes one facet per triangle of the body's geometry.
                foreach (Body b in BodiesOf(obj, invisible))
                {
                    CancellationToken.ThrowIfCancellationRequested();
                    w.WriteLine("solid " + b.Name);
                    w.WriteLine("endsolid " + b.Name);
                }
            }
        }
    }

    public class GraphicExportSettings
    {
    }

    public class GenericGraphicExportSettings : GraphicExportSettings
    {
        public double Scale { get; set; } = 1.0;
        public bool IncludeInvisibleObjects { get; set; }
        public bool LeftHandedMatrices { get; set; }
    }

    [Flags]
    public enum ScreenshotOptions
    {
        None = 0,
        Background = 1,
        Floor = 2,
        Frames = 4,
        All = Background | Floor | Frames
    }

    // ---------------------------------------------------------------- station documents

    public enum ProjectDocumentType
    {
        File,
        Folder,
        EmbeddedFile
    }

    [Flags]
    public enum ProjectDocumentFlags
    {
        None = 0,
        ReadOnly = 1,
        PackAndGo = 2,
        Recursive = 4
    }

    /// <summary>A document of a station: a file or folder reference, or a file embedded in the station.</summary>
    public class ProjectDocument : ProjectObject
    {
        private byte[] _data;
        private ProjectDocumentFlags _flags;
        private DateTime _embeddedChange;

        public ProjectDocument(string path, ProjectDocumentType type)
        {
            Url = path;
            Type = type;
            Name = Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        }

        public ProjectDocument(string name, byte[] data)
        {
            Name = name;
            Type = ProjectDocumentType.EmbeddedFile;
            _data = data ?? new byte[0];
            _embeddedChange = DateTime.Now;
        }

        public string Url { get; }
        public ProjectDocumentType Type { get; }

        public ProjectDocumentFlags Flags
        {
            get { return _flags; }
            set
            {
                _flags = value;
                RaiseChanged(this, ProjectObjectChangeType.PropertyChange);
            }
        }

        public bool Available
        {
            get
            {
                switch (Type)
                {
                    case ProjectDocumentType.EmbeddedFile:
                        return _data != null;
                    case ProjectDocumentType.File:
                        return File.Exists(Url);
                    default:
                        return System.IO.Directory.Exists(Url);
                }
            }
        }

        public DateTime? LastChange
        {
            get
            {
                if (Type == ProjectDocumentType.EmbeddedFile)
                    return _embeddedChange;
                if (Type == ProjectDocumentType.File && File.Exists(Url))
                    return File.GetLastWriteTime(Url);
                if (System.IO.Directory.Exists(Url))
                    return System.IO.Directory.GetLastWriteTime(Url);
                return null;
            }
        }

        public long Size
        {
            get
            {
                if (Type == ProjectDocumentType.EmbeddedFile)
                    return _data.LongLength;
                return Type == ProjectDocumentType.File && File.Exists(Url) ? new FileInfo(Url).Length : 0;
            }
        }

        public byte[] GetData()
        {
            if (Type == ProjectDocumentType.EmbeddedFile)
                return (byte[])_data.Clone();
            return File.ReadAllBytes(Url);
        }

        public void SetData(byte[] data)
        {
            if (Type != ProjectDocumentType.EmbeddedFile)
                throw new InvalidOperationException("Only an embedded document holds data.");
            _data = data ?? new byte[0];
            _embeddedChange = DateTime.Now;
            RaiseChanged(this, ProjectObjectChangeType.Modify);
        }
    }

    // ---------------------------------------------------------------- controllers and RAPID

    public enum SystemState
    {
        Stopped,
        Starting,
        Started,
        Running,
        RcsOnlyMode,
        SystemFailure
    }

    /// <summary>The link between a station controller and its running (virtual) controller.</summary>
    public class ControllerConnection
    {
        public ControllerConnection(RobControllerConnection robConnection)
        {
            RobConnection = robConnection;
        }

        public RobControllerConnection RobConnection { get; }
    }

    public class RsIrc5Controller : ProjectObject
    {
        public RsIrc5Controller()
        {
            Tasks = new StationObjectCollection<RsTask>(this);
            MechanicalUnits = new StationObjectCollection<RsMechanicalUnit>(this);
        }

        public StationObjectCollection<RsTask> Tasks { get; }
        public StationObjectCollection<RsMechanicalUnit> MechanicalUnits { get; }

        /// <summary>The I/O signals of the controller's system (none until a system defines them).</summary>
        public List<RsSignal> IOSignals { get; } = new List<RsSignal>();
        public string SystemId { get; set; }
        public string SystemPath { get; set; }
        public SystemState SystemState { get; set; }

        /// <summary>Set while the controller's system runs; null otherwise.</summary>
        public ControllerConnection ControllerConnection { get; set; }

        /// <summary>The mechanical units of the task's controller that the task moves.</summary>
        public static RsMechanicalUnit[] FindMechanicalUnitsByTask(RsTask task)
        {
            var ctrl = task?.Parent as RsIrc5Controller;
            if (ctrl == null)
                return new RsMechanicalUnit[0];
            return ctrl.MechanicalUnits.Where(mu => mu.Task == task).ToArray();
        }
    }

    public class RsSignal
    {
        public RsSignal(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public double Value { get; set; }
    }

    public class RsMechanicalUnit : ProjectObject
    {
        public MechanicalUnitType MechanicalUnitType { get; set; }
        public Mechanism Mechanism { get; set; }
        public RsTask Task { get; set; }
    }

    public enum MechanicalUnitType
    {
        Normal,
        TcpRobot,
        GeneralExternalAxis,
        TrackMotion
    }

    public class RsTask : ProjectObject
    {
        private RsWorkObject _activeWorkObject;
        private RsToolData _activeTool;
        private RsPathProcedure _activePathProcedure;

        public RsTask()
        {
            DataDeclarations = new StationObjectCollection<RsDataDeclaration>(this);
            PathProcedures = new StationObjectCollection<RsPathProcedure>(this);
            Targets = new StationObjectCollection<RsTarget>(this);
            InstructionDescriptions = new InstructionDescriptionCollection();
            EntryPoint = "main";
        }

        public Mechanism Mechanism { get; set; }
        public string EntryPoint { get; set; }
        public StationObjectCollection<RsDataDeclaration> DataDeclarations { get; }
        public StationObjectCollection<RsPathProcedure> PathProcedures { get; }
        public StationObjectCollection<RsTarget> Targets { get; }
        public InstructionDescriptionCollection InstructionDescriptions { get; }

        public RsWorkObject ActiveWorkObject
        {
            get { return _activeWorkObject; }
            set { _activeWorkObject = value; RaiseChanged(this, ProjectObjectChangeType.PropertyChange); }
        }

        public RsToolData ActiveTool
        {
            get { return _activeTool; }
            set { _activeTool = value; RaiseChanged(this, ProjectObjectChangeType.PropertyChange); }
        }

        public RsPathProcedure ActivePathProcedure
        {
            get { return _activePathProcedure; }
            set { _activePathProcedure = value; RaiseChanged(this, ProjectObjectChangeType.PropertyChange); }
        }

        public RsTarget[] FindTargetsByRobTarget(RsRobTarget robTarget)
        {
            return Targets.Where(t => t.RobTarget == robTarget).ToArray();
        }

        public RsTarget[] FindTargetsByWorkObject(RsWorkObject workObject)
        {
            return Targets.Where(t => t.WorkObject == workObject).ToArray();
        }

        public RsDataDeclaration[] FindDataDeclarationsByType(Type type)
        {
            return DataDeclarations.Where(type.IsInstanceOfType).ToArray();
        }

        /// <summary>A declaration seen from a module: the module's own (local or not) first, then a global one.</summary>
        public RsDataDeclaration FindDataDeclarationFromModuleScope(string name, string moduleName)
        {
            return FindInScope(DataDeclarations, name, moduleName, d => d.ModuleName, d => d.Local);
        }

        public RsPathProcedure FindPathProcedureFromModuleScope(string name, string moduleName)
        {
            return FindInScope(PathProcedures, name, moduleName, p => p.ModuleName, p => p.Local);
        }

        /// <summary>A RAPID identifier (letter first, then letters, digits or '_', at most 32) not yet used in the task.</summary>
        public bool IsValidRapidNameInTaskScope(string name)
        {
            // Reserved RAPID words cannot be used as names in RAPID, but this stub does not reject
            // them; only length, characters and clashes with existing names in the task are
            // checked.
            if (string.IsNullOrEmpty(name) || name.Length > 32 || !IsAsciiLetter(name[0]))
                return false;
            if (!name.All(c => IsAsciiLetter(c) || char.IsDigit(c) || c == '_'))
                return false;
            return !DataDeclarations.Any(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase))
                && !PathProcedures.Any(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public override string ToString()
        {
            return Name;
        }

        private static bool IsAsciiLetter(char c)
        {
            return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');
        }

        private static T FindInScope<T>(IEnumerable<T> items, string name, string moduleName, Func<T, string> module, Func<T, bool> local) where T : ProjectObject
        {
            var named = items.Where(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase)).ToList();
            return named.FirstOrDefault(i => string.Equals(module(i), moduleName, StringComparison.OrdinalIgnoreCase))
                ?? named.FirstOrDefault(i => !local(i));
        }
    }

    public class RsInstructionDescription
    {
        public RsInstructionDescription(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class RsMoveInstructionDescription : RsInstructionDescription
    {
        public RsMoveInstructionDescription(string name, MotionType motionType) : base(name)
        {
            MotionType = motionType;
        }

        public MotionType MotionType { get; }
    }

    public class InstructionDescriptionCollection : Collection<RsInstructionDescription>
    {
        public InstructionDescriptionCollection()
        {
            // Only these four move instructions are described in this stub, whereas the host
            // describes the instructions that the task's controller system provides.
            Add(new RsMoveInstructionDescription("MoveJ", MotionType.Joint));
            Add(new RsMoveInstructionDescription("MoveAbsJ", MotionType.Joint));
            Add(new RsMoveInstructionDescription("MoveL", MotionType.Linear));
            Add(new RsMoveInstructionDescription("MoveC", MotionType.Circular));
        }

        public RsInstructionDescription this[string name]
        {
            get { return this.FirstOrDefault(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }
    }

    public enum MotionType
    {
        NotDefined,
        Joint,
        Linear,
        Circular
    }

    public class RsDataDeclaration : ProjectObject
    {
        public bool Local { get; set; }
        public string ModuleName { get; set; } = "Module1";

        public virtual ProjectObject Copy()
        {
            var copy = (RsDataDeclaration)MemberwiseClone();
            copy.Parent = null;
            return copy;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class RsRobTarget : RsDataDeclaration
    {
        public ConfigurationStatus ConfigurationStatus { get; set; } = ConfigurationStatus.NotVerified;
    }

    public enum ConfigurationStatus
    {
        NotVerified,
        Verified,
        NoSolutions
    }

    public class RsJointTarget : RsDataDeclaration
    {
    }

    public class RsToolData : RsDataDeclaration
    {
    }

    public class RsWorkObject : RsDataDeclaration
    {
        public RsWorkObject()
        {
            ObjectFrame = new Frame { Name = "ObjectFrame" };
            ObjectFrame.Parent = this;
        }

        public Frame ObjectFrame { get; private set; }
        public bool RobotHold { get; set; }
        public bool UserFrameProgrammed { get; set; } = true;
        public string UserFrameMechanicalUnit { get; set; }

        /// <summary>Move instructions of the task whose WObj argument names this work object.</summary>
        public RsInstruction[] GetReferencingInstructions()
        {
            var task = Parent as RsTask;
            if (task == null)
                return new RsInstruction[0];
            return task.PathProcedures.SelectMany(p => p.Instructions).OfType<RsMoveInstruction>()
                .Where(i => string.Equals(i.GetWObjArgument()?.Value, Name, StringComparison.OrdinalIgnoreCase))
                .ToArray<RsInstruction>();
        }

        public override ProjectObject Copy()
        {
            var copy = (RsWorkObject)base.Copy();
            copy.ObjectFrame = new Frame { Name = ObjectFrame.Name };
            copy.ObjectFrame.Parent = copy;
            return copy;
        }
    }

    /// <summary>A target in a task: a robtarget placed in a work object.</summary>
    public class RsTarget : ProjectObject, IHasTransform
    {
        private RsWorkObject _workObject;
        private RsRobTarget _robTarget;

        public RsTarget()
        {
            Transform = new Transform(this);
        }

        public RsTarget(RsWorkObject workObject, RsRobTarget robTarget) : this()
        {
            _workObject = workObject;
            RobTarget = robTarget;
            Name = robTarget?.Name;
        }

        public Transform Transform { get; }

        public RsRobTarget RobTarget
        {
            get { return _robTarget; }
            set
            {
                RsRobTarget old = _robTarget;
                _robTarget = value;
                if (old != value)
                    Project.UndoContext.RecordChange(() => RobTarget = old, () => RobTarget = value);
            }
        }

        /// <summary>The work object the target is placed in; a change is undoable and reported.</summary>
        public RsWorkObject WorkObject
        {
            get { return _workObject; }
            set
            {
                RsWorkObject old = _workObject;
                _workObject = value;
                if (old != value)
                {
                    Project.UndoContext.RecordChange(() => WorkObject = old, () => WorkObject = value);
                    HostEvent.Raise(WorkObjectChanged, this, new ProjectObjectPropertyChangedEventArgs(this, "WorkObject", old, value));
                }
            }
        }

        public static event EventHandler<ProjectObjectPropertyChangedEventArgs> WorkObjectChanged;
    }

    public class RsPathProcedure : ProjectObject
    {
        public RsPathProcedure()
        {
            Instructions = new StationObjectCollection<RsInstruction>(this);
        }

        public StationObjectCollection<RsInstruction> Instructions { get; }
        public bool Local { get; set; }
        public string ModuleName { get; set; } = "Module1";

        /// <summary>A deep, unparented copy (instructions included).</summary>
        public ProjectObject Copy()
        {
            var copy = new RsPathProcedure { Name = Name, Local = Local, ModuleName = ModuleName };
            foreach (RsInstruction i in Instructions)
                copy.Instructions.Add((RsInstruction)i.Copy());
            return copy;
        }
    }

    public class RsInstruction : ProjectObject
    {
        public RsInstruction()
        {
            InstructionArguments = new RsInstructionArgumentCollection(this);
        }

        public RsInstructionArgumentCollection InstructionArguments { get; }

        /// <summary>An unparented copy with copies of the arguments.</summary>
        public virtual ProjectObject Copy()
        {
            var copy = (RsInstruction)Activator.CreateInstance(GetType(), true);
            copy.Name = Name;
            foreach (RsInstructionArgument a in InstructionArguments)
                copy.InstructionArguments.Add(a.Name, a.Value);
            return copy;
        }
    }

    public class RsInstructionArgumentCollection : StationObjectCollection<RsInstructionArgument>
    {
        public RsInstructionArgumentCollection(ProjectObject owner) : base(owner)
        {
        }

        public RsInstructionArgument Add(string name, string value)
        {
            var arg = new RsInstructionArgument { Name = name, Value = value };
            Add(arg);
            return arg;
        }
    }

    public class RsInstructionArgument : ProjectObject
    {
        private string _value;

        public string Value
        {
            get { return _value; }
            set
            {
                if (_value == value)
                    return;
                string old = _value;
                _value = value;
                Project.UndoContext.RecordChange(() => Value = old, () => Value = value);
                RaiseChanged(this, ProjectObjectChangeType.Modify);
            }
        }
    }

    public class RsMoveInstruction : RsInstruction
    {
        public RsMoveInstruction()
        {
        }

        public RsMoveInstruction(string instructionName)
        {
            Name = instructionName;
        }

        public RsInstructionArgument GetToPointArgument()
        {
            return InstructionArguments["ToPoint"];
        }

        public RsInstructionArgument GetToJointPosArgument()
        {
            return InstructionArguments["ToJointPos"];
        }

        public RsInstructionArgument GetWObjArgument()
        {
            return InstructionArguments["WObj"];
        }
    }

    public class RsActionInstruction : RsInstruction
    {
        public TrigValidity TrigValidity { get; set; } = TrigValidity.NotValidated;
    }

    [Flags]
    public enum TrigValidity
    {
        Valid = 1,
        NotValidated = 2,
        SignalNotFound = 4,
        TrigPlaneOutsidePath = 8,
        TrigPlaneInsideZone = 16,
        TrigPlaneUnfitAxis = 32
    }

    /// <summary>A call of another path procedure, by name (the instruction is named after the procedure).</summary>
    public class RsPathCallInstruction : RsInstruction
    {
        private RsPathCallInstruction()
        {
        }

        public RsPathCallInstruction(string procedureName)
        {
            Name = procedureName;
        }

        public string ProcedureName
        {
            get { return Name; }
            set { Name = value; }
        }

        public RsPathProcedure FindPathProcedure()
        {
            var path = Parent as RsPathProcedure;
            var task = path?.Parent as RsTask;
            return task?.FindPathProcedureFromModuleScope(ProcedureName, path.ModuleName);
        }
    }

    public class TaskSimulationConfiguration : ProjectObject
    {
        public RsTask Task { get; set; }
    }

    // ---------------------------------------------------------------- simulation

    public enum SimulationState
    {
        Stopped,
        Starting,
        Running,
        Playing,
        Pausing,
        Paused,
        Stopping,
        Trace
    }

    /// <summary>
    /// The station simulation: its settings and state. No physics or controllers run here; while
    /// running, Tick is raised every Resolution milliseconds on the thread that started it.
    /// </summary>
    public static class Simulator
    {
        private static SimulationState _state = SimulationState.Stopped;
        private static System.Windows.Forms.Timer _timer;

        public static double Resolution { get; set; } = 24;
        public static double SimulationSpeed { get; set; } = 1.0;
        public static bool FullSpeed { get; set; }

        public static SimulationState State
        {
            get { return _state; }
            set
            {
                if (_state == value)
                    return;
                _state = value;
                HostEvent.Raise(StateChanged, null, EventArgs.Empty);
            }
        }

        public static event EventHandler StateChanged;
        public static event EventHandler Tick;
        public static event EventHandler ActiveConfigurationChanged;

        public static void Start()
        {
            if (State == SimulationState.Running)
                return;
            State = SimulationState.Starting;
            if (_timer == null)
            {
                _timer = new System.Windows.Forms.Timer();
                _timer.Tick += (s, e) => HostEvent.Raise(Tick, null, EventArgs.Empty);
            }
            _timer.Interval = System.Math.Max(1, (int)Resolution);
            _timer.Start();
            State = SimulationState.Running;
        }

        public static void Pause()
        {
            if (State != SimulationState.Running && State != SimulationState.Playing)
                return;
            State = SimulationState.Pausing;
            _timer?.Stop();
            State = SimulationState.Paused;
        }

        public static void Stop()
        {
            StopAsync();
        }

        public static Task StopAsync()
        {
            if (State != SimulationState.Stopped)
            {
                State = SimulationState.Stopping;
                _timer?.Stop();
                State = SimulationState.Stopped;
            }
            return Task.FromResult(true);
        }
    }

    // ---------------------------------------------------------------- station files

    /// <summary>
    /// Writes an object tree as XML and reads it back: one element per object (its type name),
    /// simple settable properties as attributes, owned children under an element named after
    /// their collection, and references to other saved objects by id.
    /// </summary>
    internal static class ProjectObjectXml
    {
        private static readonly Type[] SimpleTypes = { typeof(string), typeof(bool), typeof(int), typeof(long), typeof(double), typeof(DateTime) };

        public static XElement Write(ProjectObject root)
        {
            var ids = new Dictionary<ProjectObject, int>();
            Collect(root, ids);
            XElement e = WriteObject(root, ids, new HashSet<ProjectObject>());
            e.SetAttributeValue("Version", RobotStudioAPI.Version);
            return e;
        }

        /// <summary>
        /// Reports a file saved by another version (compatible: the same major version); cancels the
        /// load when the user refuses, and for an incompatible file of a newer version, which cannot be read.
        /// </summary>
        public static void CheckVersion(XElement root, string projectType)
        {
            Version saved;
            if (!Version.TryParse((string)root.Attribute("Version") ?? string.Empty, out saved) || saved == RobotStudioAPI.Version)
                return;
            bool compatible = saved.Major == RobotStudioAPI.Version.Major;
            if (!Project.OnProjectFileDifferentVersion(projectType, saved, compatible))
                throw new OperationCanceledException("Opening a file saved by version " + saved + " was cancelled.");
            if (!compatible && saved > RobotStudioAPI.Version)
                throw new OperationCanceledException("The file was saved by version " + saved + " and cannot be read by version " + RobotStudioAPI.Version + ".");
        }

        [ThreadStatic]
        private static ProjectType s_containing;

        public static T Read<T>(XElement element) where T : ProjectObject
        {
            s_containing = typeof(GraphicComponentLibrary).IsAssignableFrom(typeof(T)) ? ProjectType.Library : ProjectType.Station;
            var byId = new Dictionary<string, ProjectObject>();
            var pending = new List<Action>();
            var obj = (T)ReadObject(element, byId, pending);
            foreach (Action resolve in pending)
                resolve();
            return obj;
        }

        private static IEnumerable<PropertyInfo> Properties(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0 && p.CanRead);
        }

        private static bool IsSimple(Type t)
        {
            return t.IsEnum || SimpleTypes.Contains(t) || (Nullable.GetUnderlyingType(t) != null && IsSimple(Nullable.GetUnderlyingType(t)));
        }

        private static bool IsOwnedCollection(Type t)
        {
            return typeof(System.Collections.IEnumerable).IsAssignableFrom(t) && GenericBase(t, typeof(ProjectObjectCollection<>)) != null;
        }

        private static bool IsReferenceCollection(Type t)
        {
            return GenericBase(t, typeof(ProjectObjectReferenceCollection<>)) != null;
        }

        private static Type GenericBase(Type t, Type definition)
        {
            for (; t != null; t = t.BaseType)
                if (t.IsGenericType && t.GetGenericTypeDefinition() == definition)
                    return t;
            return null;
        }

        private static IEnumerable<ProjectObject> OwnedChildren(ProjectObject obj)
        {
            foreach (PropertyInfo p in Properties(obj.GetType()))
            {
                if (IsOwnedCollection(p.PropertyType))
                {
                    foreach (ProjectObject child in (System.Collections.IEnumerable)p.GetValue(obj))
                        yield return child;
                }
                else if (typeof(ProjectObject).IsAssignableFrom(p.PropertyType) && p.Name != "Parent" && p.Name != "ContainingProject")
                {
                    var child = p.GetValue(obj) as ProjectObject;
                    if (child != null && IsOwned(obj, p, child))
                        yield return child;
                }
            }
        }

        private static bool IsOwned(ProjectObject obj, PropertyInfo p, ProjectObject value)
        {
            return value.Parent == obj || (obj is GraphicComponentLibrary && p.Name == "RootComponent");
        }

        private static void Collect(ProjectObject obj, Dictionary<ProjectObject, int> ids)
        {
            if (ids.ContainsKey(obj))
                return;
            ids[obj] = ids.Count + 1;
            foreach (ProjectObject child in OwnedChildren(obj))
                Collect(child, ids);
        }

        private static XElement WriteObject(ProjectObject obj, Dictionary<ProjectObject, int> ids, HashSet<ProjectObject> written)
        {
            written.Add(obj);
            var e = new XElement(obj.GetType().Name, new XAttribute("id", ids[obj]));
            if (obj.GetType().Namespace != typeof(Station).Namespace)
                e.SetAttributeValue("Class", obj.GetType().FullName);
            if (obj.Name != null)
                e.SetAttributeValue("Name", obj.Name);
            var doc = obj as ProjectDocument;
            if (doc != null)
            {
                e.SetAttributeValue("Type", doc.Type);
                e.SetAttributeValue("Flags", doc.Flags);
                if (doc.Type == ProjectDocumentType.EmbeddedFile)
                    e.Add(new XElement("Data", Convert.ToBase64String(doc.GetData())));
                else
                    e.SetAttributeValue("Url", doc.Url);
                return e;
            }
            var project = obj as Project;
            if (project != null)
                e.Add(project.DocumentInfo.ToXml());
            foreach (string key in obj.Attributes.GetAttributeKeys())
            {
                object v = obj.Attributes[key];
                e.Add(new XElement("Attribute", new XAttribute("Key", key),
                    new XAttribute("Type", v?.GetType().FullName ?? typeof(string).FullName),
                    new XAttribute("Value", Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty)));
            }
            var linked = obj as GraphicComponent;
            if (linked != null && linked.Library != null && !string.IsNullOrEmpty(linked.Library.FileName) && !ids.ContainsKey(linked.Library)
                && File.Exists(linked.Library.FileName))
            {
                e.SetAttributeValue("LibraryFile", linked.Library.FileName);
                e.SetAttributeValue("LibraryStamp", ProjectFileLoading.Stamp(linked.Library.FileName));
                e.SetAttributeValue("LibraryRelative", global::RobotStudio.API.Internal.StationsHelper.GetRelativeLocation(linked.Library));
            }
            var hasTransform = obj as IHasTransform;
            if (hasTransform != null && !(obj is Station))
            {
                Matrix4 m = hasTransform.Transform.Matrix;
                var values = new List<string>();
                for (int r = 0; r < 4; r++)
                    for (int c = 0; c < 4; c++)
                        values.Add(m[r, c].ToString("R", System.Globalization.CultureInfo.InvariantCulture));
                e.SetAttributeValue("Matrix", string.Join(" ", values));
            }
            foreach (PropertyInfo p in Properties(obj.GetType()))
            {
                if (p.Name == "Name" || p.Name == "Parent" || p.Name == "ContainingProject" || p.Name == "FileName" || p.Name == "IsDirty" || p.Name == "ReadOnly")
                    continue;
                Type t = p.PropertyType;
                if (IsSimple(t) && p.CanWrite && p.GetSetMethod() != null)
                {
                    object v = p.GetValue(obj);
                    if (v != null)
                        e.SetAttributeValue(p.Name, v is DateTime ? ((DateTime)v).ToString("o") : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
                }
                else if (IsOwnedCollection(t))
                {
                    var items = ((System.Collections.IEnumerable)p.GetValue(obj)).Cast<ProjectObject>().ToList();
                    if (items.Count > 0)
                        e.Add(new XElement(p.Name, items.Select(i => WriteObject(i, ids, written))));
                }
                else if (IsReferenceCollection(t))
                {
                    var refs = ((System.Collections.IEnumerable)p.GetValue(obj)).Cast<ProjectObject>().Where(ids.ContainsKey).Select(r => ids[r].ToString());
                    e.Add(new XElement(p.Name, new XAttribute("refs", string.Join(" ", refs))));
                }
                else if (typeof(ProjectObject).IsAssignableFrom(t))
                {
                    var value = p.GetValue(obj) as ProjectObject;
                    if (value == null)
                        continue;
                    if (IsOwned(obj, p, value) && p.CanWrite && !written.Contains(value))
                        e.Add(new XElement(p.Name, WriteObject(value, ids, written)));
                    else if (ids.ContainsKey(value) && p.CanWrite)
                        e.SetAttributeValue("ref." + p.Name, ids[value]);
                }
            }
            var tag = obj as ProjectObjectTag;
            if (tag != null)
                e.Add(new XElement("Objects", new XAttribute("refs", string.Join(" ", tag.GetObjects().Where(ids.ContainsKey).Select(o => ids[o].ToString())))));
            return e;
        }

        private static ProjectObject ReadObject(XElement e, Dictionary<string, ProjectObject> byId, List<Action> pending)
        {
            string typeName = (string)e.Attribute("Class") ?? typeof(Station).Namespace + "." + e.Name.LocalName;
            Type type = typeof(ProjectObjectXml).Assembly.GetType(typeName);
            if (type == null || !typeof(ProjectObject).IsAssignableFrom(type))
                throw new InvalidDataException("Unknown object type '" + e.Name.LocalName + "'.");
            ProjectObject obj;
            if (type == typeof(ProjectDocument))
            {
                var docType = (ProjectDocumentType)Enum.Parse(typeof(ProjectDocumentType), (string)e.Attribute("Type"));
                var doc = docType == ProjectDocumentType.EmbeddedFile
                    ? new ProjectDocument((string)e.Attribute("Name"), Convert.FromBase64String((string)e.Element("Data") ?? string.Empty))
                    : new ProjectDocument((string)e.Attribute("Url"), docType);
                doc.Name = (string)e.Attribute("Name");
                doc.Flags = (ProjectDocumentFlags)Enum.Parse(typeof(ProjectDocumentFlags), (string)e.Attribute("Flags"));
                obj = doc;
            }
            else
            {
                obj = (ProjectObject)Activator.CreateInstance(type, true);
                if (e.Attribute("Name") != null)
                    obj.Name = (string)e.Attribute("Name");
                XElement info = e.Element("DocumentInfo");
                if (info != null && obj is Project)
                {
                    DocumentInfo read = DocumentInfo.FromXml(info), target = ((Project)obj).DocumentInfo;
                    target.Title = read.Title;
                    target.Author = read.Author;
                    target.Revision = read.Revision;
                    target.Comments = read.Comments;
                    target.History.AddRange(read.History);
                }
                foreach (XElement attr in e.Elements("Attribute"))
                {
                    Type vt = Type.GetType((string)attr.Attribute("Type")) ?? typeof(string);
                    string text = (string)attr.Attribute("Value");
                    object value = vt.IsEnum ? Enum.Parse(vt, text)
                        : typeof(IConvertible).IsAssignableFrom(vt) ? Convert.ChangeType(text, vt, System.Globalization.CultureInfo.InvariantCulture)
                        : text;
                    obj.Attributes.Add((string)attr.Attribute("Key"), value);
                }
                string matrix = (string)e.Attribute("Matrix");
                if (matrix != null && obj is IHasTransform)
                {
                    double[] v = matrix.Split(' ').Select(x => double.Parse(x, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                    Matrix4 m = Matrix4.Identity;
                    for (int i = 0; i < 16; i++)
                        m[i / 4, i % 4] = v[i];
                    ((IHasTransform)obj).Transform.Matrix = m;
                }
                foreach (PropertyInfo p in Properties(type))
                    ReadProperty(obj, p, e, byId, pending);
            }
            byId[(string)e.Attribute("id")] = obj;
            var linked = obj as GraphicComponent;
            string libraryFile = (string)e.Attribute("LibraryFile");
            if (linked != null && libraryFile != null)
            {
                string stamp = (string)e.Attribute("LibraryStamp");
                string chosen = LibraryLocations.Choose(libraryFile, (string)e.Attribute("LibraryRelative"));
                if (chosen != libraryFile)
                {
                    libraryFile = chosen;
                    stamp = null;
                }
                ProjectType containing = s_containing;
                pending.Add(() => ProjectFileLoading.LinkLibrary(linked, libraryFile, stamp, containing));
            }
            var tag = obj as ProjectObjectTag;
            XElement objects = e.Element("Objects");
            if (tag != null && objects != null)
                pending.Add(() => tag.AddObjects(Refs(objects, byId)));
            return obj;
        }

        private static void ReadProperty(ProjectObject obj, PropertyInfo p, XElement e, Dictionary<string, ProjectObject> byId, List<Action> pending)
        {
            if (p.Name == "Name" || p.Name == "Parent" || p.Name == "ContainingProject" || p.Name == "FileName" || p.Name == "IsDirty" || p.Name == "ReadOnly")
                return;
            Type t = p.PropertyType;
            XAttribute a = e.Attribute(p.Name);
            XElement child = e.Element(p.Name);
            if (a != null && IsSimple(t) && p.GetSetMethod() != null)
            {
                Type vt = Nullable.GetUnderlyingType(t) ?? t;
                object v = vt.IsEnum ? Enum.Parse(vt, a.Value)
                    : vt == typeof(DateTime) ? DateTime.Parse(a.Value, null, System.Globalization.DateTimeStyles.RoundtripKind)
                    : Convert.ChangeType(a.Value, vt, System.Globalization.CultureInfo.InvariantCulture);
                p.SetValue(obj, v);
            }
            else if (child != null && IsOwnedCollection(t))
            {
                var coll = (System.Collections.IList)p.GetValue(obj);
                foreach (XElement item in child.Elements())
                    coll.Add(ReadObject(item, byId, pending));
            }
            else if (child != null && IsReferenceCollection(t))
            {
                var coll = (System.Collections.IList)p.GetValue(obj);
                pending.Add(() =>
                {
                    foreach (ProjectObject r in Refs(child, byId))
                        coll.Add(r);
                });
            }
            else if (child != null && typeof(ProjectObject).IsAssignableFrom(t) && child.Elements().Any())
            {
                p.SetValue(obj, ReadObject(child.Elements().First(), byId, pending));
            }
            else if (e.Attribute("ref." + p.Name) != null && typeof(ProjectObject).IsAssignableFrom(t))
            {
                string id = (string)e.Attribute("ref." + p.Name);
                pending.Add(() =>
                {
                    ProjectObject target;
                    if (byId.TryGetValue(id, out target) && t.IsInstanceOfType(target))
                        p.SetValue(obj, target);
                });
            }
        }

        private static IEnumerable<ProjectObject> Refs(XElement e, Dictionary<string, ProjectObject> byId)
        {
            foreach (string id in ((string)e.Attribute("refs") ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                ProjectObject o;
                if (byId.TryGetValue(id, out o))
                    yield return o;
            }
        }
    }
}
