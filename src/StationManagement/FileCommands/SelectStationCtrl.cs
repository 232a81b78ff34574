/*
 * Shows station files as tiles, preselects the most recently written one, and shows document
 * details for whichever file is selected. SetFiles fills the list and stores each full path in the
 * item's Tag. SelectedFile and CanApply read that Tag and the selection count back for the host
 * dialog. Each selection change raises CanApplyChanged and then loads the document info
 * asynchronously into the info panel. Activating an item raises Activated, and Apply only returns
 * true.
 */
using System;
using System.IO;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Diagnostics;
using RobotStudio.API.Internal;
using ValleTia.GUISupport;

namespace ValleTia.StationManagement.FileCommands
{
	public partial class SelectStationCtrl : System.Windows.Forms.UserControl, ValleTia.GUISupport.IDialogPage
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private ValleTia.GUISupport.ProjectInfoControl projectInfoControl1;
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ImageList imageList1;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ColumnHeader columnHeader3;

		public SelectStationCtrl()
		{
			InitializeComponent();

			// The image added here gets index 0, which SetFiles gives to every item.
			imageList1.Images.Add(Images.Station_Large);
		}

		public void SetFiles(string[] files)
		{
			ListViewItem latestItem = null;
			// Starting at DateTime.MinValue means the first file always becomes the candidate.
			DateTime latestTime = DateTime.MinValue;
			foreach (string fn in files)
			{
				FileInfo fi = new FileInfo(fn);
				ListViewItem item = new ListViewItem(Path.GetFileName(fn));
				item.ImageIndex = 0;
				item.SubItems.Add(fi.LastWriteTime.ToString());
				item.SubItems.Add(FileServices.GetFileSizeString(fi.Length));
				item.Tag = fn;
				this.listView1.Items.Add(item);
				// The strict comparison means that, when write times are equal, the earliest file
				// in the array keeps the selection.
				if (fi.LastWriteTime > latestTime)
				{
					latestItem = item;
					latestTime = fi.LastWriteTime;
				}

			}
			// Setting Selected raises SelectedIndexChanged, so the preselected file's details load
			// at once.
			latestItem.Selected = true;
		}

		public string SelectedFile
		{
			get
			{
				// SelectedItems[0] throws when nothing is selected, so callers must check CanApply
				// first.
				return this.listView1.SelectedItems[0].Tag as string;
			}
		}

		async private void listView1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				// The event is raised before the await, so the host's apply state updates without
				// waiting for the file to load.
				if (this.CanApplyChanged != null)
				{
					this.CanApplyChanged(this, EventArgs.Empty);
				}
				DocumentInfo docInfo = null;
				FileInfo fi = null;
				if (listView1.SelectedItems.Count == 1)
				{
					string file = (string)listView1.SelectedItems[0].Tag;
					// A file that cannot be opened or read leaves docInfo null, so the panel is
					// cleared.
					try
					{
						fi = new FileInfo(file);
						docInfo = await DocumentInfo.FromFileAsync(file);
						// A load that ends after another file was selected shows nothing.
						if (listView1.SelectedItems.Count != 1 || (string)listView1.SelectedItems[0].Tag != file)
							return;
					}
					catch
					{ }
				}
				if (docInfo != null)
				{
					projectInfoControl1.Update(docInfo, fi);
				}
				else
				{
					projectInfoControl1.Clear();
				}
			}
			catch (Exception ex)
			{
				ApplicationLogger.LogException(ex);
			}
		}

		/// <summary>
		/// ItemActivate fires on double-click or Enter, letting the host accept the page directly.
		/// </summary>
		private void listView1_ItemActivate(object sender, EventArgs e)
		{
			if (this.Activated != null)
			{
				this.Activated(this, EventArgs.Empty);
			}
		}

		#region IDialogPage Members

		public bool Apply()
		{
			return true;
		}

		public string Caption
		{
			get
			{
				return Resources.SelectStation;
			}
		}

		public System.Drawing.Bitmap Icon
		{
			get
			{
				return null;
			}
		}

		public bool CanApply
		{
			get
			{
				// Exactly one selected item is required, because SelectedFile reads only the
				// first.
				return this.listView1.SelectedItems.Count == 1;
			}
		}

		public event System.EventHandler CanApplyChanged;

		public event System.EventHandler Activated;

		#endregion
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ValleTia.StationManagement.FileCommands.SelectStationCtrl));
			this.listView1 = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.label1 = new System.Windows.Forms.Label();
			this.projectInfoControl1 = new ValleTia.GUISupport.ProjectInfoControl();
			this.SuspendLayout();
			// 
			// listView1
			// 
			this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3});
			this.listView1.HideSelection = false;
			this.listView1.LargeImageList = this.imageList1;
			resources.ApplyResources(this.listView1, "listView1");
			this.listView1.Name = "listView1";
			this.listView1.TileSize = new System.Drawing.Size(200, 48);
			this.listView1.UseCompatibleStateImageBehavior = false;
			this.listView1.View = System.Windows.Forms.View.Tile;
			this.listView1.ItemActivate += new System.EventHandler(this.listView1_ItemActivate);
			this.listView1.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged);
			// 
			// columnHeader1
			// 
			resources.ApplyResources(this.columnHeader1, "columnHeader1");
			// 
			// columnHeader2
			// 
			resources.ApplyResources(this.columnHeader2, "columnHeader2");
			// 
			// columnHeader3
			// 
			resources.ApplyResources(this.columnHeader3, "columnHeader3");
			// 
			// imageList1
			// 
			this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			resources.ApplyResources(this.imageList1, "imageList1");
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// projectInfoControl1
			// 
			resources.ApplyResources(this.projectInfoControl1, "projectInfoControl1");
			this.projectInfoControl1.Author = "";
			this.projectInfoControl1.BackColor = System.Drawing.Color.White;
			this.projectInfoControl1.Comments = "";
			this.projectInfoControl1.Name = "projectInfoControl1";
			this.projectInfoControl1.Preview = null;
			this.projectInfoControl1.Revision = "";
			this.projectInfoControl1.Title = "";
			this.projectInfoControl1.Type = null;
			// 
			// SelectStationCtrl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.listView1);
			this.Controls.Add(this.projectInfoControl1);
			this.Name = "SelectStationCtrl";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
