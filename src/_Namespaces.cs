// TEMP: namespaces still without types
namespace ValleTia.AppFramework { }
namespace ValleTia.AttachmentManager { }
namespace ValleTia.Controller { }
namespace ValleTia.ElementCommands { }
namespace ValleTia.ElementToolControls { }
namespace ValleTia.EnvironmentAPI { }
namespace ValleTia.MathMX { }
namespace ValleTia.MechanismModeler { }
namespace ValleTia.ObjectToolControls { }
namespace ValleTia.ProjectManagement { }
namespace ValleTia.RobApiExtensions { }
namespace ValleTia.StationLogic { }
namespace ValleTia.StationLogic.Extensions { }
namespace ValleTia.StudioAppFramework { }
