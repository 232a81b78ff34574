// Host stand-in: types of the host application that the add-in uses.
using System;

namespace ABB.Robotics.RobotStudio
{
    public class SelectionEventArgs : EventArgs
    {
    }
    public class Project
    {
    }
    public class ProjectFileEventArgs : EventArgs
    {
    }
    public class ScreenRecorderFileFormat
    {
    }
    public class ProjectObject
    {
    }
    public class SectionChangedEventArgs : EventArgs
    {
    }
    public class ProjectVersionEventArgs : EventArgs
    {
    }
    public class AutoSaveAvailableEventArgs : EventArgs
    {
    }
    public class ProjectFileLockedEventArgs : EventArgs
    {
    }
    public class ReferencedProjectFileNotFoundEventArgs : EventArgs
    {
    }
    public class ReferencedProjectFileNotSameEventArgs : EventArgs
    {
    }
    public class OpenStationEventArgs : EventArgs
    {
    }
    public class ProjectObjectChangedEventArgs : EventArgs
    {
    }
    public class ProjectObjectPropertyChangedEventArgs : EventArgs
    {
    }
    public class ExceptionEventArgs : EventArgs
    {
    }
    public static class NamespaceMarker { }
    public class Selection
    {
    }
    public class Options
    {
    }
    public class Logger
    {
    }
    public class AttributeCollection
    {
    }
    public class CompressorInfo
    {
    }
    public class ExceptionLogMessage
    {
    }
    public class LogMessage
    {
    }
    public class LogMessageActivatedEventArgs : EventArgs
    {
    }
    public delegate void ProjectObjectChangedEventHandler(object sender, ProjectObjectChangedEventArgs e);
    public delegate void SectionChangedEventHandler(object sender, SectionChangedEventArgs e);
    public class BuiltinQuantity
    {
    }
    public class DocumentHistoryEntry
    {
    }
    public delegate void ExceptionEventHandler(object sender, ExceptionEventArgs e);
    public class ScreenRecorder
    {
    }
    public class Solution
    {
    }
}
