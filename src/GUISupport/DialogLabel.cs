/*
 * A dialog control that shows only its Text, adding no state.
 */
namespace ValleTia.GUISupport
{
    public class DialogLabel : DialogControl
    {
        public DialogLabel(string text)
            : base(text)
        {
        }
    }
}
