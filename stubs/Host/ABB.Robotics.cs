// Host stand-in: a host namespace the add-in imports but takes no type from; the marker type keeps it in the assembly.
namespace ABB.Robotics
{
    public static class NamespaceMarker { }
}
