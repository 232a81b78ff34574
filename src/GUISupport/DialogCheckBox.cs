/*
 * A dialog check box whose Checked state starts from the constructor's value.
 */
namespace ValleTia.GUISupport
{
    public class DialogCheckBox : DialogControl
    {
        public DialogCheckBox(string text, bool isChecked)
            : base(text)
        {
            Checked = isChecked;
        }

        public bool Checked { get; set; }
    }
}
