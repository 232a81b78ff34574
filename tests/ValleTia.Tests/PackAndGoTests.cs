/*
 * Tests Pack & Go and Unpack & Work end to end against real folders, archives and dialogs. The
 * Cell fixture builds a temp tree holding a media pool with one RobotWare folder, a saved station
 * with a part, and one or more controller system folders with a system.xml naming that RobotWare.
 * It also adds a documents folder flagged for packing, saves the station and makes it the active
 * project. Pack writes the archive and closes the station. Open extracts it into a target folder
 * and returns UnpackData, and Unpack picks the RobotWare and runs UnpackAndWork while pumping
 * messages. Other tests drive the same work through the UI commands and the Unpack wizard,
 * answering each dialog through TestHost. Dispose closes the station and restores the media pool
 * and the library policy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;
using RobotStudio.API.Persistence;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.Systems;
using ValleTia.StationManagement;
using Xunit;

namespace ValleTia.Tests
{
    /// <summary>
    /// Pack &amp; Go and Unpack &amp; Work: a station with a library, a controller system with a
    /// backup and a flagged document is packed into an archive and unpacked into another folder.
    /// </summary>
    public class PackAndGoTests
    {
        /// <summary>A station saved in its own folder, with its library, controller system and media pool.</summary>
        sealed class Cell : IDisposable
        {
            /// <summary>
            /// Sources, media pool, archive and target all live under this unique root, so Dispose
            /// removes everything with one delete.
            /// </summary>
            public readonly string Root = Path.Combine(Path.GetTempPath(), "pag" + Guid.NewGuid().ToString("N"));
            public readonly Station Station = new Station { Name = "Cell" };
            /// <summary>
            /// The default unpack folder. Open and Unpack use it unless a test passes its own.
            /// </summary>
            public readonly string Target;
            public readonly string Archive;
            /// <summary>
            /// Stays null when the cell is built without a library.
            /// </summary>
            public string LibraryFile;
            /// <summary>
            /// Read in the field initializer, before the constructor replaces the media pool.
            /// </summary>
            readonly string _oldMediaPool = RobotWareHelper.MediaPool;

            public Cell(bool library = true, params string[] systems)
            {
                TestHost.Start();
                // Async continuations from the Pack & Go API are posted back to this thread. They
                // only run when Pump or a dialog's loop processes messages.
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                Target = Path.Combine(Root, "Target");
                Archive = Path.Combine(Root, "Cell.rspag");
                string media = Path.Combine(Root, "MediaPool");
                // This is the only RobotWare in the pool. Unpack relies on that, because its
                // Single() needs exactly one RobotWare to be found.
                Directory.CreateDirectory(Path.Combine(media, "RobotWare_6.12.0"));
                RobotWareHelper.MediaPool = media;

                string stationDir = Path.Combine(Root, "Src", "Stations");
                Directory.CreateDirectory(stationDir);
                var part = new Part { Name = "Box" };
                Station.GraphicComponents.Add(part);
                if (library)
                {
                    LibraryFile = Path.Combine(Root, "Src", "Box.rslib");
                    part.MoveDefinitionToLibrary().SaveAs(LibraryFile);
                }
                // With no system names given, one system called "Sys" is made. Names can hold
                // subfolders, such as A/Sys and B/Sys, which gives two system folders with the
                // same name.
                foreach (string system in systems.Length > 0 ? systems : new[] { "Sys" })
                    Station.Irc5Controllers.Add(MakeController(Path.Combine(Root, "Src", system), media));
                string docs = Path.Combine(Root, "Src", "Docs");
                Directory.CreateDirectory(docs);
                File.WriteAllText(Path.Combine(docs, "notes.txt"), "cell notes");
                // The PackAndGo flag is what puts Docs/notes.txt into the archive.
                Station.Documents.Add(new ProjectDocument(docs, ProjectDocumentType.Folder) { Flags = ProjectDocumentFlags.PackAndGo });
                Station.SaveAs(Path.Combine(stationDir, "Cell.rsstn"));
                Project.ActiveProject = Station;
            }

            static RsIrc5Controller MakeController(string sysDir, string media)
            {
                string rw = Path.Combine(media, "RobotWare_6.12.0");
                Directory.CreateDirectory(Path.Combine(sysDir, "INTERNAL"));
                Directory.CreateDirectory(Path.Combine(sysDir, "HOME"));
                // The first line of program.id is the RobotWare path in the media pool. After
                // unpacking, the first test checks that this line still points there.
                File.WriteAllText(Path.Combine(sysDir, "INTERNAL", "program.id"), rw + Environment.NewLine);
                // The module text carries the hash of the system path, so each system's module has
                // different content.
                File.WriteAllText(Path.Combine(sysDir, "HOME", "prog.mod"), "MODULE " + sysDir.GetHashCode());
                // These .bin files sit under INTERNAL. The Pack & Go command test checks that no
                // .bin file under Systems/ ends up in the archive.
                File.WriteAllText(Path.Combine(sysDir, "INTERNAL", "ctrl.bin"), "program memory");
                File.WriteAllText(Path.Combine(sysDir, "INTERNAL", "image.bin"), "program memory");
                // The version string here is what the first test rewrites, and the string that
                // unpacking reads as OriginalRobotWare.
                new XElement("SystemProperties", new XElement("UsedMedia",
                    new XElement("Media", new XAttribute("name", "RobotWare"), new XAttribute("path", rw), new XAttribute("version", "RobotWare_6.12.0"))))
                    .Save(Path.Combine(sysDir, "system.xml"));
                // The "B" format wraps the GUID in braces. The same id is used for the controller
                // and for its connection.
                string id = Guid.NewGuid().ToString("B");
                return new RsIrc5Controller
                {
                    Name = Path.GetFileName(sysDir),
                    SystemPath = sysDir,
                    SystemId = id,
                    SystemState = SystemState.Started,
                    ControllerConnection = new ControllerConnection(new RobControllerConnection(id, sysDir, new Version(6, 12, 0))),
                };
            }

            public static void CloseStation()
            {
                if (Project.ActiveProject != null)
                    Project.ActiveProject.Close();
            }

            public PackAndGoResult Pack(string password = null, bool backups = true)
            {
                var log = new List<string>();
                // The log collects the API's messages so a failed pack shows them in the assertion
                // text.
                var result = ApiServices.PackAndGo.PackAndGo(Station, Archive, password, PackAndGoLibraryCopyOptions.CopyAndConnectLibraries, false, backups, true, log.Add);
                Assert.True(result.Success, result.Reason + ": " + string.Join(" | ", log));
                // The station is closed after packing, so unpacking opens a fresh station rather
                // than reusing this one.
                CloseStation();
                return result;
            }

            public PackAndGoResult Open(out UnpackData data, Func<string> password = null, Func<bool> overwrite = null, string target = null)
            {
                // The target folder is created before opening. A test can pass another target,
                // such as one whose path is too long.
                Directory.CreateDirectory(target ?? Target);
                IUnpackData idata;
                var result = ApiServices.PackAndGo.OpenPackAndGo(Archive, target ?? Target, null, out idata, password, overwrite);
                data = (UnpackData)idata;
                // When opening fails the temp data is cleared here. On success the caller clears
                // it or passes it to Unpack.
                if (!result.Success)
                    data.ClearTemp();
                return result;
            }

            public Station Unpack(UnpackData data, LibraryLoadPolicy policy)
            {
                var log = new List<string>();
                data.LibraryPolicy = policy;
                foreach (var sys in data.Systems)
                    sys.SelectedRobotWare = RobotWareHelper.GetRobotWaresAsync().Result.Single();
                // Pump keeps processing messages while the task runs, so continuations posted to
                // this thread can finish it.
                var result = Pump(ApiServices.PackAndGo.UnpackAndWork(data, Target, true, log.Add));
                Assert.True(result.Success, result.Reason + ": " + string.Join(" | ", log));
                // The station opened by the unpack, not the Station field, which was closed after
                // packing.
                return Station.ActiveStation;
            }

            public void Dispose()
            {
                CloseStation();
                RobotWareHelper.MediaPool = _oldMediaPool;
                // Reset to AlwaysRelative, whatever the test left behind.
                PimDocumentManager.LibraryLoadPolicy = LibraryLoadPolicy.AlwaysRelative;
                // Deletion is best effort: an IOException leaves the folder in temp rather than
                // failing the test.
                try { Directory.Delete(Root, true); } catch (IOException) { }
            }
        }

        static T Pump<T>(Task<T> task)
        {
            // A plain task.Result would block the thread that the posted continuations need.
            // DoEvents runs them, and Wait(10) limits each pause to 10 ms.
            while (!task.IsCompleted)
            {
                Application.DoEvents();
                task.Wait(10);
            }
            return task.Result;
        }

        static string Res(string name)
        {
            // The lookup uses the current UI culture, so assertions compare against the same text
            // the wizard shows.
            return new System.Resources.ResourceManager("ValleTia.StationManagement.Resources", typeof(UnpackWizard).Assembly).GetString(name);
        }

        static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        static void Click(Control parent, string name)
        {
            Find<Button>(parent, name).PerformClick();
        }

        /// <summary>The text of a message box (the Mono message box keeps it in a field).</summary>
        static string MessageText(Form box)
        {
            // Base types are walked because the field can be declared on a parent class. When it
            // is not found, the texts of the box's controls are joined instead.
            for (Type t = box.GetType(); t != null; t = t.BaseType)
            {
                var field = t.GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                if (field != null)
                    return (string)field.GetValue(box);
            }
            return string.Join(" ", box.Controls.Cast<Control>().Select(c => c.Text));
        }

        /// <summary>
        /// Opens the Unpack &amp; Work wizard from its command and goes to the source page with the
        /// archive chosen. The steps run from the wizard's message loop, so the dialogs they open
        /// are answered too; the wizard is closed if they leave it open.
        /// </summary>
        static void RunWizard(string archive, string target, Action<Form> onSourcePage, Action launch = null)
        {
            Exception failure = null;
            // BeginInvoke delays the steps until the wizard's loop runs, after the form is shown.
            // The first Next leaves the start page for the source page.
            TestHost.Answer(f => f.BeginInvoke(new Action(() =>
            {
                try
                {
                    Click(f, "buttonNext");
                    Find<CheckBox>(f, "checkConvertToSolution").Checked = false;
                    Find<TextBox>(f, "textBoxSource").Text = archive;
                    Find<TextBox>(f, "textBoxTarget").Text = target;
                    onSourcePage(f);
                }
                catch (Exception ex)
                {
                    failure = ex;
                }
                finally
                {
                    // Closing the wizard here lets the launch call return even when a step threw.
                    if (f.Visible)
                        f.Close();
                }
            })));
            (launch ?? CommandBarButton.FromID("FileUnpackAndWork").Execute)();
            if (failure != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
            TestHost.AssertAllAnswered();
        }

        [Fact]
        public void PackThenUnpackOpensTheStationWithItsLibraryAndRecreatedSystem()
        {
            using (var cell = new Cell())
            {
                // A RobotWare version written with no separator after the prefix reads the same.
                string systemXml = Path.Combine(cell.Root, "Src", "Sys", "system.xml");
                // Removes the underscore between "RobotWare" and the version inside system.xml
                // before packing.
                File.WriteAllText(systemXml, File.ReadAllText(systemXml).Replace("version=\"RobotWare_", "version=\"RobotWare"));
                cell.Pack();
                UnpackData data;
                var opened = cell.Open(out data);
                Assert.True(opened.Success, opened.Reason.ToString());
                Assert.True(data.HasLibs());
                var sys = Assert.Single(data.Systems);
                Assert.Equal("Sys", sys.BackupName);
                Assert.Equal("6.12.0", sys.OriginalRobotWare.Name);
                // The version is read with four parts, so 6.12.0 compares as 6.12.0.0.
                Assert.Equal(new Version(6, 12, 0, 0), sys.OriginalRobotWare.version);

                Station stn = cell.Unpack(data, LibraryLoadPolicy.AutoLoadStation);

                Assert.NotNull(stn);
                Assert.Equal(Path.Combine(cell.Target, "Stations", "Cell.rsstn"), stn.FileName);
                var box = Assert.Single(stn.GraphicComponents);
                Assert.Equal("Box", box.Name);
                // With AutoLoadStation the library is loaded from the packed copy under
                // Target/Libraries.
                Assert.Equal(Path.Combine(cell.Target, "Libraries", "Box.rslib"), box.Library.FileName);
                string sysDir = Path.Combine(cell.Target, "Systems", "Sys");
                // Both paths go through GetFullPath so differences in separators or relative parts
                // do not matter.
                Assert.Equal(Path.GetFullPath(sysDir), Path.GetFullPath(Assert.Single(stn.Irc5Controllers).SystemPath));
                Assert.Equal(File.ReadAllText(Path.Combine(cell.Root, "Src", "Sys", "HOME", "prog.mod")), File.ReadAllText(Path.Combine(sysDir, "HOME", "prog.mod")));
                // program.id in the unpacked system points back at the media pool RobotWare, not
                // at a path inside the archive.
                Assert.StartsWith(Path.Combine(cell.Root, "MediaPool", "RobotWare_6.12.0"), File.ReadAllLines(Path.Combine(sysDir, "INTERNAL", "program.id"))[0]);
                Assert.Equal("cell notes", File.ReadAllText(Path.Combine(cell.Target, "Docs", "notes.txt")));
                // The readme of the package is not unpacked.
                Assert.Empty(Directory.GetFiles(cell.Target));
            }
        }

        [Fact]
        public void UnpackWithLocalLibraryPolicyLoadsTheOriginalLibraryAndDropsThePackedCopy()
        {
            using (var cell = new Cell())
            {
                // Backups are left out here, as they are not needed for this check.
                cell.Pack(backups: false);
                UnpackData data;
                Assert.True(cell.Open(out data).Success);

                Station stn = cell.Unpack(data, LibraryLoadPolicy.AutoLoadLocal);

                // AutoLoadLocal keeps the library at Src/Box.rslib and deletes the copy that was
                // unpacked.
                Assert.Equal(cell.LibraryFile, stn.GraphicComponents.Single().Library.FileName);
                Assert.False(File.Exists(Path.Combine(cell.Target, "Libraries", "Box.rslib")));
            }
        }

        [Fact]
        public void ControllersWithSameNamedSystemFoldersKeepTheirOwnSystems()
        {
            // No library. The two systems live at Src/A/Sys and Src/B/Sys.
            using (var cell = new Cell(false, Path.Combine("A", "Sys"), Path.Combine("B", "Sys")))
            {
                cell.Pack(backups: false);
                UnpackData data;
                Assert.True(cell.Open(out data).Success);
                // The second system is renamed Sys_1 so the two do not collide in the archive.
                Assert.Equal(new[] { "Sys", "Sys_1" }, data.Systems.Select(s => s.SystemName).OrderBy(n => n).ToArray());

                Station stn = cell.Unpack(data, LibraryLoadPolicy.AutoLoadStation);

                var paths = stn.Irc5Controllers.Select(c => Path.GetFileName(c.SystemPath)).ToArray();
                Assert.Equal(new[] { "Sys", "Sys_1" }, paths);
                // The last controller's module text carries the hash of B's path, so Sys_1 holds
                // B's files and not a copy of A's.
                Assert.Equal("MODULE " + Path.Combine(cell.Root, "Src", "B", "Sys").GetHashCode(),
                    File.ReadAllText(Path.Combine(stn.Irc5Controllers.Last().SystemPath, "HOME", "prog.mod")));
            }
        }

        [Fact]
        public void PasswordPromptRetriesAWrongPasswordAndTellsCancelFromInvalid()
        {
            using (var cell = new Cell(false))
            {
                cell.Pack("secret");
                UnpackData data;
                // The first answer is wrong and the second is right, so the prompt must ask again
                // and then succeed.
                var answers = new Queue<string>(new[] { "wrong", "secret" });
                Assert.True(cell.Open(out data, () => answers.Dequeue()).Success);
                data.ClearTemp();
                FileServices.DeleteDirectory(cell.Target, true);

                // A null from the first prompt counts as cancelling.
                Assert.Equal(PackAndGoFailureReason.UserCanceled, cell.Open(out data, () => null).Reason);

                answers = new Queue<string>(new[] { "wrong", null });
                // A null after a wrong answer reports an invalid password, not a cancel. So does
                // opening with no password callback at all.
                Assert.Equal(PackAndGoFailureReason.InvalidPassword, cell.Open(out data, () => answers.Dequeue()).Reason);
                Assert.Equal(PackAndGoFailureReason.InvalidPassword, cell.Open(out data).Reason);
            }
        }

        [Fact]
        public void CorruptOrEmptyArchivesAreRefused()
        {
            using (var cell = new Cell(false))
            {
                Directory.CreateDirectory(cell.Root);
                UnpackData data;
                // A 12-byte file that is not a whole archive gives StationLoadFailed.
                File.WriteAllBytes(cell.Archive, new byte[] { 0x50, 0x4b, 0x03, 0x04, 1, 2, 3, 4, 5, 6, 7, 8 });
                Assert.Equal(PackAndGoFailureReason.StationLoadFailed, cell.Open(out data).Reason);

                // The old file is deleted before Save, which writes a valid archive holding only a
                // readme. That gives RspagCorrupt.
                using (var zip = new Ionic.Zip.ZipFile(cell.Archive))
                {
                    zip.AddEntry("Readme.txt", "no station here");
                    File.Delete(cell.Archive);
                    zip.Save();
                }
                Assert.Equal(PackAndGoFailureReason.RspagCorrupt, cell.Open(out data).Reason);
            }
        }

        [Fact]
        public void ExistingFilesInTheTargetNeedConsentAndTooLongTargetsAreRefused()
        {
            using (var cell = new Cell(false))
            {
                cell.Pack(backups: false);
                // An old Stations/Cell.rsstn in the target means the overwrite callback is asked:
                // false refuses, true goes on.
                Directory.CreateDirectory(Path.Combine(cell.Target, "Stations"));
                File.WriteAllText(Path.Combine(cell.Target, "Stations", "Cell.rsstn"), "old");
                UnpackData data;

                Assert.Equal(PackAndGoFailureReason.OverwriteRefused, cell.Open(out data, null, () => false).Reason);
                Assert.True(cell.Open(out data, null, () => true).Success);
                data.ClearTemp();

                // A folder name of 190 characters pushes the target path past the limit. The
                // result reports a smaller positive maximum.
                string longTarget = Path.Combine(cell.Root, new string('x', 190));
                var result = cell.Open(out data, null, null, longTarget);
                Assert.Equal(PackAndGoFailureReason.TargetPathTooLong, result.Reason);
                Assert.True(result.MaxTargetPathLength > 0 && result.MaxTargetPathLength < longTarget.Length);
            }
        }

        [Fact]
        public void OpeningAnArchiveRunsTheUnpackWizardAndOpensTheStation()
        {
            using (var cell = new Cell())
            {
                cell.Pack();
                Directory.CreateDirectory(cell.Target);
                string result = null;
                RunWizard(cell.Archive, cell.Target, f =>
                {
                    // Steps through the libraries and systems pages, choosing the packed library
                    // copy and checking that a RobotWare is preselected.
                    Click(f, "buttonNext");
                    Assert.True(Find<Control>(f, "wizardPageLibs").Visible);
                    Find<RadioButton>(f, "radioButtonLibPG").Checked = true;
                    Click(f, "buttonNext");
                    Assert.True(Find<Control>(f, "wizardPageSystems").Visible);
                    Assert.NotNull(Find<RobotStudio.UI.Controller.SelectRobotWareComboBox>(f, "robotWareSelector").SelectedRobotWare);
                    Click(f, "buttonNext");
                    Click(f, "buttonNext");
                    var next = Find<Button>(f, "buttonNext");
                    // Waits at most 1000 × 10 ms = 10 seconds for Next to turn into Close, while
                    // letting the unpack run.
                    for (int i = 0; i < 1000 && next.Text != Res("PACKNGO_CAPTION_CLOSE"); i++)
                    {
                        Application.DoEvents();
                        Thread.Sleep(10);
                    }
                    result = Find<TextBox>(f, "textBoxResult").Text;
                    next.PerformClick();
                }, () => ValleTia.FileCommands.FileCommandServices.OpenStation(cell.Archive, true));

                // The wizard's result text ends with the finished message.
                Assert.EndsWith(Res("UNPACK_MSG_FINISHED"), result);
                Station stn = Station.ActiveStation;
                Assert.Equal(Path.Combine(cell.Target, "Stations", "Cell.rsstn"), stn.FileName);
                Assert.Equal(Path.Combine(cell.Target, "Libraries", "Box.rslib"), stn.GraphicComponents.Single().Library.FileName);
                Assert.True(File.Exists(Path.Combine(cell.Target, "Systems", "Sys", "HOME", "prog.mod")));
            }
        }

        [Fact]
        public void PackAndGoCommandWritesTheArchiveWithPassword()
        {
            using (var cell = new Cell())
            {
                string file = cell.Station.FileName;
                Cell.CloseStation();
                ValleTia.FileCommands.FileCommandServices.OpenStation(file, true);
                var command = CommandBarButton.FromID("FilePackAndGo");
                // Without a handler the command cannot run, so the full initializer is invoked
                // through reflection.
                if (!command.HasExecuteHandler)
                    typeof(UnpackWizard).Assembly.GetType("ValleTia.StationManagement.PackAndGoCommands").GetMethod("InitializeFull").Invoke(null, null);
                // Fills in the Pack & Go dialog with the archive path and a password, then presses
                // OK.
                TestHost.Answer(f =>
                {
                    Find<TextBox>(f, "textBoxDestination").Text = cell.Archive;
                    Find<CheckBox>(f, "checkBoxPassword").Checked = true;
                    Find<TextBox>(f, "textBoxPassword").Text = "pw";
                    Click(f, "buttonOK");
                });

                command.Execute();

                TestHost.AssertAllAnswered();
                using (var zip = Ionic.Zip.ZipFile.Read(cell.Archive))
                {
                    var names = zip.Entries.Select(e => e.FileName).ToList();
                    // Archive entry names use forward slashes. Backups/Sys/BACKINFO/version.xml is
                    // present because this pack includes backups.
                    foreach (string name in new[] { "Stations/Cell.rsstn", "Libraries/Box.rslib", "Systems/Sys/system.xml", "Backups/Sys/BACKINFO/version.xml", "Docs/notes.txt", "Metadata.xml", "Readme.txt" })
                        Assert.Contains(name, names);
                    Assert.DoesNotContain(names, n => n.StartsWith("Systems/") && n.EndsWith(".bin"));
                    // Every file entry is encrypted, because a password was set.
                    Assert.All(zip.Entries.Where(e => !e.IsDirectory), e => Assert.NotEqual(Ionic.Zip.EncryptionAlgorithm.None, e.Encryption));
                }
                // Packing leaves the source station open, with its system path unchanged.
                Assert.Equal(file, Station.ActiveStation.FileName);
                Assert.Equal(Path.Combine(cell.Root, "Src", "Sys"), Station.ActiveStation.Irc5Controllers.Single().SystemPath);
                UnpackData data;
                Assert.True(cell.Open(out data, () => "pw").Success);
                Assert.Equal("6.12.0", data.Systems.Single().OriginalRobotWare.Name);
                data.ClearTemp();
            }
        }

        [Fact]
        public void UnpackWizardTellsWhyAnArchiveCannotBeOpened()
        {
            using (var cell = new Cell(false))
            {
                // Packed with a password and without backups.
                cell.Pack("secret", false);
                Directory.CreateDirectory(cell.Target);
                var messages = new List<string>();
                RunWizard(cell.Archive, cell.Target, f =>
                {
                    // The answers are used in order: a wrong password, then Cancel on the next
                    // prompt, and then the message box, whose text is recorded.
                    TestHost.Answer(pw =>
                    {
                        Find<TextBox>(pw, "textBoxPassword").Text = "wrong";
                        Click(pw, "buttonOK");
                    });
                    TestHost.Answer(DialogResult.Cancel);
                    TestHost.Answer(box => { messages.Add(MessageText(box)); box.DialogResult = DialogResult.OK; });
                    Click(f, "buttonNext");

                    // The archive is replaced by plain text and the fields are filled again. The
                    // second Next then reports an invalid file.
                    File.WriteAllText(cell.Archive, "not an archive");
                    Find<TextBox>(f, "textBoxSource").Text = cell.Archive;
                    Find<TextBox>(f, "textBoxTarget").Text = cell.Target;
                    TestHost.Answer(box => { messages.Add(MessageText(box)); box.DialogResult = DialogResult.OK; });
                    Click(f, "buttonNext");

                    // After both failures the wizard stays on the source page.
                    Assert.True(Find<Control>(f, "wizardPageSource").Visible);
                    Click(f, "buttonCancel");
                });

                // Both messages, in the order they appeared.
                Assert.Equal(new[] { Res("UNPACK_INVALID_PASSWORD"), Res("UNPACK_INVALID_FILE") }, messages);
            }
        }
    }
}
