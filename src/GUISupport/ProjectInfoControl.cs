/*
 * Builds a read-only details panel in code: a zoomed preview image docked at the top, over a
 * two-column table of caption labels and value labels. Update copies every field from a
 * RobotStudio DocumentInfo and formats the file line from a FileInfo; Clear blanks them all again.
 * The public properties read and write the matching value labels directly.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;

namespace ValleTia.GUISupport
{
    /// <summary>
    /// Shows a project file's document information: preview, title, type, author, revision,
    /// comments, and the file's date and size.
    /// </summary>
    public class ProjectInfoControl : UserControl
    {
        private readonly PictureBox _preview;
        private readonly Label _title;
        private readonly Label _type;
        private readonly Label _author;
        private readonly Label _revision;
        private readonly Label _file;
        private readonly Label _comments;

        public ProjectInfoControl()
        {
            _preview = new PictureBox { Dock = DockStyle.Top, Height = 100, SizeMode = PictureBoxSizeMode.Zoom, Name = "pictureBoxPreview" };
            TableLayoutPanel table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            _title = AddRow(table, "Title:");
            _type = AddRow(table, "Type:");
            _author = AddRow(table, "Author:");
            _revision = AddRow(table, "Revision:");
            _file = AddRow(table, "File:");
            _comments = AddRow(table, "Comments:");
            Controls.Add(table);
            // The preview is added after the table because WinForms docks the last-added control
            // first. The preview therefore takes the top strip, and the table fills the rest.
            Controls.Add(_preview);
        }

        public string Title
        {
            get { return _title.Text; }
            set { _title.Text = value; }
        }

        public string Type
        {
            get { return _type.Text; }
            set { _type.Text = value; }
        }

        public string Author
        {
            get { return _author.Text; }
            set { _author.Text = value; }
        }

        public string Revision
        {
            get { return _revision.Text; }
            set { _revision.Text = value; }
        }

        public string Comments
        {
            get { return _comments.Text; }
            set { _comments.Text = value; }
        }

        public Image Preview
        {
            get { return _preview.Image; }
            set { _preview.Image = value; }
        }

        public void Update(DocumentInfo info, FileInfo file)
        {
            Title = info.Title;
            Type = info.Type;
            Author = info.Author;
            Revision = info.Revision;
            Comments = info.Comments;
            Preview = info.Preview;
            // For example, an existing 2048-byte file gives "<last write time>, 2048 bytes", with
            // the time written in the current culture. A null or missing file leaves the line
            // empty.
            _file.Text = file != null && file.Exists ? file.LastWriteTime + ", " + file.Length + " bytes" : string.Empty;
        }

        public void Clear()
        {
            // The chained assignment sets all six texts to empty in one statement.
            Title = Type = Author = Revision = Comments = _file.Text = string.Empty;
            Preview = null;
        }

        private static Label AddRow(TableLayoutPanel table, string caption)
        {
            // The name comes from the caption; for example, "Title:" gives "labelTitle".
            Label value = new Label { AutoSize = true, Name = "label" + caption.TrimEnd(':') };
            // The caption is added before its value because the table fills cells in order. The
            // caption lands in column 0 and the value in column 1 of the same row.
            table.Controls.Add(new Label { Text = caption, AutoSize = true });
            table.Controls.Add(value);
            return value;
        }
    }
}
