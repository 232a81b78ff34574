/*
 * Hosts a panel with three modes: search the registered document providers, browse their folders,
 * or manage the documents attached to the active station. Searches and browses are started through
 * DocumentManager, whose result events queue documents in _pendingDocuments. The Application.Idle
 * handler adds one queued document per pass, ends the search or browse once the queue is drained
 * and its complete flag is set, builds one pending preview image, and rebuilds the station list
 * when it has been flagged as stale. _busy keeps a second search or browse from starting until
 * EndSearch or EndBrowse runs. An embedded station file is edited by writing it to a temp folder,
 * opening it with the shell, and watching that copy for writes that can be stored back.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Documents;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.GUISupport;
using ValleTia.StationLogic;
using RobotStudio.API.Internal;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Linq;
using ABB.Robotics.RobotStudio.Diagnostics;
namespace ValleTia.StationManagement.LibraryManager
{
	/// <summary>
	/// Which panel shows, and which context menu and edit features the list offers, follows the
	/// checked radio button: station, search or browse.
	/// </summary>
	public class LibraryManager : UserControl
	{
		/// <summary>
		/// Set by DoSearch and DoBrowse and cleared only by EndSearch and EndBrowse. While it is
		/// set, new requests return early and the search or refresh button acts as a stop button.
		/// </summary>
		private bool _busy;
		/// <summary>
		/// The running search. The stop button sets its Abort flag, and EndSearch reads that flag
		/// for the result label before clearing this field.
		/// </summary>
		private SearchSpec _currentSearch;
		/// <summary>
		/// The running browse, or null when the provider list is shown. EndBrowse reads and resets
		/// its Abort flag.
		/// </summary>
		private BrowseSpec _currentBrowse;
		/// <summary>
		/// Set by the SearchComplete event or by the stop button. Application_Idle calls EndSearch
		/// only after _pendingDocuments is empty, so the final count includes every queued result.
		/// </summary>
		private bool _searchComplete;
		/// <summary>
		/// Same role as _searchComplete, for browsing: it is acted on in Application_Idle after the
		/// document queue is empty.
		/// </summary>
		private bool _browseComplete;
		/// <summary>
		/// Raised by ProjectObjectChanged so that a burst of station changes causes one rebuild on
		/// the next idle pass instead of one per change.
		/// </summary>
		private bool _needUpdateStationDocs;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ListView listViewResults;
		private System.Windows.Forms.Panel panelSearch;
		private System.Windows.Forms.ColumnHeader columnTitle;
		private System.Windows.Forms.Timer searchTimer;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.ColumnHeader column2;
		private System.Windows.Forms.ColumnHeader column3;
		private System.Windows.Forms.CheckBox checkSearchResults;
		private AutoFillComboBox comboSearch;
		private System.Windows.Forms.Panel panelAdvanced;
		private System.Windows.Forms.Button buttonAdvanced;
		private System.Windows.Forms.ComboBox comboBoxLocation;
		private System.Windows.Forms.LinkLabel linkLocation;
		private System.Windows.Forms.Button buttonSearch;
		private System.Windows.Forms.Label labelResults;
		private System.Windows.Forms.Panel panelBrowse;
		private ReadOnlyComboBox comboBrowse;
		private System.Windows.Forms.FlowLayoutPanel panelTop;
		private System.Windows.Forms.RadioButton radioSearch;
		private System.Windows.Forms.RadioButton radioBrowse;
		private System.Windows.Forms.Button buttonRefresh;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button buttonUp;
		private System.Windows.Forms.ContextMenuStrip contextMenuDocument;
		private System.Windows.Forms.ToolStripMenuItem tsOpenFolder;
		private System.Windows.Forms.ToolStripMenuItem tsProperties;
		private System.Windows.Forms.ToolStripMenuItem tsOpen;
		private System.Windows.Forms.ContextMenuStrip contextMenuArrange;
		private System.Windows.Forms.ToolStripMenuItem tsName;
		private System.Windows.Forms.ToolStripMenuItem tsDate;
		private System.Windows.Forms.ToolStripMenuItem tsSize;
		private System.Windows.Forms.ToolStripMenuItem tsAscending;
		private System.Windows.Forms.ToolStripMenuItem tsDescending;
		private System.Windows.Forms.ToolStripMenuItem tsType;
		private System.Windows.Forms.ToolStripMenuItem tsLocation;
		private System.Windows.Forms.ToolStripMenuItem tsFolder;
		private System.Windows.Forms.RadioButton radioStation;
		private System.Windows.Forms.ContextMenuStrip contextMenuProjectDocument;
		private System.Windows.Forms.Panel panelStation;
		private System.Windows.Forms.ToolStrip toolStripStation;
		private System.Windows.Forms.ToolStripDropDownButton tsAdd;
		private System.Windows.Forms.ToolStripMenuItem tsFileReference;
		private System.Windows.Forms.ToolStripMenuItem tsFolderReference;
		private System.Windows.Forms.ToolStripMenuItem tsEmbeddedFile;
		private System.Windows.Forms.ToolStripMenuItem tsRemove;
		private System.Windows.Forms.ToolStripMenuItem tsOpen1;
		private System.Windows.Forms.ToolStripMenuItem tsOpenFolder1;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
		private System.Windows.Forms.ToolStripMenuItem tsPackAndGo;
		private System.Windows.Forms.ToolStripMenuItem tsRecursive;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
		private System.Windows.Forms.ToolStripMenuItem tsSave;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem tsTextFile;
		private System.Windows.Forms.ToolStripMenuItem tsEmbed;
		private System.Windows.Forms.ToolStripMenuItem tsDownload;

		/// <summary>
		/// Items whose preview key is not yet in imageList1. Application_Idle builds one image per
		/// pass and skips items that have left the view since they were queued.
		/// </summary>
		private Queue<ListViewItem> _pendingImages = new Queue<ListViewItem>();
		/// <summary>
		/// Search and browse results waiting to become list items. Application_Idle adds one per
		/// pass, and the stop buttons clear the queue.
		/// </summary>
		private Queue<DocumentInfo> _pendingDocuments = new Queue<DocumentInfo>();
		/// <summary>
		/// One entry per embedded file opened for editing. An entry is disposed when its editor
		/// process exits or when the active project changes.
		/// </summary>
		private List<EditData> _editors = new List<EditData>();

		//-------------------------------------------------------------------------
		public LibraryManager()
		{
			InitializeComponent();
			// Double buffering reduces flicker while items are added one at a time from the idle
			// handler.
			Services.SetDoubleBuffer(listViewResults, true);
			// These prefixes are offered as completions. BuildPredicate treats a term that ends
			// with ':' as a field name and matches the following term against that field only.
			comboSearch.AutoFillItems.AddRange(new string[] { "filename:", "type:", "title:", "author:", "comments:", "revision:", "date:", "size:" });

			// The history is stored as one '|'-joined string, most recent first, and is written
			// back in UIEnvironment_Exited.
			string searchHistory = Options.GetValue("RobotStudio", "Documents.SearchHistory") as string;
			if (searchHistory != null)
			{
				foreach (string s in searchHistory.Split('|'))
					comboSearch.Items.Add(s);
			}

			// Index 0 is a plain string, not a provider. SelectedItem as DocumentProvider then
			// yields null, which DoSearch passes on as "no location restriction".
			comboBoxLocation.Items.Add(Resources.AllLocations);
			comboBoxLocation.SelectedIndex = 0;

			buttonSearch.Image = Images.Search.Scaled();
			buttonAdvanced.Image = Images.ExpandDown.Scaled();
			buttonRefresh.Image = Images.Refresh.Scaled();
			buttonUp.Image = Images.FolderUp.Scaled();

			// The image slots and tiles are scaled for the screen DPI before any image is added,
			// because AddImage sizes every bitmap to imageList1.ImageSize.
			imageList1.ImageSize = DpiSupport.Adjust(imageList1.ImageSize, 1f);
			listViewResults.TileSize = DpiSupport.Adjust(listViewResults.TileSize, 1f);
			WinFormsUtils.ScaleColumns(listViewResults);

			// These fixed keys are used by UpdateStationDocuments and AddDocument. AddImage never
			// replaces a key, so each key is built only once.
			AddImage("Folder", Images.Folder_Large);
			AddImage("FileLink", Images.File_Link);
			AddImage("FileNotFound", Images.File_NotFound);
			AddImage("FolderLink", Images.Folder_Link);
			AddImage("FolderNotFound", Images.Folder_NotFound);
			AddImage("EmbeddedFile", Images.Asset_Large);
			AddImage("GenericDocument", Images.GenericDocument);

			// Checking the radio button raises radioMode_CheckedChanged, which shows the search
			// panel and clears the list.
			radioSearch.Checked = true;

			UIEnvironment.Exited += new EventHandler(UIEnvironment_Exited);
			// The idle handler drives incremental filling of the list, so it must stay attached
			// for the life of the control.
			System.Windows.Forms.Application.Idle += new EventHandler(Application_Idle);

			// ItemSorter starts with Name first and ascending, which matches the designer's
			// default checks on tsName and tsAscending.
			listViewResults.ListViewItemSorter = new ItemSorter();

			// The location combo is moved so that it starts at the label's right edge while its
			// right edge stays put. For example, a label ending at 80 and a combo starting at 60
			// give an offset of 20: the combo shrinks by 20 and moves to 80.
			int offset = label1.Right - comboBoxLocation.Left;
			comboBoxLocation.Width -= offset;
			comboBoxLocation.Left += offset;

			// These two events keep the station mode enabled and its list current.
			Project.ActiveProjectChanged += new EventHandler(Project_ActiveProjectChanged);
			ProjectObject.ProjectObjectChanged += new ProjectObjectChangedEventHandler(ProjectObject_ProjectObjectChanged);
		}

		#region EditData
		//-------------------------------------------------------------------------
		class EditData : IDisposable
		{
			/// <summary>
			/// The station document being edited. The watcher's file name and SetData both go
			/// through this document.
			/// </summary>
			public ProjectDocument doc;
			/// <summary>
			/// Unique folder that holds the temp copy. Dispose deletes it recursively.
			/// </summary>
			public string tempDir;
			/// <summary>
			/// Shell-started editor, used to bring its window forward and to detect its exit. It
			/// can be null if the shell started no new process.
			/// </summary>
			public Process editProcess;
			public FileSystemWatcher editWatcher;
			#region IDisposable Members

			public void Dispose()
			{
				// The handles are released before the folder is deleted, and any exception from
				// the delete is swallowed so disposal always completes.
				if (editProcess != null) editProcess.Dispose();
				editProcess = null;

				if (editWatcher != null) editWatcher.Dispose();
				editWatcher = null;

				if (!string.IsNullOrEmpty(tempDir))
				{
					try { Directory.Delete(tempDir, true); }
					catch { }
				}
				tempDir = null;
				doc = null;
			}

			#endregion
		}
		#endregion

		#region ItemSorter
		//-------------------------------------------------------------------------
		class ItemSorter : IComparer
		{
			/// <summary>
			/// Fields are compared in this priority order. SetFirstField moves one to the front and
			/// keeps the others in relative order: Name,Date,Size becomes Size,Name,Date after
			/// "Size", then Date,Size,Name after "Date".
			/// </summary>
			private List<string> _fieldOrder = new List<string> { "Name", "Date", "Size" };
			private bool _ascending = true;

			public bool Ascending
			{
				set { _ascending = value; }
			}

			public void SetFirstField(string firstField)
			{
				// A null tag leaves the order unchanged. An unknown string is still inserted, but
				// Compare's switch yields 0 for it, so the next field decides.
				if (firstField != null)
				{
					_fieldOrder.Remove(firstField);
					_fieldOrder.Insert(0, firstField);
				}
			}

			/// <summary>
			/// When either item is not a document, folders come before everything else regardless
			/// of direction. Two folders compare by name, and the direction applies to that
			/// comparison. Two non-folder, non-document items are equal.
			/// </summary>
			public int Compare(object x, object y)
			{
				ListViewItem item1 = x as ListViewItem;
				ListViewItem item2 = y as ListViewItem;
				if (item1 == null || item2 == null)
					return 0;

				DocumentInfo di1 = item1.Tag as DocumentInfo;
				DocumentInfo di2 = item2.Tag as DocumentInfo;

				FolderInfo fi1 = item1.Tag as FolderInfo;
				FolderInfo fi2 = item2.Tag as FolderInfo;

				if (di1 == null || di2 == null)
				{
					// Sorting within a folder
					if (fi1 != null && fi2 != null)
					{
						return (_ascending ? 1 : -1) * fi1.FolderName.CompareTo(fi2.FolderName);
					}
					else if (fi1 != null)
					{
						return -1;
					}
					else if (fi2 != null)
					{
						return 1;
					}
					else
					{
						return 0;
					}
				}

				// Sorting documents
				foreach (string field in _fieldOrder)
				{
					int result = 0;
					switch (field)
					{
						case "Name":
							result = di1.FileName.CompareTo(di2.FileName);
							break;

						case "Date":
							result = di1.LastWrite.CompareTo(di2.LastWrite);
							break;

						case "Size":
							result = di1.FileSize.CompareTo(di2.FileSize);
							break;
					}
					if (result != 0)
						return _ascending ? result : -result;
				}
				return 0;
			}
		}
		#endregion

		#region Event handlers
		//-------------------------------------------------------------------------
		void UIEnvironment_Exited(object sender, EventArgs e)
		{
			// The combo items are already ordered most recent first and capped at 10 by DoSearch,
			// so they are saved as they are.
			List<string> searchHistory = new List<string>();
			foreach (string s in comboSearch.Items)
				searchHistory.Add(s);
			Options.SetValue("RobotStudio", "Documents.SearchHistory", string.Join("|", searchHistory.ToArray()));
		}

		//-------------------------------------------------------------------------
		private void radioMode_CheckedChanged(object sender, EventArgs e)
		{
			// CheckedChanged fires for the button being unchecked as well as the one being
			// checked, so this runs twice per switch. Each run reads only the current Checked
			// states.
			SuspendLayout();

			panelStation.Visible = radioStation.Checked;
			panelSearch.Visible = radioSearch.Checked;
			panelBrowse.Visible = radioBrowse.Checked;
			linkLocation.Visible = !radioStation.Checked;

			// Renaming and dropping work on ProjectDocument items and on the active station, so
			// they are enabled only in station mode.
			listViewResults.LabelEdit = radioStation.Checked;
			listViewResults.AllowDrop = radioStation.Checked;
			
			ClearResults();
			// With no selection, DoBrowse is called directly to list the providers. Otherwise,
			// clearing the selection raises comboBrowse_SelectedIndexChanged, whose DoBrowse call
			// reaches the same provider list.
			if (radioBrowse.Checked)
			{
				if (comboBrowse.SelectedIndex == -1)
				{
					DoBrowse();
				}
				else
				{
					comboBrowse.SelectedIndex = -1;
				}
			}
			else if (radioStation.Checked)
			{
				UpdateStationDocuments();
				// No menu until something is selected. listViewResults_SelectedIndexChanged then
				// attaches the project document menu.
				listViewResults.ContextMenuStrip = null;
			}

			ResumeLayout();
		}

		//-------------------------------------------------------------------------
		private void listViewResults_SizeChanged(object sender, EventArgs e)
		{
			// The tiles fill the width in whole columns. If Adjust leaves values unchanged, 830
			// pixels minus a 17-pixel scrollbar minus 2 gives 811, 811/200 gives 4 columns, and
			// 811/4 - 2 gives 200 pixels, never below 150.
			int width = listViewResults.Width - SystemInformation.VerticalScrollBarWidth - 2;
			int numCols = Math.Max(1, width / DpiSupport.Adjust(200, 0f));
			width = Math.Max(DpiSupport.Adjust(150, 0f), width / numCols - 2);

			if (width != listViewResults.TileSize.Width)
				listViewResults.TileSize = new Size(width, listViewResults.TileSize.Height);
		}

		//----------------------------------------------------------------------------
		void Application_Idle(object sender, EventArgs e)
		{
			try
			{
				// This makes sure that all images are generated in the background
				if (_pendingDocuments.Count > 0)
				{
					DocumentInfo di = _pendingDocuments.Dequeue();

					AddDocument(di);
				}
				else if (_searchComplete)
				{
					EndSearch();
				}
				else if (_browseComplete)
				{
					EndBrowse();
				}

				if (_pendingImages.Count > 0)
				{
					ListViewItem item = _pendingImages.Dequeue();
					// A new search or browse may have cleared the list since the item was queued.
					if (listViewResults.Items.Contains(item)) // only do this for items still in the view
					{
						DocumentInfo di = item.Tag as DocumentInfo;
						AddImage(item.ImageKey, di.Preview);
					}
				}

				if (_needUpdateStationDocs)
				{
					_needUpdateStationDocs = false;
					if (radioStation.Checked)
						UpdateStationDocuments();
				}
			}
			catch (Exception ex)
			{
				// Exceptions are logged here instead of propagating out of the Idle event.
				ApplicationLogger.LogExceptionOnce(ex, true);
			}
		}

		//----------------------------------------------------------------------------
		private void AddImage(string key, Image image)
		{
			// An existing key is never rebuilt. Preview keys include the file's LastWrite, so a
			// changed file gets a new key instead of a stale image.
			if (!imageList1.Images.ContainsKey(key))
			{
				double scaleX = (double)imageList1.ImageSize.Width / (double)image.Width;
				double scaleY = (double)imageList1.ImageSize.Height / (double)image.Height;

				Bitmap listImage;

				// if same aspect, use image
				if (scaleX == scaleY)
				{
					// With equal scale factors the image is simply stretched to the slot size.
					listImage = new Bitmap(image, imageList1.ImageSize);
				}
				else
				{
					// else create new image of requested size
					listImage = new Bitmap(imageList1.ImageSize.Width, imageList1.ImageSize.Height);

					// Only enlargements of 2x or more are applied; anything less is drawn at
					// native size and centred. For a 64x64 slot, a 32x16 image scales by
					// min(2,4)=2 to 64x32 at (0,16), while a 48x40 image has min 1.33, so it is
					// drawn at 48x40 at (8,12).
					double scaling = Math.Min(scaleX, scaleY);
					if (scaling < 2.0)
						scaling = 1.0;

					Size scaledImageSize = new Size((int)(image.Width * scaling), (int)(image.Height * scaling));
					Point location = new Point((imageList1.ImageSize.Width - scaledImageSize.Width) / 2, (imageList1.ImageSize.Height - scaledImageSize.Height) / 2);

					System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(listImage);
					g.DrawImage(image, location.X, location.Y, scaledImageSize.Width, scaledImageSize.Height);
					g.Dispose();
				}

				imageList1.Images.Add(key, listImage);
			}
		}

		//----------------------------------------------------------------------------
		private void listViewResults_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (radioStation.Checked)
			{
				// Station mode offers the project document menu only when there is a selection.
				// The other modes fall back to the arrange menu when nothing is selected.
				listViewResults.ContextMenuStrip = listViewResults.SelectedIndices.Count > 0 ? contextMenuProjectDocument : null;
			}
			else
			{
				listViewResults.ContextMenuStrip = listViewResults.SelectedIndices.Count > 0 ? contextMenuDocument : contextMenuArrange;
			}
		}

		//----------------------------------------------------------------------------
		private void arrangeItem_Click(object sender, EventArgs e)
		{
			ToolStripMenuItem mi = (ToolStripMenuItem)sender;
			// The group-by items behave as a radio group: clicking the checked one does nothing,
			// and the other two are unchecked.
			if (mi.Checked)
				return;

			if (mi != tsLocation)
				tsLocation.Checked = false;
			if (mi != tsFolder)
				tsFolder.Checked = false;
			if (mi != tsType)
				tsType.Checked = false;
			mi.Checked = true;

			// Every item is regrouped under the new rule. SetGroup leaves folder items alone.
			foreach (ListViewItem lvi in listViewResults.Items)
				SetGroup(lvi);
		}

		//----------------------------------------------------------------------------
		private void sortItem_Click(object sender, EventArgs e)
		{
			ToolStripMenuItem mi = (ToolStripMenuItem)sender;
			if (mi.Checked)
				return;

			if (mi != tsName)
				tsName.Checked = false;
			if (mi != tsDate)
				tsDate.Checked = false;
			if (mi != tsSize)
				tsSize.Checked = false;
			mi.Checked = true;

			((ItemSorter)listViewResults.ListViewItemSorter).SetFirstField(mi.Tag as string);
			listViewResults.Sort();
		}

		//----------------------------------------------------------------------------
		private void orderItem_Click(object sender, EventArgs e)
		{
			ToolStripMenuItem mi = (ToolStripMenuItem)sender;
			if (mi.Checked)
				return;

			if (mi != tsAscending)
				tsAscending.Checked = false;
			if (mi != tsDescending)
				tsDescending.Checked = false;
			mi.Checked = true;

			((ItemSorter)listViewResults.ListViewItemSorter).Ascending = tsAscending.Checked;
			listViewResults.Sort();
		}

		//----------------------------------------------------------------------------
		private void contextMenuDocument_Opening(object sender, CancelEventArgs e)
		{
			// Open starts enabled for any selection and is narrowed per item. The loop stops at
			// the first folder, which keeps Open only when the folder is available and nothing is
			// running.
			tsOpen.Enabled = listViewResults.SelectedItems.Count > 0;
			foreach (ListViewItem lvi in listViewResults.SelectedItems)
			{
				FolderInfo fi = lvi.Tag as FolderInfo;
				if (fi != null)
				{
					tsOpen.Enabled = tsOpen.Enabled && !_busy && fi.Available;
					break;
				}

				DocumentInfo di = lvi.Tag as DocumentInfo;
				if (di != null)
				{
					// Only check if online. Otherwise we download documents that may not even exist in the environment.
					if (!di.Online || di.Online && di.Downloaded)
					{
						tsOpen.Enabled = tsOpen.Enabled && di.Available;
						if (di.Online)
						{
							tsDownload.Visible = true;
							tsDownload.Enabled = false;
							tsOpen.Enabled = true;
						}
						else
						{
							tsDownload.Visible = false;
							tsDownload.Enabled = false;
						}
					}
					else
					{
						tsDownload.Visible = true;
						tsDownload.Enabled = true;
						tsOpen.Enabled = false;
					}
				}
			}

			ListViewItem selectedItem = listViewResults.SelectedItems.Count == 1 ? listViewResults.SelectedItems[0] : null;
			// Open folder and Properties need exactly one selected item. Open folder is turned off
			// for folders and for online documents not yet downloaded.
			tsOpenFolder.Enabled = selectedItem != null;
			if (selectedItem != null)
			{
				DocumentInfo di = selectedItem.Tag as DocumentInfo;
				// Only check if online. Otherwise we download documents that may not even exist in the environment.
				if (di == null || di.Online && (di.Online && !di.Downloaded))
				{
					tsOpenFolder.Enabled = false;
				}
			}
			tsProperties.Enabled = selectedItem != null && selectedItem.Tag is DocumentInfo;
		}

		//----------------------------------------------------------------------------
		private void tsOpen_Click(object sender, EventArgs e)
		{
			ActivateItems();
		}

		//----------------------------------------------------------------------------
		private void tsDownload_Click(object sender, EventArgs e)
		{
			// Download runs the same activation path as Open.
			ActivateItems();
		}

		//----------------------------------------------------------------------------
		private void tsOpenFolder_Click(object sender, EventArgs e)
		{
			ListViewItem lvi = listViewResults.SelectedItems[0];
			DocumentInfo di = lvi.Tag as DocumentInfo;
			FolderInfo fi = lvi.Tag as FolderInfo;
			if (di == null && fi == null)
				return;

			// For a file-system provider the path is the provider root combined with the item's
			// relative Url. Otherwise the provider is used as an online provider, and its Url is
			// combined with the file name. explorer's /select switch opens the folder with that
			// item highlighted.
			DocumentProvider docProvider = di != null ? di.Provider : fi.Provider;
			FileSystemDocumentProvider fsProvider = docProvider as FileSystemDocumentProvider;
			if (fsProvider != null)
			{
				string path = Path.Combine(fsProvider.Url, (di != null ? di.Url : fi.Url));
				string args = string.Format("/select,\"{0}\"", path);
				Process.Start("explorer", args);
			}			
			else
            {
				string path = Path.Combine((docProvider as OnlineDocumentProvider).Url, di.FileName);
				string args = string.Format("/select,\"{0}\"", path);
				Process.Start("explorer", args);
			}
		}

		//----------------------------------------------------------------------------
		private void tsProperties_Click(object sender, EventArgs e)
		{
			DocumentInfo di = listViewResults.SelectedItems[0].Tag as DocumentInfo;
			DialogBox.Show(this, new DocumentProperties(di), "Properties", DialogBox.Buttons.Close);
		}

		//----------------------------------------------------------------------------
		private void comboSearch_SelectedIndexChanged(object sender, EventArgs e)
		{
			// A history entry runs at once. The call is ignored while busy, because DoSearch
			// itself edits Items and Text and would otherwise re-enter here.
			if (_busy)
				return;

			if (comboSearch.SelectedIndex != -1)
				DoSearch();
		}

		//----------------------------------------------------------------------------
		private void comboSearch_TextChanged(object sender, EventArgs e)
		{
			if (_busy)
				return;

			searchTimer.Stop();
			// Grey text marks the placeholder. Real text of two or more characters restarts a
			// one-second timer on each keystroke, so the search runs only after typing pauses.
			if (comboSearch.ForeColor == SystemColors.WindowText && comboSearch.Text.Length >= 2)
			{
				StartTimer(1000);
			}
		}

		//----------------------------------------------------------------------------
		private void comboSearch_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
				DoSearch();
		}

		//----------------------------------------------------------------------------
		private void comboSearch_Enter(object sender, EventArgs e)
		{
			// Entering the box removes the italic grey placeholder before the user types.
			if (comboSearch.ForeColor == SystemColors.GrayText)
			{
				comboSearch.ForeColor = SystemColors.WindowText;
				comboSearch.Font = new Font(comboSearch.Font, System.Drawing.FontStyle.Regular);
				comboSearch.Text = string.Empty;
			}
		}

		//----------------------------------------------------------------------------
		private void comboSearch_Leave(object sender, EventArgs e)
		{
			// An empty box gets the placeholder back. DoSearch ignores grey text, so the
			// placeholder is never searched.
			if (string.IsNullOrEmpty(comboSearch.Text))
			{
				comboSearch.ForeColor = SystemColors.GrayText;
				comboSearch.Font = new Font(comboSearch.Font, System.Drawing.FontStyle.Italic);
				comboSearch.Text = Resources.Search;
			}
		}

		//----------------------------------------------------------------------------
		private void buttonSearch_Click(object sender, EventArgs e)
		{
			if (_busy)
			{
				// While busy this button is a stop button. It aborts the running spec, drops the
				// results not yet added, and lets the idle handler end the search. Items already
				// in the list stay.
				_searchComplete = true;
				if (_currentSearch != null)
					_currentSearch.Abort = true;
				_pendingDocuments.Clear();
			}
			else
			{
				DoSearch();
			}
		}

		//----------------------------------------------------------------------------
		private void searchTimer_Tick(object sender, EventArgs e)
		{
			// The timer is not stopped while an auto-fill is pending, so it ticks again later.
			// DoSearch stops it.
			if (!comboSearch.AutoFillPending)
				DoSearch();
		}

		//---------------------------------------------------------------------------
		private void buttonAdvanced_Click(object sender, EventArgs e)
		{
			panelAdvanced.Visible = !panelAdvanced.Visible;
			buttonAdvanced.Image = (panelAdvanced.Visible ? Images.ExpandUp : Images.ExpandDown).Scaled();
		}

		//----------------------------------------------------------------------------
		private void linkLocation_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			DocumentLocations.Show(this);
		}

		//----------------------------------------------------------------------------
		private void comboBoxLocation_SelectedIndexChanged(object sender, EventArgs e)
		{
			DocumentProvider dp = comboBoxLocation.SelectedItem as DocumentProvider;
			// Choosing an unavailable provider snaps back to "all locations", which raises this
			// handler again with index 0.
			if (dp != null && !dp.Available)
			{
				comboBoxLocation.SelectedIndex = 0;
				return;
			}

			// A short delay before DoSearch. With empty or placeholder text, DoSearch does
			// nothing.
			StartTimer(200);
		}

		//----------------------------------------------------------------------------
		private void comboBoxLocation_DropDown(object sender, EventArgs e)
		{
			// The list is rebuilt from the current providers with the handler detached, so
			// restoring the selection does not start a search. The old selection is kept if the
			// same provider object is still registered; otherwise "all locations" is selected.
			comboBoxLocation.SelectedIndexChanged -= new EventHandler(comboBoxLocation_SelectedIndexChanged);
			object selected = comboBoxLocation.SelectedItem;

			comboBoxLocation.Items.Clear();
			comboBoxLocation.Items.Add(Resources.AllLocations);
			foreach (DocumentProvider provider in DocumentManager.Providers)
				comboBoxLocation.Items.Add(provider);

			if (selected != null && comboBoxLocation.Items.Contains(selected))
				comboBoxLocation.SelectedItem = selected;
			else
				comboBoxLocation.SelectedIndex = 0;
			comboBoxLocation.SelectedIndexChanged += new EventHandler(comboBoxLocation_SelectedIndexChanged);
		}

		//----------------------------------------------------------------------------
		private void checkSearchResults_CheckedChanged(object sender, EventArgs e)
		{
			// Checking the refine option puts focus in the box, ready for the narrowing query.
			if (checkSearchResults.Checked)
				comboSearch.Focus();
		}

		//----------------------------------------------------------------------------
		private void buttonRefresh_Click(object sender, EventArgs e)
		{
			if (_busy)
			{
				// While busy this button is the stop button for a browse, as buttonSearch_Click is
				// for a search.
				_browseComplete = true;
				if (_currentBrowse != null)
					_currentBrowse.Abort = true;
				_pendingDocuments.Clear();
			}
			else
			{
				DoBrowse();
			}
		}

		//----------------------------------------------------------------------------
		private void comboBrowse_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Folder specs after the selected entry are dropped, so choosing an earlier step of
			// the path discards deeper ones. For example, with roots B, A followed by A/x and
			// A/x/y, selecting A/x removes A/x/y.
			if (comboBrowse.SelectedIndex != -1)
			{
				// Remove any possible old searches
				int i = comboBrowse.SelectedIndex + 1;
				while (i < comboBrowse.Items.Count)
				{
					BrowseSpec bspec = comboBrowse.Items[i] as BrowseSpec;
					if (bspec != null && !string.IsNullOrEmpty(bspec.FolderUrl))
						comboBrowse.Items.RemoveAt(i);
					else
						++i;
				}
			}
			DoBrowse();
		}

		//----------------------------------------------------------------------------
		private void comboBrowse_DropDown(object sender, EventArgs e)
		{
			// Root entries are rebuilt from the current providers while the folder chain after
			// them is kept. The selected spec's provider is placed last among the roots, directly
			// before its chain. The handler is detached, and the text is restored because the
			// selected item may have been removed.
			comboBrowse.SelectedIndexChanged -= new EventHandler(comboBrowse_SelectedIndexChanged);
			BrowseSpec selected = comboBrowse.SelectedItem as BrowseSpec;
			string text = comboBrowse.Text;

			// Remove all document roots
			while (comboBrowse.Items.Count > 0)
			{
				BrowseSpec bspec = comboBrowse.Items[0] as BrowseSpec;
				if (bspec != null && !string.IsNullOrEmpty(bspec.FolderUrl))
					break;
				else
					comboBrowse.Items.RemoveAt(0);
			}

			// Re-add all document roots
			int newSelectedIndex = 0;
			foreach (DocumentProvider provider in DocumentManager.Providers)
			{
				if (selected == null || selected.Provider != provider)
					AddProviderRoot(provider, newSelectedIndex++);
			}
			if (selected != null)
				AddProviderRoot(selected.Provider, newSelectedIndex);
			comboBrowse.Text = text;
			comboBrowse.SelectedIndexChanged += new EventHandler(comboBrowse_SelectedIndexChanged);
		}

		//----------------------------------------------------------------------------
		private void AddProviderRoot(DocumentProvider provider, int i)
		{
			// An unavailable provider is inserted as a plain string. DoBrowse returns early for a
			// selected non-spec item, so choosing it does nothing.
			if (provider.Available)
			{
				BrowseSpec spec = new BrowseSpec(provider, string.Empty, this);
				comboBrowse.Items.Insert(i, spec);
			}
			else
			{
				comboBrowse.Items.Insert(i, provider.ToString());
			}
		}

		//----------------------------------------------------------------------------
		private void buttonUp_Click(object sender, EventArgs e)
		{
			BrowseSpec spec = comboBrowse.SelectedItem as BrowseSpec;
			// From a folder, Up selects the previous chain entry, which is the parent or the
			// provider root; the trim in comboBrowse_SelectedIndexChanged then drops the deeper
			// entry. From a root or from no selection, it returns to the provider list.
			if (spec == null || string.IsNullOrEmpty(spec.FolderUrl))
				comboBrowse.SelectedIndex = -1;
			else
				comboBrowse.SelectedIndex -= 1;
		}

		//----------------------------------------------------------------------------
		private void listViewResults_ItemDrag(object sender, ItemDragEventArgs e)
		{
			List<DocumentInfo> drag = new List<DocumentInfo>();
			foreach (ListViewItem item in listViewResults.SelectedItems)
			{
				DocumentInfo info = item.Tag as DocumentInfo;
				// Only documents that ComponentServices can import are dragged, as a DocumentInfo
				// array with a copy effect. If none qualify, no drag starts.
				if (info != null && ComponentServices.CanImport(info, true))
					drag.Add(info);
			}
			if (drag.Count > 0)
				listViewResults.DoDragDrop(drag.ToArray(), DragDropEffects.Copy);
		}

		//----------------------------------------------------------------------------
		private void listViewResults_ItemActivate(object sender, EventArgs e)
		{
			ActivateItems();
		}

		//----------------------------------------------------------------------------
		private void listViewResults_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// Only shell file drops are accepted, shown as links because the station stores
			// references. AllowDrop is on only in station mode.
			if (e.Data.GetFormats().Contains(DataFormats.FileDrop))
				e.Effect = DragDropEffects.Link;
			else
				e.Effect = DragDropEffects.None;
		}

		//----------------------------------------------------------------------------
		private void listViewResults_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			string[] items = e.Data.GetData(DataFormats.FileDrop) as string[];
			if (items == null)
				return;

			// Each existing file becomes a file reference and each existing directory a folder
			// reference. Paths that are neither are skipped.
			foreach (string item in items)
			{
				if (File.Exists(item))
				{
					ActiveStation.Documents.Add(new ProjectDocument(item, ProjectDocumentType.File));
				}
				else if (Directory.Exists(item))
				{
					ActiveStation.Documents.Add(new ProjectDocument(item, ProjectDocumentType.Folder));
				}
			}
		}

		//----------------------------------------------------------------------------
		private void DocumentManager_FolderResult(object sender, FolderEventArgs e)
		{
			// DocumentManager raises these events for every search and browse. Each spec carries
			// this control as its tag, so results belonging to another requester are ignored.
			if (e.Tag != this)
				return;
			ListViewItem item = new ListViewItem(e.Folder.FolderName);
			item.ImageKey = "Folder";
			item.Tag = e.Folder;
			// Group 0 is the "Folders" group that DoBrowse creates before the browse starts.
			item.Group = listViewResults.Groups[0];
			item.ToolTipText = e.Folder.Provider.Url + e.Folder.Provider.FolderSeparator + e.Folder.Url;
			listViewResults.Items.Add(item);
		}

		//----------------------------------------------------------------------------
		private void DocumentManager_DocumentResult(object sender, DocumentEventArgs e)
		{
			if (e.Tag != this)
				return;
			// Documents are only queued here. Application_Idle turns them into items one at a
			// time.
			_pendingDocuments.Enqueue(e.Document);
		}

		//----------------------------------------------------------------------------
		private void AddDocument(DocumentInfo docInfo)
		{
			// Online documents that cannot be imported are left out of the list altogether.
			if (docInfo.Online && !ComponentServices.CanImport(docInfo, showMessage: false))
				return;

			string title = docInfo.Title;
			if (string.IsNullOrEmpty(title))
				title = Path.GetFileNameWithoutExtension(docInfo.FileName);

			ListViewItem item = new ListViewItem(title);
			string s;
			List<string> details = new List<string>();
			// Author, revision and comments are joined with "; ". A numeric revision gets a "rev "
			// prefix, so author A, revision 3 and comments C give "A; rev 3; C". When all three
			// are empty, this subitem is skipped and the date and size move up one column.
			if (!string.IsNullOrEmpty(docInfo.Author))
				details.Add(docInfo.Author);
			if (!string.IsNullOrEmpty(docInfo.Revision))
			{
				int n;
				details.Add((int.TryParse(docInfo.Revision, out n) ? "rev " : "") + docInfo.Revision);
			}
			if (!string.IsNullOrEmpty(docInfo.Comments))
				details.Add(docInfo.Comments);
			if (details.Count > 0)
				item.SubItems.Add(string.Join("; ", details.ToArray()));

			// The size is whole kilobytes by integer division, so 1536 bytes show as "1 KB" and
			// 1023 bytes as "0 KB".
			s = string.Format("{0}; {1} KB", docInfo.LastWrite.ToShortDateString(), docInfo.FileSize / 1024);
			item.SubItems.Add(s);

			if (docInfo.Preview != null)
			{
				// The key joins the provider id, the Url and LastWrite, so a changed file gets a
				// new preview. A key that is already loaded is reused without queueing; otherwise
				// the idle handler builds it from the item's ImageKey.
				string imageKey = string.Format("{0}:{1}.{2}", docInfo.Provider.Id, docInfo.Url, docInfo.LastWrite.ToBinary());
				if (!imageList1.Images.ContainsKey(imageKey))
					_pendingImages.Enqueue(item);
				item.ImageKey = imageKey;
			}
			else
			{
				item.ImageKey = "GenericDocument";
			}

			s = string.Empty;
			if (!docInfo.Online)
			{
				s = docInfo.Url;
			}
			else
			{
				// The tooltip shows the last segment of the provider Url plus the file name. For
				// example, a provider Url ending in \Cache and a file a.rslib give Cache\a.rslib.
				if (docInfo.Downloaded)
					s += Resources.DownloadedTo + " " + Path.Combine(docInfo.Provider.Url.Split('\\').Last(), docInfo.FileName) + ". ";
				else
					s += Resources.NotDownloaded + ". ";

				if (!string.IsNullOrEmpty(docInfo.Rating))
					s += Resources.Rating + " " + docInfo.Rating + ".";
				else
					s += Resources.Unrated + ".";
			}
			item.ToolTipText = s;

			item.Tag = docInfo;
			// The group is set before the item is added, so the item appears in its group straight
			// away.
			SetGroup(item);
			listViewResults.Items.Add(item);
		}

		//----------------------------------------------------------------------------
		private void SetGroup(ListViewItem lvi)
		{
			// Folder items have no DocumentInfo and keep the group they were given. If no group-by
			// item is checked, the group is left unchanged.
			DocumentInfo di = lvi.Tag as DocumentInfo;
			if (di == null)
				return;

			if (tsLocation.Checked)
			{
				lvi.Group = EnsureGroup(di.Provider.Id, di.Provider.DisplayName);
			}
			else if (tsFolder.Checked)
			{
				// Documents at a provider's top level have no parent, so they are grouped under
				// the provider's display name, which serves as both key and caption.
				string parent = di.Provider.GetParentUrl(di.Url);
				if (string.IsNullOrEmpty(parent))
				{
					lvi.Group = EnsureGroup(di.Provider.DisplayName, di.Provider.DisplayName);
				}
				else
				{
					FolderInfo folder = di.Provider.GetFolderInfo(parent);
					lvi.Group = EnsureGroup(parent, folder.FolderName);
				}
			}
			else if (tsType.Checked)
			{
				lvi.Group = EnsureGroup(di.DocumentType, di.DocumentType);
			}
		}

		//----------------------------------------------------------------------------
		private ListViewGroup EnsureGroup(string id, string caption)
		{
			// Groups are found by Name with a linear scan and created on first use. Nothing
			// removes them except ClearResults.
			foreach (ListViewGroup group in listViewResults.Groups)
			{
				if (group.Name == id)
					return group;
			}
			return listViewResults.Groups.Add(id, caption);
		}

		//----------------------------------------------------------------------------
		private void DocumentManager_Progress(object sender, FolderEventArgs e)
		{
			if (e.Tag != this)
				return;
			// Shows the folder currently being scanned. The complete handler clears it.
			labelResults.Text = e.Folder.Url;
		}

		//----------------------------------------------------------------------------
		private void DocumentManager_SearchComplete(object sender, ResultEventArgs e)
		{
			if (e.Tag != this)
				return;
			labelResults.Text = string.Empty;
			// Only the flag is set here. EndSearch runs from the idle handler after the queued
			// documents are added.
			_searchComplete = true;
		}

		//----------------------------------------------------------------------------
		private void DocumentManager_BrowseComplete(object sender, ResultEventArgs e)
		{
			if (e.Tag != this)
				return;
			_browseComplete = true;
		}

		//----------------------------------------------------------------------------
		private async void ActivateItems()
		{
			// Processing stops at the first station document or folder. Station documents in
			// read-only embedded form are skipped. Editable embedded files open in an editor, and
			// other available references open through the shell. A folder is entered only when
			// nothing is running.
			try
			{
				foreach (ListViewItem item in listViewResults.SelectedItems)
				{
					ProjectDocument pd = item.Tag as ProjectDocument;
					if (pd != null)
					{
						try
						{
							if (pd.Type == ProjectDocumentType.EmbeddedFile)
							{
								if (((int)pd.Flags & 1) != 0) // Read-only
									return;
								EditEmbeddedFile(pd);
							}
							else if (pd.Available)
							{
								Process.Start(pd.Url);
							}
						}
						catch (Exception ex)
						{
							ApplicationLogger.LogException(ex);
						}
						return;
					}

					FolderInfo fi = item.Tag as FolderInfo;
					if (fi != null)
					{
						// Do not allow switching folder while a search is ongoing
						if (fi.Available && !_busy)
							BrowseFolder(fi);
						return;
					}

					DocumentInfo doc = item.Tag as DocumentInfo;
					if (doc != null)
					{
						// Unavailable documents are skipped, and DocumentActivated listeners can
						// cancel each one before it is opened.
						if (!doc.Available)
							continue;

						DocumentActivatedEventArgs ea = new DocumentActivatedEventArgs(doc);
						DocumentManager.RaiseDocumentActivated(ea);
						if (ea.CancelActivation)
							continue;

						try
						{
							// A station file opens as a station and ends the loop. An importable
							// document needs an open station, so one is created if there is none,
							// and imports are awaited so that they run one after another. Any
							// other file is shell-opened.
							if (Path.GetExtension(doc.FileName).ToLowerInvariant() == ".rsstn")
							{
								StationsHelper.OpenStationInGUI(doc.Url, true, false);
								return;
							}
							else if (ComponentServices.CanImport(doc, false))
							{
								if (Project.ActiveProject == null)
								{
									StationsHelper.CreateStationInGUI();
								}

								await ComponentServices.ImportComponent(doc, true, null, null);
							}
							else
							{
								Process.Start(doc.Url);
							}
						}
						catch (Exception ex)
						{
							ApplicationLogger.LogException(ex);
						}
					}
				}
			}
			catch (Exception ex)
			{
				ApplicationLogger.LogException(ex);
			}
		}

		//----------------------------------------------------------------------------
		private void BrowseFolder(FolderInfo folderInfo)
		{
			// The current entry moves to the end with the handler detached, so the new folder spec
			// follows it directly and the chain stays contiguous. Selecting the new spec then
			// trims nothing and starts DoBrowse.
			object itemToRemove = comboBrowse.SelectedItem;
			if(itemToRemove!=null)
            {
				comboBrowse.SelectedIndexChanged -= new System.EventHandler(comboBrowse_SelectedIndexChanged);
				comboBrowse.Items.Remove(itemToRemove);
				comboBrowse.Items.Add(itemToRemove);
				comboBrowse.SelectedIndexChanged += new System.EventHandler(comboBrowse_SelectedIndexChanged);
			}

			BrowseSpec spec = new BrowseSpec(folderInfo.Provider, folderInfo.Url, this);
			comboBrowse.Items.Add(spec);
			comboBrowse.SelectedItem = spec;
		}

		#endregion

		#region Private methods

		//----------------------------------------------------------------------------
		private void StartTimer(int ms)
		{
			// Stop before changing the interval, so the countdown restarts from the new value.
			searchTimer.Stop();
			searchTimer.Interval = ms;
			searchTimer.Start();
		}

		//----------------------------------------------------------------------------
		private void ClearResults()
		{
			// Groups are cleared as well, so DoBrowse, EnsureGroup and UpdateStationDocuments can
			// rely on their first group being index 0. Up stays disabled until EndBrowse enables
			// it.
			listViewResults.Items.Clear();
			listViewResults.ContextMenuStrip = contextMenuArrange;
			listViewResults.Groups.Clear();
			labelResults.Text = string.Empty;
			checkSearchResults.Checked = false;
			buttonUp.Enabled = false;
		}

		//----------------------------------------------------------------------------
		private void DoSearch()
		{
			// The timer is stopped first, so a pending tick cannot run the same search again.
			searchTimer.Stop();

			if (_busy)
				return;

			string searchString = comboSearch.Text;

			if (string.IsNullOrEmpty(searchString) || comboSearch.ForeColor == SystemColors.GrayText)
				return;

			// Build an expression tree from the searchString
			Predicate<DocumentInfo> predicate = BuildPredicate(searchString);
			// An expression that cannot be parsed, such as "author:" with no value, leaves the
			// list and history untouched.
			if (predicate == null)
				return;

			_busy = true;
			// The query moves to the top of the history, which holds at most 10 entries. An
			// eleventh entry drops the oldest.
			comboSearch.Items.Remove(searchString);
			comboSearch.Items.Insert(0, searchString);
			if (comboSearch.Items.Count > 10)
				comboSearch.Items.RemoveAt(10);
			comboSearch.Text = searchString;

			Cursor = Cursors.AppStarting;
			panelTop.Enabled = false;
			comboSearch.Enabled = false;
			panelAdvanced.Enabled = false;
			buttonSearch.Image = Images.Stop.Scaled();

			// The location limit applies only while the advanced panel is open. Otherwise the null
			// value searches every provider.
			DocumentProvider location = panelAdvanced.Visible ? comboBoxLocation.SelectedItem as DocumentProvider : null;
			_currentSearch = new SearchSpec(location, string.Empty, predicate, true, this);

			// Refining filters the current items without querying providers. The indexes are
			// removed in reverse, so each removal leaves the lower indexes valid: for [1,3], item
			// 3 goes first, then item 1. EndSearch then runs at once.
			if (panelAdvanced.Visible && checkSearchResults.Checked)
			{
				List<int> removeList = new List<int>();
				foreach (ListViewItem item in listViewResults.Items)
				{
					if(!_currentSearch.Match((DocumentInfo) item.Tag))
						removeList.Add(item.Index);
				}
				removeList.Reverse();
				foreach (int i in removeList)
					listViewResults.Items.RemoveAt(i);
				EndSearch();
			}
			else
			{
				ClearResults();
				// Handlers are attached before BeginSearch, so early results are not missed.
				// EndSearch detaches them.
				DocumentManager.DocumentResult += new EventHandler<DocumentEventArgs>(DocumentManager_DocumentResult);
				DocumentManager.Progress += new EventHandler<FolderEventArgs>(DocumentManager_Progress);
				DocumentManager.SearchComplete += new EventHandler<ResultEventArgs>(DocumentManager_SearchComplete);

				DocumentManager.BeginSearch(_currentSearch);
			}
		}

		//----------------------------------------------------------------------------
		private void EndSearch()
		{
			_searchComplete = false;
			// New delegate instances still detach the handlers, because delegates compare by
			// target and method.
			DocumentManager.DocumentResult -= new EventHandler<DocumentEventArgs>(DocumentManager_DocumentResult);
			DocumentManager.Progress -= new EventHandler<FolderEventArgs>(DocumentManager_Progress);
			DocumentManager.SearchComplete -= new EventHandler<ResultEventArgs>(DocumentManager_SearchComplete);

			// With nothing found, the refine option is turned off, since there is nothing left to
			// refine.
			if (listViewResults.Items.Count == 0)
			{
				checkSearchResults.Checked = false;
			}

			labelResults.Text = string.Format(Resources.FilesFound, listViewResults.Items.Count);
			// The cancel note relies on _currentSearch still being set, so it must be read before
			// the field is cleared below.
			if (_currentSearch != null && _currentSearch.Abort)
			{
				labelResults.Text += " " + Resources.OperationCancelled;
			}

			Cursor = Cursors.Default;
			panelTop.Enabled = true;
			comboSearch.Enabled = true;
			panelAdvanced.Enabled = true;
			buttonSearch.Image = Images.Search.Scaled();
			_busy = false;
			_currentSearch = null;
		}

		//----------------------------------------------------------------------------
		private void DoBrowse()
		{
			if (_busy)
				return;

			_currentBrowse = comboBrowse.SelectedItem as BrowseSpec;
			// A selected item that is not a spec is an unavailable provider's name, so nothing
			// happens. No selection at all means the provider list.
			if (_currentBrowse == null && comboBrowse.SelectedIndex != -1)
				return;

			_busy = true;

			Cursor = Cursors.AppStarting;
			panelTop.Enabled = false;
			comboBrowse.Enabled = false;
			buttonRefresh.Image = Images.Stop.Scaled();

			ClearResults();
			if (_currentBrowse != null)
			{
				// The "Folders" group is created first, so it is group 0 for
				// DocumentManager_FolderResult. Document items get their own groups through
				// SetGroup.
				listViewResults.Groups.Add("Folders", Resources.Folders);
				DocumentManager.DocumentResult += new EventHandler<DocumentEventArgs>(DocumentManager_DocumentResult);
				DocumentManager.FolderResult += new EventHandler<FolderEventArgs>(DocumentManager_FolderResult);
				DocumentManager.BrowseComplete += new EventHandler<ResultEventArgs>(DocumentManager_BrowseComplete);

				DocumentManager.BeginBrowse(_currentBrowse);
			}
			else
			{
				listViewResults.Groups.Add("Locations", Resources.Locations);

				foreach (DocumentProvider provider in DocumentManager.Providers)
				{
					ListViewItem item = new ListViewItem(provider.ToString());
					item.SubItems.Add(provider.Url);

					// Separate keys for the available and unavailable states give each state its
					// own cached image, because AddImage never replaces a key.
					string imageKey = provider.Id + (provider.Available ? "A" : "O");
					AddImage(imageKey, provider.Icon);
					item.ImageKey = imageKey;

					item.Group = listViewResults.Groups[0];
					// Only available providers get a FolderInfo tag, so activating an unavailable
					// one does nothing.
					if (provider.Available)
					{
						item.Tag = new FolderInfo(provider, string.Empty, string.Empty);
					}
					item.ToolTipText = provider.Url;

					listViewResults.Items.Add(item);
				}
				// The provider list is built synchronously, so the browse ends at once without
				// waiting for the idle handler.
				EndBrowse();
			}
		}

		//----------------------------------------------------------------------------
		private void EndBrowse()
		{
			_browseComplete = false;
			DocumentManager.DocumentResult -= new EventHandler<DocumentEventArgs>(DocumentManager_DocumentResult);
			DocumentManager.FolderResult -= new EventHandler<FolderEventArgs>(DocumentManager_FolderResult);
			DocumentManager.BrowseComplete -= new EventHandler<ResultEventArgs>(DocumentManager_BrowseComplete);

			labelResults.Text = string.Format(Resources.FilesFound, listViewResults.Items.Count);
			if (_currentBrowse != null && _currentBrowse.Abort)
			{
				labelResults.Text += " " + Resources.OperationCancelled;
				// The flag is reset because the spec stays in the browse combo and may be browsed
				// again.
				_currentBrowse.Abort = false;
			}

			Cursor = Cursors.Default;
			panelTop.Enabled = true;
			comboBrowse.Enabled = true;
			buttonRefresh.Image = Images.Refresh.Scaled();
			// Up is enabled only after browsing a folder or provider, not on the provider list.
			buttonUp.Enabled = _currentBrowse != null;
			_busy = false;
			_currentBrowse = null;
		}

		//----------------------------------------------------------------------------
		/// <summary>
		/// Builds a simple logic expression tree to decide which documents
		/// to display. The general format of the expressions is
		///   [not] [subexpression] [logic op [[not] subexpression]] [...]
		/// Example 1: "cable not box"
		///   There are no explicit logic operators. This means all terms must match ("and" assumed).
		///   The first term "cable" gets matched against all DocumentInfo fields. The "not" operator
		///   changes the match so that documents with the term "box" are excluded.
		///
		/// Example 2: "cable or (box and cabinet)"
		///   Matches documents that contain "cable", or that contain both "box" and "cabinet".
		///
		/// Example 3: "not (filename:220 and type=RAPIDModule)"
		///   A term ending with ':', '=', '<' or '>' names a field, and the following term
		///   is matched against that field only.
		/// </summary>
		/// <param name="searchString">term that a document must match to be displayed</param>
		//----------------------------------------------------------------------------
		private Predicate<DocumentInfo> BuildPredicate(string searchString)
		{
			string[] terms = SplitSearchString(searchString);

			// The current node starts as an implicit And. "(" and ")" move into and out of child
			// nodes, tracked by the stack.
			PredicateNode root = new PredicateNode(PredicateNode.Type.And);
			Stack<PredicateNode> parentStack = new Stack<PredicateNode>();
			bool nextInvert = false;
			for (int i = 0; i < terms.Length; ++i)
			{
				string term = terms[i];
				switch (term.ToLowerInvariant())
				{
					case "(":
						// The new child inherits a pending "not", so "not (a b)" inverts the whole
						// group.
						parentStack.Push(root);
						PredicateNode node = new PredicateNode(PredicateNode.Type.And);
						node.Invert = nextInvert;
						nextInvert = false;
						root.Children.Add(node);
						root = node;
						continue;
					case ")":
						// An unmatched ")" is ignored.
						if (parentStack.Count > 0)
							root = parentStack.Pop();
						continue;
					case "and":
						// "and" and "or" set the type of the whole current node, and the last one
						// wins. For example, "a or b and c" ends as And over a, b and c.
						root.NodeType = PredicateNode.Type.And;
						continue;
					case "or":
						root.NodeType = PredicateNode.Type.Or;
						continue;
					case "not":
						// "not" toggles, so "not not x" matches x. The pending flag applies to the
						// next term or group only.
						nextInvert = !nextInvert;
						continue;
				}

				if (term.EndsWith(":") || 
					term.EndsWith("=") || 
					term.EndsWith("<") || 
					term.EndsWith(">"))
				{
					// A field operator needs a value after it, so a trailing "author:" rejects the
					// whole query.
					if (i == terms.Length - 1)
					{
						// This is an operator with no target feature, e.g. author:
						return null;
					}
					string match = terms[++i];
					string field = term.TrimEnd(':', '=', '<', '>').ToLowerInvariant();
					// The last character picks the match type: "size>" then "100" gives field
					// "size" with Greater, and ':' means Includes.
					MatchType mt = 
						term.EndsWith("=") ? MatchType.Equal :
						term.EndsWith("<") ? MatchType.Smaller :
						term.EndsWith(">") ? MatchType.Greater :
					MatchType.Includes;
					// Only '=' may be given an empty value, such as size= followed by "".
					if (string.IsNullOrEmpty(match) && mt != MatchType.Equal)
						return null;

					NamedField nf = new NamedField(field, match, mt);
					PredicateNode child = new PredicateNode(nf.Match);
					child.Invert = nextInvert;
					nextInvert = false;
					root.Children.Add(child);
				}
				else
				{
					AnyField af = new AnyField(term);
					PredicateNode child = new PredicateNode(af.Match);
					child.Invert = nextInvert;
					nextInvert = false;
					root.Children.Add(child);
				}
			}

			// Unclosed parentheses are tolerated by climbing back to the outermost node.
			while (parentStack.Count > 0)
				root = parentStack.Pop();

			// Input made only of operators, such as "not", leaves no children and yields no
			// predicate.
			if (root.NodeType == PredicateNode.Type.Nothing || root.Children.Count == 0)
				return null;

			return new Predicate<DocumentInfo>(root.Match);
		}

		//----------------------------------------------------------------------------
		private string[] SplitSearchString(string searchString)
		{
			// Each scan stops at one of these characters. The term is the text up to it, trimmed,
			// and the character is put back when it is ':', '=', '<' or '>'. For example,
			// author:"a b" x gives "author:", "a b" and "x", and a(b) gives a, (, b, ).
			const string logicWhite = " ():=<>\"";
			// ' ' white space
			// ':' search spec end
			// '=' not very specific identifier
			// '"' quote
			// '(' parenthesis
			// ')' parenthesis
			List<string> terms = new List<string>();

			int start = 0;
			bool inQuote = false;
			bool keepEmptyTerm = false;
			while (start < searchString.Length)
			{
				// Inside quotes only the closing quote ends the term. Without a match the rest of
				// the string is taken, so an unterminated quote runs to the end.
				int i = (inQuote ? searchString.IndexOf('"', start) : searchString.IndexOfAny(logicWhite.ToCharArray(), start));
				if (i == -1)
					i = searchString.Length - 1;

				string term = searchString.Substring(start, i - start + 1);
				term = inQuote ? term.Trim('"') : term.Trim(logicWhite.ToCharArray());
				// After a term ending in '=' the next term is kept even when empty, so "size=" followed
				// by an empty quoted value yields that value, not the empty text before its quote.
				if (keepEmptyTerm && (inQuote || searchString[i] != '"') || !string.IsNullOrEmpty(term))
				{
					char sep = searchString[i];
					if (sep == ':' || sep == '=' || sep == '<' || sep == '>')
						term += sep;
					terms.Add(term);
				}
				// The flag is taken from the term just produced and applies only to the one term
				// that follows; an opening quote right after '=' passes it on to the quoted term.
				keepEmptyTerm = term.EndsWith("=") || keepEmptyTerm && term.Length == 0 && !inQuote && searchString[i] == '"';

				if (inQuote)
					inQuote = false;
				else if (searchString[i] == '"')
					inQuote = true;
				else if (searchString[i] == '(')
					terms.Add("(");
				else if (searchString[i] == ')')
					terms.Add(")");
				start = i + 1;
			}

			return terms.ToArray();
		}

		#endregion Private methods

		#region Station settings

		//----------------------------------------------------------------------------
		Station ActiveStation { get { return Station.ActiveStation; } }

		//----------------------------------------------------------------------------
		private void Project_ActiveProjectChanged(object sender, EventArgs e)
		{
			// Open editors belong to the old project's documents, so they are disposed and their
			// temp folders deleted.
			foreach (EditData ed in _editors)
				ed.Dispose();
			_editors.Clear();

			if (ActiveStation != null)
			{
				// Station mode is selected automatically only when the new station already has
				// documents.
				radioStation.Enabled = true;
				// Activate the station panel
				if (ActiveStation.Documents.Count > 0)
					radioStation.Checked = true;
			}
			else
			{
				// Without a station, station mode cannot stay active, so the panel falls back to
				// search.
				radioStation.Enabled = false;
				// Activate search or browser
				if (radioStation.Checked)
					radioSearch.Checked = true;
			}
		}

		//----------------------------------------------------------------------------
		private void ProjectObject_ProjectObjectChanged(object sender, ProjectObjectChangedEventArgs e)
		{
			if (!radioStation.Checked)
				return;
			// Only additions or removals on the station itself, or any change to a station
			// document, mark the list stale. The rebuild happens in Application_Idle.
			if (
				(e.ChangedObject == ActiveStation &&
				 (e.ChangeType == ProjectObjectChangeType.AddItems ||
				  e.ChangeType == ProjectObjectChangeType.RemoveItems)
				) ||
		    	e.ChangedObject is ProjectDocument)
			{
				_needUpdateStationDocs = true;
			}
		}

		//----------------------------------------------------------------------------
		private void UpdateStationDocuments()
		{
			// This runs after ClearResults has emptied the groups, so "Station" is group 0. Idle
			// rebuilds clear only the items and keep the group.
			EnsureGroup("Station", Resources.StationDocuments);

			listViewResults.Items.Clear();
			
			foreach (ProjectDocument pd in ActiveStation.Documents)
			{
				// Documents with UIVisible off are not listed.
				if (pd.UIVisible)
				{
					ListViewItem item = new ListViewItem(pd.Name);
					item.Tag = pd;
					item.ToolTipText = pd.Url;
					if (!pd.Available)
						item.Text += " " + Resources.NotFound;
					item.Group = listViewResults.Groups[0];

					switch (pd.Type)
					{
						case ProjectDocumentType.File:
							item.SubItems.Add(Path.GetDirectoryName(pd.Url));
							// Date and size are shown for a file reference only when the file is
							// available. Embedded files always show them.
							if (pd.Available)
								item.SubItems.Add(string.Format("{0}; {1}", pd.LastChange.Value.ToShortDateString(), FileServices.GetFileSizeString(pd.Size)));
							item.ImageKey = pd.Available ? "FileLink" : "FileNotFound";
							break;
						case ProjectDocumentType.Folder:
							item.SubItems.Add(Path.GetDirectoryName(pd.Url));
							item.ImageKey = pd.Available ? "FolderLink" : "FolderNotFound";
							break;
						case ProjectDocumentType.EmbeddedFile:
							item.SubItems.Add(string.Format("{0}; {1}", pd.LastChange.Value.ToShortDateString(), FileServices.GetFileSizeString(pd.Size)));
							item.ImageKey = "EmbeddedFile";
							break;
					}

					listViewResults.Items.Add(item);
				}
			}

			labelResults.Text = string.Format(Resources.FilesFound, listViewResults.Items.Count);
		}

		//----------------------------------------------------------------------------
		private void tsFileReference_Click(object sender, EventArgs e)
		{
			ShellOpenFileDialog d = new ShellOpenFileDialog();
			d.AddPlaces(AppConfiguration.UserProjectDirectory);

			if (d.ShowDialog() == DialogResult.OK)
			{
				// The add is wrapped in an undo step that is closed in finally, even if the add
				// throws.
				Project.UndoContext.BeginUndoStep(tsFileReference.Text);
				try
				{
					ProjectDocument pd = new ProjectDocument(d.FileName, ProjectDocumentType.File);
					ActiveStation.Documents.Add(pd);
				}
				finally
				{
					Project.UndoContext.EndUndoStep();
				}
			}
		}

		//----------------------------------------------------------------------------
		private void tsFolderReference_Click(object sender, EventArgs e)
		{
			ShellFolderBrowser d = new ShellFolderBrowser();
			d.AddPlaces(AppConfiguration.UserProjectDirectory);
			if (d.ShowDialog() == DialogResult.OK)
			{
				Project.UndoContext.BeginUndoStep(tsFolderReference.Text);
				try
				{
					ProjectDocument pd = new ProjectDocument(d.SelectedPath, ProjectDocumentType.Folder);
					ActiveStation.Documents.Add(pd);
				}
				finally
				{
					Project.UndoContext.EndUndoStep();
				}
			}
		}

		//----------------------------------------------------------------------------
		private void tsEmbeddedFile_Click(object sender, EventArgs e)
		{
			ShellOpenFileDialog d = new ShellOpenFileDialog();
			d.AddPlaces(AppConfiguration.UserProjectDirectory);

			if (d.ShowDialog() == DialogResult.OK)
			{
				byte[] data = null;
				try
				{
					// First try to read the data directly. It might fail if the file is already open, in which
					// case we take a snap shot first.
					data = File.ReadAllBytes(d.FileName);
				}
				catch (IOException)
				{
					string tempFile = Path.GetTempFileName();
					File.Copy(d.FileName, tempFile, true);
					data = File.ReadAllBytes(tempFile);
					File.Delete(tempFile);
				}

				Project.UndoContext.BeginUndoStep(tsEmbeddedFile.Text);
				try
				{
					ProjectDocument pd = new ProjectDocument(Path.GetFileName(d.FileName), data);
					ActiveStation.Documents.Add(pd);
				}
				finally
				{
					Project.UndoContext.EndUndoStep();
				}
			}
		}

		//----------------------------------------------------------------------------
		private void tsTextFile_Click(object sender, EventArgs e)
		{
			Project.UndoContext.BeginUndoStep(tsTextFile.Text);
			try
			{
				// An empty embedded file is named after the menu text plus ".txt" and opened for
				// editing within the same undo step.
				ProjectDocument pd = new ProjectDocument(tsTextFile.Text + ".txt", new byte[] { });
				ActiveStation.Documents.Add(pd);
                EditEmbeddedFile(pd);
            }
			finally
			{
				Project.UndoContext.EndUndoStep();
			}
		}

		//----------------------------------------------------------------------------
		private void contextMenuProjectDocument_Opening(object sender, CancelEventArgs e)
		{
			ProjectDocument pd = listViewResults.SelectedItems.Count == 1 ? listViewResults.SelectedItems[0].Tag as ProjectDocument : null;
			if (pd != null)
			{
				// The Pack and Go prefix is the parent of the project file's folder, with a
				// trailing separator. A project file in X\Station gives X\.
				string pubdir = pd.ContainingProject != null && pd.ContainingProject.FileInfo != null ?
					Path.GetFullPath(Path.Combine(pd.ContainingProject.FileInfo.DirectoryName, "..")) + Path.DirectorySeparatorChar : string.Empty;
				// Bit 1 of Flags is the read-only mark tested throughout this class.
				bool isReadOnly = ((int)pd.Flags & 1) != 0;

				tsOpen1.Enabled = pd.Available && (pd.Type != ProjectDocumentType.EmbeddedFile || !isReadOnly);
				
				// Only local files or folders can be shown in their folder
				tsOpenFolder1.Visible = pd.Type == ProjectDocumentType.File || pd.Type == ProjectDocumentType.Folder;
				tsOpenFolder1.Enabled = pd.Available;

				// Only embedded files can be saved
				tsSave.Visible = pd.Type == ProjectDocumentType.EmbeddedFile;
				tsSave.Enabled = !isReadOnly;

				// Only file references can be embedded
				tsEmbed.Visible = pd.Type == ProjectDocumentType.File;
				tsEmbed.Enabled = pd.Available && !isReadOnly;

				// Only local files or folders can have this flag
				tsPackAndGo.Enabled = (pd.Type == ProjectDocumentType.File || pd.Type == ProjectDocumentType.Folder) && 
					pd.Url.StartsWith(pubdir, StringComparison.InvariantCultureIgnoreCase) &&
					!isReadOnly;

				// Embedded files are always "PackAndGo"
				tsPackAndGo.Checked = pd.Type == ProjectDocumentType.EmbeddedFile || (pd.Flags & ProjectDocumentFlags.PackAndGo) != 0;

				// Only folders can be made recursive
				tsRecursive.Enabled = pd.Type == ProjectDocumentType.Folder && tsPackAndGo.Enabled && tsPackAndGo.Checked;
				tsRecursive.Checked = (pd.Flags & ProjectDocumentFlags.Recursive) != 0;
			}

			// Remove is disabled if any selected document is read-only.
			tsRemove.Enabled = listViewResults.SelectedItems.Count > 0;
			foreach (ListViewItem item in listViewResults.SelectedItems)
			{
				pd = item.Tag as ProjectDocument;
				if (pd == null)
					continue;
				if (((int)pd.Flags & 1) != 0) // Read-only
				{
					tsRemove.Enabled = false;
					return;
				}
			}
		}

		//----------------------------------------------------------------------------
		private void tsOpen1_Click(object sender, EventArgs e)
		{
			ActivateItems();
		}

		//----------------------------------------------------------------------------
		private void tsOpenFolder1_Click(object sender, EventArgs e)
		{
			ProjectDocument pd = listViewResults.SelectedItems[0].Tag as ProjectDocument;
			if (pd == null || !pd.Available)
				return;
			string args = string.Format("/select,\"{0}\"", pd.Url);
			Process.Start("explorer", args);

		}

		//----------------------------------------------------------------------------
		private void tsSave_Click(object sender, EventArgs e)
		{
			ProjectDocument pd = listViewResults.SelectedItems[0].Tag as ProjectDocument;
			if (pd == null || pd.Type != ProjectDocumentType.EmbeddedFile)
				return;
			ShellSaveFileDialog d = new ShellSaveFileDialog();
			d.AddPlaces(AppConfiguration.UserProjectDirectory);
			d.DefaultFileName = pd.Name;
			// The default extension comes from the document name, so "notes.txt" gives "txt". A
			// write failure shows an error instead of throwing.
			d.DefaultExt = Path.GetExtension(pd.Name).TrimStart('.');
			if (d.ShowDialog() == DialogResult.OK)
			{
				try
				{
					File.WriteAllBytes(d.FileName, pd.GetData());
				}
				catch (System.Exception)
				{
					MessageBox.Show(this, Resources.FailedToSaveFile, AppConfiguration.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		//----------------------------------------------------------------------------
		private void tsEmbed_Click(object sender, EventArgs e)
		{
			ProjectDocument pd = listViewResults.SelectedItems[0].Tag as ProjectDocument;
			if (pd == null || pd.Type != ProjectDocumentType.File || !pd.Available)
				return;

			byte[] data = null;
			try
			{
				// First try to read the data directly. It might fail if the file is already open, in which
				// case we take a snap shot first.
				data = File.ReadAllBytes(pd.Url);
			}
			catch (IOException)
			{
				string tempFile = Path.GetTempFileName();
				File.Copy(pd.Url, tempFile, true);
				data = File.ReadAllBytes(tempFile);
				File.Delete(tempFile);
			}

			Project.UndoContext.BeginUndoStep(tsEmbed.Text);
			try
			{
				// The reference is replaced by an embedded copy at the same index, inside one undo
				// step.
				int n = ActiveStation.Documents.IndexOf(pd);
				ActiveStation.Documents.Remove(pd);
				ActiveStation.Documents.Insert(n, new ProjectDocument(Path.GetFileName(pd.Url), data));
			}
			finally
			{
				Project.UndoContext.EndUndoStep();
			}
		}

		//----------------------------------------------------------------------------
		private void tsPackAndGo_Click(object sender, EventArgs e)
		{
			Project.UndoContext.BeginUndoStep(tsPackAndGo.Text);
			try
			{
				// A return here still closes the undo step through finally.
				ProjectDocument pd = listViewResults.SelectedItems[0].Tag as ProjectDocument;
				if (pd == null)
					return;
				if ((pd.Flags & ProjectDocumentFlags.PackAndGo) != 0)
					pd.Flags &= ~ProjectDocumentFlags.PackAndGo;
				else
					pd.Flags |= ProjectDocumentFlags.PackAndGo;
			}
			finally
			{
				Project.UndoContext.EndUndoStep();
			}
		}

		//----------------------------------------------------------------------------
		private void tsRecursive_Click(object sender, EventArgs e)
		{
			Project.UndoContext.BeginUndoStep(tsRecursive.Text);
			try
			{
				ProjectDocument pd = listViewResults.SelectedItems[0].Tag as ProjectDocument;
				if (pd == null)
					return;
				if ((pd.Flags & ProjectDocumentFlags.Recursive) != 0)
					pd.Flags &= ~ProjectDocumentFlags.Recursive;
				else
					pd.Flags |= ProjectDocumentFlags.Recursive;
			}
			finally
			{
				Project.UndoContext.EndUndoStep();
			}
		}

		//----------------------------------------------------------------------------
		private void tsRemove_Click(object sender, EventArgs e)
		{
			Project.UndoContext.BeginUndoStep(tsRemove.Text);
			try
			{
				foreach (ListViewItem item in listViewResults.SelectedItems)
				{
					// Every selected item is removed inside the one undo step.
					ActiveStation.Documents.Remove(item.Tag as ProjectDocument);
				}
			}
			finally
			{
				Project.UndoContext.EndUndoStep();
			}
		}

		//----------------------------------------------------------------------------
		private void listViewResults_BeforeLabelEdit(object sender, LabelEditEventArgs e)
		{
			ProjectDocument pd = listViewResults.Items[e.Item].Tag as ProjectDocument;
			// Only editable embedded files can be renamed; any other edit is cancelled.
			if (pd.Type != ProjectDocumentType.EmbeddedFile || ((int)pd.Flags & 1) != 0)
			{
				e.CancelEdit = true;
				return;
			}
			// The handle this message returns is given new text, so editing starts with the name
			// without its extension.
			IntPtr edit = Win32.SendMessage(listViewResults.Handle, 0x1000 + 24, IntPtr.Zero, IntPtr.Zero);
			// We prefer to get the file name without the extension
			Win32.SetWindowText(edit, Path.GetFileNameWithoutExtension(pd.Name));
		}

		//----------------------------------------------------------------------------
		private void listViewResults_AfterLabelEdit(object sender, LabelEditEventArgs e)
		{
			ProjectDocument pd = listViewResults.Items[e.Item].Tag as ProjectDocument;
			if (!e.CancelEdit && !string.IsNullOrEmpty(e.Label))
			{
				Project.UndoContext.BeginUndoStep(CommandBarButton.FromID("EditRename").Caption);
				try
				{
					pd.Name = e.Label + Path.GetExtension(pd.Name);
				}
				finally
				{
					Project.UndoContext.EndUndoStep();
				}
			}
		}

		//----------------------------------------------------------------------------
		void EditEmbeddedFile(ProjectDocument pd)
		{
			try 
			{
				// A document already open in a running editor only has that window brought
				// forward.
				EditData ed = _editors.FirstOrDefault(e => e.doc == pd && e.editProcess != null);
				if (ed != null)
				{
					Win32.SetForegroundWindow(ed.editProcess.MainWindowHandle);
					return;
				}

				ed = new EditData();
				ed.doc = pd;

				// GetTempFileName yields a unique name. The file is deleted and a folder is
				// created under that name to hold the copy.
				ed.tempDir = Path.GetTempFileName();
				File.Delete(ed.tempDir);
				Directory.CreateDirectory(ed.tempDir);

				string fn = Path.Combine(ed.tempDir, pd.Name);
				File.WriteAllBytes(fn, pd.GetData());
				ed.editProcess = Process.Start(fn);
				if (ed.editProcess != null)
				{
					ed.editProcess.EnableRaisingEvents = true;
					ed.editProcess.Exited += new EventHandler(editProcess_Exited);
				}

				// The watcher tracks last-write changes to that one file name in the temp folder.
				ed.editWatcher = new FileSystemWatcher(ed.tempDir);
				ed.editWatcher.Filter = pd.Name;
				ed.editWatcher.NotifyFilter = NotifyFilters.LastWrite;
				ed.editWatcher.EnableRaisingEvents = true;
				ed.editWatcher.Changed += new FileSystemEventHandler(editWatcher_Changed);

				_editors.Add(ed);
			}
			catch (Exception ex)
			{
				ApplicationLogger.LogException(ex);
			}
		}

		//----------------------------------------------------------------------------
		void editWatcher_Changed(object sender, FileSystemEventArgs e)
		{
			// FileSystemWatcher raises events on a worker thread, so the call is marshalled to the
			// UI thread before it touches _editors or shows a dialog.
			if (InvokeRequired)
			{
				Invoke(new FileSystemEventHandler(editWatcher_Changed), new object[] { sender, e });
			}
			else
			{
				if (e.ChangeType == WatcherChangeTypes.Changed)
				{
					EditData ed = _editors.FirstOrDefault(e1 => e1.editWatcher == sender);

					// The user decides whether to store the edited bytes. The write happens inside
					// an undo step named after the document, and read failures are logged.
					if (MessageBox.Show(UIEnvironment.MainWindow, string.Format(Resources.EmbeddedFileUpdate, ed.doc.Name), AppConfiguration.ApplicationName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
					{
						Project.UndoContext.BeginUndoStep(ed.doc.Name);
						try
						{
							ed.doc.SetData(File.ReadAllBytes(Path.Combine(ed.tempDir, ed.editWatcher.Filter)));
						}
						catch (Exception ex)
						{
							ApplicationLogger.LogException(ex);
						}
						finally
						{
							Project.UndoContext.EndUndoStep();
						}
					}
				}
			}
		}

		//----------------------------------------------------------------------------
		void editProcess_Exited(object sender, EventArgs e)
		{
			// The exit event comes on a worker thread, so it is marshalled to the UI thread that
			// owns the editor list.
			if (InvokeRequired)
			{
				Invoke(new EventHandler(editProcess_Exited), new object[] { sender, e });
				return;
			}
			// When the editor exits, its watcher is disposed and its temp folder deleted. An
			// editor already released with the old station is not in the list any more.
			EditData ed = _editors.FirstOrDefault(e1 => e1.editProcess == sender);
			if (ed == null)
				return;
			ed.Dispose();
			_editors.Remove(ed);
		}
		#endregion

		/// <summary>
		/// The aspect ratio is kept by using the smaller factor, and the bitmap is the scaled size,
		/// not x by y. For example, 200x100 into 64x64 gives factors 0.32 and 0.64, so the result
		/// is 64x32.
		/// </summary>
		public static Image ResizeImage(Image imgToResize, int x, int y)
		{
			Size size = new Size(x, y);
			int imageWidth = imgToResize.Width;
			int imageHeight = imgToResize.Height;

			float scaleFactorWidth = 0;
			float scaleFactorHeight = 0;
			float scaleFactor = 0;

			// compute scaling percentage for each dimension
			scaleFactorWidth = (float) size.Width / (float) imageWidth;
			scaleFactorHeight = (float) size.Height / (float) imageHeight;

			// pick the smaller scaling percentage so the image fits
			scaleFactor = (scaleFactorHeight < scaleFactorWidth ? scaleFactorHeight : scaleFactorWidth);

			// compute new image dimensions
			int width = (int) (imageWidth * scaleFactor);
			int height = (int) (imageHeight * scaleFactor);
			Bitmap newImage = new Bitmap(width, height);
			System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(newImage);
			graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
			graphics.DrawImage(imgToResize, 0, 0, width, height);
			graphics.Dispose();
			return newImage;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// The default checks on tsFolder, tsName and tsAscending match SetGroup's folder grouping
		/// and ItemSorter's initial order.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Windows.Forms.ToolStripMenuItem tsSortBy;
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LibraryManager));
			this.listViewResults = new System.Windows.Forms.ListView();
			this.columnTitle = new System.Windows.Forms.ColumnHeader();
			this.column2 = new System.Windows.Forms.ColumnHeader();
			this.column3 = new System.Windows.Forms.ColumnHeader();
			this.contextMenuArrange = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.tsLocation = new System.Windows.Forms.ToolStripMenuItem();
			this.tsFolder = new System.Windows.Forms.ToolStripMenuItem();
			this.tsType = new System.Windows.Forms.ToolStripMenuItem();
			this.tsName = new System.Windows.Forms.ToolStripMenuItem();
			this.tsDate = new System.Windows.Forms.ToolStripMenuItem();
			this.tsSize = new System.Windows.Forms.ToolStripMenuItem();
			this.tsAscending = new System.Windows.Forms.ToolStripMenuItem();
			this.tsDescending = new System.Windows.Forms.ToolStripMenuItem();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.contextMenuDocument = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.tsDownload = new System.Windows.Forms.ToolStripMenuItem();
			this.tsOpen = new System.Windows.Forms.ToolStripMenuItem();
			this.tsOpenFolder = new System.Windows.Forms.ToolStripMenuItem();
			this.tsProperties = new System.Windows.Forms.ToolStripMenuItem();
			this.panelSearch = new System.Windows.Forms.Panel();
			this.panelAdvanced = new System.Windows.Forms.Panel();
			this.label1 = new System.Windows.Forms.Label();
			this.comboBoxLocation = new System.Windows.Forms.ComboBox();
			this.checkSearchResults = new System.Windows.Forms.CheckBox();
			this.buttonSearch = new System.Windows.Forms.Button();
			this.buttonAdvanced = new System.Windows.Forms.Button();
			this.searchTimer = new System.Windows.Forms.Timer(this.components);
			this.linkLocation = new System.Windows.Forms.LinkLabel();
			this.labelResults = new System.Windows.Forms.Label();
			this.panelBrowse = new System.Windows.Forms.Panel();
			this.buttonUp = new System.Windows.Forms.Button();
			this.buttonRefresh = new System.Windows.Forms.Button();
			this.panelTop = new System.Windows.Forms.FlowLayoutPanel();
			this.radioStation = new System.Windows.Forms.RadioButton();
			this.radioSearch = new System.Windows.Forms.RadioButton();
			this.radioBrowse = new System.Windows.Forms.RadioButton();
			this.contextMenuProjectDocument = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.tsOpen1 = new System.Windows.Forms.ToolStripMenuItem();
			this.tsOpenFolder1 = new System.Windows.Forms.ToolStripMenuItem();
			this.tsSave = new System.Windows.Forms.ToolStripMenuItem();
			this.tsEmbed = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
			this.tsPackAndGo = new System.Windows.Forms.ToolStripMenuItem();
			this.tsRecursive = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.tsRemove = new System.Windows.Forms.ToolStripMenuItem();
			this.panelStation = new System.Windows.Forms.Panel();
			this.toolStripStation = new System.Windows.Forms.ToolStrip();
			this.tsAdd = new System.Windows.Forms.ToolStripDropDownButton();
			this.tsFileReference = new System.Windows.Forms.ToolStripMenuItem();
			this.tsFolderReference = new System.Windows.Forms.ToolStripMenuItem();
			this.tsEmbeddedFile = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
			this.tsTextFile = new System.Windows.Forms.ToolStripMenuItem();
			this.comboBrowse = new ReadOnlyComboBox();
			this.comboSearch = new AutoFillComboBox();
			tsSortBy = new System.Windows.Forms.ToolStripMenuItem();
			System.Windows.Forms.ToolStripSeparator toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			System.Windows.Forms.ToolStripMenuItem tsGroupBy = new System.Windows.Forms.ToolStripMenuItem();
			System.Windows.Forms.ToolStripSeparator toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.contextMenuArrange.SuspendLayout();
			this.contextMenuDocument.SuspendLayout();
			this.panelSearch.SuspendLayout();
			this.panelAdvanced.SuspendLayout();
			this.panelBrowse.SuspendLayout();
			this.panelTop.SuspendLayout();
			this.contextMenuProjectDocument.SuspendLayout();
			this.panelStation.SuspendLayout();
			this.toolStripStation.SuspendLayout();
			this.SuspendLayout();
			// 
			// tsSortBy
			// 
			resources.ApplyResources(tsSortBy, "tsSortBy");
			tsSortBy.Name = "tsSortBy";
			// 
			// toolStripSeparator1
			// 
			toolStripSeparator1.Name = "toolStripSeparator1";
			resources.ApplyResources(toolStripSeparator1, "toolStripSeparator1");
			// 
			// tsGroupBy
			// 
			resources.ApplyResources(tsGroupBy, "tsGroupBy");
			tsGroupBy.Name = "tsGroupBy";
			// 
			// toolStripSeparator2
			// 
			toolStripSeparator2.Name = "toolStripSeparator2";
			resources.ApplyResources(toolStripSeparator2, "toolStripSeparator2");
			// 
			// listViewResults
			// 
			this.listViewResults.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.columnTitle,
			this.column2,
			this.column3});
			this.listViewResults.ContextMenuStrip = this.contextMenuArrange;
			resources.ApplyResources(this.listViewResults, "listViewResults");
			this.listViewResults.LargeImageList = this.imageList1;
			this.listViewResults.Name = "listViewResults";
			this.listViewResults.ShowItemToolTips = true;
			this.listViewResults.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.listViewResults.TileSize = new System.Drawing.Size(500, 52);
			this.listViewResults.UseCompatibleStateImageBehavior = false;
			this.listViewResults.View = System.Windows.Forms.View.Tile;
			this.listViewResults.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.listViewResults_AfterLabelEdit);
			this.listViewResults.BeforeLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.listViewResults_BeforeLabelEdit);
			this.listViewResults.ItemActivate += new System.EventHandler(this.listViewResults_ItemActivate);
			this.listViewResults.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.listViewResults_ItemDrag);
			this.listViewResults.SelectedIndexChanged += new System.EventHandler(this.listViewResults_SelectedIndexChanged);
			this.listViewResults.SizeChanged += new System.EventHandler(this.listViewResults_SizeChanged);
			this.listViewResults.DragDrop += new System.Windows.Forms.DragEventHandler(this.listViewResults_DragDrop);
			this.listViewResults.DragEnter += new System.Windows.Forms.DragEventHandler(this.listViewResults_DragEnter);
			// 
			// columnTitle
			// 
			resources.ApplyResources(this.columnTitle, "columnTitle");
			// 
			// column2
			// 
			resources.ApplyResources(this.column2, "column2");
			// 
			// column3
			// 
			resources.ApplyResources(this.column3, "column3");
			// 
			// contextMenuArrange
			// 
			this.contextMenuArrange.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			tsGroupBy,
			this.tsLocation,
			this.tsFolder,
			this.tsType,
			toolStripSeparator2,
			tsSortBy,
			this.tsName,
			this.tsDate,
			this.tsSize,
			toolStripSeparator1,
			this.tsAscending,
			this.tsDescending});
			this.contextMenuArrange.Name = "contextMenuStrip2";
			this.contextMenuArrange.ShowCheckMargin = true;
			this.contextMenuArrange.ShowImageMargin = false;
			resources.ApplyResources(this.contextMenuArrange, "contextMenuArrange");
			// 
			// tsLocation
			// 
			this.tsLocation.Name = "tsLocation";
			resources.ApplyResources(this.tsLocation, "tsLocation");
			this.tsLocation.Click += new System.EventHandler(this.arrangeItem_Click);
			// 
			// tsFolder
			// 
			this.tsFolder.Checked = true;
			this.tsFolder.CheckState = System.Windows.Forms.CheckState.Checked;
			this.tsFolder.Name = "tsFolder";
			resources.ApplyResources(this.tsFolder, "tsFolder");
			this.tsFolder.Click += new System.EventHandler(this.arrangeItem_Click);
			// 
			// tsType
			// 
			this.tsType.Name = "tsType";
			resources.ApplyResources(this.tsType, "tsType");
			this.tsType.Tag = "";
			this.tsType.Click += new System.EventHandler(this.arrangeItem_Click);
			// 
			// tsName
			// 
			this.tsName.Checked = true;
			this.tsName.CheckState = System.Windows.Forms.CheckState.Checked;
			this.tsName.Name = "tsName";
			resources.ApplyResources(this.tsName, "tsName");
			this.tsName.Tag = "Name";
			this.tsName.Click += new System.EventHandler(this.sortItem_Click);
			// 
			// tsDate
			// 
			this.tsDate.Name = "tsDate";
			resources.ApplyResources(this.tsDate, "tsDate");
			this.tsDate.Tag = "Date";
			this.tsDate.Click += new System.EventHandler(this.sortItem_Click);
			// 
			// tsSize
			// 
			this.tsSize.Name = "tsSize";
			resources.ApplyResources(this.tsSize, "tsSize");
			this.tsSize.Tag = "Size";
			this.tsSize.Click += new System.EventHandler(this.sortItem_Click);
			// 
			// tsAscending
			// 
			this.tsAscending.Checked = true;
			this.tsAscending.CheckState = System.Windows.Forms.CheckState.Checked;
			this.tsAscending.Name = "tsAscending";
			resources.ApplyResources(this.tsAscending, "tsAscending");
			this.tsAscending.Click += new System.EventHandler(this.orderItem_Click);
			// 
			// tsDescending
			// 
			this.tsDescending.Name = "tsDescending";
			resources.ApplyResources(this.tsDescending, "tsDescending");
			this.tsDescending.Click += new System.EventHandler(this.orderItem_Click);
			// 
			// imageList1
			// 
			this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
			resources.ApplyResources(this.imageList1, "imageList1");
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// contextMenuDocument
			// 
			this.contextMenuDocument.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.tsDownload,
			this.tsOpen,
			this.tsOpenFolder,
			this.tsProperties});
			this.contextMenuDocument.Name = "contextMenuStrip1";
			this.contextMenuDocument.ShowImageMargin = false;
			resources.ApplyResources(this.contextMenuDocument, "contextMenuDocument");
			this.contextMenuDocument.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuDocument_Opening);
			// 
			// tsDownload
			// 
			resources.ApplyResources(this.tsDownload, "tsDownload");
			this.tsDownload.Name = "tsDownload";
			this.tsDownload.Click += new System.EventHandler(this.tsDownload_Click);
			// 
			// tsOpen
			// 
			this.tsOpen.Name = "tsOpen";
			resources.ApplyResources(this.tsOpen, "tsOpen");
			this.tsOpen.Click += new System.EventHandler(this.tsOpen_Click);
			// 
			// tsOpenFolder
			// 
			this.tsOpenFolder.Name = "tsOpenFolder";
			resources.ApplyResources(this.tsOpenFolder, "tsOpenFolder");
			this.tsOpenFolder.Click += new System.EventHandler(this.tsOpenFolder_Click);
			// 
			// tsProperties
			// 
			this.tsProperties.Name = "tsProperties";
			resources.ApplyResources(this.tsProperties, "tsProperties");
			this.tsProperties.Click += new System.EventHandler(this.tsProperties_Click);
			// 
			// panelSearch
			// 
			resources.ApplyResources(this.panelSearch, "panelSearch");
			this.panelSearch.Controls.Add(this.panelAdvanced);
			this.panelSearch.Controls.Add(this.buttonSearch);
			this.panelSearch.Controls.Add(this.buttonAdvanced);
			this.panelSearch.Controls.Add(this.comboSearch);
			this.panelSearch.Name = "panelSearch";
			// 
			// panelAdvanced
			// 
			resources.ApplyResources(this.panelAdvanced, "panelAdvanced");
			this.panelAdvanced.Controls.Add(this.label1);
			this.panelAdvanced.Controls.Add(this.comboBoxLocation);
			this.panelAdvanced.Controls.Add(this.checkSearchResults);
			this.panelAdvanced.Name = "panelAdvanced";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// comboBoxLocation
			// 
			resources.ApplyResources(this.comboBoxLocation, "comboBoxLocation");
			this.comboBoxLocation.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxLocation.FormattingEnabled = true;
			this.comboBoxLocation.Name = "comboBoxLocation";
			this.comboBoxLocation.DropDown += new System.EventHandler(this.comboBoxLocation_DropDown);
			// 
			// checkSearchResults
			// 
			resources.ApplyResources(this.checkSearchResults, "checkSearchResults");
			this.checkSearchResults.Name = "checkSearchResults";
			this.checkSearchResults.UseVisualStyleBackColor = true;
			this.checkSearchResults.CheckedChanged += new System.EventHandler(this.checkSearchResults_CheckedChanged);
			// 
			// buttonSearch
			// 
			resources.ApplyResources(this.buttonSearch, "buttonSearch");
			this.buttonSearch.FlatAppearance.BorderSize = 0;
			this.buttonSearch.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.ButtonFace;
			this.buttonSearch.ForeColor = System.Drawing.Color.Transparent;
			this.buttonSearch.Name = "buttonSearch";
			this.buttonSearch.UseVisualStyleBackColor = false;
			this.buttonSearch.Click += new System.EventHandler(this.buttonSearch_Click);
			// 
			// buttonAdvanced
			// 
			resources.ApplyResources(this.buttonAdvanced, "buttonAdvanced");
			this.buttonAdvanced.FlatAppearance.BorderSize = 0;
			this.buttonAdvanced.Name = "buttonAdvanced";
			this.buttonAdvanced.UseVisualStyleBackColor = true;
			this.buttonAdvanced.Click += new System.EventHandler(this.buttonAdvanced_Click);
			// 
			// searchTimer
			// 
			this.searchTimer.Interval = 800;
			this.searchTimer.Tick += new System.EventHandler(this.searchTimer_Tick);
			// 
			// linkLocation
			// 
			resources.ApplyResources(this.linkLocation, "linkLocation");
			this.linkLocation.Name = "linkLocation";
			this.linkLocation.TabStop = true;
			this.linkLocation.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLocation_LinkClicked);
			// 
			// labelResults
			// 
			this.labelResults.AutoEllipsis = true;
			resources.ApplyResources(this.labelResults, "labelResults");
			this.labelResults.Name = "labelResults";
			// 
			// panelBrowse
			// 
			this.panelBrowse.Controls.Add(this.buttonUp);
			this.panelBrowse.Controls.Add(this.buttonRefresh);
			this.panelBrowse.Controls.Add(this.comboBrowse);
			resources.ApplyResources(this.panelBrowse, "panelBrowse");
			this.panelBrowse.Name = "panelBrowse";
			// 
			// buttonUp
			// 
			resources.ApplyResources(this.buttonUp, "buttonUp");
			this.buttonUp.FlatAppearance.BorderSize = 0;
			this.buttonUp.Name = "buttonUp";
			this.buttonUp.UseVisualStyleBackColor = true;
			this.buttonUp.Click += new System.EventHandler(this.buttonUp_Click);
			// 
			// buttonRefresh
			// 
			resources.ApplyResources(this.buttonRefresh, "buttonRefresh");
			this.buttonRefresh.FlatAppearance.BorderSize = 0;
			this.buttonRefresh.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.ButtonFace;
			this.buttonRefresh.ForeColor = System.Drawing.Color.Transparent;
			this.buttonRefresh.Name = "buttonRefresh";
			this.buttonRefresh.UseVisualStyleBackColor = false;
			this.buttonRefresh.Click += new System.EventHandler(this.buttonRefresh_Click);
			// 
			// panelTop
			// 
			resources.ApplyResources(this.panelTop, "panelTop");
			this.panelTop.Controls.Add(this.radioStation);
			this.panelTop.Controls.Add(this.radioSearch);
			this.panelTop.Controls.Add(this.radioBrowse);
			this.panelTop.Controls.Add(this.linkLocation);
			this.panelTop.Name = "panelTop";
			// 
			// radioStation
			// 
			resources.ApplyResources(this.radioStation, "radioStation");
			this.radioStation.Name = "radioStation";
			this.radioStation.TabStop = true;
			this.radioStation.UseVisualStyleBackColor = true;
			this.radioStation.CheckedChanged += new System.EventHandler(this.radioMode_CheckedChanged);
			// 
			// radioSearch
			// 
			resources.ApplyResources(this.radioSearch, "radioSearch");
			this.radioSearch.Name = "radioSearch";
			this.radioSearch.TabStop = true;
			this.radioSearch.UseVisualStyleBackColor = true;
			this.radioSearch.CheckedChanged += new System.EventHandler(this.radioMode_CheckedChanged);
			// 
			// radioBrowse
			// 
			resources.ApplyResources(this.radioBrowse, "radioBrowse");
			this.radioBrowse.Name = "radioBrowse";
			this.radioBrowse.TabStop = true;
			this.radioBrowse.UseVisualStyleBackColor = true;
			this.radioBrowse.CheckedChanged += new System.EventHandler(this.radioMode_CheckedChanged);
			// 
			// contextMenuProjectDocument
			// 
			this.contextMenuProjectDocument.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.tsOpen1,
			this.tsOpenFolder1,
			this.tsSave,
			this.tsEmbed,
			this.toolStripSeparator4,
			this.tsPackAndGo,
			this.tsRecursive,
			this.toolStripSeparator3,
			this.tsRemove});
			this.contextMenuProjectDocument.Name = "contextMenuStrip1";
			this.contextMenuProjectDocument.ShowCheckMargin = true;
			this.contextMenuProjectDocument.ShowImageMargin = false;
			resources.ApplyResources(this.contextMenuProjectDocument, "contextMenuProjectDocument");
			this.contextMenuProjectDocument.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuProjectDocument_Opening);
			// 
			// tsOpen1
			// 
			this.tsOpen1.Name = "tsOpen1";
			resources.ApplyResources(this.tsOpen1, "tsOpen1");
			this.tsOpen1.Click += new System.EventHandler(this.tsOpen1_Click);
			// 
			// tsOpenFolder1
			// 
			this.tsOpenFolder1.Name = "tsOpenFolder1";
			resources.ApplyResources(this.tsOpenFolder1, "tsOpenFolder1");
			this.tsOpenFolder1.Click += new System.EventHandler(this.tsOpenFolder1_Click);
			// 
			// tsSave
			// 
			this.tsSave.Name = "tsSave";
			resources.ApplyResources(this.tsSave, "tsSave");
			this.tsSave.Click += new System.EventHandler(this.tsSave_Click);
			// 
			// tsEmbed
			// 
			this.tsEmbed.Name = "tsEmbed";
			resources.ApplyResources(this.tsEmbed, "tsEmbed");
			this.tsEmbed.Click += new System.EventHandler(this.tsEmbed_Click);
			// 
			// toolStripSeparator4
			// 
			this.toolStripSeparator4.Name = "toolStripSeparator4";
			resources.ApplyResources(this.toolStripSeparator4, "toolStripSeparator4");
			// 
			// tsPackAndGo
			// 
			this.tsPackAndGo.Name = "tsPackAndGo";
			resources.ApplyResources(this.tsPackAndGo, "tsPackAndGo");
			this.tsPackAndGo.Click += new System.EventHandler(this.tsPackAndGo_Click);
			// 
			// tsRecursive
			// 
			this.tsRecursive.Name = "tsRecursive";
			resources.ApplyResources(this.tsRecursive, "tsRecursive");
			this.tsRecursive.Click += new System.EventHandler(this.tsRecursive_Click);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
			// 
			// tsRemove
			// 
			this.tsRemove.Name = "tsRemove";
			resources.ApplyResources(this.tsRemove, "tsRemove");
			this.tsRemove.Click += new System.EventHandler(this.tsRemove_Click);
			// 
			// panelStation
			// 
			resources.ApplyResources(this.panelStation, "panelStation");
			this.panelStation.Controls.Add(this.toolStripStation);
			this.panelStation.Name = "panelStation";
			// 
			// toolStripStation
			// 
			this.toolStripStation.BackColor = System.Drawing.Color.Transparent;
			this.toolStripStation.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.toolStripStation.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.tsAdd});
			resources.ApplyResources(this.toolStripStation, "toolStripStation");
			this.toolStripStation.Name = "toolStripStation";
			// 
			// tsAdd
			// 
			this.tsAdd.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.tsAdd.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.tsFileReference,
			this.tsFolderReference,
			this.tsEmbeddedFile,
			this.toolStripMenuItem1,
			this.tsTextFile});
			this.tsAdd.Name = "tsAdd";
			resources.ApplyResources(this.tsAdd, "tsAdd");
			// 
			// tsFileReference
			// 
			this.tsFileReference.Name = "tsFileReference";
			resources.ApplyResources(this.tsFileReference, "tsFileReference");
			this.tsFileReference.Click += new System.EventHandler(this.tsFileReference_Click);
			// 
			// tsFolderReference
			// 
			this.tsFolderReference.Name = "tsFolderReference";
			resources.ApplyResources(this.tsFolderReference, "tsFolderReference");
			this.tsFolderReference.Click += new System.EventHandler(this.tsFolderReference_Click);
			// 
			// tsEmbeddedFile
			// 
			this.tsEmbeddedFile.Name = "tsEmbeddedFile";
			resources.ApplyResources(this.tsEmbeddedFile, "tsEmbeddedFile");
			this.tsEmbeddedFile.Click += new System.EventHandler(this.tsEmbeddedFile_Click);
			// 
			// toolStripMenuItem1
			// 
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
			// 
			// tsTextFile
			// 
			this.tsTextFile.Name = "tsTextFile";
			resources.ApplyResources(this.tsTextFile, "tsTextFile");
			this.tsTextFile.Click += new System.EventHandler(this.tsTextFile_Click);
			// 
			// comboBrowse
			// 
			resources.ApplyResources(this.comboBrowse, "comboBrowse");
			this.comboBrowse.FormattingEnabled = true;
			this.comboBrowse.Name = "comboBrowse";
			this.comboBrowse.DropDown += new System.EventHandler(this.comboBrowse_DropDown);
			this.comboBrowse.SelectedIndexChanged += new System.EventHandler(this.comboBrowse_SelectedIndexChanged);
			// 
			// comboSearch
			// 
			resources.ApplyResources(this.comboSearch, "comboSearch");
			this.comboSearch.ForeColor = System.Drawing.SystemColors.GrayText;
			this.comboSearch.Name = "comboSearch";
			this.comboSearch.SelectedIndexChanged += new System.EventHandler(this.comboSearch_SelectedIndexChanged);
			this.comboSearch.TextChanged += new System.EventHandler(this.comboSearch_TextChanged);
			this.comboSearch.Enter += new System.EventHandler(this.comboSearch_Enter);
			this.comboSearch.KeyDown += new System.Windows.Forms.KeyEventHandler(this.comboSearch_KeyDown);
			this.comboSearch.Leave += new System.EventHandler(this.comboSearch_Leave);
			// 
			// LibraryManager
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.listViewResults);
			this.Controls.Add(this.panelBrowse);
			this.Controls.Add(this.labelResults);
			this.Controls.Add(this.panelSearch);
			this.Controls.Add(this.panelStation);
			this.Controls.Add(this.panelTop);
			this.Name = "LibraryManager";
			this.contextMenuArrange.ResumeLayout(false);
			this.contextMenuDocument.ResumeLayout(false);
			this.panelSearch.ResumeLayout(false);
			this.panelAdvanced.ResumeLayout(false);
			this.panelAdvanced.PerformLayout();
			this.panelBrowse.ResumeLayout(false);
			this.panelTop.ResumeLayout(false);
			this.panelTop.PerformLayout();
			this.contextMenuProjectDocument.ResumeLayout(false);
			this.panelStation.ResumeLayout(false);
			this.panelStation.PerformLayout();
			this.toolStripStation.ResumeLayout(false);
			this.toolStripStation.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
