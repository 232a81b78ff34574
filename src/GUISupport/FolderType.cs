namespace ValleTia.GUISupport
{
    /// <summary>
    /// Kinds of document folders known to AppConfiguration.GetDocumentFolder.
    /// </summary>
    public enum FolderType
    {
        Personal,
        Documents,
        RobotStudio,
        UserProject,
        Station,
        StationSubDirectory,
        Library,
        MyLibrary,
        CAD,
        MyGeometry,
        CustomSoftware,
        UserProgram,
        Cache
    }
}
