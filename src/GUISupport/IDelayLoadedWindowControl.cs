namespace ValleTia.GUISupport
{
    /// <summary>
    /// Marks a window control that is created when its window is first shown.
    /// </summary>
    public interface IDelayLoadedWindowControl
    {
    }
}
