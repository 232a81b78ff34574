/*
 * Shows the document providers registered with DocumentManager in a list and lets the user add,
 * remove, configure, import, export and reset them. Each list row holds its DocumentProvider in
 * Tag, and UpdateProvider fills that row's six columns from it. The handlers change
 * DocumentManager.Providers first and then either patch one row or rebuild the whole list with
 * UpdateListView. Locked providers are drawn grey and disable Remove and Configure while they are
 * selected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using ABB.Robotics.RobotStudio.Documents;
using ValleTia.GUISupport;

namespace ValleTia.StationManagement.LibraryManager
{
  public class DocumentLocations : UserControl
  {
    private IContainer components;
    private ListView listView1;
    private ColumnHeader columnHeader1;
    private ColumnHeader columnHeader2;
    private ColumnHeader columnHeader3;
    private ColumnHeader columnHeader4;
    private ToolStrip toolStrip;
    private ToolStripDropDownButton toolStripAdd;
    private ToolStripButton toolStripRemove;
    private ToolStripButton toolStripConfig;
    private ToolStripDropDownButton toolStripDropDownButton1;
    private ToolStripMenuItem importItem;
    private ToolStripMenuItem exportItem;
    private ToolStripMenuItem resetItem;
    private ColumnHeader columnHeader5;
    private ColumnHeader columnHeader6;

    /// <summary>
    /// Hosts a new instance in a DialogBox whose only button is Close.
    /// </summary>
    public static void Show(IWin32Window owner)
    {
      DialogBox.Show(owner, new DocumentLocations(), Resources.DocumentLocations, DialogBox.Buttons.Close);
    }

    public DocumentLocations()
    {
      InitializeComponent();
      WinFormsUtils.ScaleColumns(listView1);

      // Adds one Add menu entry per provider type with a public parameterless constructor; a
      // temporary instance is built only to read TypeDisplayName, and the Type is kept in Tag so
      // addItem_Click can create a fresh provider.
      foreach (Type type in DocumentManager.ProviderTypes)
      {
        ConstructorInfo ci = type.GetConstructor(Type.EmptyTypes);
        if (ci != null)
        {
          var provider = ci.Invoke(null) as DocumentProvider;
          var item = new ToolStripMenuItem(provider.TypeDisplayName);
          item.Tag = type;
          item.Click += addItem_Click;
          toolStripAdd.DropDownItems.Add(item);
        }
      }

      UpdateListView();
    }

    /// <summary>
    /// Rebuilds every row from DocumentManager.Providers; used after import and reset, which can
    /// change many providers at once.
    /// </summary>
    private void UpdateListView()
    {
      listView1.Items.Clear();

      foreach (DocumentProvider provider in DocumentManager.Providers)
      {
        var item = new ListViewItem();
        item.Tag = provider;
        UpdateProvider(item);
        listView1.Items.Add(item);
      }
    }

    /// <summary>
    /// Fills an existing row in place, so it serves both new rows and rows refreshed after
    /// configuration.
    /// </summary>
    private void UpdateProvider(ListViewItem lvi)
    {
      // provider
      DocumentProvider provider = (DocumentProvider)lvi.Tag;
      lvi.SubItems[0].Text = provider.ToString();

      // A new ListViewItem has only subitem 0, so it is padded to six before indices 1 to 5 are
      // set.
      while (lvi.SubItems.Count < 6)
        lvi.SubItems.Add("");

      // type
      lvi.SubItems[1].Text = provider.TypeDisplayName;
      // url
      string url = provider.Url;
      // Substitutions are tried longest URL first and matched case-insensitively, so the most
      // specific prefix wins; empty URLs are skipped because they would match every string.
      // Example: with "C:\Lib" named A and "C:\Lib\Robots" named B, "C:\Lib\Robots\x" becomes
      // "[B]\x", which then no longer starts with "C:\Lib".
      foreach (UrlSubstitution sub in from s in DocumentManager.UrlSubstitutions where !String.IsNullOrEmpty(s.Url) orderby s.Url.Length descending select s)
      {
        if (url.StartsWith(sub.Url, StringComparison.InvariantCultureIgnoreCase))
          url = "[" + sub.DisplayName + "]" + url.Substring(sub.Url.Length);
      }
      lvi.SubItems[2].Text = url;
      // filter
      lvi.SubItems[3].Text = provider.Filter;
      // Gallery style
      lvi.SubItems[4].Text = provider.GalleryStyle.ToString();
      // Include in search
      lvi.SubItems[5].Text = provider.IncludeInSearch ? Resources.Yes : Resources.No;
      // locked
      lvi.ForeColor = provider.Locked ? SystemColors.GrayText : SystemColors.ControlText;
    }

    /// <summary>
    /// Export needs at least one selected row, Remove at least one, Configure exactly one; any
    /// locked row in the selection turns off Remove and Configure but leaves Export on.
    /// </summary>
    private void listView1_SelectedIndexChanged(object sender, EventArgs e)
    {
      exportItem.Enabled = listView1.SelectedItems.Count > 0;

      toolStripRemove.Enabled = listView1.SelectedIndices.Count > 0;
      toolStripConfig.Enabled = listView1.SelectedIndices.Count == 1;

      foreach (ListViewItem item in listView1.SelectedItems)
        if (((DocumentProvider)item.Tag).Locked)
        {
          toolStripRemove.Enabled = false;
          toolStripConfig.Enabled = false;
        }
    }

    /// <summary>
    /// The provider is added to DocumentManager and to the list only if its configuration dialog
    /// returns OK; otherwise it is dropped.
    /// </summary>
    private void addItem_Click(object sender, EventArgs e)
    {
      DocumentProvider provider = (((ToolStripMenuItem)sender).Tag as Type).GetConstructor(Type.EmptyTypes).Invoke(null) as DocumentProvider;
      if (provider != null && provider.OnShowConfigurationDialog(this) == DialogResult.OK)
      {
        DocumentManager.Providers.Add(provider);
        var item = new ListViewItem();
        item.Tag = provider;
        UpdateProvider(item);
        listView1.Items.Add(item);
      }
    }

    private void toolStripRemove_Click(object sender, EventArgs e)
    {
      // The selection is copied first because removing rows from listView1.Items changes
      // SelectedItems during enumeration.
      var items = new List<ListViewItem>();
      foreach (ListViewItem item in listView1.SelectedItems)
        items.Add(item);

      foreach (ListViewItem item in items)
      {
        DocumentManager.Providers.Remove((DocumentProvider)item.Tag);
        listView1.Items.Remove(item);
      }
    }

    private void toolStripConfig_Click(object sender, EventArgs e)
    {
      if (listView1.SelectedItems.Count != 1)
        return;

      ListViewItem lvi = listView1.SelectedItems[0];
      // The row is redrawn from its provider only when the dialog returns OK.
      if (((DocumentProvider)lvi.Tag).OnShowConfigurationDialog(this) == DialogResult.OK)
        UpdateProvider(lvi);
    }

    private void importItem_Click(object sender, EventArgs e)
    {
      var d = new ShellOpenFileDialog();
      d.AddPlaces(AppConfiguration.UserProjectDirectory);
      d.SetFilter(Resources.XmlFilesFilter);
      if (d.ShowDialog(this) == DialogResult.OK)
      {
        bool imported = false;
        // For an Id that already exists, Yes replaces the existing provider, No skips the loaded
        // one, and Cancel stops the import while keeping providers added so far. imported records
        // whether the file yielded any provider; if none, the failure message is shown.
        foreach (DocumentProvider provider in DocumentManager.LoadProviders(d.FileName))
        {
          imported = true;
          bool addIt = true;
          if (DocumentManager.Providers.Contains(provider.Id))
          {
            DialogResult r = MessageBox.Show(String.Format(Resources.LocationExists, provider.Id), "", MessageBoxButtons.YesNoCancel);
            if (r == DialogResult.Yes)
              DocumentManager.Providers.Remove(provider.Id);
            else if (r == DialogResult.No)
              addIt = false;
            else if (r == DialogResult.Cancel)
            {
              UpdateListView();
              return;
            }
          }

          if (addIt)
            DocumentManager.Providers.Add(provider);
        }

        if (!imported)
          MessageBox.Show(Resources.FailedImportXml, "", MessageBoxButtons.OK, MessageBoxIcon.Hand);
      }

      // Also runs when the file dialog is cancelled.
      UpdateListView();
    }

    private void exportItem_Click(object sender, EventArgs e)
    {
      var d = new SaveFileDialog();
      d.DefaultExt = "xml";
      d.Filter = Resources.XmlFilesFilter;
      if (d.ShowDialog(this) == DialogResult.OK)
      {
        var selectedProviders = new List<DocumentProvider>();
        foreach (ListViewItem item in listView1.SelectedItems)
          selectedProviders.Add((DocumentProvider)item.Tag);

        // Only the providers of the selected rows are written; DefaultExt appends ".xml" when the
        // typed name has no extension.
        DocumentManager.ExportProviders(d.FileName, selectedProviders);
      }
    }

    private void resetItem_Click(object sender, EventArgs e)
    {
      Setup.ResetLocations();

      // The list is rebuilt because the reset can replace the whole provider set.
      UpdateListView();
    }

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DocumentLocations));
      this.listView1 = new System.Windows.Forms.ListView();
      this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
      this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
      this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
      this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
      this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
      this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
      this.toolStrip = new System.Windows.Forms.ToolStrip();
      this.toolStripDropDownButton1 = new System.Windows.Forms.ToolStripDropDownButton();
      this.importItem = new System.Windows.Forms.ToolStripMenuItem();
      this.exportItem = new System.Windows.Forms.ToolStripMenuItem();
      this.resetItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripAdd = new System.Windows.Forms.ToolStripDropDownButton();
      this.toolStripRemove = new System.Windows.Forms.ToolStripButton();
      this.toolStripConfig = new System.Windows.Forms.ToolStripButton();
      this.toolStrip.SuspendLayout();
      this.SuspendLayout();
      // 
      // listView1
      // 
      this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4,
            this.columnHeader5,
            this.columnHeader6});
      resources.ApplyResources(this.listView1, "listView1");
      this.listView1.FullRowSelect = true;
      this.listView1.Name = "listView1";
      this.listView1.UseCompatibleStateImageBehavior = false;
      this.listView1.View = System.Windows.Forms.View.Details;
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
      // columnHeader4
      // 
      resources.ApplyResources(this.columnHeader4, "columnHeader4");
      // 
      // columnHeader5
      // 
      resources.ApplyResources(this.columnHeader5, "columnHeader5");
      // 
      // columnHeader6
      // 
      resources.ApplyResources(this.columnHeader6, "columnHeader6");
      // 
      // toolStrip
      // 
      this.toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
      this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripDropDownButton1,
            this.toolStripAdd,
            this.toolStripRemove,
            this.toolStripConfig});
      resources.ApplyResources(this.toolStrip, "toolStrip");
      this.toolStrip.Name = "toolStrip";
      // 
      // toolStripDropDownButton1
      // 
      this.toolStripDropDownButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
      this.toolStripDropDownButton1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.importItem,
            this.exportItem,
            this.resetItem});
      resources.ApplyResources(this.toolStripDropDownButton1, "toolStripDropDownButton1");
      this.toolStripDropDownButton1.Name = "toolStripDropDownButton1";
      // 
      // importItem
      // 
      this.importItem.Name = "importItem";
      resources.ApplyResources(this.importItem, "importItem");
      this.importItem.Click += new System.EventHandler(this.importItem_Click);
      // 
      // exportItem
      // 
      resources.ApplyResources(this.exportItem, "exportItem");
      this.exportItem.Name = "exportItem";
      this.exportItem.Click += new System.EventHandler(this.exportItem_Click);
      // 
      // resetItem
      // 
      this.resetItem.Name = "resetItem";
      resources.ApplyResources(this.resetItem, "resetItem");
      this.resetItem.Click += new System.EventHandler(this.resetItem_Click);
      // 
      // toolStripAdd
      // 
      this.toolStripAdd.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
      resources.ApplyResources(this.toolStripAdd, "toolStripAdd");
      this.toolStripAdd.Name = "toolStripAdd";
      // 
      // toolStripRemove
      // 
      this.toolStripRemove.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
      resources.ApplyResources(this.toolStripRemove, "toolStripRemove");
      this.toolStripRemove.Name = "toolStripRemove";
      this.toolStripRemove.Click += new System.EventHandler(this.toolStripRemove_Click);
      // 
      // toolStripConfig
      // 
      this.toolStripConfig.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
      resources.ApplyResources(this.toolStripConfig, "toolStripConfig");
      this.toolStripConfig.Name = "toolStripConfig";
      this.toolStripConfig.Click += new System.EventHandler(this.toolStripConfig_Click);
      // 
      // DocumentLocations
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.listView1);
      this.Controls.Add(this.toolStrip);
      this.Name = "DocumentLocations";
      this.toolStrip.ResumeLayout(false);
      this.toolStrip.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion
  }
}
