namespace ValleTia.GUISupport
{
    public interface IDialogPage : IDialogPageBase
    {
        /// <summary>
        /// Applies the page; false keeps the dialog open.
        /// </summary>
        bool Apply();
    }
}
