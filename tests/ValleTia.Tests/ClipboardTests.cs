/*
 * Drives cut, copy, paste, delete and rename of a loaded station through the host's Edit command
 * buttons, and drag-move and drag-copy through ProjectObjectClipboardHandler directly. Each test
 * gets a fresh station from the constructor, which makes it and T_ROB1 active and clears the undo
 * history. The selection, clipboard, simulator state, active window, feature level and undo
 * context are all static, so Dispose puts each back before the next test runs. Questions the code
 * shows are answered ahead with TestHost.Answer, in the order they are asked.
 * TestHost.AssertAllAnswered then checks that each queued answer was used.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;
using ValleTia.ClipboardManager;
using ValleTia.GUISupport;
using ValleTia.GUISupport.Clipboard;
using ValleTia.SpecialNodes;
using ValleTia.StationManagement.Browsers;
using Xunit;

namespace ValleTia.Tests
{
    /// <summary>
    /// Cut, copy, paste, delete and rename of station objects through the host's Edit commands, and
    /// drag-move/drag-copy as the station browser calls them. The selection is set the way the
    /// browsers set it.
    /// </summary>
    public sealed class ClipboardTests : IDisposable
    {
        /// <summary>
        /// A folder of its own per test instance, named from a GUID in "N" form (32 hex digits), so
        /// station files never clash; Dispose deletes it with everything in it.
        /// </summary>
        readonly string _folder = Path.Combine(Path.GetTempPath(), "vt-clip-" + Guid.NewGuid().ToString("N"));
        readonly Station _station;
        /// <summary>
        /// _task is the controller task holding the RAPID data and paths; _task2 is the station
        /// task T_STN, the second task that cross-task paste and move go to.
        /// </summary>
        readonly RsTask _task, _task2;

        public ClipboardTests()
        {
            // The host starts before any station object is made, and the folder exists before
            // LoadStation saves into it.
            TestHost.Start();
            Directory.CreateDirectory(_folder);
            _station = LoadStation();
            _task = _station.Irc5Controllers[0].Tasks["T_ROB1"];
            _task2 = _station.Tasks["T_STN"];
            // The Edit commands work on the active station and its active task, so both are set
            // before any test selects anything.
            Station.ActiveStation = _station;
            _station.ActiveTask = _task;
            // Cancelling every undo step makes the setup itself not undoable. Each Undo in a test
            // then reverts only that test's own step, and CanUndo is false unless the test made
            // one.
            Project.UndoContext.CancelUndoStep(CancelUndoStepType.CancelAll);
        }

        public void Dispose()
        {
            Selection.SelectedObjects.Clear();
            // Copying an empty selection leaves nothing on the clipboard, so a cut or copy made in
            // one test is never pasted in the next.
            ClipboardHandler.CopySelectionAndMoveToClipboard(new object[0]);
            // Undoes the active station browser that the rename tests set.
            Window.ActiveWindow = null;
            // Some tests leave the simulator Running or Paused, and both states disable editing.
            Simulator.State = SimulationState.Stopped;
            // Null removes the FeatureLevel setting, so the next test reads no level at all.
            SetFeatureLevel(null);
            _station.Close();
            Station.ActiveStation = null;
            Project.UndoContext.CancelUndoStep(CancelUndoStepType.CancelAll);
            // Recursive delete also removes the saved station file.
            Directory.Delete(_folder, true);
        }

        // ------------------------------------------------------------------ station

        /// <summary>
        /// A station with a controller task holding RAPID data and paths, a station task, components,
        /// a mechanism, a collision set, a conveyor connection, an attachment and a tag; saved to a
        /// file and loaded back.
        /// </summary>
        Station LoadStation()
        {
            var s = new Station { Name = "ClipStation" };
            var ctrl = new RsIrc5Controller { Name = "Controller1" };
            s.Irc5Controllers.Add(ctrl);
            var task = new RsTask { Name = "T_ROB1" };
            ctrl.Tasks.Add(task);
            s.Tasks.Add(new RsTask { Name = "T_STN" });

            var wobj0 = new RsWorkObject { Name = "wobj0" };
            var wobj1 = new RsWorkObject { Name = "Workobject_1" };
            var rt10 = new RsRobTarget { Name = "Target_10" };
            var rt20 = new RsRobTarget { Name = "Target_20" };
            // wobj0 and tool0 are the entries the rules tests expect to be protected; Workobject_1
            // and Tooldata_1 are their ordinary counterparts.
            task.DataDeclarations.AddRange(new RsDataDeclaration[]
            {
                wobj0, wobj1, new RsToolData { Name = "tool0" }, new RsToolData { Name = "Tooldata_1" },
                rt10, rt20, new RsJointTarget { Name = "JointTarget_1" }
            });
            // Target_10 sits at x = 300 on Workobject_1. Copy, drag and work-object delete are
            // later checked to keep that 300.
            var t10 = new RsTarget(wobj1, rt10);
            t10.Transform.Matrix = Translation(300, 0, 0);
            task.Targets.Add(t10);
            task.Targets.Add(new RsTarget(wobj1, rt20));

            // Path_10 names its data by string: MoveL uses Target_10, Tooldata_1 and Workobject_1,
            // and MoveAbsJ uses JointTarget_1. Path_20 calls Path_10. Delete and move are checked
            // against these references.
            var path10 = new RsPathProcedure { Name = "Path_10" };
            var moveL = new RsMoveInstruction("MoveL");
            moveL.InstructionArguments.Add("ToPoint", "Target_10");
            moveL.InstructionArguments.Add("Tool", "Tooldata_1");
            moveL.InstructionArguments.Add("WObj", "Workobject_1");
            var moveAbsJ = new RsMoveInstruction("MoveAbsJ");
            moveAbsJ.InstructionArguments.Add("ToJointPos", "JointTarget_1");
            path10.Instructions.Add(moveL);
            path10.Instructions.Add(moveAbsJ);
            var path20 = new RsPathProcedure { Name = "Path_20" };
            path20.Instructions.Add(new RsPathCallInstruction("Path_10"));
            task.PathProcedures.Add(path10);
            task.PathProcedures.Add(path20);

            // The mechanism is tied to T_ROB1 and has Link1 as a child, a combination the rules
            // tests expect to block delete and copy.
            var robot = new Mechanism { Name = "IRB", Task = task };
            var link = new Part { Name = "Link1" };
            link.Bodies.Add(new Body { Name = "LinkBody" });
            robot.GraphicComponents.Add(link);
            var box = new Part { Name = "Box" };
            box.Bodies.Add(new Body { Name = "Body1" });
            box.Bodies.Add(new Body { Name = "Body2" });
            // Box stands at x = 100 in the station and Group1 at x = 500. After a paste into the
            // group, Box is expected to keep a global x of 100.
            box.Transform.Matrix = Translation(100, 0, 0);
            var group = new GraphicComponentGroup { Name = "Group1" };
            group.Transform.Matrix = Translation(500, 0, 0);
            var gripper = new Part { Name = "Gripper" };
            var conveyor = new Conveyor { Name = "Conveyor1" };
            s.GraphicComponents.AddRange(new GraphicComponent[] { robot, box, group, gripper, conveyor });
            s.Frames.Add(new Frame { Name = "Frame1" });
            // The collision set, the attachment from IRB to Gripper and the tag on Box are the
            // station objects the mixed delete removes in a single step.
            var set = new CollisionSet { Name = "CollisionSet_1" };
            set.FirstGroup.Add(box);
            set.SecondGroup.Add(robot);
            s.CollisionSets.Add(set);
            s.Attachments.Add(new Attachment { Name = "Attachment1", AttachmentParent = robot, AttachmentChild = gripper });
            var tag = new ProjectObjectTag { Name = "Tag_1" };
            tag.AddObject(box);
            s.Tags.Add(tag);

            string file = Path.Combine(_folder, "clip.rsstn");
            // Saving and loading back means every test works on objects as Station.Load builds
            // them, not on the ones made above.
            s.SaveAs(file);
            Station loaded = Station.Load(file);
            // The station file keeps no conveyor layout, so the connection is made after loading.
            var loadedConveyor = (Conveyor)loaded.GraphicComponents["Conveyor1"];
            loadedConveyor.Layout.ConveyorConnections.Add(new ConveyorConnection { Name = "Connection1", ConnectedObject = loaded.GraphicComponents["Box"] });
            return loaded;
        }

        static Matrix4 Translation(double x, double y, double z)
        {
            // Starts from identity, so only the translation is set. For example, Translation(300,
            // 0, 0) moves by 300 along x with no rotation.
            Matrix4 m = Matrix4.Identity;
            m.Translation = new Vector3(x, y, z);
            return m;
        }

        T Data<T>(RsTask task, string name) where T : RsDataDeclaration
        {
            // A name that is missing gives null from the indexer, and casting null to T stays
            // null; that lets the delete tests assert Null through this helper. An entry of
            // another type throws InvalidCastException.
            return (T)task.DataDeclarations[name];
        }

        GraphicComponent Component(string name)
        {
            return _station.GraphicComponents[name];
        }

        RsPathProcedure PathProc(string name)
        {
            return _task.PathProcedures[name];
        }

        RsTarget Target(string name)
        {
            // Finds by Name, since targets are not indexed by name here. First throws if no target
            // has the name.
            return _task.Targets.First(t => t.Name == name);
        }

        // ------------------------------------------------------------------ driving

        static void Select(params object[] objects)
        {
            // Clearing first makes the selection exactly the given objects, in order. With no
            // arguments the selection is left empty.
            Selection.SelectedObjects.Clear();
            foreach (object o in objects)
                Selection.SelectedObjects.Add(o);
        }

        static bool Enabled(string id)
        {
            // QueryState runs the button's own update logic. The result therefore reflects the
            // current selection, station lock, simulation state, feature level and active window.
            return CommandBarButton.FromID(id).QueryState().Enabled;
        }

        static void Run(string id)
        {
            // Asserting Enabled first keeps a test from executing a command the UI would have
            // greyed out. The failure message names the command.
            Assert.True(Enabled(id), id + " is disabled");
            CommandBarButton.FromID(id).Execute();
        }

        /// <summary>
        /// Sets the feature level the program reads from its configuration (in the runtime's loaded
        /// configuration, not in a file); null takes it out again.
        /// </summary>
        static void SetFeatureLevel(FeatureLevel? level)
        {
            // Reads ConfigurationManager's private static configSystem field and its Configuration
            // property through reflection. The change lands in the configuration already loaded in
            // memory.
            object system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            var config = (Configuration)system.GetType().GetProperty("Configuration", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(system);
            // Removing first leaves at most one FeatureLevel entry, so calling this twice in a row
            // sets the new level. Null stops here and only removes the entry.
            config.AppSettings.Settings.Remove("FeatureLevel");
            if (level.HasValue)
                config.AppSettings.Settings.Add("FeatureLevel", level.Value.ToString());
        }

        // ------------------------------------------------------------------ jobs

        [Fact]
        public void CopyThenPasteAddsPathCopyInOneUndoStepAndTargetCopyInPlace()
        {
            Select(PathProc("Path_10"));
            Run("EditCopy");
            Select(new SpecialNodePaths(_task));
            Run("EditPaste");

            // The pasted copy gets the next free numbered name: Path_10 becomes Path_11.
            RsPathProcedure copy = _task.PathProcedures["Path_11"];
            Assert.NotNull(copy);
            Assert.NotSame(PathProc("Path_10"), copy);
            Assert.Equal(new[] { "MoveL", "MoveAbsJ" }, copy.Instructions.Select(i => i.Name).ToArray());
            // The source keeps both of its instructions; the copy has its own.
            Assert.Equal(2, PathProc("Path_10").Instructions.Count);

            // A single Undo removes the copy, which shows the paste was recorded as one undo step.
            Assert.True(Project.UndoContext.Undo());
            Assert.Equal(new[] { "Path_10", "Path_20" }, _task.PathProcedures.Select(p => p.Name).ToArray());

            // A copied target stands where its source stands.
            Select(Target("Target_10"));
            Run("EditCopy");
            // The paste target is Target_20, yet the copy is expected at the source's x = 300, not
            // at Target_20's place.
            Select(Target("Target_20"));
            Run("EditPaste");
            RsTarget copied = _task.Targets.Last();
            Assert.NotSame(Target("Target_10"), copied);
            Assert.Equal(300, copied.Transform.Matrix.Translation.x, 6);
        }

        [Fact]
        public void CutComponentThenPasteInGroupMovesItAndKeepsItsPlaceWhenAskedNo()
        {
            var box = Component("Box");
            var group = (GraphicComponentGroup)Component("Group1");
            var cutEvents = new List<object>();
            // Records each sender of ObjectCut, so the number and order of raises can be checked.
            EventHandler onCut = (s, e) => cutEvents.Add(s);
            ClipboardHandler.ObjectCut += onCut;
            try
            {
                Select(box);
                Run("EditCut");
                // Cut only marks the box; it stays in the station until a paste moves it.
                Assert.True(ClipboardHandler.IsCut(box));
                Assert.Same(_station, box.Parent);

                Select(group);
                // No answers the question asked on paste. Afterwards Box is expected at its old
                // global x = 100 inside Group1, which stands at x = 500.
                TestHost.Answer(DialogResult.No);
                Run("EditPaste");
                TestHost.AssertAllAnswered();
            }
            finally
            {
                // Unsubscribing in finally keeps this handler off the static event even if an
                // assert fails.
                ClipboardHandler.ObjectCut -= onCut;
            }

            Assert.Same(group, box.Parent);
            Assert.Equal(100, box.Transform.GlobalMatrix.Translation.x, 6);
            Assert.False(ClipboardHandler.IsCut(box));
            // ObjectCut is expected twice, both times with the box as sender, across the cut and
            // the paste.
            Assert.Equal(new object[] { box, box }, cutEvents.ToArray());
            // After the paste moved the cut object, there is nothing left to paste.
            Assert.False(Enabled("EditPaste"));
        }

        [Fact]
        public void DeleteTargetAsksFirstAndRemovesItOnYes()
        {
            RsTarget t20 = Target("Target_20");
            Select(t20);
            // No keeps the target; the same selection is then deleted with Yes.
            TestHost.Answer(DialogResult.No);
            Run("EditDelete");
            Assert.Same(_task, t20.Parent);

            Select(t20);
            TestHost.Answer(DialogResult.Yes);
            Run("EditDelete");
            TestHost.AssertAllAnswered();
            // Deleting the target also removes its Target_20 robtarget declaration, and Undo
            // brings back both.
            Assert.Null(t20.Parent);
            Assert.Null(_task.DataDeclarations["Target_20"]);

            Assert.True(Project.UndoContext.Undo());
            Assert.Same(_task, t20.Parent);
            Assert.NotNull(_task.DataDeclarations["Target_20"]);
        }

        [Fact]
        public void DeleteWorkObjectTellsTargetsMovedAndMovesThemToWobj0()
        {
            var wobj1 = Data<RsWorkObject>(_task, "Workobject_1");
            Select(wobj1);
            // Two questions come in this order, so two answers are queued in the same order.
            TestHost.Answer(DialogResult.Yes);   // delete the selected objects?
            TestHost.Answer(DialogResult.Yes);   // instructions and targets moved to wobj0: reposition?
            Run("EditDelete");
            TestHost.AssertAllAnswered();

            Assert.Null(_task.DataDeclarations["Workobject_1"]);
            var wobj0 = Data<RsWorkObject>(_task, "wobj0");
            // Every target that used Workobject_1 is expected on wobj0, and Target_10 keeps its
            // global x = 300.
            Assert.All(_task.Targets, t => Assert.Same(wobj0, t.WorkObject));
            Assert.Equal(300, Target("Target_10").Transform.GlobalMatrix.Translation.x, 6);
            // The MoveL's WObj argument is rewritten from "Workobject_1" to "wobj0".
            Assert.Equal("wobj0", PathProc("Path_10").Instructions[0].InstructionArguments["WObj"].Value);
        }

        [Fact]
        public void DeleteOfMixedStationObjectsRemovesEachTheWayItsTypeNeedsInOneUndoStep()
        {
            var gripper = Component("Gripper");
            var conveyor = (Conveyor)Component("Conveyor1");
            var attachmentNode = new SpecialNodeAttachment(Component("IRB"), gripper);
            var jt = Data<RsJointTarget>(_task, "JointTarget_1");
            // Six kinds of objects are deleted in one command with a single question: collision
            // set, conveyor connection, tag, frame, attachment node and joint target.
            Select(_station.CollisionSets[0], conveyor.Layout.ConveyorConnections[0], _station.Tags[0], _station.Frames[0], attachmentNode, jt);
            TestHost.Answer(DialogResult.Yes);
            Run("EditDelete");
            TestHost.AssertAllAnswered();

            Assert.Empty(_station.CollisionSets);
            Assert.Empty(conveyor.Layout.ConveyorConnections);
            Assert.Empty(_station.Tags);
            Assert.Empty(_station.Frames);
            Assert.Empty(_station.Attachments);
            // Deleting the attachment leaves Gripper itself in the station.
            Assert.Same(_station, gripper.Parent);
            Assert.Null(jt.Parent);
            // The MoveAbsJ that used JointTarget_1 is removed with it. A drag-move of the joint
            // target to another task keeps it.
            Assert.Equal(new[] { "MoveL" }, PathProc("Path_10").Instructions.Select(i => i.Name).ToArray());
            // Deleted objects are taken out of the selection.
            Assert.Equal(0, Selection.SelectedObjects.Count);

            // One Undo restores every kind of object and the removed instruction, which shows the
            // whole delete was one step.
            Assert.True(Project.UndoContext.Undo());
            Assert.Single(_station.CollisionSets);
            Assert.Single(_station.Attachments);
            Assert.Same(_task, jt.Parent);
            Assert.Equal(2, PathProc("Path_10").Instructions.Count);
        }

        [Fact]
        public void DeleteRequestedThroughStationsHelperRunsTheSameChecksAndSteps()
        {
            Frame frame = _station.Frames[0];
            Select(frame);
            TestHost.Answer(DialogResult.Yes);
            // Deletes the current selection without going through the Edit button.
            StationsHelper.DeleteSelection();
            TestHost.AssertAllAnswered();
            Assert.Empty(_station.Frames);
            Assert.True(Project.UndoContext.Undo());
            Assert.Same(frame, _station.Frames.Single());

            Select(_station.Irc5Controllers[0]);
            // No answer is queued here. The controller and the selection are both expected to stay
            // as they were.
            StationsHelper.DeleteSelection();
            Assert.Single(_station.Irc5Controllers);
            Assert.Equal(1, Selection.SelectedObjects.Count);
        }

        [Fact]
        public void RenameIsOfferedInAStationBrowserForRenamableObjectsOnly()
        {
            var browser = new FakeStationBrowser();
            var window = new Window("ClipTestBrowser", "Browser") { Control = browser };

            Select(PathProc("Path_10"));
            // Rename needs a station browser as the active window, even for an object that can be
            // renamed.
            Assert.False(Enabled("EditRename"));
            Window.ActiveWindow = window;
            Run("EditRename");
            // The command reaches the browser's RenameSelectedObject once.
            Assert.Equal(1, browser.Renames);

            Select(Data<RsWorkObject>(_task, "wobj0"));
            Assert.False(Enabled("EditRename"));
            Select(Data<RsToolData>(_task, "tool0"));
            Assert.False(Enabled("EditRename"));
            Select(((Mechanism)Component("IRB")).GraphicComponents[0]);
            // A mechanism's link can be renamed, although it cannot be cut or deleted.
            Assert.True(Enabled("EditRename"));

            Select(PathProc("Path_10"));
            // Paused still allows rename, while Running does not. Cut, copy and delete are refused
            // in both states.
            Simulator.State = SimulationState.Paused;
            Assert.True(Enabled("EditRename"));
            Simulator.State = SimulationState.Running;
            Assert.False(Enabled("EditRename"));
        }

        [Fact]
        public void DragMoveOfTargetsOntoAWorkObjectMovesThemInOneUndoStep()
        {
            var wobj0 = Data<RsWorkObject>(_task, "wobj0");
            RsTarget[] targets = _task.Targets.ToArray();
            var drop = new SpecialNodeWobjObjectFrame(wobj0);

            // The third argument is false for a move, as with MoveObjects; the copy tests pass
            // true.
            Assert.True(ProjectObjectClipboardHandler.CanPaste(targets, drop, false, false));
            ProjectObjectClipboardHandler.MoveObjects(targets, drop);

            Assert.All(targets, t => Assert.Same(wobj0, t.WorkObject));
            Assert.True(Project.UndoContext.Undo());
            // After Undo every target is back on Workobject_1, so all of them moved in one step.
            Assert.All(targets, t => Assert.Equal("Workobject_1", t.WorkObject.Name));
        }

        [Fact]
        public void DragMoveOfInstructionsOntoAnInstructionInsertsThemAfterIt()
        {
            RsInstruction moveAbsJ = PathProc("Path_10").Instructions[1];
            RsInstruction call = PathProc("Path_20").Instructions[0];
            Assert.True(ProjectObjectClipboardHandler.CanPaste(new object[] { moveAbsJ }, call, false, false));
            ProjectObjectClipboardHandler.MoveObjects(new object[] { moveAbsJ }, call);

            Assert.Equal(new[] { "MoveL" }, PathProc("Path_10").Instructions.Select(i => i.Name).ToArray());
            // The call instruction shows as "Path_10", and the dragged MoveAbsJ is inserted right
            // after it.
            Assert.Equal(new[] { "Path_10", "MoveAbsJ" }, PathProc("Path_20").Instructions.Select(i => i.Name).ToArray());
        }

        [Fact]
        public void CopiedBodiesPastedOnAnotherPartAskOnceAboutTheirPlace()
        {
            var box = (Part)Component("Box");
            var gripper = (Part)Component("Gripper");
            Select(box.Bodies.ToArray());
            Run("EditCopy");
            Select(gripper);
            // One Yes is queued for two bodies, so the question is expected only once per paste.
            TestHost.Answer(DialogResult.Yes);
            Run("EditPaste");
            TestHost.AssertAllAnswered();

            Assert.Equal(new[] { "Body1", "Body2" }, gripper.Bodies.Select(b => b.Name).ToArray());
            // Copy leaves both bodies on Box.
            Assert.Equal(2, box.Bodies.Count);
        }

        [Fact]
        public void DragMoveOfAJointTargetToAnotherTaskKeepsTheMovesToIt()
        {
            var jt = Data<RsJointTarget>(_task, "JointTarget_1");
            var drop = new SpecialNodeJointTargets(new SpecialNodeTargets(_task2));

            ProjectObjectClipboardHandler.MoveObjects(new object[] { jt }, drop);

            Assert.Same(_task2, jt.Parent);
            // Unlike delete, moving the joint target to T_STN keeps the MoveAbsJ in Path_10.
            Assert.Equal(new[] { "MoveL", "MoveAbsJ" }, PathProc("Path_10").Instructions.Select(i => i.Name).ToArray());
        }

        [Fact]
        public void DragCopyKeepsTheOriginalParentSoCopiesLandInPlaceAndPathsCopy()
        {
            var box = Component("Box");
            var group = (GraphicComponentGroup)Component("Group1");
            Assert.True(ProjectObjectClipboardHandler.CanPaste(new object[] { box }, group, true, false));
            // No answers the question on drag-copy. The copy keeps the name "Box" and a global x
            // of 100, and the source stays in the station.
            TestHost.Answer(DialogResult.No);
            ProjectObjectClipboardHandler.CopyObjects(new object[] { box }, group);
            TestHost.AssertAllAnswered();

            GraphicComponent copy = group.GraphicComponents.Single();
            Assert.NotSame(box, copy);
            Assert.Equal("Box", copy.Name);
            Assert.Equal(100, copy.Transform.GlobalMatrix.Translation.x, 6);
            Assert.Same(_station, box.Parent);

            // A component with no parent keeps its own place in the group.
            var loose = new Part { Name = "Loose" };
            loose.Transform.Matrix = Translation(50, 0, 0);
            // No answer is queued, so this copy is expected to ask nothing. The result has a
            // global x of 50 inside the group at x = 500.
            ProjectObjectClipboardHandler.CopyObjects(new object[] { loose }, group);
            Assert.Equal(50, group.GraphicComponents["Loose"].Transform.GlobalMatrix.Translation.x, 6);

            var paths = new object[] { PathProc("Path_10"), PathProc("Path_20") };
            var drop = new SpecialNodePaths(_task2);
            Assert.True(ProjectObjectClipboardHandler.CanPaste(paths, drop, true, false));
            // Copying both paths into T_STN keeps their names and brings Target_10's declaration
            // along, while T_ROB1 keeps its own two paths.
            ProjectObjectClipboardHandler.CopyObjects(paths, drop);
            Assert.Equal(new[] { "Path_10", "Path_20" }, _task2.PathProcedures.Select(p => p.Name).ToArray());
            Assert.Equal(2, _task.PathProcedures.Count);
            Assert.NotNull(_task2.DataDeclarations["Target_10"]);
        }

        // ------------------------------------------------------------------ rules

        [Fact]
        public void EditingIsRefusedWhileTheStationIsLockedOrTheSimulationRuns()
        {
            Select(PathProc("Path_10"));
            // Copying first puts something on the clipboard, so the Paste check below is about the
            // state and not an empty clipboard.
            Run("EditCopy");
            Select(Component("Box"));
            Assert.True(Enabled("EditCut") && Enabled("EditCopy") && Enabled("EditDelete"));

            // The lock lasts only for the using statement, and disposing it re-enables the
            // commands.
            using (StationOperation.Lock(false))
                Assert.False(Enabled("EditCut") || Enabled("EditCopy") || Enabled("EditDelete"));

            foreach (SimulationState state in new[] { SimulationState.Running, SimulationState.Paused })
            {
                Simulator.State = state;
                Assert.False(Enabled("EditCut") || Enabled("EditCopy") || Enabled("EditDelete"));
                Select(new SpecialNodePaths(_task));
                Assert.False(Enabled("EditPaste"));
                // Selects the box again so the next state is checked with it.
                Select(Component("Box"));
            }
        }

        [Fact]
        public void LibraryAndMechanismChildrenControllerObjectsWobj0AndTool0AreProtected()
        {
            var lib = new GraphicComponentGroup { Name = "LibComp" };
            var libPart = new Part { Name = "LibPart" };
            lib.GraphicComponents.Add(libPart);
            _station.GraphicComponents.Add(lib);
            // After this the group is a library component, and its child LibPart may not be cut or
            // deleted.
            lib.MoveDefinitionToLibrary();
            var robot = (Mechanism)Component("IRB");

            foreach (object o in new object[] { libPart, robot.GraphicComponents[0] })
            {
                Select(o);
                Assert.False(Enabled("EditCut"), o + " cut");
                Assert.False(Enabled("EditDelete"), o + " delete");
            }
            // IRB, tied to T_ROB1, can be neither deleted nor copied. Track, a mechanism with no
            // task, can be deleted.
            Select(robot);
            Assert.False(Enabled("EditDelete"));
            Assert.False(Enabled("EditCopy"));
            var track = new Mechanism { Name = "Track" };
            _station.GraphicComponents.Add(track);
            Select(track);
            Assert.True(Enabled("EditDelete"));
            // A static flag; while it is true even Track cannot be deleted. The finally resets it
            // so it cannot leak into other tests.
            ValleTia.Controller.SystemFromLayout.SystemFromLayoutWizard.Working = true;
            try
            {
                Assert.False(Enabled("EditDelete"));
            }
            finally
            {
                ValleTia.Controller.SystemFromLayout.SystemFromLayoutWizard.Working = false;
            }
            Select(_task);
            Assert.False(Enabled("EditDelete") || Enabled("EditCopy"));
            Select(_station.Irc5Controllers[0]);
            Assert.False(Enabled("EditDelete"));
            // Targets can be copied but not cut.
            Select(Target("Target_10"));
            Assert.False(Enabled("EditCut"));
            Assert.True(Enabled("EditCopy"));
            Select(Data<RsWorkObject>(_task, "wobj0"));
            Assert.False(Enabled("EditCut") || Enabled("EditDelete"));
            Select(Data<RsToolData>(_task, "tool0"));
            Assert.False(Enabled("EditCut") || Enabled("EditCopy") || Enabled("EditDelete"));
            // The frame node of wobj0 is protected like wobj0 itself.
            Select(new SpecialNodeWobjObjectFrame(Data<RsWorkObject>(_task, "wobj0")));
            Assert.False(Enabled("EditDelete"));
            // Tool data other than tool0 allows all three commands.
            Select(Data<RsToolData>(_task, "Tooldata_1"));
            Assert.True(Enabled("EditCut") && Enabled("EditCopy") && Enabled("EditDelete"));
        }

        [Fact]
        public void StationTasksButNotTheDefaultOneCanBeDeleted()
        {
            var extra = new RsTask { Name = "T_EXTRA" };
            _station.Tasks.Add(extra);
            Select(_task2);
            // T_STN cannot be deleted; an added station task can.
            Assert.False(Enabled("EditDelete"));
            Select(extra);
            TestHost.Answer(DialogResult.Yes);
            Run("EditDelete");
            TestHost.AssertAllAnswered();
            Assert.Null(extra.Parent);
        }

        [Fact]
        public void CutAndCopyAreOfferedAtOrdinaryFeatureLevelsButNothingIsEditableAtBasic()
        {
            Select(Component("Box"));
            // Free and Full behave alike for cut, copy and delete.
            foreach (FeatureLevel level in new[] { FeatureLevel.Free, FeatureLevel.Full })
            {
                SetFeatureLevel(level);
                Assert.True(Enabled("EditCut") && Enabled("EditCopy") && Enabled("EditDelete"), level.ToString());
            }

            SetFeatureLevel(FeatureLevel.Basic);
            Assert.False(Enabled("EditCut") || Enabled("EditCopy") || Enabled("EditDelete"));
            Window.ActiveWindow = new Window("ClipTestBrowser", "Browser") { Control = new FakeStationBrowser() };
            // At Basic, rename stays off even with a station browser active.
            Assert.False(Enabled("EditRename"));
        }

        [Fact]
        public void PasteIsRefusedOnTheCutObjectItselfAndForToolDataIntoItsOwnTask()
        {
            RsPathProcedure path20 = PathProc("Path_20");
            Select(path20);
            Run("EditCut");
            Select(path20);
            // A cut object is refused as its own paste target.
            Assert.False(Enabled("EditPaste"));
            Select(PathProc("Path_10"));
            Run("EditPaste");
            // Pasting the cut path onto Path_10 puts an instruction named Path_20 at the end, and
            // the cut mark is cleared.
            Assert.Equal("Path_20", PathProc("Path_10").Instructions.Last().Name);
            Assert.False(ClipboardHandler.IsCut(path20));

            var tool = Data<RsToolData>(_task, "Tooldata_1");
            Select(tool);
            Run("EditCut");
            Select(new SpecialNodeDataDeclarations(_task));
            // Tool data cut from T_ROB1 cannot be pasted into T_ROB1's data node; T_STN's node
            // accepts it and takes it over.
            Assert.False(Enabled("EditPaste"));
            Select(new SpecialNodeDataDeclarations(_task2));
            Run("EditPaste");
            Assert.Same(_task2, tool.Parent);
            Assert.False(ClipboardHandler.IsCut(tool));
        }

        [Fact]
        public void RapidNodesAcceptOnlyWhatTheirTaskMayHold()
        {
            var path30 = new RsPathProcedure { Name = "Path_30" };
            path30.Instructions.Add(new RsMoveInstruction("MoveJ"));
            _task2.PathProcedures.Add(path30);
            Select(PathProc("Path_20").Instructions[0]);
            Run("EditCopy");
            Select(path30.Instructions[0]);
            // The copied call to Path_10 is refused on an instruction in T_STN's Path_30 and
            // accepted on one in T_ROB1.
            Assert.False(Enabled("EditPaste"));
            Select(PathProc("Path_10").Instructions[0]);
            Assert.True(Enabled("EditPaste"));

            var jt = Data<RsJointTarget>(_task, "JointTarget_1");
            Select(jt);
            Run("EditCopy");
            Select(new SpecialNodeJointTargets(new SpecialNodeTargets(_task2)));
            // The joint target copy is refused in T_STN's joint-target node. In T_ROB1 it is
            // accepted and named JointTarget_2.
            Assert.False(Enabled("EditPaste"));
            Select(new SpecialNodeJointTargets(new SpecialNodeTargets(_task)));
            Run("EditPaste");
            Assert.NotNull(_task.DataDeclarations["JointTarget_2"]);

            var wobj1 = Data<RsWorkObject>(_task, "Workobject_1");
            Select(wobj1);
            Run("EditCut");
            Select(new SpecialNodeTargets(_task));
            // The cut work object is refused in its own task's targets node. Pasted into T_STN, it
            // moves there with both its targets, leaving T_ROB1 with none.
            Assert.False(Enabled("EditPaste"));
            Select(new SpecialNodeTargets(_task2));
            Run("EditPaste");
            Assert.Same(_task2, wobj1.Parent);
            Assert.Equal(2, _task2.FindTargetsByWorkObject(wobj1).Length);
            Assert.Empty(_task.Targets);
        }

        [Fact]
        public void APasteThatFailsIsRolledBackAndLogged()
        {
            // Registers FailingPasteAction for FailingNode, so pasting onto a FailingNode runs
            // that action.
            ClipboardHandler.RegisterAction(typeof(FailingNode), new FailingPasteAction());
            Select(PathProc("Path_10"));
            Run("EditCopy");
            Select(new FailingNode(_task));
            // The count taken before the paste limits the log check to messages written by this
            // paste.
            int messages = Logger.Messages.Length;
            Run("EditPaste");

            // The path the failing action added is gone again, and CanUndo is false, so no undo
            // step remains.
            Assert.Equal(new[] { "Path_10", "Path_20" }, _task.PathProcedures.Select(p => p.Name).ToArray());
            Assert.False(Project.UndoContext.CanUndo);
            Assert.Contains(Logger.Messages.Skip(messages), m => m.Text.Contains("Paste failed"));
        }

        // ------------------------------------------------------------------ helpers

        /// <summary>A station browser as the rename command needs it: it is asked to rename.</summary>
        sealed class FakeStationBrowser : Control, IStationBrowser
        {
            /// <summary>
            /// Counts calls to RenameSelectedObject, which the rename tests assert on.
            /// </summary>
            public int Renames;

            /// <summary>
            /// No commands are subscribed, so the browser handles none of the Edit commands itself.
            /// </summary>
            public string[] GetSubscribedCommands() { return new string[0]; }
            public void OnUpdateCommand(UpdateCommandUIEventArgs e) { }
            public void OnExecuteCommand(ExecuteCommandEventArgs e) { }
            public void RenameSelectedObject() { Renames++; }
            public void SetActiveProject(Project prj) { }
        }

        /// <summary>A paste target whose edit action changes the task and then fails.</summary>
        sealed class FailingNode
        {
            /// <summary>
            /// Carries the task the failing paste writes into.
            /// </summary>
            public FailingNode(RsTask task) { Task = task; }
            public RsTask Task { get; }
        }

        sealed class FailingPasteAction : IEditAction
        {
            /// <summary>
            /// Always true, so EditPaste is enabled and the paste really runs.
            /// </summary>
            public bool CanPaste(List<PasteObjectData> objectsToPaste, object pasteTarget, PasteInfo pasteInfo) { return true; }

            public void Paste(List<PasteObjectData> objectsToPaste, object pasteTarget, PasteInfo pasteInfo)
            {
                RsTask task = ((FailingNode)pasteTarget).Task;
                foreach (PasteObjectData pod in objectsToPaste)
                    task.PathProcedures.Add((RsPathProcedure)((RsPathProcedure)pod.Object).Copy());
                throw new InvalidOperationException("paste target refused");
            }

            /// <summary>
            /// Returning false means this action never takes part in delete.
            /// </summary>
            public bool CanDelete(List<object> objectsToDelete) { return false; }
            public void Delete(bool isMoving, List<object> objectsToDelete) { }
        }
    }
}
