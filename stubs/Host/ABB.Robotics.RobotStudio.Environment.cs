// Host stand-in: types of the host application that the add-in uses.
using System;

namespace ABB.Robotics.RobotStudio.Environment
{
    public class UpdateCommandUIEventArgs : EventArgs
    {
    }
    public class ExecuteCommandEventArgs : EventArgs
    {
    }
    public interface IOptionsPage
    {
    }
    public class ToolWindow : Window
    {
        public virtual string HelpId { get { return null; } }
    }
    public class Window
    {
    }
    public class RibbonTab
    {
    }
    public class CommandBarGalleryPopup
    {
    }
    public delegate void ExecuteCommandEventHandler(object sender, ExecuteCommandEventArgs e);
    public class CommandGroupExecuteCommandEventArgs : EventArgs
    {
    }
    public class DisplayCommandGroupEventArgs : EventArgs
    {
    }
    public static class NamespaceMarker { }
    public class CommandBarButton
    {
    }
    public class CommandBarButtonGroup
    {
    }
    public class CommandBarComboBox
    {
    }
    public class CommandBarComboBoxItem
    {
    }
    public class CommandBarContextPopup
    {
    }
    public class CommandBarControl
    {
    }
    public class CommandBarHeader
    {
    }
    public class CommandBarPopup
    {
    }
    public class CommandBarSeparator
    {
    }
    public class DocumentWindow
    {
    }
    public class GalleryTextPosition
    {
    }
    public class OptionsPageCollection
    {
    }
    public delegate void UpdateCommandUIEventHandler(object sender, UpdateCommandUIEventArgs e);
    public class UIEnvironment
    {
    }
}
