namespace ValleTia.GUISupport.Clipboard
{
    /// <summary>
    /// An object to paste and the parent it had when it was cut or copied.
    /// </summary>
    public class PasteObjectData
    {
        public PasteObjectData(object obj, object originalParent)
        {
            Object = obj;
            OriginalParent = originalParent;
        }

        public object Object { get; private set; }

        public object OriginalParent { get; private set; }
    }
}
