// Host stand-in: types of the host application that the add-in uses.
using System;

namespace ABB.Robotics.RobotStudio.Stations
{
    public class GraphicComponent
    {
    }
    public class RsJointTarget
    {
    }
    public class Mechanism
    {
    }
    public class Station
    {
    }
    public class RsIrc5Controller
    {
    }
    public class DetailLevels
    {
    }
    public class MeshPart
    {
    }
    public class GraphicComponentCollection
    {
    }
    public class GraphicExportSettings
    {
    }
    public class GenericGraphicExportSettings
    {
    }
    public class CollisionSet
    {
    }
    public class ConveyorConnection
    {
    }
    public class Frame
    {
    }
    public class Body
    {
    }
    public class RsInstruction
    {
    }
    public class RsPathProcedure
    {
    }
    public class RsTask
    {
    }
    public class RsToolData
    {
    }
    public class RsWorkObject
    {
    }
    public class GraphicConverter
    {
    }
    public class Part
    {
    }
    public class Conveyor
    {
    }
    public class MotionType
    {
    }
    public class RsMoveInstruction
    {
    }
    public class ConfigurationStatus
    {
    }
    public class RsTarget
    {
    }
    public class RsRobTarget
    {
    }
    public interface IHasGraphicComponents
    {
    }
    public static class NamespaceMarker { }
    public class Attachment
    {
    }
    public class Camera
    {
    }
    public class ClipPlane
    {
    }
    public class ConveyorObject
    {
    }
    public class ConveyorObjectPrototype
    {
    }
    public class ConveyorObjectSource
    {
    }
    public class Face
    {
    }
    public class GeoImportOptions
    {
    }
    public class GeoPart
    {
    }
    public class GraphicComponentGroup
    {
    }
    public class GraphicComponentLibrary
    {
    }
    public class GroupMechanismLink
    {
    }
    public interface IHasFrames
    {
    }
    public interface IHasTransform
    {
    }
    public interface IMechanismLink
    {
    }
    public class Light
    {
    }
    public class Markup
    {
    }
    public class PartMechanismLink
    {
    }
    public class PointCloud
    {
    }
    public class ProjectObjectTag
    {
    }
    public class RsActionInstruction
    {
    }
    public class RsDataDeclaration
    {
    }
    public class RsInstructionArgument
    {
    }
    public class RsMechanicalUnit
    {
    }
    public class RsMoveInstructionDescription
    {
    }
    public class RsPathCallInstruction
    {
    }
    public class SimulationState
    {
    }
    public class SmartComponent
    {
    }
    public class TaskSimulationConfiguration
    {
    }
    public class TrigValidity
    {
    }
    public class Wire
    {
    }
    public class ScreenshotOptions
    {
    }
    public class Cable
    {
    }
    public class RigidBodyInformation
    {
    }
    public class LibraryCompiler
    {
    }
    public class ProjectDocument
    {
    }
}
