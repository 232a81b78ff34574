namespace ValleTia.GUISupport
{
    /// <summary>
    /// A text box; Text is the value it holds.
    /// </summary>
    public class DialogTextBox : DialogControl
    {
        public DialogTextBox(string text)
            : base(text)
        {
        }
    }
}
