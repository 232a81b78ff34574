// Host stand-in: types of the host application that the add-in uses.
using System;

namespace ABB.Robotics.RobotStudio.Stations.Forms
{
    public class GraphicControl
    {
    }
    public static class NamespaceMarker { }
    public class NumericTextBox
    {
    }
    public class GraphicDetailLevel
    {
    }
}
