namespace ValleTia.GUISupport
{
    /// <summary>
    /// Feature level the application runs at; read from the appSetting "FeatureLevel".
    /// </summary>
    public enum FeatureLevel
    {
        Free,
        Basic,
        Full,
        Simulation,
        RobotStudioWithPowerPac,
        Admin,
        Internal,
        Debug
    }
}
