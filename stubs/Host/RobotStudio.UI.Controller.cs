// Host stand-in: types of the host application that the add-in uses.
using System;

namespace RobotStudio.UI.Controller
{
    public class SelectRobotWareComboBox
    {
    }
    public static class NamespaceMarker { }
}
