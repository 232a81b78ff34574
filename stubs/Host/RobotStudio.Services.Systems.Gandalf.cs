// Host stand-in: types of the host application that the add-in uses.
using System;

namespace RobotStudio.Services.Systems.Gandalf
{
    public static class NamespaceMarker { }
    public class DistributionPackageNotAvailableException
    {
    }
    public class PackageInstallationResult
    {
    }
    public class RpkInfo
    {
    }
    public class SystemFromBackupSpecificationGandalf
    {
    }
}
