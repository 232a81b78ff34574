// Host stand-in: types of the host application that the add-in uses.
using System;

namespace RobotStudio.API.Internal
{
    public class DistributionPackage
    {
    }
    public class PackAndGoResult
    {
    }
    public class PackAndGoLibraryCopyOptions
    {
    }
    public interface IUnpackData
    {
    }
    public static class NamespaceMarker { }
    public interface IApiPackAndGoService
    {
    }
    public class Environment
    {
    }
    public class AcisSettings
    {
    }
    public class AcisVersion
    {
    }
    public class CatiaSettings
    {
    }
    public class CatiaVersion
    {
    }
    public class PhysicsConstraint
    {
    }
    public class AcisObjectManager
    {
    }
    public class ApiServices
    {
    }
    public class FileServices
    {
    }
    public interface IGeometryObject
    {
    }
}
