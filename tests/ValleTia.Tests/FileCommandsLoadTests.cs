/*
 * Covers what happens while a station file opens. A missing linked library may be located through
 * a dialog, left out, swapped for a renamed library, or taken from a document provider's local
 * copy. A library that changed since the save is logged, and station files whose Version attribute
 * is older or newer are asked about or refused. Each test builds a station linked to a library in
 * the temp folder, then moves, deletes or rewrites the library or edits the XML version before
 * calling OpenStation with queued answers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Documents;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.FileCommands;
using Xunit;

namespace ValleTia.Tests
{
    /// <summary>The questions asked while a station loads (FileCommandServices.Initialize).</summary>
    public class FileCommandsLoadTests : FileCommandsTestBase
    {
        /// <summary>Saves a station holding one component linked to the library <paramref name="libraryFile"/>.</summary>
        string MakeStationWithLibrary(string name, string libraryFile)
        {
            // The library is loaded and its root component added, so the saved station refers to
            // libraryFile. The station also keeps MakeStation's Box part.
            return MakeStation(name, null, s => s.GraphicComponents.Add(GraphicComponentLibrary.Load(libraryFile).RootComponent));
        }

        GraphicComponent LinkedComponent()
        {
            // Null when no component keeps a library link, which is how the tests see a library
            // left out.
            return Station.ActiveStation.GraphicComponents.SingleOrDefault(c => c.Library != null);
        }

        [Fact]
        public void MissingLibraryIsLocatedThroughTheOpenDialog()
        {
            string lib = MakeLibrary(Path.Combine(Dir, "libs", "Gripper.rslib"));
            string file = MakeStationWithLibrary("WithLib", lib);
            string moved = Path.Combine(Dir, "moved", "Gripper.rslib");
            Directory.CreateDirectory(Path.GetDirectoryName(moved));
            // Moving the library leaves the station's link pointing at a missing file. Yes to the
            // locate question opens the file dialog, which is answered with the new path.
            File.Move(lib, moved);
            var texts = new List<string>();
            AnswerMessage(DialogResult.Yes, texts);
            AnswerFileDialog(moved);

            FileCommandServices.OpenStation(file, true);

            Assert.Equal(new[] { string.Format(Res("LOCATE_LIBRARY_QUESTION"), "Gripper.rslib") }, texts);
            Assert.Equal(moved, LinkedComponent().Library.FileName);
        }

        [Fact]
        public void MissingLibraryLeftOutWhenNotLocatedAndLoadCancelledOnCancel()
        {
            string lib = MakeLibrary(Path.Combine(Dir, "libs", "Gone.rslib"));
            string file = MakeStationWithLibrary("Incomplete", lib);
            File.Delete(lib);
            var texts = new List<string>();
            // Cancel on the missing-library question aborts the whole load. No, queued for the
            // second attempt, loads the station without the component and logs it as incomplete.
            AnswerMessage(DialogResult.Cancel, texts);

            FileCommandServices.OpenStation(file, true);

            Assert.Null(Station.ActiveStation);
            AnswerMessage(DialogResult.No, texts);

            FileCommandServices.OpenStation(file, true);

            Assert.Null(LinkedComponent());
            Assert.Equal(new[] { "Box" }, Station.ActiveStation.GraphicComponents.Select(c => c.Name));
            Assert.Contains(Res("OPEN_STATION_REFERRED_DOCUMENT_NOT_FOUND_STATION_INCOMPLETE"), LogTexts());
        }

        [Theory]
        [InlineData("IRB5350_01R_804_547_G_01", "IRB5350_01R_804_547_R_G_01")]
        public void MissingLegacyLibraryIsReplacedByItsRenamedLibrary(string legacy, string renamed)
        {
            // The legacy library is created under Robots in the installed library folder, which
            // the base class redirects into the temp folder. Two candidate libraries are then
            // created, so the test checks that the replacement is the one named by renamed and not
            // just any library present.
            string libDir = ValleTia.GUISupport.AppConfiguration.ABBLibraryDirectory;
            string old = MakeLibrary(Path.Combine(libDir, "Robots", legacy + ".rslib"));
            string file = MakeStationWithLibrary("Legacy", old);
            File.Delete(old);
            MakeLibrary(Path.Combine(libDir, "Robots", "IRB5350_01L_804_547_L_G_01.rslib"));
            MakeLibrary(Path.Combine(libDir, "Robots", "IRB5350_01R_804_547_R_G_01.rslib"));

            FileCommandServices.OpenStation(file, true);

            Assert.Equal(renamed + ".rslib", Path.GetFileName(LinkedComponent().Library.FileName));
            Assert.Contains(string.Format(Res("LIBRARY_REPLACED"), legacy, renamed), LogTexts());
        }

        [Fact]
        public void LibraryChangedSinceSaveIsReportedInTheLog()
        {
            string lib = MakeLibrary(Path.Combine(Dir, "libs", "Fixture.rslib"));
            string file = MakeStationWithLibrary("Changed", lib);
            // Rewriting the same path with a different part makes the library differ from what was
            // saved. This is logged but the link stays on the same file.
            MakeLibrary(lib, "NewerPart");

            FileCommandServices.OpenStation(file, true);

            Assert.Equal(lib, LinkedComponent().Library.FileName);
            Assert.Contains(string.Format(Res("OPEN_STATION_LIB_REPLACED"), lib), LogTexts());
        }

        [Fact]
        public void MissingLibraryIsTakenFromItsProvidersLocalCopy()
        {
            string source = MakeLibrary(Path.Combine(Dir, "share", "Conveyor.rslib"));
            string cache = Path.Combine(Dir, "cache");
            // The provider's LocalDirectory is the cache folder. The station links the cached
            // copy, which is then deleted, and the load is expected to resolve the link back to
            // that cache path.
            var provider = new FileSystemDocumentProvider("vt-files-share", Path.Combine(Dir, "share"), "Share", "*.rslib") { LocalDirectory = cache };
            DocumentManager.Providers.Add(provider);
            try
            {
                string local = Path.Combine(cache, "Conveyor.rslib");
                Directory.CreateDirectory(cache);
                File.Copy(source, local);
                string file = MakeStationWithLibrary("Cached", local);
                File.Delete(local);

                FileCommandServices.OpenStation(file, true);

                Assert.Equal(local, LinkedComponent().Library.FileName);
                Assert.Contains(StationRes("LocalCopy"), LogTexts());
            }
            finally
            {
                // Removed in finally so the provider does not affect later loads.
                DocumentManager.Providers.Remove(provider);
            }
        }

        /// <summary>
        /// Rewrites the root Version attribute in place, so a saved station can claim any version
        /// string.
        /// </summary>
        static string StationOfVersion(string file, string version)
        {
            XDocument doc = XDocument.Load(file);
            doc.Root.SetAttributeValue("Version", version);
            doc.Save(file);
            return file;
        }

        /// <summary>
        /// Reads a stored don't-show-again answer through UserSettings by reflection, under
        /// HiddenMessage. plus the message id. A message never hidden is expected to read as null.
        /// </summary>
        static string HiddenAnswer(string id)
        {
            Type t = typeof(FileCommandServices).Assembly.GetType("ValleTia.GUISupport.UserSettings");
            return (string)t.GetMethod("GetValue").Invoke(null, new object[] { "HiddenMessage." + id });
        }

        [Fact]
        public void StationOfOlderMajorVersionAsksUnderItsOwnMessageKey()
        {
            string file = StationOfVersion(MakeStation("Old"), "0.9.0.0");
            var texts = new List<string>();
            TestHost.Answer(f =>
            {
                texts.Add(TextOf(f));
                All(f).OfType<CheckBox>().Single().Checked = true;
                Click(f, "OK");
            });

            FileCommandServices.OpenStation(file, true);

            Assert.Equal("Old", Station.ActiveStation.Name);
            Assert.Contains(Res("MsgIncompatOlderVersion"), texts.Single());
            Assert.Equal("OK", HiddenAnswer("MsgIncompatOlderVersion"));
            Assert.Null(HiddenAnswer("MsgCompatNewerVersion"));
        }

        [Fact]
        public void StationOfNewerVersionAsksOrIsRefused()
        {
            string compatible = StationOfVersion(MakeStation("Newer"), "1.5.0.0");
            string incompatible = StationOfVersion(MakeStation("Future"), "2.0.0.0");
            var texts = new List<string>();
            AnswerMessage(DialogResult.Cancel, texts);

            FileCommandServices.OpenStation(compatible, true);

            Assert.Null(Station.ActiveStation);
            AnswerMessage(DialogResult.OK, texts);

            FileCommandServices.OpenStation(incompatible, true);

            Assert.Null(Station.ActiveStation);
            Assert.Equal(new[] { Res("MsgCompatNewerVersion"), Res("MsgIncompatNewerVersion") }, texts);
        }
    }
}
