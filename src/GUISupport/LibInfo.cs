using System.Drawing;

namespace ValleTia.GUISupport
{
    /// <summary>
    /// What a gallery shows of a library file: its caption, comments and preview image.
    /// </summary>
    public class LibInfo
    {
        public LibInfo(string caption, string comments, Image image)
        {
            Caption = caption;
            Comments = comments;
            Image = image;
        }

        public string Caption { get; private set; }

        public string Comments { get; private set; }

        public Image Image { get; private set; }
    }
}
