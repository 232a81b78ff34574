/*
 * Opens and creates stations through routes other than the File menu buttons: a solution's station
 * chooser, the recent-files loader, StationsHelper requests, the new-station pages and the exit
 * event. Each test uses the base class to build files in the temp folder and queue dialog answers.
 * It then checks the active station, its file name and the recent list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;
using ValleTia.FileCommands;
using Xunit;

namespace ValleTia.Tests
{
    /// <summary>Opening and creating stations from elsewhere: solutions, recent files, requests, new-station pages, exit.</summary>
    public class FileCommandsStationTests : FileCommandsTestBase
    {
        [Fact]
        public void OpenSolutionWithTwoStationsOpensTheOneChosenNewestPreselected()
        {
            string sln = Solution.Create(Path.Combine(Dir, "Two"), "Two");
            string stations = Path.Combine(Dir, "Two", "Stations");
            string older = MakeStation("Older", stations);
            string newer = MakeStation("Newer", stations);
            // Older is dated an hour back, so Newer is the newest file. The chooser is expected to
            // preselect it, and clicking OK without changing the selection opens it.
            File.SetLastWriteTime(older, DateTime.Now.AddHours(-1));
            // Cleared after Solution.Create so that only OpenSolution can set the active solution
            // again.
            Solution.ActiveSolutionFolder = null;
            var shown = new List<string>();
            TestHost.Answer(f =>
            {
                shown.AddRange(All(f).OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(i => i.Text));
                Click(f, "OK");
            });

            FileCommandServices.OpenSolution(sln, true);

            Assert.Equal(new[] { "Newer.rsstn", "Older.rsstn" }, shown.OrderBy(s => s));
            Assert.Equal(newer, Station.ActiveStation.FileName);
        }

        [Fact]
        public void RecentStationOpensAndAMissingOneIsDroppedFromTheList()
        {
            string file = MakeStation("Recent");
            string missing = Path.Combine(Dir, "Missing.rsstn");
            // A path that does not exist is put on the recent list first. Loading it must report
            // file-not-found and drop it from the list.
            FileCommandServices.AddRecentStation(missing);
            var texts = new List<string>();
            AnswerMessage(DialogResult.OK, texts);

            RecentStationsCommandHandler.LoadRecentStationOrSolution(missing);

            Assert.Equal(new[] { Res("OPEN_STATION_ERROR_FILE_NOT_FOUND") }, texts);
            Assert.DoesNotContain(missing, RecentList());

            RecentStationsCommandHandler.LoadRecentStationOrSolution(file);

            Assert.Equal(file, Station.ActiveStation.FileName);
            Assert.Equal(file, RecentList().First());
        }

        [Fact]
        public void StationsHelperRequestsOpenAndCreateStationsAndExitAsksToCloseADirtyOne()
        {
            string file = MakeStation("Requested");

            StationsHelper.OpenStationInGUI(file, true, false);

            Assert.Equal(file, Station.ActiveStation.FileName);

            // Leaves a new, never-saved station active, so its FileName is null.
            StationsHelper.CreateStationInGUI();

            Assert.Null(Station.ActiveStation.FileName);
            Station.ActiveStation.IsDirty = true;
            var texts = new List<string>();
            AnswerMessage(DialogResult.Cancel, texts);

            // RaiseExiting is non-public and is called by reflection. Cancel on the dirty-station
            // question makes it return false and keeps the station open.
            bool exit = (bool)CallInternal(typeof(UIEnvironment), "RaiseExiting");

            Assert.False(exit);
            Assert.NotNull(Station.ActiveStation);
            Assert.Equal(new[] { Res("CLOSE_WHILE_STATION_IS_DIRTY_MESSAGE") }, texts);
        }

        [Fact]
        public void NewStationPagesCreateAnEmptyStationAndASolutionWithItsStation()
        {
            // The empty page creates an unsaved station. The solution page then creates Solution1
            // under the station document folder, with a saved, clean station of the same name
            // under Stations.
            using (var empty = new EmptyStationPage())
                Assert.True(empty.Apply());

            Assert.NotNull(Station.ActiveStation);
            Assert.Null(Station.ActiveStation.FileName);

            using (var page = new SolutionWithStationPage())
                Assert.True(page.Apply());

            string folder = Path.Combine(ValleTia.GUISupport.AppConfiguration.GetDocumentFolder(ValleTia.GUISupport.FolderType.Station, false), "Solution1");
            string station = Path.Combine(folder, "Stations", "Solution1.rsstn");
            Assert.True(File.Exists(Path.Combine(folder, "Solution1.rssln")));
            Assert.Equal(station, Station.ActiveStation.FileName);
            Assert.True(File.Exists(station));
            Assert.Equal(station, RecentList().First());
            Assert.False(Station.ActiveStation.IsDirty);

            // The template page keeps the controller it created in the new station.
            string templates = Path.Combine(Dir, "Templates");
            // One empty subfolder, IRC5_Template, gives the page's list an item at index 0. The
            // template directory is put back in finally.
            Directory.CreateDirectory(Path.Combine(templates, "IRC5_Template"));
            string oldTemplates = ControllerHelper.TemplateDirectory;
            ControllerHelper.TemplateDirectory = templates;
            try
            {
                using (var page = new SolutionWithTemplatePage())
                {
                    // Builds the page's controls so the list box exists before it is searched and
                    // selected.
                    page.CreateControl();
                    All(page).OfType<ListBox>().Single().SelectedIndex = 0;
                    Assert.True(page.CanApply);
                    // Result blocks until the asynchronous apply completes, so the controller
                    // check below sees its outcome.
                    Assert.True(page.ApplyAsync().Result);
                }
            }
            finally
            {
                ControllerHelper.TemplateDirectory = oldTemplates;
            }
            Assert.Equal("IRC5_Template", Station.ActiveStation.Irc5Controllers.Single().Name);
        }
    }
}
