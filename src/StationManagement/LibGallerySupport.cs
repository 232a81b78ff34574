/*
 * Fills RobotStudio ribbon galleries and component menus with library entries each time one of
 * them is opened. Initialize hooks the UpdateContent events. The ABB gallery is built from
 * LibraryTypes.xml files on its first opening, and document-provider items are re-added on every
 * opening. The base-components gallery is refreshed from a most-recently-used list. Provider
 * folders are walked by browsing DocumentManager synchronously: the FolderResult and
 * DocumentResult handlers add buttons and push subfolders onto the shared _pendingFolders queue.
 * Each button's Tag holds either a ';'-joined path list, a DocumentInfo or an XmlElement, and the
 * execute handlers read it to import components.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using ValleTia.GUISupport;
using ValleTia.StationLogic;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Documents;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;

namespace ValleTia.StationManagement
{
	static class LibGallerySupport
	{
		/// <summary>
		/// Must run before any of these four popups is opened, or they show only their statically
		/// defined content.
		/// </summary>
		public static void Initialize()
		{
			CommandBarGalleryPopup.FromID("LibGalleryABB").UpdateContent += LibGallerySupport_UpdateContent;
			CommandBarGalleryPopup.FromID("LibGalleryBaseComponents").UpdateContent += LibGallerySupport_UpdateContent;

			CommandBarPopup.FromID("MenuComponents").UpdateContent += MenuComponents_UpdateContent;
			CommandBarPopup.FromID("MenuGeometry").UpdateContent += MenuComponents_UpdateContent;
		}

		private static void LibGallerySupport_UpdateContent(object sender, EventArgs e)
		{
			CommandBarGalleryPopup control = (CommandBarGalleryPopup)sender;

			if (control.Id == "LibGalleryABB")
			{
				// The XML-based sections are built once, and the trailing separator marks where
				// that fixed part ends.
				if (control.GalleryControls.Count == 0)
				{
					BuildAbbGallery(control, "Robots");
					BuildAbbGallery(control, "Positioners");
					BuildAbbGallery(control, "Tracks");

					control.GalleryControls.Add(new CommandBarSeparator());
				}

				control.Controls.Clear();
				// Copied into an array so that items can be removed from the live collection while
				// walking it.
				CommandBarControl[] galleryItems = new CommandBarControl[control.GalleryControls.Count];
				for (int i = 0; i < galleryItems.Length; i++)
				    galleryItems[i] = control.GalleryControls[i];
				// Walks backwards and drops everything after the last separator, which is the
				// provider content from the previous opening; for example [Robots…, separator, A,
				// B] loses B, then A, and stops.
				for (int i = galleryItems.Length - 1; i >= 0; i--)
				{
				    CommandBarControl item = galleryItems[i];
				    if (item is CommandBarSeparator) break;
				    control.GalleryControls.Remove(item);
				}

				// Menu-style providers get a submenu in Controls that fills lazily, while
				// available gallery-style providers have their items appended to this gallery
				// directly.
				foreach (DocumentProvider p in DocumentManager.Providers)
				{
					if (p.GalleryMenu != control.Id) continue;
					FolderInfo folderInfo = new FolderInfo(p, String.Empty, p.DisplayName);
					switch (p.GalleryStyle)
					{
						case GalleryStyle.Menu:
							control.Controls.Add(CreateProviderGallery(folderInfo));
							break;

						case GalleryStyle.Gallery:
							if (p.Available) UpdateProviderGallery(control, folderInfo);
							break;
					}
				}
			}
			else if (control.Id == "LibGalleryBaseComponents")
			{
				// Keeps only the first gallery control, then adds one button per remembered
				// base-component path.
				CommandBarControl separator = control.GalleryControls[0];
				control.GalleryControls.Clear();
				control.GalleryControls.Add(separator);

				foreach (string path in AppConfiguration.GetMRUList("BaseComponent"))
					AddFile(control, path, FindLocalizedDescription(path), baseCompBtn_ExecuteCommand);

				// Tag acts as a flag, so the Components section is added only on the first
				// opening.
				if (control.Tag == null)
				{
					control.Tag = true;
					BuildAbbGallery(control, "Components", baseCompBtn_ExecuteCommand);
				}
			}
		}

		/// <summary>
		/// Returns the description of the Library element whose include attribute equals the file
		/// name exactly, taken from the localized LibraryTypes.xml in that file's folder. Wildcard
		/// includes never match here. A missing file, no match, or any load or XPath error (such as
		/// a name containing an apostrophe) yields an empty string.
		/// </summary>
		private static string FindLocalizedDescription(string path)
		{
			string dir = Path.GetDirectoryName(path);
			string file = Path.GetFileName(path);

			string xmlFile = AppConfiguration.FindLocalizedFile(Path.Combine(dir, "LibraryTypes.xml"));
			if (File.Exists(xmlFile))
			{
				try
				{
					XmlDocument doc = new XmlDocument();
					doc.Load(xmlFile);
					XmlElement incl = doc.SelectSingleNode(String.Format(@"//Library[@include='{0}']", file)) as XmlElement;
					if (incl != null) return incl.GetAttribute("description");
				}
				catch { }
			}

			return string.Empty;
		}

		private static void MenuComponents_UpdateContent(object sender, EventArgs e)
		{
			// Assumes the menu holds a separator: everything before the first one is regenerated
			// content, and without one the removal loop runs past the end.
			CommandBarPopup menu = (CommandBarPopup)sender;

			// remove any old GalleryMenus
			while (!(menu.Controls[0] is CommandBarSeparator))
				menu.Controls.Remove(menu.Controls[0]);

			// recreate GalleryMenus for DocumentProviders
			int j = 0;
			// j counts the inserted provider submenus so they stay in provider order ahead of the
			// separator.
			foreach (DocumentProvider p in DocumentManager.Providers)
			{
				if (p.Id == "RobotApps") continue;
				if (p.GalleryStyle == GalleryStyle.None) continue;
				if (p.GalleryMenu != menu.Id) continue;

				menu.Controls.Insert(j++, CreateProviderGallery(new FolderInfo(p, string.Empty, p.DisplayName)));
			}

			// add Document Manager Button if Document Manager Window is hidden
			CommandBarButton docBtn = CommandBarButton.FromID("DocumentManager");
			// The Document Manager button is shown only when that window exists and is hidden, and
			// it goes right after the separator at index j + 1.
			var wind = UIEnvironment.Windows["DocumentManager"];
			if (wind == null || wind.Visible)
			{
				if (menu.Controls.Contains(docBtn))
					menu.Controls.Remove(docBtn);
			}
			else if (!menu.Controls.Contains(docBtn))
				menu.Controls.Insert(j + 1, docBtn);
		}

		/// <summary>
		/// The root of the ABBLibrary provider gets the Equipment caption. Providers whose filter
		/// includes .rslib get 90x90 tiles in five columns with text below; other providers get
		/// 150x32 tiles in three columns with text on the right. Unavailable providers are shown
		/// disabled, with no Tag and no content handler.
		/// </summary>
		private static CommandBarGalleryPopup CreateProviderGallery(FolderInfo fi)
		{
			string caption = fi.FolderName;
			if (fi.Provider.Id == "ABBLibrary" && String.IsNullOrEmpty(fi.Url))
			    caption = Resources.Equipment;
			CommandBarGalleryPopup p = new CommandBarGalleryPopup(null, caption);

			if (fi.Provider.Filter.Contains(".rslib"))
			{
				p.GalleryItemSize = new System.Drawing.Size(90, 90);
				p.NumberOfColumns = 5;
				p.GalleryTextPosition = GalleryTextPosition.Bottom;
			}
			else
			{
				p.GalleryItemSize = new System.Drawing.Size(150, 32);
				p.NumberOfColumns = 3;
				p.GalleryTextPosition = GalleryTextPosition.Right;
			}

			p.Image = fi.Provider.Icon;
			if (fi.Provider.Available)
			{
				p.Enabled = CommandBarPopupEnableMode.Always;
				p.UpdateContent += providerGallery_UpdateContent;
				p.Tag = fi;
			}
			else
				p.Enabled = CommandBarPopupEnableMode.Unavailable;

			return p;
		}

		private static void providerGallery_UpdateContent(object sender, EventArgs e)
		{
			CommandBarGalleryPopup providerGallery = (CommandBarGalleryPopup)sender;
			UpdateProviderGallery(providerGallery, (FolderInfo)providerGallery.Tag);
			// Unsubscribing after the first fill makes later openings reuse the items already
			// added.
			providerGallery.UpdateContent -= providerGallery_UpdateContent;
		}

		/// <summary>
		/// Walks the provider's folder tree breadth first through _pendingFolders. The result
		/// handlers are attached only for the duration of this loop. BrowseSync raises
		/// FolderResult, which queues subfolders of gallery-style providers, so the loop runs until
		/// no folders remain. A folder that has its own LibraryTypes.xml is built from that file
		/// with intrinsic false and is not browsed, so its subfolders are not queued.
		/// </summary>
		private static void UpdateProviderGallery(CommandBarGalleryPopup providerGallery, FolderInfo folderInfo)
		{
			_pendingFolders.Enqueue(folderInfo);
			DocumentManager.DocumentResult += DocumentManager_DocumentResult;
			DocumentManager.FolderResult += DocumentManager_FolderResult;

			while (_pendingFolders.Count > 0)
			{
				FolderInfo pendingFolderInfo = _pendingFolders.Dequeue();
				if (pendingFolderInfo == null) continue;

				FileSystemDocumentProvider fileSystemProvider = pendingFolderInfo.Provider as FileSystemDocumentProvider;
				string fullPath = fileSystemProvider != null ? Path.Combine(fileSystemProvider.Url, pendingFolderInfo.Url) : null;
				string xmlFile = fullPath != null ? Path.Combine(fullPath, "LibraryTypes.xml") : null;
				if (xmlFile != null && File.Exists(xmlFile)) // create gallery based on LibraryTypes.xml, if that exists
				    BuildTypeGallery(providerGallery, xmlFile, false, btn_ExecuteCommand);
				else
				{
					CommandBarHeader categoryHeader = new CommandBarHeader(pendingFolderInfo.FolderName);
					providerGallery.GalleryControls.Add(categoryHeader);
					// The count includes the new header, so if browsing adds no gallery buttons
					// the count is unchanged and the empty header is removed. Menu-style
					// subfolders go to Controls and do not count.
					int itemCount = providerGallery.GalleryControls.Count;
					DocumentManager.BrowseSync(new BrowseSpec(pendingFolderInfo.Provider, pendingFolderInfo.Url, providerGallery));
					if (providerGallery.GalleryControls.Count == itemCount)
					    providerGallery.GalleryControls.Remove(categoryHeader);   
				}
			}

			DocumentManager.DocumentResult -= DocumentManager_DocumentResult;
			DocumentManager.FolderResult -= DocumentManager_FolderResult;
		}

		/// <summary>
		/// e.Tag is the gallery passed in BrowseSpec, and a menu-style subfolder becomes a nested,
		/// lazily filled provider gallery under it.
		/// </summary>
		private static void DocumentManager_FolderResult(object sender, FolderEventArgs e)
		{
			if (e.Folder.Provider.GalleryStyle == GalleryStyle.Menu)
			{
				CommandBarGalleryPopup p = e.Tag as CommandBarGalleryPopup;
				if (p != null)
		        p.Controls.Add(CreateProviderGallery(e.Folder));
			}
			else if (e.Folder.Provider.GalleryStyle == GalleryStyle.Gallery)
			{
				_pendingFolders.Enqueue(e.Folder);
			}
		}

		private static void DocumentManager_DocumentResult(object sender, DocumentEventArgs e)
		{
			CommandBarGalleryPopup control = e.Tag as CommandBarGalleryPopup;
			if (control != null)
			{
				CommandBarButton btn = new CommandBarButton(null, e.Document.Title);
				btn.Image = e.Document.Preview;
				btn.HelpText = e.Document.Comments;

				// Documents that ComponentServices cannot import still appear, but disabled and
				// without a Tag or handler.
				if (ComponentServices.CanImport(e.Document, true))
				{
					btn.DefaultEnabled = true;
					btn.Tag = e.Document;
					btn.ExecuteCommand += btn_ExecuteCommand;
				}
				else
					btn.DefaultEnabled = false;

				control.GalleryControls.Add(btn);
			}
		}

		private static void BuildAbbGallery(CommandBarGalleryPopup p, string dir)
		{
			BuildAbbGallery(p, dir, btn_ExecuteCommand);
		}

		private static void BuildAbbGallery(CommandBarGalleryPopup p, string dir, ExecuteCommandEventHandler handler)
		{
			string xmlFile = Path.Combine(AppConfiguration.ABBLibraryDirectory, dir, "LibraryTypes.xml");
			BuildTypeGallery(p, xmlFile, true, handler);
		}

		/// <summary>
		/// Returns silently if the localized file is missing, has no LibraryTypes root, or its
		/// intrinsic="true" flag differs from the requested one, which keeps ABB and provider
		/// folders apart. The item size is applied only when both dimensions parse, while an
		/// unknown text position makes Enum.Parse throw.
		/// </summary>
		private static void BuildTypeGallery(CommandBarGalleryPopup p, string xmlFile, bool intrinsic, ExecuteCommandEventHandler handler)
		{
			xmlFile = AppConfiguration.FindLocalizedFile(xmlFile);
			if (!File.Exists(xmlFile)) return;

			string path = Path.GetDirectoryName(xmlFile);

			XmlDocument doc = new XmlDocument();
			doc.Load(xmlFile);

			XmlElement doctype = doc.SelectSingleNode("LibraryTypes") as XmlElement;
			if (doctype == null) return;
			if ((doctype.GetAttribute("intrinsic") == "true") != intrinsic) return;

			int width, height;
			if (Int32.TryParse(doctype.GetAttribute("galleryItemWidth"), out width) &&
				Int32.TryParse(doctype.GetAttribute("galleryItemHeight"), out height))
				p.GalleryItemSize = new Size(width, height);

			string galleryTextPosition = doctype.GetAttribute("galleryTextPosition");
			if (!String.IsNullOrEmpty(galleryTextPosition))
				p.GalleryTextPosition = (GalleryTextPosition)Enum.Parse(typeof(GalleryTextPosition), galleryTextPosition);

			// matchPos keeps Popup submenus at the front of Controls in document order. matches
			// collects files already claimed by variants or by earlier Library elements, so later
			// Library includes skip them.
			int matchPos = 0;
			List<string> matches = new List<string>();

			foreach (XmlElement nodeType in doctype.SelectNodes("(Group|Popup)"))
			{
				string caption = nodeType.GetAttribute("caption");

				CommandBarGalleryPopup gal = p;
				if (nodeType.LocalName == "Popup")
				{
					gal = new CommandBarGalleryPopup("", caption);
					gal.GalleryItemSize = p.GalleryItemSize;
					gal.GalleryTextPosition = p.GalleryTextPosition;
					p.Controls.Insert(matchPos++, gal);
				}
				else if (!String.IsNullOrEmpty(caption))
				    p.GalleryControls.Add(new CommandBarHeader(caption));

				foreach (XmlElement type in nodeType.SelectNodes("(LibraryType|RowBreak)"))
				{
					if (type.LocalName == "RowBreak")
					{
						gal.GalleryControls.Add(new CommandBarSeparator());
					}
					else
					{
						// Records the XML's folder on the element that becomes the Tag for
						// configurable types.
						type.SetAttribute("path", path);

						Image img = null;
						string preview = type.GetAttribute("preview");
						if (!String.IsNullOrEmpty(preview))
						{
							string filePreview = RobotStudio.API.Internal.FileServices.FindFile(path, preview);
							if (filePreview != null)
							{
								if (Path.GetExtension(filePreview).ToLowerInvariant() == ".rslib")
								{
									var li = LibInfoCache.GetLibInfo(filePreview);
									if (li != null) img = li.Image;
								}
								else
									img = Image.FromFile(filePreview);
							}
						}

						CommandBarButton btn = new CommandBarButton(null, type.GetAttribute("caption"));
						btn.Image = img;

						XmlNodeList variants = type.SelectNodes("Variant");
						XmlNodeList attributes = type.SelectNodes("Attribute");
						// A single Variant with no Attribute elements imports directly from
						// whichever of its files are found. If none are found, the button stays
						// enabled but has no handler. Any other combination opens the
						// configuration dialog.
						if (variants.Count == 1 && attributes.Count == 0)
						{
							string[] variantFiles = variants[0].InnerText.Split(';');
							List<string> availableFiles = new List<string>();
							foreach (string variantFile in variantFiles)
							{
								string f = RobotStudio.API.Internal.FileServices.FindFile(path, variantFile);
								if (f != null) availableFiles.Add(f);
							}

							if (availableFiles.Count > 0)
							{
								// Joined with ';' because btn_ExecuteCommand splits the Tag on
								// that character.
								btn.Tag = String.Join(";", availableFiles);
								btn.ExecuteCommand += btn_ExecuteCommand;
							}
						}
						else
						{
							btn.Tag = type;
							btn.ExecuteCommand += typeBtn_ExecuteCommand;
						}

						btn.DefaultEnabled = true;
						gal.GalleryControls.Add(btn);

						foreach (XmlElement variant in variants)
							foreach (string variantFile in variant.InnerText.Split(';'))
								matches.Add(Path.Combine(path, variantFile));
					}
				}

				foreach (XmlElement lib in nodeType.SelectNodes("Library"))
				{
					string[] files = Directory.GetFiles(path, lib.GetAttribute("include"));
					// Exclusion patterns become unanchored regexes, so "Old*.rslib" turns into
					// Old\w*\.rslib and matches anywhere in the file name, ignoring case.
					IEnumerable<System.Text.RegularExpressions.Regex> exclusions =
						from s in lib.GetAttribute("exclude").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries) 
						select new System.Text.RegularExpressions.Regex(s.Replace("*", @"\w*").Replace(".", @"\."), System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant);
					foreach (string file in files)
					{
						if (!exclusions.Any(r => r.IsMatch(Path.GetFileName(file))))
						{
							if (!matches.Contains(file))
								AddFile(gal, file, lib.GetAttribute("description"), handler);
						}
					}

					// Every included file is recorded, excluded ones too, so later Library
					// elements never list them.
					matches.AddRange(files);
				}
			}

			// Included files resolve relative to this folder and append to the same top-level
			// gallery, with the same intrinsic flag and handler.
			foreach (XmlElement inc in doctype.SelectNodes("Include"))
			{
				string incXmlFile = Path.Combine(path, inc.GetAttribute("source"));
				BuildTypeGallery(p, incXmlFile, intrinsic, handler);
			}
		}

		/// <summary>
		/// The caption comes from the .rslib info when it has one, otherwise from the file name;
		/// underscores become spaces and the result is trimmed, so IRB_120_.rslib shows as "IRB
		/// 120". A non-empty description replaces the library comments as help text.
		/// </summary>
		private static void AddFile(CommandBarGalleryPopup p, string path, string description, ExecuteCommandEventHandler handler)
		{
			LibInfo info = null;
			if (path.EndsWith(".rslib", StringComparison.OrdinalIgnoreCase))
				info = LibInfoCache.GetLibInfo(path);

			string caption = info != null && !String.IsNullOrEmpty(info.Caption) ? info.Caption : Path.GetFileNameWithoutExtension(path);
			caption = caption.Replace('_', ' ');
			caption = caption.Trim();

			CommandBarButton btn = new CommandBarButton(null, caption);
			if (info != null) {
				btn.Image = info.Image;
				btn.HelpText = info.Comments;
			}

			if (!String.IsNullOrEmpty(description))
				btn.HelpText = description;
			btn.Tag = path;
			btn.ExecuteCommand += handler;
			btn.DefaultEnabled = true;

			p.GalleryControls.Add(btn);
		}

		private static void btn_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
		{
			CommandBarButton btn = sender as CommandBarButton;

			// A string Tag may name several ';'-separated files to import together, and a
			// DocumentInfo Tag imports a single document. Any other Tag does nothing.
			string path = btn.Tag as string;
			DocumentInfo docInfo = btn.Tag as DocumentInfo;

			if (path != null)
				e.CompletionTask = ComponentServices.ImportComponents(path.Split(';'));
			else if (docInfo != null)
				e.CompletionTask = ComponentServices.ImportComponent(docInfo);
		}

		private static void baseCompBtn_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
		{
			// Does nothing unless the active document window's Tag implements
			// IHasGraphicComponents, which becomes the parent of the import.
			IHasGraphicComponents parent = DocumentWindow.ActiveDocumentWindow.Tag as IHasGraphicComponents;
			if (parent == null) return;

			CommandBarButton btn = sender as CommandBarButton;
			e.CompletionTask = ImportBaseComponent((string)btn.Tag, parent);
		}

		private static async Task ImportBaseComponent(string path, IHasGraphicComponents parent)
		{
			// If the import throws, the await propagates it, so the path is added to the MRU list
			// and selected only after a successful import, and the properties tool opens on that
			// selection.
			GraphicComponent gc = await ComponentServices.ImportComponent(path, true, parent);
			AppConfiguration.AddMRUItem("BaseComponent", path);
			ABB.Robotics.RobotStudio.Selection.SelectedObjects.Add(gc);
			CommandBarButton.FromID("ToolProperties").Execute();
		}

		private static void typeBtn_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
		{
			XmlElement nodeType = ((CommandBarButton)sender).Tag as XmlElement;
			RobotStudio.UI.Modeling.LibraryConfig dlg = new RobotStudio.UI.Modeling.LibraryConfig(nodeType);
			// Imports only when the dialog closes with OK, using the files and replacements the
			// dialog chose.
			if (dlg.ShowDialog(UIEnvironment.MainWindow) == System.Windows.Forms.DialogResult.OK)
				e.CompletionTask = ComponentServices.ImportComponents(dlg.FilePaths, replacements: dlg.Replacements);
		}

		/// <summary>
		/// Shared between UpdateProviderGallery and DocumentManager_FolderResult. Because it is
		/// static, only one folder walk can use it at a time.
		/// </summary>
		private static Queue<FolderInfo> _pendingFolders = new Queue<FolderInfo>();
	}
}
