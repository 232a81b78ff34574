// Namespaces that files of this add-in import but take no type from.
namespace ValleTia.MathMX { }
namespace ValleTia.MechanismModeler { }
namespace ValleTia.ProjectManagement { }
namespace ValleTia.RobApiExtensions { }
namespace ValleTia.StationLogic.Extensions { }
