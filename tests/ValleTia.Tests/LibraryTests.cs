/*
 * Exercises library features through the host's own objects: equipment and provider galleries, the
 * geometry menu, the library window's browse, search and station-document modes, the
 * document-locations editor and local library copies. Each test builds fixtures in a private
 * temporary folder and registers file-system document providers over it. It then raises gallery
 * updates or calls private window handlers by reflection, and checks the station, documents or
 * provider list that result. Dialogs are answered in advance through TestHost.Answer, whose
 * callbacks receive the dialog form. The library window is bootstrapped only once, guarded by a
 * static flag, and shared by the window tests, while providers and the station are torn down after
 * each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Documents;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using Xunit;

namespace ValleTia.Tests
{
    /// <summary>Library galleries, the library window and document locations.</summary>
    public class LibraryTests : IDisposable
    {
        /// <summary>
        /// A fresh folder per instance; xUnit builds a new instance for each test, so tests never
        /// share fixture files. The "N" format gives 32 hex digits with no dashes.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "LibraryTests" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Every provider registered through AddProvider, or picked up after an import or add, is
        /// recorded here so Dispose can take it out of the global DocumentManager.Providers list,
        /// which outlives the test instance.
        /// </summary>
        readonly List<DocumentProvider> _providers = new List<DocumentProvider>();
        /// <summary>
        /// Set only by OpenStation; tests that never open one leave it null and Dispose skips the
        /// close.
        /// </summary>
        Station _station;

        public LibraryTests()
        {
            // TestHost.Start runs before any test body creates host objects such as stations or
            // providers.
            TestHost.Start();
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // Providers leave the global list first, then the station closes and the active
            // project is cleared, and only after all of that is TestHost.AssertAllAnswered called.
            foreach (DocumentProvider p in _providers)
                DocumentManager.Providers.Remove(p);
            if (_station != null)
                _station.Close();
            Project.ActiveProject = null;
            TestHost.AssertAllAnswered();
            // Deletion comes last, and an IOException is swallowed, so a locked file only leaves
            // the folder behind instead of failing teardown.
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        Station OpenStation()
        {
            // Stored in _station so Dispose closes it, and made the active project before any
            // gallery or window is used.
            _station = new Station { Name = "LibraryTestStation" };
            Project.ActiveProject = _station;
            return _station;
        }

        /// <summary>A library file written by the host's own library save.</summary>
        string MakeLibrary(string relativePath, string title)
        {
            // relativePath may contain subfolders; for example Sub/gearrack.rslib gives a part
            // named gearrack saved in _dir/Sub. The title, not the file name, is what later
            // gallery captions and list texts are compared with.
            string file = Path.Combine(_dir, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            var part = new Part { Name = Path.GetFileNameWithoutExtension(file) };
            part.Bodies.Add(new Body { Name = "Body" });
            // The part gets one body before its definition is moved into a library, so the saved
            // file has something to import; the returned library carries the title that SaveAs
            // writes.
            GraphicComponentLibrary lib = part.MoveDefinitionToLibrary();
            lib.DocumentInfo.Title = title;
            lib.SaveAs(file);
            return file;
        }

        string MakeFile(string relativePath, string text)
        {
            // Writes text as File.WriteAllText does, UTF-8 with no byte order mark; it is used for
            // the geometry stubs, the LibraryTypes file and the document that is later embedded
            // and read back as UTF-8.
            string file = Path.Combine(_dir, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
            return file;
        }

        FileSystemDocumentProvider AddProvider(string id, string folder, string filter, string menu, GalleryStyle style)
        {
            // The display name is always the id plus " location", the caption the geometry and
            // browse tests look up. An empty menu with GalleryStyle.None is used where only the
            // library window is exercised.
            var p = new FileSystemDocumentProvider(id, folder, id + " location", filter) { GalleryMenu = menu, GalleryStyle = style };
            DocumentManager.Providers.Add(p);
            _providers.Add(p);
            return p;
        }

        static CommandBarButton Button(IEnumerable<CommandBarControl> controls, string caption)
        {
            // Single throws when no button, or more than one, has the caption, so a missing or
            // duplicated entry fails right here; separators and popups are skipped by OfType.
            return controls.OfType<CommandBarButton>().Single(b => b.Caption == caption);
        }

        static string[] Names(Station s)
        {
            // Names come in the station's component order, so assertions check both which
            // components were imported and in what order.
            return s.GraphicComponents.Select(g => g.Name).ToArray();
        }

        static IEnumerable<T> Find<T>(Control parent) where T : Control
        {
            // Depth-first and pre-order: each child is yielded before its own descendants, a match
            // is still searched inside, and the parent itself is never yielded.
            foreach (Control c in parent.Controls)
            {
                if (c is T t)
                    yield return t;
                foreach (T inner in Find<T>(c))
                    yield return inner;
            }
        }

        // ---------------------------------------------------------------- galleries (G1-G3)

        [Fact]
        public void EquipmentGalleryListsShippedLibrariesAndClickImports()
        {
            Station station = OpenStation();
            CommandBarGalleryPopup gallery = CommandBarGalleryPopup.FromID("LibGalleryABB");
            gallery.RaiseUpdateContent();

            var captions = gallery.GalleryControls.Select(c => c.Caption).ToList();
            // Controls without a caption are dropped before comparing, leaving the five captioned
            // entries in their order.
            Assert.Equal(new[] { "Robots", "Robot R1", "Robot R2", "Tracks", "Track 2 m" }, captions.Where(c => c != null).ToArray());

            Button(gallery.GalleryControls, "Robot R1").Raise(ExecuteCommandReason.User).Wait();
            // Clicking "Robot R1" imports one component named "Robot_R1"; Wait blocks until the
            // raised command completes before the station is read.
            Assert.Equal(new[] { "Robot_R1" }, Names(station));
        }

        [Fact]
        public void TypeWithVariantsImportsTheVariantChosenInLibraryConfig()
        {
            Station station = OpenStation();
            CommandBarGalleryPopup gallery = CommandBarGalleryPopup.FromID("LibGalleryABB");
            gallery.RaiseUpdateContent();

            // The answer is queued before the click that opens the dialog: it picks the second
            // entry (index 1) of the dialog's only list box and confirms with OK, which yields the
            // "Robot_R2_Long" component.
            TestHost.Answer(f =>
            {
                Find<ListBox>(f).Single().SelectedIndex = 1;
                f.DialogResult = DialogResult.OK;
            });
            Button(gallery.GalleryControls, "Robot R2").Raise(ExecuteCommandReason.User).Wait();

            Assert.Equal(new[] { "Robot_R2_Long" }, Names(station));
        }

        [Fact]
        public void ProviderGalleryFollowsItsLibraryTypesFile()
        {
            Station station = OpenStation();
            MakeLibrary("A.rslib", "Part A");
            MakeLibrary("B.rslib", "Part B");
            MakeLibrary("C.rslib", "Part C");
            MakeLibrary("Skip_1.rslib", "Skipped");
            // Four libraries exist, but the expected gallery shows only Cells, Pair and Part C. A
            // and B appear only through the Pair type, C comes through the wildcard Library entry
            // under its title, and Skip_1 is removed by the exclude pattern. Attributes use single
            // quotes, which XML accepts.
            MakeFile("LibraryTypes.xml",
                "<LibraryTypes>" +
                "<Group caption='Cells'>" +
                "<LibraryType caption='Pair'><Variant>A.rslib;B.rslib</Variant></LibraryType>" +
                "<Library include='*.rslib' exclude='Skip_*.rslib' description='Loose part' />" +
                "</Group>" +
                "<Popup caption='More'><LibraryType caption='Choice'><Variant>A.rslib</Variant><Variant>C.rslib</Variant></LibraryType></Popup>" +
                "</LibraryTypes>");
            // Registered on the equipment gallery's id, so its items join the shipped ones in the
            // same gallery.
            AddProvider("LibTestGallery", _dir, "*.rslib", "LibGalleryABB", GalleryStyle.Gallery);

            CommandBarGalleryPopup gallery = CommandBarGalleryPopup.FromID("LibGalleryABB");
            gallery.RaiseUpdateContent();

            // The provider's items follow the separator that ends the shipped equipment.
            var items = gallery.GalleryControls.SkipWhile(c => !(c is CommandBarSeparator)).Skip(1).ToList();
            Assert.Equal(new[] { "Cells", "Pair", "Part C" }, items.Select(c => c.Caption).ToArray());
            Assert.Equal("Loose part", items[2].HelpText);
            // The Popup element does not join the item list: it becomes the gallery's first nested
            // control, captioned More and holding Choice.
            CommandBarGalleryPopup popup = Assert.IsType<CommandBarGalleryPopup>(gallery.Controls[0]);
            Assert.Equal("More", popup.Caption);
            Assert.Equal(new[] { "Choice" }, popup.GalleryControls.Select(c => c.Caption).ToArray());

            Button(items, "Pair").Raise(ExecuteCommandReason.User).Wait();
            // One click on a type whose variant lists two files imports both, in the listed order
            // A then B.
            Assert.Equal(new[] { "A", "B" }, Names(station));
        }

        [Fact]
        public void BaseComponentsGalleryImportsIntoTheActiveDocumentAndRemembersIt()
        {
            Station station = OpenStation();
            // The window's Tag is the station, giving the gallery an open document to import into;
            // the finally block removes it so later tests see no extra window.
            var window = new DocumentWindow("LibraryTestWindow", station.Name) { Tag = station };
            UIEnvironment.Windows.Add(window);
            try
            {
                CommandBarGalleryPopup gallery = CommandBarGalleryPopup.FromID("LibGalleryBaseComponents");
                gallery.RaiseUpdateContent();
                // The components are a popup of their own, kept when the recent entries are rebuilt.
                Func<List<CommandBarControl>> components = () => gallery.Controls.OfType<CommandBarGalleryPopup>().Single(p => p.Caption == "Components").GalleryControls.ToList();
                // Order is not asserted, so both sides are sorted.
                Assert.Equal(new[] { "Fence Panel", "Table" }, components().Select(c => c.Caption).OrderBy(c => c).ToArray());

                Button(components(), "Table").Raise(ExecuteCommandReason.User).Wait();

                Assert.Equal(new[] { "Table" }, Names(station));
                string table = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Library", "Components", "Table.rslib");
                // The import records the shipped file's full path, under the application base
                // directory, at the head of the "BaseComponent" recent list.
                Assert.Equal(table, ValleTia.GUISupport.AppConfiguration.GetMRUList("BaseComponent").First());
                gallery.RaiseUpdateContent();
                // After a rebuild, Table appears from the recent list as the second gallery
                // control.
                Assert.Equal("Table", gallery.GalleryControls[1].Caption);
                Assert.Equal(new[] { "Fence Panel", "Table" }, components().Select(c => c.Caption).OrderBy(c => c).ToArray());
            }
            finally
            {
                UIEnvironment.Windows.Remove(window);
            }
        }

        [Fact]
        public void GeometryMenuHasOneGalleryPerLocationBrowsedWhenOpened()
        {
            Station station = OpenStation();
            // Minimal ASCII STL bodies with no facets; the .txt file checks that the *.stl filter
            // leaves other files out.
            MakeFile("block.stl", "solid block\nendsolid block\n");
            MakeFile(Path.Combine("Sub", "pin.stl"), "solid pin\nendsolid pin\n");
            MakeFile("notes.txt", "not geometry");
            AddProvider("LibTestGeometry", _dir, "*.stl", "MenuGeometry", GalleryStyle.Menu);
            // A location over a folder that is never created; its gallery must still be listed,
            // but marked Unavailable.
            AddProvider("LibTestMissing", Path.Combine(_dir, "missing"), "*.stl", "MenuGeometry", GalleryStyle.Menu);

            CommandBarPopup menu = CommandBarPopup.FromID("MenuGeometry");
            menu.RaiseUpdateContent();
            // Only the controls before the first separator are taken as location galleries; what
            // follows it is not examined.
            var galleries = menu.Controls.TakeWhile(c => !(c is CommandBarSeparator)).OfType<CommandBarGalleryPopup>().ToList();
            CommandBarGalleryPopup geometry = galleries.Single(g => g.Caption == "LibTestGeometry location");
            Assert.Equal(CommandBarPopupEnableMode.Unavailable, galleries.Single(g => g.Caption == "LibTestMissing location").Enabled);
            // Right after the menu update, a location gallery is still empty: its files are read
            // only when that gallery's own update is raised.
            Assert.Empty(geometry.GalleryControls);

            geometry.RaiseUpdateContent();
            // The content starts with an entry captioned with the location name, then block.
            // notes.txt is filtered out, and the Sub folder is not a button but the single nested
            // popup.
            Assert.Equal(new[] { "LibTestGeometry location", "block" }, geometry.GalleryControls.Select(c => c.Caption).ToArray());
            CommandBarGalleryPopup sub = Assert.IsType<CommandBarGalleryPopup>(geometry.Controls.Single());
            sub.RaiseUpdateContent();
            Assert.Equal(new[] { "Sub", "pin" }, sub.GalleryControls.Select(c => c.Caption).ToArray());

            Button(geometry.GalleryControls, "block").Raise(ExecuteCommandReason.User).Wait();
            Assert.Equal(new[] { "block" }, Names(station));
            // Two imports make two undo steps, so one Undo removes pin and leaves block.
            Button(sub.GalleryControls, "pin").Raise(ExecuteCommandReason.User).Wait();

            // Each import is an undo step of its own.
            Assert.True(Project.UndoContext.Undo());
            Assert.Equal(new[] { "block" }, Names(station));
        }
    
        // ---------------------------------------------------------------- the library window (G4, behind the licence)

        static bool s_setup;

        /// <summary>The library window, after the library bootstrap the licensed start would run.</summary>
        static UserControl LibraryWindow()
        {
            // The bootstrap runs once per process, guarded by the static flag; later calls reuse
            // what it set up.
            if (!s_setup)
            {
                s_setup = true;
                // Set before Initialize runs, pointing at a file in a new temporary folder that
                // this code never creates.
                DocumentManager.SettingsFile = Path.Combine(Path.GetTempPath(), "LibraryTests" + Guid.NewGuid().ToString("N"), "DocumentProviders.xml");
                // Initialize is a non-public static method reached by reflection and invoked with
                // no target and no arguments; a missing type or method surfaces as a
                // NullReferenceException.
                typeof(ValleTia.GUISupport.AppConfiguration).Assembly
                    .GetType("ValleTia.StationManagement.LibraryManager.Setup")
                    .GetMethod("Initialize", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            }
            // The window found under "DocumentManager" is shared, so state such as the checked
            // mode radio button carries over between tests.
            var window = (UserControl)UIEnvironment.Windows["DocumentManager"].Control;
            // A list view keeps its selection only once it has a window handle.
            Results(window).CreateControl();
            // Reading Handle forces the handle to be created even while the control is not
            // visible, which CreateControl alone does not do.
            IntPtr handle = Results(window).Handle;
            return window;
        }

        static T Get<T>(object o, string field)
        {
            // Only fields declared on the object's runtime type are found; a private field of a
            // base class, or a wrong name, gives null and then a NullReferenceException.
            return (T)o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
        }

        static object Call(object o, string method, params object[] args)
        {
            // Handlers are invoked as events would call them, with null and EventArgs.Empty as
            // sender and arguments; parameter-less methods get an empty array.
            return o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, args);
        }

        /// <summary>Lets the window take its results, as its idle handler does between messages.</summary>
        static void Pump(UserControl window)
        {
            // The do loop runs at least once, even when the window is not busy. The ten-second
            // limit ends the wait if _busy never clears, and the assertions then see whatever has
            // arrived.
            DateTime end = DateTime.Now.AddSeconds(10);
            do
            {
                Application.DoEvents();
                Call(window, "Application_Idle", null, EventArgs.Empty);
                System.Threading.Thread.Sleep(5);
            }
            while (Get<bool>(window, "_busy") && DateTime.Now < end);
            // Fifty more idle calls after _busy clears let the handler take results still waiting
            // at that point.
            for (int i = 0; i < 50; i++)
                Call(window, "Application_Idle", null, EventArgs.Empty);
        }

        static ListView Results(UserControl window)
        {
            return Get<ListView>(window, "listViewResults");
        }

        static string[] Texts(UserControl window)
        {
            // Sorted so assertions do not depend on the order in which results arrive.
            return Results(window).Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(t => t).ToArray();
        }

        static void Select(UserControl window, string text)
        {
            ListView list = Results(window);
            // Clearing first keeps exactly one item selected; Single fails if the text is missing
            // or repeated.
            list.SelectedItems.Clear();
            list.Items.Cast<ListViewItem>().Single(i => i.Text == text).Selected = true;
        }

        /// <summary>Answers the next file dialog with the given file.</summary>
        static void AnswerFileDialog(string file)
        {
            TestHost.Answer(f =>
            {
                // The first combo box with DropDown style is the one taking the file name; the
                // accept button then closes the dialog as a click would.
                Find<ComboBox>(f).First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                ((Button)f.AcceptButton).PerformClick();
            });
        }

        [Fact]
        public void WindowSearchFindsTitleMatchesWithoutTheExcludedTerm()
        {
            UserControl window = LibraryWindow();
            // Executing the command shows the window before any search fixtures or providers
            // exist.
            CommandBarButton.FromID("DocumentManager").Execute();
            Assert.True(UIEnvironment.Windows["DocumentManager"].Visible);
            MakeLibrary("gearbox.rslib", "Gearbox steel");
            MakeLibrary("gearwheel.rslib", "Gearwheel plastic");
            MakeLibrary(Path.Combine("Sub", "gearrack.rslib"), "Gear rack");
            MakeLibrary("wheel.rslib", "Wheel");
            AddProvider("LibTestSearch", _dir, "*.rslib", string.Empty, GalleryStyle.None);

            Get<RadioButton>(window, "radioSearch").Checked = true;
            ComboBox search = Get<ComboBox>(window, "comboSearch");
            search.ForeColor = System.Drawing.SystemColors.WindowText;
            // Worked through the four titles: "Gearbox steel" has gear but also steel, and "Wheel"
            // has no gear. That leaves "Gear rack" from the Sub folder and "Gearwheel plastic", so
            // the search reaches into subfolders and title: matches part of a title.
            search.Text = "title:gear and not steel";
            Call(window, "DoSearch");
            Pump(window);

            Assert.Equal(new[] { "Gear rack", "Gearwheel plastic" }, Texts(window));

            // With = the whole quoted title must match, so "Gearwheel plastic" no longer
            // qualifies.
            search.Text = "title=\"gear rack\"";
            Call(window, "DoSearch");
            Pump(window);
            Assert.Equal(new[] { "Gear rack" }, Texts(window));
        }

        [Fact]
        public void SearchQueryParserHandlesFieldsOperatorsAndQuotes()
        {
            UserControl window = LibraryWindow();
            var box = new DocumentInfo { Title = "Cable box", Author = "Smith", Comments = "steel", FileName = "box.rslib", FileSize = 2000 };
            var cable = new DocumentInfo { Title = "Cable", Author = "Jones", Comments = "copper", FileName = "cable.rslib", FileSize = 500 };
            Func<string, string[]> find = query =>
            {
                // BuildPredicate returns null for a query it cannot parse, otherwise a predicate,
                // applied here to the two records in order, box first.
                var match = (Predicate<DocumentInfo>)Call(window, "BuildPredicate", query);
                return new[] { box, cable }.Where(d => match(d)).Select(d => d.Title).ToArray();
            };

            // Bare terms are joined by and: only "Cable box" holds both cable and box.
            Assert.Equal(new[] { "Cable box" }, find("cable box"));
            Assert.Equal(new[] { "Cable box", "Cable" }, find("copper or steel"));
            Assert.Equal(new[] { "Cable" }, find("not box"));
            // The bracketed group holds for box, whose author and comments match both words, so
            // not removes box and only Cable remains.
            Assert.Equal(new[] { "Cable" }, find("cable not (smith and steel)"));
            Assert.Equal(new[] { "Cable box" }, find("author:smi"));
            Assert.Equal(new[] { "Cable" }, find("title=cable"));
            Assert.Equal(new[] { "Cable box" }, find("title:\"cable box\""));
            // size compares FileSize numerically: 2000 passes >1000 and 500 does not.
            Assert.Equal(new[] { "Cable box" }, find("size>1000"));
            Assert.Equal(new[] { "Cable" }, find("size<1000 or author:nobody"));
            // An empty field value, a size compared with an empty quoted string, and operators
            // with no operands all give null rather than a predicate.
            Assert.Null(Call(window, "BuildPredicate", "author:"));
            Assert.Null(Call(window, "BuildPredicate", "size> \"\""));
            Assert.Null(Call(window, "BuildPredicate", "not or"));
        }

        [Fact]
        public void WindowBrowsesLocationsFoldersAndBackUp()
        {
            UserControl window = LibraryWindow();
            MakeLibrary("top.rslib", "Top part");
            MakeLibrary(Path.Combine("Inner", "deep.rslib"), "Deep part");
            AddProvider("LibTestBrowse", _dir, "*.rslib", string.Empty, GalleryStyle.None);

            // Browse mode starts at the list of locations, each shown by its display name.
            Get<RadioButton>(window, "radioBrowse").Checked = true;
            Pump(window);
            Assert.Contains("LibTestBrowse location", Texts(window));

            Select(window, "LibTestBrowse location");
            Call(window, "ActivateItems");
            Pump(window);
            // Inside a location, the folder appears by its name and the library by its title.
            Assert.Equal(new[] { "Inner", "Top part" }, Texts(window));

            Select(window, "Inner");
            Call(window, "ActivateItems");
            Pump(window);
            Assert.Equal(new[] { "Deep part" }, Texts(window));

            // The Up handler returns from Inner to the location's top level.
            Call(window, "buttonUp_Click", null, EventArgs.Empty);
            Pump(window);
            Assert.Equal(new[] { "Inner", "Top part" }, Texts(window));
        }

        // ---------------------------------------------------------------- station documents

        UserControl StationDocumentsWindow(Station station)
        {
            UserControl window = LibraryWindow();
            // Switching to station mode is the only step beyond the shared window.
            Get<RadioButton>(window, "radioStation").Checked = true;
            return window;
        }

        static string MenuText(UserControl window, string item)
        {
            return Get<ToolStripMenuItem>(window, item).Text;
        }

        [Fact]
        public void StationDocumentsAddEmbedFlagRenameSaveAndRemove()
        {
            Station station = OpenStation();
            UserControl window = StationDocumentsWindow(station);
            string linked = MakeFile(Path.Combine("docs", "readme.txt"), "linked text");

            // Each add opens a file dialog, so its answer is queued before the handler is called.
            AnswerFileDialog(linked);
            Call(window, "tsFileReference_Click", null, EventArgs.Empty);
            ProjectDocument reference = station.Documents.Single();
            Assert.Equal(ProjectDocumentType.File, reference.Type);
            Assert.Equal(linked, reference.Url);
            // The undo step is described by the menu item's own text.
            Assert.Equal(MenuText(window, "tsFileReference"), Project.UndoContext.UndoDescription);

            AnswerFileDialog(linked);
            Call(window, "tsEmbeddedFile_Click", null, EventArgs.Empty);
            ProjectDocument embedded = station.Documents.Last();
            Assert.Equal(ProjectDocumentType.EmbeddedFile, embedded.Type);
            Assert.Equal("linked text", System.Text.Encoding.UTF8.GetString(embedded.GetData()));
            Assert.Equal(MenuText(window, "tsEmbeddedFile"), Project.UndoContext.UndoDescription);

            // Dropping the folder that holds readme.txt adds a third document, of Folder type; the
            // list shows all three only after a pump.
            var drop = new DataObject(DataFormats.FileDrop, new[] { Path.GetDirectoryName(linked) });
            // Key state and position are zero; both the allowed and the chosen effect are Link.
            Call(window, "listViewResults_DragDrop", null, new DragEventArgs(drop, 0, 0, 0, DragDropEffects.Link, DragDropEffects.Link));
            Assert.Equal(ProjectDocumentType.Folder, station.Documents.Last().Type);
            Pump(window);
            Assert.Equal(3, Results(window).Items.Count);

            // Flags on the folder reference, then rename, embed and save the others.
            Select(window, "docs");
            // The flag handlers toggle: PackAndGo then Recursive gives both flags, and PackAndGo
            // again clears only that one.
            Call(window, "tsPackAndGo_Click", null, EventArgs.Empty);
            Call(window, "tsRecursive_Click", null, EventArgs.Empty);
            Assert.Equal(ProjectDocumentFlags.PackAndGo | ProjectDocumentFlags.Recursive, station.Documents.Last().Flags);
            Call(window, "tsPackAndGo_Click", null, EventArgs.Empty);
            Assert.Equal(ProjectDocumentFlags.Recursive, station.Documents.Last().Flags);

            int index = Results(window).Items.Cast<ListViewItem>().First(i => i.Tag == embedded).Index;
            // The edit supplies a name without extension, yet the embedded document keeps .txt and
            // becomes notes.txt.
            Call(window, "listViewResults_AfterLabelEdit", null, new LabelEditEventArgs(index, "notes"));
            Assert.Equal("notes.txt", embedded.Name);

            string saved = Path.Combine(_dir, "saved.txt");
            // The pump refreshes the list so the renamed item can be selected by its new text.
            Pump(window);
            Select(window, "notes.txt");
            AnswerFileDialog(saved);
            Call(window, "tsSave_Click", null, EventArgs.Empty);
            Assert.Equal("linked text", File.ReadAllText(saved));

            Select(window, "readme.txt");
            // Embedding the reference replaces it in place at index 0 with an embedded file of the
            // same name; Undo brings back the very same reference object.
            Call(window, "tsEmbed_Click", null, EventArgs.Empty);
            Assert.Equal(ProjectDocumentType.EmbeddedFile, station.Documents[0].Type);
            Assert.Equal("readme.txt", station.Documents[0].Name);
            Project.UndoContext.Undo();
            Assert.Same(reference, station.Documents[0]);

            Pump(window);
            Select(window, "docs");
            // Removing the folder reference leaves the other two documents in their order.
            Call(window, "tsRemove_Click", null, EventArgs.Empty);
            Assert.Equal(new[] { "readme.txt", "notes.txt" }, station.Documents.Select(d => d.Name).ToArray());
        }

        // ---------------------------------------------------------------- document locations (G5) and local copies

        [Fact]
        public void LocationsExportImportRoundTripAndReset()
        {
            LibraryWindow();
            var exported = AddProvider("LibTestExport", _dir, "*.stl", "MenuGeometry", GalleryStyle.Gallery);
            // Non-default values for IncludeInSearch and LocalDirectory, so the round trip shows
            // they are written and read back.
            exported.IncludeInSearch = false;
            exported.LocalDirectory = Path.Combine(_dir, "cache");
            var locations = new ValleTia.StationManagement.LibraryManager.DocumentLocations();
            ListView list = Get<ListView>(locations, "listView1");
            // Forcing the handle lets the row selection stick, as in the library window.
            IntPtr handle = list.Handle;
            list.Items.Cast<ListViewItem>().Single(i => i.Tag == exported).Selected = true;

            string xml = Path.Combine(_dir, "locations.xml");
            AnswerFileDialog(xml);
            Call(locations, "exportItem_Click", null, EventArgs.Empty);
            // Taken out of the global list so the import has to create it anew; it stays recorded
            // in _providers.
            DocumentManager.Providers.Remove(exported);

            AnswerFileDialog(xml);
            Call(locations, "importItem_Click", null, EventArgs.Empty);
            var imported = (FileSystemDocumentProvider)DocumentManager.Providers["LibTestExport"];
            // The imported object is a new instance, so it is recorded for Dispose as well.
            _providers.Add(imported);
            Assert.NotSame(exported, imported);
            // Every setting is compared side by side, with the display name built from the id as
            // AddProvider made it.
            Assert.Equal(new object[] { "LibTestExport location", _dir, "*.stl", "MenuGeometry", GalleryStyle.Gallery, false, exported.LocalDirectory },
                new object[] { imported.DisplayName, imported.Url, imported.Filter, imported.GalleryMenu, imported.GalleryStyle, imported.IncludeInSearch, imported.LocalDirectory });

            // The same id again: "No" keeps the one there.
            AnswerFileDialog(xml);
            // Importing an id that is already registered asks a question; answering No leaves the
            // existing instance in place.
            TestHost.Answer(DialogResult.No);
            Call(locations, "importItem_Click", null, EventArgs.Empty);
            Assert.Same(imported, DocumentManager.Providers["LibTestExport"]);

            Call(locations, "resetItem_Click", null, EventArgs.Empty);
            Assert.False(DocumentManager.Providers.Contains("LibTestExport"));
            // Reset drops the test's location and keeps the two built-in ids checked here, and the
            // list shows one row per remaining provider.
            Assert.True(DocumentManager.Providers.Contains("UserLibrary") && DocumentManager.Providers.Contains("ABBLibrary"));
            Assert.Equal(DocumentManager.Providers.Count(), list.Items.Count);
        }

        [Fact]
        public void AddLocationThroughTheFileSystemPage()
        {
            LibraryWindow();
            var locations = new ValleTia.StationManagement.LibraryManager.DocumentLocations();
            // The Add drop-down entries are told apart by the Type held in each Tag.
            var add = Get<ToolStripDropDownButton>(locations, "toolStripAdd").DropDownItems.Cast<ToolStripItem>()
                .Single(i => (Type)i.Tag == typeof(FileSystemDocumentProvider));
            TestHost.Answer(f =>
            {
                var page = Find<ValleTia.StationManagement.LibraryManager.FileSystemDocumentProviderUi>(f).Single();
                Get<TextBox>(page, "textBoxName").Text = "Parts";
                Get<TextBox>(page, "textBoxDir").Text = _dir;
                Get<ComboBox>(page, "comboBoxFilter").Text = "*.rslib";
                Find<Button>(f).Single(b => b.Name == "buttonOK").PerformClick();
            });
            // The chosen entry is passed as the sender.
            Call(locations, "addItem_Click", add, EventArgs.Empty);

            DocumentProvider added = DocumentManager.Providers.Single(p => p.DisplayName == "Parts");
            _providers.Add(added);
            // The new provider is found by the name typed into the page and carries the typed
            // folder and filter.
            Assert.Equal(new[] { _dir, "*.rslib" }, new[] { added.Url, added.Filter });
        }

        [Fact]
        public void CacheFolderFollowsTheLocationName()
        {
            LibraryWindow();
            // Constructor order is id, folder, display name, filter, so "Parts" is the display
            // name.
            var provider = new FileSystemDocumentProvider("LibTestCache", _dir, "Parts", "*.rslib");
            var page = new ValleTia.StationManagement.LibraryManager.FileSystemDocumentProviderUi(provider);
            Get<CheckBox>(page, "checkBoxCache").Checked = true;
            string cacheRoot = Path.Combine(ValleTia.GUISupport.AppConfiguration.UserRobotStudioDirectory, "LibraryCache");
            // Turning caching on proposes LibraryCache under the user directory plus the location
            // name: Parts gives LibraryCache/Parts.
            Assert.Equal(Path.Combine(cacheRoot, "Parts"), Get<TextBox>(page, "textBoxCacheDir").Text);

            Get<TextBox>(page, "textBoxName").Text = "Fixtures";
            // Renaming the location to Fixtures moves the proposed folder with it.
            Assert.Equal(Path.Combine(cacheRoot, "Fixtures"), Get<TextBox>(page, "textBoxCacheDir").Text);
        }

        [Fact]
        public void OutdatedLocalCopyIsRefreshedBeforeItLoadsWhenTheUserAgrees()
        {
            LibraryWindow();
            string source = MakeLibrary(Path.Combine("src", "part.rslib"), "New revision");
            // Both files are named part.rslib and differ only in title, so the loaded title shows
            // which content was read.
            string local = MakeLibrary(Path.Combine("cache", "part.rslib"), "Old revision");
            // The local copy is made exactly one hour older than the source; a source written at
            // 10:00 UTC leaves the copy at 09:00.
            File.SetLastWriteTimeUtc(local, File.GetLastWriteTimeUtc(source).AddHours(-1));
            var provider = AddProvider("LibTestLocal", Path.GetDirectoryName(source), "*.rslib", string.Empty, GalleryStyle.None);
            // Setting LocalDirectory ties the cache folder to the source location.
            provider.LocalDirectory = Path.GetDirectoryName(local);

            // Yes agrees to the refresh offered while loading the stale copy; afterwards the local
            // file's text matches the source and the library carries the new title.
            TestHost.Answer(DialogResult.Yes);
            GraphicComponentLibrary lib = GraphicComponentLibrary.Load(local);

            Assert.Equal("New revision", lib.DocumentInfo.Title);
            Assert.Equal(File.ReadAllText(source), File.ReadAllText(local));
        }
}
}
