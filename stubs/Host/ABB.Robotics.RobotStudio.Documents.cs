// Host stand-in: types of the host application that the add-in uses.
using System;

namespace ABB.Robotics.RobotStudio.Documents
{
    public class FolderInfo
    {
    }
    public class FileSystemDocumentProvider
    {
    }
    public class ConfigurationDialogEventArgs : EventArgs
    {
    }
    public class FolderEventArgs : EventArgs
    {
    }
    public class DocumentEventArgs : EventArgs
    {
    }
    public class DocumentProvider
    {
    }
    public class ResultEventArgs : EventArgs
    {
    }
    public class DocumentInfo
    {
    }
    public class SearchSpec
    {
    }
    public class BrowseSpec
    {
    }
    public class OnlineDocumentProvider
    {
    }
    public static class NamespaceMarker { }
    public class AnyField
    {
    }
    public class NamedField
    {
    }
    public class PredicateNode
    {
    }
    public class MatchType
    {
    }
    public class DocumentActivatedEventArgs : EventArgs
    {
    }
    public class LocalCopyStatus
    {
    }
    public class SolutionDocumentProvider
    {
    }
    public class RobotAppsDocumentProvider
    {
    }
    public class UrlSubstitution
    {
    }
    public class GalleryStyle
    {
    }
}
