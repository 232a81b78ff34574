using System.Windows.Forms;

namespace ValleTia.GUISupport
{
    public static class WinFormsUtils
    {
        /// <summary>
        /// Scales the list view's column widths, designed at 96 DPI, to the screen's DPI.
        /// </summary>
        public static void ScaleColumns(ListView listView)
        {
            if (DpiSupport.Factor == 1f)
                return;
            foreach (ColumnHeader column in listView.Columns)
            {
                if (column.Width > 0)
                    column.Width = DpiSupport.Adjust(column.Width, 0f);
            }
        }
    }
}
