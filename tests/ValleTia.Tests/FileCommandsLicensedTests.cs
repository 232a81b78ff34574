/*
 * Drives the save, save-as, library and geometry commands end to end. Each test opens a station
 * through FileCommandServices, queues answers for the dialogs the command will raise, runs the
 * command by its button ID, and then checks the station, the written files and the log. Answers
 * must be queued before Execute, in the order the dialogs appear. The base class supplies the temp
 * folder, the dialog answering and the resource texts, so expected messages follow the string
 * table rather than literal text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.FileCommands;
using Xunit;

namespace ValleTia.Tests
{
    /// <summary>
    /// The file commands behind the licence: registered here by their own Register methods, as the
    /// hidden body of InitFileCommands would, then driven through their buttons.
    /// </summary>
    public class FileCommandsLicensedTests : FileCommandsTestBase
    {
        /// <summary>
        /// Set on the first construction and never cleared. The handlers below are therefore
        /// registered once for the whole run, although xUnit constructs this class again for each
        /// test.
        /// </summary>
        static bool s_registered;

        public FileCommandsLicensedTests()
        {
            if (s_registered)
                return;
            s_registered = true;
            SaveStationCommandHandler.Register();
            SaveStationAsCommandHandler.Register();
            SaveAsLibraryCommandHandler.Register();
            LoadLibraryCommandHandler.Register();
            ImportGeometryCommandHandler.Register();
            // This handler is reached by its full type name through reflection rather than by a
            // type reference. If the name does not resolve, GetType returns null and the chained
            // calls throw.
            typeof(FileCommandServices).Assembly.GetType("ValleTia.FileCommands.LinkedGeometryCommandHandler").GetMethod("Register").Invoke(null, null);
        }

        /// <summary>
        /// Polls until the folder holds at least count files or five seconds pass, pumping the
        /// message loop each round so work queued on the UI thread can run. Returns whatever files
        /// exist at that moment, or an empty array if the folder is absent, so callers must check
        /// the length themselves.
        /// </summary>
        static string[] WaitForFiles(string folder, int count)
        {
            var wait = System.Diagnostics.Stopwatch.StartNew();
            string[] files;
            do
            {
                Application.DoEvents();
                Thread.Sleep(20);
                files = Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
            } while (files.Length < count && wait.ElapsedMilliseconds < 5000);
            return files;
        }

        [Fact]
        public void SaveWritesDirtyStationAndKeepsOnlyTheNewestBackups()
        {
            // Two backups with old timestamps in their names are written first. The short sleep
            // between them keeps their write times apart.
            string file = MakeStation("Saved");
            string backups = Path.Combine(Dir, "StationBackups");
            Directory.CreateDirectory(backups);
            foreach (string old in new[] { "Saved_20000101-000000.rsstn", "Saved_20000102-000000.rsstn" })
            {
                File.WriteAllText(Path.Combine(backups, old), "old");
                Thread.Sleep(20);
            }
            FileCommandServices.OpenStation(file, true);
            Station.ActiveStation.GraphicComponents.Add(new Part { Name = "NewPart" });
            Station.ActiveStation.IsDirty = true;
            // With the limit at two, writing one more backup must remove the oldest. That leaves
            // the 20000102 file and the new one.
            SetOption("RobotStudio", "Files.NumberOfStationBackups", 2);
            var texts = new List<string>();
            // The save asks exactly one question, checked below to be the save-without-geometry
            // text; Yes lets it go ahead.
            AnswerMessage(DialogResult.Yes, texts);
            try
            {
                Execute("FileSave");

                Assert.Equal(new[] { Res("SAVE_STATION_QUESTION_WITHOUT_GEOMETRY") }, texts);
                Assert.False(Station.ActiveStation.IsDirty);
                Assert.Contains("NewPart", File.ReadAllText(file));
                var wait = System.Diagnostics.Stopwatch.StartNew();
                // The oldest backup goes once the new one is written.
                while ((File.Exists(Path.Combine(backups, "Saved_20000101-000000.rsstn")) || Directory.GetFiles(backups).Length != 2) && wait.ElapsedMilliseconds < 5000)
                    Thread.Sleep(20);
                // Sorted by name, the surviving old backup is expected first and the new one,
                // holding NewPart, second.
                string[] kept = Directory.GetFiles(backups).Select(Path.GetFileName).OrderBy(n => n).ToArray();
                Assert.Equal(2, kept.Length);
                Assert.Equal("Saved_20000102-000000.rsstn", kept[0]);
                Assert.Contains("NewPart", File.ReadAllText(Path.Combine(backups, kept[1])));
            }
            finally
            {
                // Restores the default limit so it does not carry over into other tests in the
                // same process.
                SetOption("RobotStudio", "Files.NumberOfStationBackups", Options.GetDefaultValue("RobotStudio", "Files.NumberOfStationBackups"));
            }
        }

        [Fact]
        public void SaveAsProposesNextFreeNameAndStoresVersionComment()
        {
            // With Cell_3 open, save-as is expected to propose Cell_4, the next free number, which
            // the dialog's name box reports into proposed.
            FileCommandServices.OpenStation(MakeStation("Cell_3"), true);
            string target = Path.Combine(Dir, "Cell_4.rsstn");
            var proposed = new List<string>();
            // The single text box among the dialog's extra controls takes the version comment. It
            // is read back as the Comment attribute of DocumentInfo/History in the saved XML.
            AnswerFileDialog(target, proposed, f => Extra(f).OfType<TextBox>().Single().Text = "Moved the fence");

            Execute("FileSaveAs");

            Assert.Equal(new[] { "Cell_4" }, proposed);
            Assert.Equal(target, Station.ActiveStation.FileName);
            XElement history = XDocument.Load(target).Root.Element("DocumentInfo").Element("History");
            Assert.Equal("Moved the fence", (string)history.Attribute("Comment"));
            Assert.Equal(target, RecentList().First());
        }

        [Fact]
        public void SaveAsLibraryWritesComponentAsReadOnlyLinkedLibrary()
        {
            // MakeStation leaves one part, Box, in the station, so Single picks it. It is selected
            // because the command works on the selection.
            FileCommandServices.OpenStation(MakeStation("LibSource"), true);
            GraphicComponent box = Station.ActiveStation.GraphicComponents.Single();
            Select(box);
            string target = Path.Combine(Dir, "Box.rslib");
            var proposed = new List<string>();
            // The first text box among the extra controls sets the library title, later read back
            // as DocumentInfo.Title.
            AnswerFileDialog(target, proposed, f => Extra(f).OfType<TextBox>().First().Text = "Blue box");

            Execute("FileSaveAsLibrary");

            Assert.Equal(new[] { "Box" }, proposed);
            // After saving, the station's own component is linked to the new file and marked
            // read-only, not just the file written.
            Assert.Equal(target, box.Library.FileName);
            Assert.True(box.Library.ReadOnly);
            GraphicComponentLibrary saved = GraphicComponentLibrary.Load(target);
            Assert.Equal("Blue box", saved.DocumentInfo.Title);
            Assert.Equal("Box", saved.RootComponent.Name);
            Assert.Contains(string.Format(Res("SAVE_LIBRARY_SUCCESS"), "Box"), LogTexts());
        }

        [Fact]
        public void SaveAsLibraryFailureShowsTheLibraryFailureText()
        {
            FileCommandServices.OpenStation(MakeStation("LibFail"), true);
            Select(Station.ActiveStation.GraphicComponents.Single());
            string target = Path.Combine(Dir, "Busy.rslib");
            // The target exists and is held open with FileShare.None while the command runs, so
            // writing it cannot succeed.
            File.WriteAllText(target, "in use");
            var texts = new List<string>();
            AnswerFileDialog(target);
            // Two OK answers are queued. Only the last recorded text is checked, and it must be
            // the library failure text.
            AnswerMessage(DialogResult.OK, texts);
            AnswerMessage(DialogResult.OK, texts);
            using (new FileStream(target, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                Execute("FileSaveAsLibrary");

            Assert.Equal(Res("SAVE_LIBRARY_FAILED"), texts.Last());
        }

        [Fact]
        public void ImportLibraryAddsLinkedComponentsAndDisconnectCutsTheLink()
        {
            // The library sits in a libs subfolder and holds one part named Table.
            string lib = MakeLibrary(Path.Combine(Dir, "libs", "Table.rslib"), "Table");
            FileCommandServices.OpenStation(MakeStation("Importing"), true);
            var group = new GraphicComponentGroup { Name = "Group" };
            Station.ActiveStation.GraphicComponents.Add(group);
            AnswerFileDialog(lib);

            Execute("FileImportLibrary");

            GraphicComponent table = Station.ActiveStation.GraphicComponents.Single(c => c.Name == "Table");
            Assert.Equal(lib, table.Library.FileName);
            // A document window whose Tag is the group is added, so FileImportLibraryComponent
            // imports into that group instead of the station root.
            var window = new DocumentWindow("GroupWindow", "Group") { Tag = group };
            UIEnvironment.Windows.Add(window);
            try
            {
                AnswerFileDialog(lib);

                Execute("FileImportLibraryComponent");

                Assert.Equal(new[] { "Table" }, group.GraphicComponents.Select(c => c.Name));
            }
            finally
            {
                // Closed in finally so a failed assertion does not leave the window open for later
                // tests.
                window.Close();
            }
            Select(table);

            Execute("FileDisconnectLibrary");

            Assert.Null(table.Library);
            Assert.Contains(string.Format(Res("DISCONNECT_LIBRARY_SUCCESS"), "Table"), LogTexts());
        }

        /// <summary>
        /// Writes an ASCII STL file with one empty solid per name, as a solid/endsolid pair. For
        /// example, Plate and Rib give four lines. Each solid is expected to become one body of
        /// that name.
        /// </summary>
        static string WriteStl(string file, params string[] bodies)
        {
            File.WriteAllLines(file, bodies.SelectMany(b => new[] { "solid " + b, "endsolid " + b }));
            return file;
        }

        [Fact]
        public void ImportGeometryAddsLinkedPartWhoseUpdateReloadsTheNewerFile()
        {
            string stl = WriteStl(Path.Combine(Dir, "Bracket.stl"), "Plate");
            FileCommandServices.OpenStation(MakeStation("Geometry"), true);
            // The first import leaves the link option untouched, so the Pin part is expected to
            // have no Source.
            AnswerFileDialog(WriteStl(Path.Combine(Dir, "Pin.stl"), "Pin"));

            Execute("FileImportGeometry");

            Assert.Null(Station.ActiveStation.GraphicComponents.OfType<Part>().Single(p => p.Name == "Pin").Source);
            // The second import ticks the LinkGeometry check box, so Bracket keeps the STL path as
            // its Source.
            AnswerFileDialog(stl, null, f => Extra(f).OfType<CheckBox>().Single(c => c.Text == Res("LinkGeometry")).Checked = true);

            Execute("FileImportGeometry");

            Part part = Station.ActiveStation.GraphicComponents.OfType<Part>().Single(p => p.Name == "Bracket");
            Assert.Equal(new[] { "Plate" }, part.Bodies.Select(b => b.Name));
            Assert.Equal(stl, part.Source);
            // The file gains a second solid and its write time is pushed a minute ahead, so the
            // update treats it as newer than the imported copy.
            WriteStl(stl, "Plate", "Rib");
            File.SetLastWriteTimeUtc(stl, DateTime.UtcNow.AddMinutes(1));
            Select(part);

            Execute("LinkedGeometryUpdate");

            Assert.Equal(new[] { "Plate", "Rib" }, part.Bodies.Select(b => b.Name));
            Assert.Contains(string.Format(Res("UPDATE_LINKED_GEO_FINISHED"), 1, 0, 0), LogTexts());

            // Acts on the still-selected part and removes its link, leaving Source null.
            Execute("LinkedGeometryDelete");

            Assert.Null(part.Source);
        }
    }
}
