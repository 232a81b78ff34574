/*
 * Exercises station commands and start-level handlers inside a started host. Each test instance
 * starts the host, keeps its main form for caption checks and gets its own temporary folder.
 * Dispose closes program editors without saving, clears the selection and the active project,
 * checks the queued dialog answers and deletes the folder. Commands go through Run, which raises
 * the button, pumps messages until its task completes and fails on any error logged meanwhile.
 * Register invokes registration methods by reflection once per process, and AddController builds
 * the shared controller fixture.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using Ionic.Zip;
using RobotStudio.API.Internal;
using RobotStudio.Services.RobApi;
using RobotStudio.UI.Rapid;
using ValleTia.Controller;
using ValleTia.StationManagement;
using Xunit;

namespace ValleTia.Tests
{
    /// <summary>
    /// The station commands (tags, RAPID navigation, I/O simulator, save as viewer) and the
    /// start-level handlers (caption, closing, highlight, ribbon tab).
    /// </summary>
    public class StationCommandsTests : IDisposable
    {
        /// <summary>
        /// Static, so a registration made by one test instance holds for the rest of the run; each
        /// entry is "Type.Method".
        /// </summary>
        static readonly HashSet<string> _registered = new HashSet<string>();
        readonly Form _main;
        /// <summary>
        /// A GUID in "N" form (32 hex digits, no hyphens) gives each instance its own folder under
        /// the temp path.
        /// </summary>
        readonly string _temp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public StationCommandsTests()
        {
            _main = TestHost.Start();
            Directory.CreateDirectory(_temp);
        }

        public void Dispose()
        {
            // ToArray copies the list because closing removes windows from it. Modified is cleared
            // first so that an edited editor closes without a save question.
            foreach (var editor in UIEnvironment.Windows.OfType<RapidControllerTextEditorWindow>().ToArray())
            {
                editor.Modified = false;
                editor.Close();
            }
            Selection.SelectedObjects.Clear();
            Project.ActiveProject = null;
            TestHost.AssertAllAnswered();
            // The recursive delete removes whatever the test wrote, such as viewer files and
            // packages.
            Directory.Delete(_temp, true);
        }

        /// <summary>Calls a Register/Initialize that only the licensed start would call, once per run.</summary>
        static void Register(string typeName, string method)
        {
            // HashSet.Add returns false for a key already present, so a second call for the same
            // method returns here. The key is added before invoking, so a call that throws is not
            // retried.
            if (!_registered.Add(typeName + "." + method))
                return;
            // Passing true makes GetType throw when the name is not in the StationManager
            // assembly. The flags also find non-public static methods, and Invoke with a null
            // target and null arguments calls a parameterless static.
            Type type = typeof(StationManager).Assembly.GetType(typeName, true);
            type.GetMethod(method, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, null);
        }

        static void Pump(Func<bool> done)
        {
            // Waits at most 20 seconds and then returns quietly; callers assert on the condition
            // afterwards to get a readable failure.
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }

        static void Run(string id)
        {
            // The message count is taken before raising, so only errors logged around this command
            // are reported.
            int logged = Logger.Messages.Length;
            CommandBarButton button = CommandBarButton.FromID(id);
            // A disabled button fails here, with any errors logged by the state query included in
            // the message.
            Assert.True(button.QueryState().Enabled, id + " enabled" + Errors(logged));
            // Raise returns a task for the handler, which may complete only after messages are
            // pumped; Pump waits until it completes or the deadline passes.
            Task task = button.Raise(ExecuteCommandReason.Program);
            Pump(() => task.IsCompleted);
            Assert.True(task.IsCompleted, id + " finished");
            Assert.True(Errors(logged) == string.Empty, id + Errors(logged));
        }

        /// <summary>The errors logged since the given message count (handler failures are logged, not thrown).</summary>
        static string Errors(int from)
        {
            // Each error becomes a new line with its text, plus the exception's full text when it
            // is an ExceptionLogMessage. With no errors the result is the empty string that Run
            // compares against.
            return string.Concat(Logger.Messages.Skip(from).Where(m => m.Severity == LogMessageSeverity.Error)
                .Select(m => Environment.NewLine + m.Text + ((m as ExceptionLogMessage)?.Exception?.ToString() ?? string.Empty)));
        }

        static void Select(params object[] objects)
        {
            // Clearing first makes the selection exactly the given objects; calling with none just
            // clears it.
            Selection.SelectedObjects.Clear();
            foreach (object o in objects)
                Selection.SelectedObjects.Add(o);
        }

        static Station OpenStation(string name)
        {
            var station = new Station { Name = name };
            // The new station becomes the active project, and Dispose resets it to null.
            Project.ActiveProject = station;
            return station;
        }

        /// <summary>A station with one running controller, task T_ROB1, work object wobj1, robtarget p10 with its target, and Path_10 moving to it.</summary>
        static RsTask AddController(Station station, string systemId)
        {
            var controller = new RsIrc5Controller { Name = systemId, SystemId = systemId };
            // The connection is built from the system id and the temp path; tests reach it again
            // through the controller's ControllerConnection.RobConnection.
            controller.ControllerConnection = new ControllerConnection(new RobControllerConnection(systemId, Path.GetTempPath()));
            station.Irc5Controllers.Add(controller);
            var task = new RsTask { Name = "T_ROB1" };
            controller.Tasks.Add(task);
            var wobj = new RsWorkObject { Name = "wobj1" };
            var p10 = new RsRobTarget { Name = "p10" };
            task.DataDeclarations.Add(wobj);
            task.DataDeclarations.Add(p10);
            // The target pairs the work object with the robtarget, and the MoveL arguments name
            // them with the same strings. This lets navigation from a target, a path or RAPID text
            // resolve p10 and wobj1.
            task.Targets.Add(new RsTarget(wobj, p10));
            var path = new RsPathProcedure { Name = "Path_10" };
            var move = new RsMoveInstruction("MoveL");
            move.InstructionArguments.Add("ToPoint", "p10");
            move.InstructionArguments.Add("WObj", "wobj1");
            path.Instructions.Add(move);
            task.PathProcedures.Add(path);
            return task;
        }

        [Fact]
        public void CaptionFollowsTheActiveStationAndItsRename()
        {
            Station station = OpenStation("CaptionCell");
            // The caption may change only after queued messages run, so messages are pumped until
            // it starts with the station name, and then it is asserted.
            Pump(() => _main.Text.StartsWith("CaptionCell"));
            Assert.StartsWith("CaptionCell - ", _main.Text);

            // Renaming the active station must update the caption too, and clearing the project
            // must drop the name.
            station.Name = "RenamedCell";
            Pump(() => _main.Text.StartsWith("RenamedCell"));
            Assert.StartsWith("RenamedCell - ", _main.Text);

            Project.ActiveProject = null;
            Pump(() => !_main.Text.Contains("RenamedCell"));
            Assert.DoesNotContain("RenamedCell", _main.Text);
        }

        [Fact]
        public void ClosingStopsWhenAProgramEditorRefusesToClose()
        {
            Station station = OpenStation("ClosingCell");
            RsTask task = AddController(station, "ClosingSys");
            var connection = ((RsIrc5Controller)task.Parent).ControllerConnection.RobConnection;
            var editor = new RapidControllerTextEditorWindow(connection, "Module1");
            UIEnvironment.Windows.Add(editor);
            // The editor gets text and the station is marked clean, so the editor is the only
            // thing ClosingStation can ask about.
            editor.SyntaxEditor.Text = "MODULE Module1\nENDMODULE";
            station.IsDirty = false;

            // Answering No refuses the closing and keeps the editor; answering Yes lets the
            // closing go ahead and closes the editor.
            TestHost.Answer(DialogResult.No);
            Assert.False(StationsHelper.ClosingStation());
            Assert.Contains(editor, UIEnvironment.Windows);

            TestHost.Answer(DialogResult.Yes);
            Assert.True(StationsHelper.ClosingStation());
            Assert.DoesNotContain(editor, UIEnvironment.Windows);
        }

        [Fact]
        public void SelectingObjectsHighlightsTheirRelatedObjects()
        {
            Station station = OpenStation("HighlightCell");
            RsTask task = AddController(station, "HighlightSys");
            var robot = new Mechanism { Name = "Robot" };
            station.GraphicComponents.Add(robot);
            task.Mechanism = robot;
            var a = new Part { Name = "A" };
            var b = new Part { Name = "B" };
            station.GraphicComponents.Add(a);
            station.GraphicComponents.Add(b);
            var set = new CollisionSet { Name = "Set" };
            set.FirstGroup.Add(a);
            set.SecondGroup.Add(b);
            station.CollisionSets.Add(set);
            RsTarget target = task.Targets[0];
            RsMoveInstruction move = (RsMoveInstruction)task.PathProcedures[0].Instructions[0];

            // Each Select replaces the previous selection, so the former highlights must clear. A
            // task highlights its mechanism, a collision set the parts of both groups, and a move
            // instruction its target.
            Select(task);
            Assert.True(robot.Highlighted);
            Select(set);
            Assert.False(robot.Highlighted);
            Assert.True(StationsHelper.IsHighlighted(a) && StationsHelper.IsHighlighted(b));
            Select(move);
            Assert.False(StationsHelper.IsHighlighted(a));
            Assert.True(StationsHelper.IsHighlighted(target));
            Selection.SelectedObjects.Clear();
            // An empty selection leaves nothing highlighted.
            Assert.False(StationsHelper.IsHighlighted(target));
        }

        [Fact]
        public void RibbonTabChangeBringsTheBrowserForward()
        {
            // Starting the host again within the same test is allowed, even though the constructor
            // already started it.
            TestHost.Start();
            UIEnvironment.ActiveRibbonTab = UIEnvironment.RibbonTabs["Modeling"];
            Assert.True(UIEnvironment.Windows["ModelingBrowser"].ActiveTab);
            UIEnvironment.ActiveRibbonTab = UIEnvironment.RibbonTabs["GraphicsView"];
            Assert.True(UIEnvironment.Windows["GraphicBrowser"].ActiveTab);
            // Back to Home so later tests start on the same tab.
            UIEnvironment.ActiveRibbonTab = UIEnvironment.RibbonTabs["Home"];
        }

        // CreateTag, CreateTagCtx, RemoveFromTag and the membership list's display reach
        // TagTreeModel/TagBrowser, which are WPF types and do not load here; the membership toggle
        // and the visibility list do not.
        [Fact]
        public void TagListTogglesMembershipInOneUndoStepAndVisibility()
        {
            Register("ValleTia.StationManagement.TagCommands", "Register");
            Station station = OpenStation("TagCell");
            var a = new Part { Name = "A" };
            var b = new Part { Name = "B" };
            station.GraphicComponents.Add(a);
            station.GraphicComponents.Add(b);
            var tag = new ProjectObjectTag { Name = "Fixtures" };
            station.Tags.Add(tag);
            // Part A is already tagged and B is not before both are selected.
            tag.AddObject(a);

            // A click adds the missing ones, a second click removes all; each is one undo step.
            Select(a, b);
            CommandBarButtonGroup list = CommandBarButtonGroup.FromID("TagsList");
            list.Raise(tag);
            Assert.True(tag.ContainsObject(a) && tag.ContainsObject(b));
            list.Raise(tag);
            Assert.Empty(tag.GetObjects());
            // Undo steps back in reverse order: the first undo restores A and B, and the second
            // leaves only A.
            Assert.Equal("Fixtures", Project.UndoContext.UndoDescription);
            Assert.True(Project.UndoContext.Undo());
            Assert.True(tag.ContainsObject(a) && tag.ContainsObject(b));
            Assert.True(Project.UndoContext.Undo());
            Assert.Equal(new ProjectObject[] { a }, tag.GetObjects());

            CommandBarButtonGroup visibility = CommandBarButtonGroup.FromID("TagVisibilityList");
            // One tag gives one item, checked while the tag is visible; toggling it hides the
            // tagged part A but not the untagged part B.
            Assert.True(visibility.GetItems().Single().Checked);
            visibility.Raise(tag);
            Assert.False(tag.Visible);
            Assert.False(a.TagVisible());
            Assert.True(b.TagVisible());
            Assert.False(visibility.GetItems().Single().Checked);
        }

        [Fact]
        public void RapidNavigationOpensTheDeclarationAndResolvesTheSymbol()
        {
            Register("ValleTia.StationManagement.StationRapidCommands", "Register");
            Station station = OpenStation("RapidCell");
            RsTask task = AddController(station, "RapidSys");

            // A selected target opens the program editor at its robtarget declaration and
            // activates that editor.
            Select(task.Targets[0]);
            Run("GoToRapidDeclaration");
            var editor = UIEnvironment.Windows.OfType<RapidControllerTextEditorWindow>().Single();
            Assert.Equal("RAPID/T_ROB1/Module1/p10", editor.Url);
            Assert.Same(editor, DocumentWindow.ActiveDocumentWindow);

            // A path procedure moves the same editor window to its PROC; Single above already
            // showed there is just one editor.
            Select(task.PathProcedures[0]);
            Run("GoToRapidDeclaration");
            Assert.Equal("RAPID/T_ROB1/Module1/Path_10", editor.Url);

            // In the C# literal, \\WObj becomes a single backslash in the RAPID text.
            string text = "MODULE Module1\n  PERS robtarget p10 := [[0,0,0],[1,0,0,0],[0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]];\n" +
                "  PROC Path_10()\n    MoveL p10,v1000,z100,tool0\\WObj:=wobj1;\n  ENDPROC\nENDMODULE\n";
            // Going to the visualization is enabled only on a symbol that resolves to a station
            // object (running it reaches the WPF PathBrowser type, which does not load here).
            editor.SyntaxEditor.Text = text;
            CommandBarButton toVisualization = CommandBarButton.FromID("RapidEditorGoToVisualization");
            // The offsets +1 and +2 put the caret inside p10 and inside Path_10. v1000 names no
            // station object, and once the target is removed p10 no longer resolves either.
            editor.SyntaxEditor.SelectionStart = text.IndexOf("p10,v1000") + 1;
            Assert.True(toVisualization.QueryState().Enabled);
            editor.SyntaxEditor.SelectionStart = text.IndexOf("Path_10()") + 2;
            Assert.True(toVisualization.QueryState().Enabled);
            editor.SyntaxEditor.SelectionStart = text.IndexOf("v1000") + 1;
            Assert.False(toVisualization.QueryState().Enabled);
            task.Targets.Remove(task.Targets[0]);
            editor.SyntaxEditor.SelectionStart = text.IndexOf("p10,v1000") + 1;
            Assert.False(toVisualization.QueryState().Enabled);
        }

        [Fact]
        public void IOSimulatorListsAndSetsTheSelectedControllersSignals()
        {
            Register("ValleTia.StationManagement.IOSimulatorWindow", "Init");
            Station station = OpenStation("IOCell");
            RsTask task = AddController(station, "IOSys");
            var controller = (RsIrc5Controller)task.Parent;
            // Signals are added with doGripper first, but the list shows them sorted by name, so
            // doGripper is row 1.
            controller.IOSignals.Add(new RsSignal("doGripper"));
            controller.IOSignals.Add(new RsSignal("diPartPresent"));

            Select(task);
            Run("ControllerIOSimulator");
            IOSimulatorWindow window = UIEnvironment.Windows.OfType<IOSimulatorWindow>().Single();
            var simulator = (IOSimulator)window.Control;
            Assert.Same(controller, simulator.Controller);
            ListView list = simulator.Controls.OfType<ListView>().Single();
            Assert.Equal(new[] { "diPartPresent", "doGripper" }, list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray());

            // Reading Handle creates the native list control before an item is selected and
            // double-clicked.
            Assert.NotEqual(IntPtr.Zero, list.Handle);
            list.Items[1].Selected = true;
            // OnDoubleClick is protected, so it is invoked by reflection to stand in for a user
            // double-click on the selected row. This sets doGripper to 1, and the row's value
            // column then shows it.
            typeof(Control).GetMethod("OnDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(list, new object[] { EventArgs.Empty });
            Assert.Equal(1, controller.IOSignals[0].Value);
            Assert.Equal("1", list.Items[1].SubItems[1].Text);

            // Another station closes the window.
            Project.ActiveProject = null;
            Assert.DoesNotContain(window, UIEnvironment.Windows);
        }

        [Fact]
        public void SaveAsViewerWritesTheViewerFileOrThePackedViewer()
        {
            Register("ValleTia.StationManagement.StationViewer.StationViewerBuilderUI", "Initialize");
            Station station = OpenStation("ViewerCell");
            station.GraphicComponents.Add(new Part { Name = "Table" });

            // The chosen file's extension picks the output: .rsstnv writes the viewer XML, and
            // .exe writes a zip package holding that file and viewer.ini.
            string viewerFile = Path.Combine(_temp, "ViewerCell.rsstnv");
            // The queued answer fills the save dialog with this path when the command shows it.
            TestHost.Answer(f => ChooseFile(f, viewerFile));
            Run("FileSaveAsViewer");
            // The saved XML must carry the part's name as some attribute value, and the log must
            // name the file.
            Assert.Contains(XDocument.Load(viewerFile).Descendants(), e => e.Attributes().Any(a => a.Value == "Table"));
            Assert.Contains(Logger.Messages, m => m.Text.Contains(viewerFile));

            string exeFile = Path.Combine(_temp, "ViewerCell.exe");
            TestHost.Answer(f => ChooseFile(f, exeFile));
            Run("FileSaveAsViewer");
            using (ZipFile zip = ZipFile.Read(exeFile))
            {
                Assert.True(zip.ContainsEntry("ViewerCell.rsstnv"));
                Assert.True(zip.ContainsEntry("viewer.ini"));
            }
        }

        /// <summary>Types the file name into the open file dialog and presses its accept button.</summary>
        static void ChooseFile(Form dialog, string fileName)
        {
            // Walks the whole control tree with an explicit stack, because the name box and the
            // button sit nested inside the dialog.
            var all = new List<Control>();
            var stack = new Stack<Control>(new[] { (Control)dialog });
            while (stack.Count > 0)
            {
                Control c = stack.Pop();
                all.Add(c);
                foreach (Control child in c.Controls)
                    stack.Push(child);
            }
            // The first editable combo box takes the name, and mnemonic ampersands are stripped
            // before matching the Save button. First throws if either control is missing.
            all.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = fileName;
            all.OfType<Button>().First(b => b.Text.Replace("&", "") == "Save").PerformClick();
        }
    }
}
