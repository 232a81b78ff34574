/*
 * Sets up the station subsystem once at startup and then reacts to application events. Initialize
 * creates the API service objects, registers type display names, fills combos and registers
 * commands. It then subscribes handlers for option changes, project changes, ribbon tab switches,
 * station closing and selection changes. Those handlers keep the browsers, popups, window caption,
 * simulator settings and highlights in step with the active project. The free or full feature
 * level decides which extra commands, option pages and persistence setup run. Both selection
 * handlers go through SpecialHighlight, which maps a selected node to the scene objects it relates
 * to and turns their highlight on or off.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.StationLogic;
using RobotStudio.API.Internal;
using RobotStudio.API.Persistence;
using RobotStudio.Services.Controller;
using RobotStudio.Services.Modeling;
using RobotStudio.UI.Rapid;
using RobotStudio.UI.Simulation;
using System;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace ValleTia.StationManagement
{
    /// <summary>
    /// Implements all RobotStudio station functionality.
    /// </summary>
    public static class StationManager
    {
        /// <summary>
        /// Initializes the station management subsystem.
        /// </summary>
        public static void Initialize()
        {
            // This guard makes Initialize run only once. A second call returns before any service
            // is recreated or any handler is subscribed again, which would otherwise make every
            // handler fire twice.
            if (m_initialized)
                return;
            m_initialized = true;

            // The wait cursor stays up for the whole setup and is put back to the default as the
            // last step of Initialize.
            Cursor.Current = Cursors.WaitCursor;

            // Initialize API services:
            ApiServices.Graphics = new RobotStudio.Services.Graphics.GfxService(feature3D: true);
            // Each service is created fresh and stored in a static holder. Geometry and Physics
            // are not set here; they have their own initializer methods further down.
            ApiServices.Simulator = new RobotStudio.Services.Simulation.SimulatorService();
            ApiServices.Modeling = new ModelingService();
            ApiServices.Controller = new ControllerService();
            ApiServices.RapidSync = new RobotStudio.Services.RapidSync.RapidSyncService();
            ApiServices.PackAndGo = new PackAndGoService();
            ApiServices.Conveyor = new RobotStudio.Services.Conveyors.ConveyorService();
            CoreApiServices.SavedState = new RobotStudio.Services.Simulation.SavedStateServices();

            // Init reference cache
            GUISupport.LibInfoCache.Init();

            // Setup default name on some built-in objects.
            SetupDefaultNames();

            // Populate combo boxes:
            FillCombos();

            // Initialize commands:
            InitializeCommands();

            // Init autosave
            ValleTia.FileCommands.AutosaveHelper.Initialize();

            // Init tool controls
            RobotStudio.API.Internal.Forms.ToolControlManagerInternal.Initialize();

            // Register notification from options.
            ABB.Robotics.RobotStudio.Options.SectionChanged += Options_SectionChanged;
            // Applies the current simulator option values once at startup. Later changes arrive
            // through Options_SectionChanged, which runs the same method.
            InitFromOptions(SimulatorSection);

            // Initialize Device objects
            ValleTia.Controller.StationVirtualControllerManager.Init();

            // Update browsers when project changes...
            Project.ActiveProjectChanged += Project_ActiveProjectChanged;
            // Only caption updates hang off this event. Browser rebuilds come from
            // ActiveProjectChanged.
            ProjectObject.ProjectObjectChanged += ProjectObject_ProjectObjectChanged;

            // Main Offline tab is store in a member variable for frequent access
            m_offlineTab = UIEnvironment.RibbonTabs["Program"];

            // Switching ribbon tabs brings the matching browser tab to the front.
            UIEnvironment.ActiveRibbonTabChanged += UIEnvironment_ActiveRibbonTabChanged;

            // Lets station closing be vetoed when an open RAPID editor window refuses to close.
            StationsHelper.OnClosingStation += StationServices_OnClosingStation;

            ValleTia.FileCommands.FileCommandServices.Initialize();

            // Clipboard handlers.
            ClipboardManager.ProjectObjectClipboardHandler.Register();
            ClipboardManager.ProjectObjectEditHandler.Register();

            // Sets popup and combo state for whichever project is active at startup.
            // Project_ActiveProjectChanged repeats this whenever the project changes.
            UpdatePopupsEnabled();

            // At the free level, persistence is set up here and GeoPart is disabled as a stream
            // type; the other levels do neither in this method.
            if (GUISupport.AppConfiguration.FeatureLevel == GUISupport.FeatureLevel.Free)
            {
                StationsHelper.InitPersistence();
                PimTypeManager.EnableStreamType(typeof(GeoPart), false);
            }

            // Observing the global selection changes
            ABB.Robotics.RobotStudio.Selection.SelectedObjects.ObjectAdded += SelectedObjects_ObjectAdded;
            // Adding an object to the global selection turns its related highlight on, and
            // removing it turns the highlight off.
            ABB.Robotics.RobotStudio.Selection.SelectedObjects.ObjectRemoved += SelectedObjects_ObjectRemoved;
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Before a station closes, this closes each RAPID editor window bound to a controller
        /// connection of the active station. If any window declines to close, the close is
        /// cancelled and the loop stops at once, so the remaining windows stay open along with the
        /// station.
        /// </summary>
        private static void StationServices_OnClosingStation(object sender, CancelEventArgs e)
        {
            Station actStation = Station.ActiveStation;

            if (actStation is null)
                return;

            // Controllers without a connection are dropped. The query is lazy, so it only runs
            // when the foreach below enumerates it.
            var robControllerConnections = actStation.Irc5Controllers.Select(c => c.GetControllerConnection()).Where(c => c != null);

            foreach (var conn in robControllerConnections)
            {
                // ToArray takes a snapshot of the matching windows first, so closing them does not
                // change the sequence being iterated.
                var rapidWindows = UIEnvironment.Windows.OfType<RapidControllerTextEditorWindow>().Where(w => w.Connection == conn).ToArray();

                foreach (RapidControllerTextEditorWindow w in rapidWindows)
                {
                    // e.Cancel is overwritten for each window, so it is true only when the window
                    // just tried refused to close. A true value returns at once; a false one moves
                    // on to the next window.
                    e.Cancel = !w.Close();

                    if (e.Cancel)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Initialize options for the free application.
        /// </summary>
        public static void InitOptionsFree()
        {
            // Registers the five option page types for the free feature level. InitializeCommands
            // calls this only when the level is Free.
            OptionsPageCollection options = UIEnvironment.ApplicationMenu.OptionsPages;
            options.Add(typeof(AppearancePage));
            options.Add(typeof(PerformancePage));
            options.Add(typeof(BehaviorPage));
            options.Add(typeof(VirtualControllerPage));
            options.Add(typeof(AccuracyPage));
        }

        /// <summary>
        /// Initialize options for the full version.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] // For Microsoft.Licensing
        public static void InitOptionsFull()
        {

            object[] parameters = new object[] {
          };
            // The work is done by SLMRuntime.ExecuteMethod, which is given the identifier string,
            // an empty parameter array and null type arrays.
            Microsoft.Licensing.SLMRuntime.ExecuteMethod((object)null, @"5CC11013DE974F9BAD8272478F3F9866", "", parameters, (Type[])null, (Type[])null);

        }

        private static void Options_SectionChanged(object sender, SectionChangedEventArgs e)
        {
            // Forwarded for every section; InitFromOptions ignores all sections except the
            // simulator one.
            InitFromOptions(e.Section);
        }
        private static void InitFromOptions(string section)
        {
            if (section == SimulatorSection)
            {
                Simulator.Resolution = Convert.ToDouble(ABB.Robotics.RobotStudio.Options.GetValue(InternalCategory, SimulatorResolutionOption));
                Simulator.SimulationSpeed = (double)ABB.Robotics.RobotStudio.Options.GetValue(InternalCategory, SimulatorSpeedOption);
                Simulator.FullSpeed = (bool)ABB.Robotics.RobotStudio.Options.GetValue(InternalCategory, SimulatorFullSpeedOption);
            }
        }

        // Changed mode detect section
        private static void UIEnvironment_ActiveRibbonTabChanged(object sender, EventArgs e)
        {
            // ActiveRibbonTab can be null; active is then null and neither branch below runs.
            string active = ABB.Robotics.RobotStudio.Environment.UIEnvironment.ActiveRibbonTab != null ? ABB.Robotics.RobotStudio.Environment.UIEnvironment.ActiveRibbonTab.Id : null;
            // The Modeling tab activates the modeling browser, and either graphics tab activates
            // the graphic browser. Any other tab leaves the browser tabs alone. The pattern match
            // also skips a window that is missing or is not a ToolWindow.
            if (active == "Modeling")
            {
                if (UIEnvironment.Windows["ModelingBrowser"] is ToolWindow w) w.ActiveTab = true;
            }
            else if (active == "GraphicsView" || active == "GraphicsEdit")
            {
                if (UIEnvironment.Windows["GraphicBrowser"] is ToolWindow w) w.ActiveTab = true;
            }
        }

        private static void Project_ActiveProjectChanged(object sender, EventArgs e)
        {
            // Update Main Window Caption when active project changes. 
            ValleTia.GUISupport.AppConfiguration.UpdateMainWindowCaption();

            // Each browser window is pointed at the new active project. UpdateBrowser creates the
            // browser control on first use.
            UpdateBrowser<ValleTia.ProjectBrowser.LayoutBrowser>(ABB.Robotics.RobotStudio.Environment.UIEnvironment.Windows["ObjectBrowser"]);
            UpdateBrowser<ValleTia.ProjectBrowser.PathBrowser>(ABB.Robotics.RobotStudio.Environment.UIEnvironment.Windows["ElementBrowser"]);
            UpdateBrowser<ValleTia.ProjectBrowser.ModellingBrowser>(ABB.Robotics.RobotStudio.Environment.UIEnvironment.Windows["ModelingBrowser"]);
            UpdateBrowser<ValleTia.ProjectBrowser.GraphicBrowser>(ABB.Robotics.RobotStudio.Environment.UIEnvironment.Windows["GraphicBrowser"]);
            UpdateBrowser<ValleTia.ProjectBrowser.TagBrowser>(ABB.Robotics.RobotStudio.Environment.UIEnvironment.Windows["TagBrowser"]);
            // The physics browser is refreshed only when the app setting EnableAgxPhysics equals
            // "true", ignoring case. A missing setting gives null and fails the comparison.
            if (string.Equals(ConfigurationManager.AppSettings["EnableAgxPhysics"], "true", StringComparison.OrdinalIgnoreCase))
            {
                UpdateBrowser<ValleTia.ProjectBrowser.PhysicsBrowser>(ABB.Robotics.RobotStudio.Environment.UIEnvironment.Windows["PhysicsBrowser"]);
            }
            UpdatePopupsEnabled();
        }

        /// <summary>
        /// Only property changes on the active project object itself update the caption. Changes to
        /// other objects, or other change types, are ignored.
        /// </summary>
        private static void ProjectObject_ProjectObjectChanged(object sender, ProjectObjectChangedEventArgs e)
        {
            // Update Main Window Caption when active project changes. 
            if (e.ChangedObject == Project.ActiveProject && e.ChangeType == ProjectObjectChangeType.PropertyChange)
                ValleTia.GUISupport.AppConfiguration.UpdateMainWindowCaption();
        }

        /// <summary>
        /// Galleries and menus take an enable mode and are either always shown or always hidden,
        /// while the four combos take a plain bool. Both follow whether the active project is a
        /// Station, so a null project or any other project type hides or disables all of them.
        /// </summary>
        private static void UpdatePopupsEnabled()
        {
            var mode = (Project.ActiveProject is Station) ? CommandBarPopupEnableMode.AlwaysShow : CommandBarPopupEnableMode.AlwaysHide;
            CommandBarGalleryPopup.FromID("RobotSystemGallery").Enabled = mode;
            CommandBarGalleryPopup.FromID("LibGalleryABB").Enabled = mode;
            CommandBarPopup.FromID("MenuComponents").Enabled = mode;
            CommandBarPopup.FromID("MenuGeometry").Enabled = mode;

            bool isStation = Project.ActiveProject is Station;
            CommandBarComboBox.FromID("ComboFreehandReference").Enabled = isStation;
            CommandBarComboBox.FromID("ActiveTaskCombo").Enabled = isStation;
            CommandBarComboBox.FromID("ActiveWorkObjectCombo").Enabled = isStation;
            CommandBarComboBox.FromID("ActiveToolCombo").Enabled = isStation;
        }

        /// <summary>
        /// Installs a browser only when needed. If the window's control is not already an
        /// IStationBrowser, a new T is created and set as the control. An existing control of any
        /// IStationBrowser type is reused, even when it is not a T. Either way the browser is then
        /// given the current active project, which may be null.
        /// </summary>
        private static void UpdateBrowser<T>(Window window)
          where T : Control, Browsers.IStationBrowser, new()
        {
            if (!(window.Control is Browsers.IStationBrowser browser))
            {
                T newBrowser = new T();
                browser = newBrowser;
                window.Control = newBrowser;
            }
            Project activeProject = Project.ActiveProject;
            browser.SetActiveProject(activeProject);
        }
        private static void FillCombos()
        {
            // The cast throws InvalidCastException if the control with this ID is not a combo box.
            // The five freehand reference choices are added in the order Global, Local, UCS, Wobj,
            // Tool. This runs only through the guarded Initialize, so the items are not added
            // twice.
            CommandBarComboBox cmb = (CommandBarComboBox)UIEnvironment.CommandBarControls[FreehandReferenceComboId];
            cmb.Items.Add(new CommandBarComboBoxItem(CommandBarButton.FromID("ViewFreehandRefGlobal")));
            cmb.Items.Add(new CommandBarComboBoxItem(CommandBarButton.FromID("ViewFreehandRefLocal")));
            cmb.Items.Add(new CommandBarComboBoxItem(CommandBarButton.FromID("ViewFreehandRefUCS")));
            cmb.Items.Add(new CommandBarComboBoxItem(CommandBarButton.FromID("ViewFreehandRefWobj")));
            cmb.Items.Add(new CommandBarComboBoxItem(CommandBarButton.FromID("ViewFreehandRefTool")));
        }

        private static void InitializeCommands()
        {
            // Commands shared by both feature levels are registered first, before the code
            // branches on the level.
            ValleTia.FileCommands.InitFileCommands.Initialize();
            LibGallerySupport.Initialize();
            RobotStudio.UI.Graphics.Main.InitializeFree();
            InitSimulationCommands.InitializeFree();
            ValleTia.Controller.ControllerCommandHandler.InitializeFree();

            ElementCommands.ElementCommandsInit.InitializeFree();
            PackAndGoCommands.InitializeFree();

            // At the full level, a NotLicensedException from InitializeFull is swallowed silently
            // and any other exception is logged with its message; in both cases startup carries
            // on. Free option pages and gearbox heat prediction are set up only at the Free level,
            // and any other level value gets neither branch.
            if (GUISupport.AppConfiguration.FeatureLevel == GUISupport.FeatureLevel.Full)
            {
                try
                {
                    InitializeFull();
                }
                catch (Microsoft.Licensing.NotLicensedException)
                {
                }
                catch (System.Exception ex)
                {
                    ABB.Robotics.RobotStudio.Diagnostics.ApplicationLogger.LogException(ex.Message, ex);
                }
            }
            else if (GUISupport.AppConfiguration.FeatureLevel == GUISupport.FeatureLevel.Free)
            {
                InitOptionsFree();
                GearboxHeatPrediction.GearboxHeatPrediction.InitializeFree();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)] // For Microsoft.Licensing
        private static void InitializeFull()
        {

            object[] parameters = new object[] {
          };
            // Like InitOptionsFull, this passes an identifier string and an empty parameter array
            // to SLMRuntime.ExecuteMethod.
            Microsoft.Licensing.SLMRuntime.ExecuteMethod((object)null, @"72FE4C5F2D204CE4BF92EBCD259FC196", "", parameters, (Type[])null, (Type[])null);

        }
        [MethodImpl(MethodImplOptions.NoInlining)] // For Microsoft.Licensing
        private static void InitializeGeometry()
        {
            // Sets the geometry service, which Initialize leaves unset.
            ApiServices.Geometry = new RobotStudio.Services.Geometry.GeometryService();
        }
        [MethodImpl(MethodImplOptions.NoInlining)] // For Microsoft.Licensing
        private static void InitializePhysics()
        {
            // Creates the physics service, initializes it, and then runs the physics UI setup, in
            // that order.
            ApiServices.Physics = new RobotStudio.Services.Physics.PhysicsService();
            ApiServices.Physics.Initialize();
            RobotStudio.UI.Physics.Setup.Initialize();
        }
        // Initialize names of objects, so that Add-in support is able to show a relevant name to the user by default.
        private static void SetupDefaultNames()
        {
            // PartMechanismLink shares the Part label and GroupMechanismLink shares the group
            // label, so each link type shows the same name as its plain counterpart.
            APIHelper.RegisterTypeDisplayName(typeof(Part), Resources.Part);
            APIHelper.RegisterTypeDisplayName(typeof(PartMechanismLink), Resources.Part);
            APIHelper.RegisterTypeDisplayName(typeof(Frame), Resources.Frame);
            APIHelper.RegisterTypeDisplayName(typeof(GraphicComponentGroup), Resources.GraphicComponentGroup);
            APIHelper.RegisterTypeDisplayName(typeof(GroupMechanismLink), Resources.GraphicComponentGroup);
            APIHelper.RegisterTypeDisplayName(typeof(CollisionSet), Resources.CollisionSet);
            APIHelper.RegisterTypeDisplayName(typeof(Station), Resources.Station);
            APIHelper.RegisterTypeDisplayName(typeof(SmartComponent), Resources.SmartComponent);
            // Task is a literal string here, unlike the resource-based entries around it.
            APIHelper.RegisterTypeDisplayName(typeof(RsTask), "Task");
            APIHelper.RegisterTypeDisplayName(typeof(ProjectObjectTag), Resources.Tag);
            APIHelper.RegisterTypeDisplayName(typeof(ClipPlane), Resources.ClipPlane);
            APIHelper.RegisterTypeDisplayName(typeof(Conveyor), Resources.Conveyor);
            APIHelper.RegisterTypeDisplayName(typeof(ConveyorConnection), Resources.ConveyorConnection);
            APIHelper.RegisterTypeDisplayName(typeof(ConveyorObject), Resources.ConveyorObject);
            // non-localizable values here
            APIHelper.RegisterTypeDisplayName(typeof(RsToolData), "Tooldata");
            APIHelper.RegisterTypeDisplayName(typeof(RsWorkObject), "Workobject");
            APIHelper.RegisterTypeDisplayName(typeof(RsTarget), "Target");
            APIHelper.RegisterTypeDisplayName(typeof(RsRobTarget), "Robtarget");
            APIHelper.RegisterTypeDisplayName(typeof(RsPathProcedure), "Path");
            APIHelper.RegisterTypeDisplayName(typeof(RsInstruction), "PathInstr");
            APIHelper.RegisterTypeDisplayName(typeof(RsJointTarget), "JointTarget");
        }

        private static void SelectedObjects_ObjectRemoved(object sender, SelectionEventArgs e)
        {
            // Deselection reuses the same mapping with the highlight turned off, so it undoes
            // exactly what selection turned on.
            SpecialHighlight(e.SelectionObject, false);
        }

        private static void SelectedObjects_ObjectAdded(object sender, SelectionEventArgs e)
        {
            SpecialHighlight(e.SelectionObject, true);
        }

        /// <summary>
        /// Maps a selected object to the scene objects it stands for and sets their highlight. It
        /// does nothing when there is no active project. Only the first matching type is handled,
        /// because the task branch returns early and the rest is an else-if chain.
        /// </summary>
        private static void SpecialHighlight(object obj, bool highlight)
        {
            if (Project.ActiveProject == null)
                return;

            // Add special highlight behaviour for Athos object browser:
            // Mechanical unit <-> Geometry pointed by mech unit <-> All tasks controlling the mech unit

            if (obj is RsTask task)
            {
                // A task highlights its own mechanism, if it has one, and then the external axes
                // of the same task.
                task.Mechanism?.Highlight(highlight);
                HighlightExternalAxes(task, highlight);
                return;
            }
            if (obj is RsIrc5Controller controller)
            {
                // Controllers that are not placed directly under a station are skipped.
                if (!(controller.Parent is Station))
                    return;

                foreach (RsTask t in controller.Tasks)
                {
                    // Each task gets its own try block, so an exception in one task does not stop
                    // the others from being highlighted.
                    try
                    {
                        Mechanism mech = t.Mechanism;
                        // Only the first graphic component of the task's mechanism is highlighted,
                        // and only if one exists.
                        if (mech != null && mech.GraphicComponents.Count > 0)
                            mech.GraphicComponents[0].Highlight(highlight);

                        // The Base variant is used here, which highlights only the first graphic
                        // component of each external axis instead of its whole mechanism.
                        HighlightExternalAxesBase(t, highlight);
                    }
                    catch (Exception)
                    {
                        // We had a crash here. Since there was a try surrounding everything it was obviously
                        // a boundary condition somewhere...
                    }
                }
            }
            else if (obj is SpecialNodes.SpecialNodeWobjObjectFrame frame)
            {
                // The frame node highlights its parent work object, if it has one.
                if (frame.Parent is RsWorkObject wobj)
                    StationsHelper.Highlight(wobj, highlight);
            }
            else if (obj is RsMoveInstruction moveInst)
            {
                // A move instruction highlights every target it refers to.
                foreach (ProjectObject target in ElementServices.FindMoveInstructionTargets(moveInst))
                    StationsHelper.Highlight(target, highlight);
            }
            else if (obj is CollisionSet)
            {
                CollisionSet set = (CollisionSet)obj;
                // Union drops components that appear in both groups, so each one is highlighted
                // only once.
                foreach (GraphicComponent gc in set.FirstGroup.Union(set.SecondGroup))
                    StationsHelper.Highlight(gc, highlight);
            }
            else if (obj is SpecialNodes.SpecialNodeCollisionObjects)
            {
                // Each child goes back through SpecialHighlight, so children get the same handling
                // as a direct selection.
                object[] children = ((SpecialNodes.SpecialNodeBase)obj).GetNodeChildren();
                foreach (object child in children)
                    SpecialHighlight(child, highlight);
            }
            else if (obj is SpecialNodes.SpecialNodeReference)
            {
                // A reference node whose referenced object is not a ProjectObject is ignored.
                ProjectObject referencedObject = (obj as SpecialNodes.SpecialNodeReference).ReferencedObject as ProjectObject;
                if (referencedObject != null)
                    StationsHelper.Highlight(referencedObject, highlight);
            }
            else if (obj is ProjectObjectTag tag)
            {
                // A tag highlights every object it is attached to.
                foreach (ProjectObject taggedObject in tag.GetObjects())
                    StationsHelper.Highlight(taggedObject, highlight);
            }
        }

        /// <summary>
        /// Highlights the whole mechanism of each mechanical unit found for the task whose type is
        /// not Normal; Normal units are skipped. A null task or an empty result does nothing.
        /// </summary>
        private static void HighlightExternalAxes(RsTask task, bool highlight)
        {
            if (task == null)
                return;
            RsMechanicalUnit[] extAxes = ABB.Robotics.RobotStudio.Stations.RsIrc5Controller.FindMechanicalUnitsByTask(task);
            if (extAxes.Length == 0)
                return;

            foreach (RsMechanicalUnit ext in extAxes)
            {
                if (ext.MechanicalUnitType != MechanicalUnitType.Normal)
                {
                    ext.Mechanism?.Highlight(highlight);
                }
            }
        }

        /// <summary>
        /// Picks units the same way as HighlightExternalAxes, but highlights only the first graphic
        /// component of each mechanism.
        /// </summary>
        private static void HighlightExternalAxesBase(RsTask task, bool highlight)
        {
            if (task == null)
                return;
            RsMechanicalUnit[] extAxes = ABB.Robotics.RobotStudio.Stations.RsIrc5Controller.FindMechanicalUnitsByTask(task);
            if (extAxes.Length == 0)
                return;

            foreach (RsMechanicalUnit ext in extAxes)
            {
                if (ext.MechanicalUnitType != MechanicalUnitType.Normal)
                {
                    Mechanism mech = ext.Mechanism;
                    if (mech != null)
                        mech.GraphicComponents[0].Highlight(highlight);
                }
            }
        }

        /// <summary>
        /// InitFromOptions compares against this section name, so only a change to this section
        /// reloads the simulator settings.
        /// </summary>
        const string SimulatorSection = "RobotStudio.Simulator";
        /// <summary>
        /// The category under which the three simulator option keys below are read.
        /// </summary>
        const string InternalCategory = "RobotStudio";
        const string SimulatorResolutionOption = "Simulator.Resolution";
        const string SimulatorSpeedOption = "Simulator.Speed";
        const string SimulatorFullSpeedOption = "Simulator.FullSpeed";
        /// <summary>
        /// This is the same ID that UpdatePopupsEnabled enables through a literal string.
        /// </summary>
        const string FreehandReferenceComboId = "ComboFreehandReference";

        /// <summary>
        /// Set by the first Initialize call and never cleared in this class, so the subsystem
        /// initializes once per process.
        /// </summary>
        static bool m_initialized = false;

        // The main Offline tab
        static RibbonTab m_offlineTab;

    }
}
