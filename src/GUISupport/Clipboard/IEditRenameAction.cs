namespace ValleTia.GUISupport.Clipboard
{
    /// <summary>
    /// Implemented by an edit action whose objects may be renamed.
    /// </summary>
    public interface IEditRenameAction
    {
        bool CanRename(object obj);
    }
}
