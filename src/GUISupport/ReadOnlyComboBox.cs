using System.Windows.Forms;

namespace ValleTia.GUISupport
{
    /// <summary>
    /// A combo box whose text can only be one of its items.
    /// </summary>
    public class ReadOnlyComboBox : ComboBox
    {
        public ReadOnlyComboBox()
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
        }
    }
}
