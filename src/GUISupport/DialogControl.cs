namespace ValleTia.GUISupport
{
    /// <summary>
    /// An extra control of a file dialog. It keeps its values; the caller reads them after the
    /// dialog has closed.
    /// </summary>
    public abstract class DialogControl
    {
        protected DialogControl(string text)
        {
            Text = text;
            Enabled = true;
        }

        public string Text { get; set; }

        public bool Enabled { get; set; }
    }
}
