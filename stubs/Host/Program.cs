// Host stand-in: the host's start; builds the main window, loads the add-in and runs the message loop.
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;

namespace Host
{
    public static class Program
    {
        public const string AddInFile = "ValleTia.dll";
        public const string AddInEntryType = "ValleTia.StationManagement.StationManager";
        public const string AddInEntryMethod = "Initialize";

        /// <summary>The loaded add-in assembly; null until Start has loaded it.</summary>
        public static Assembly AddIn { get; private set; }

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(Start());
        }

        /// <summary>
        /// Builds the main window, loads the add-in from this program's folder and initializes it
        /// as the host loads an add-in; everything Main does before the message loop.
        /// </summary>
        public static Form Start()
        {
            var main = new MainWindow();
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += (s, e) => HostEvents.Report("Unhandled", e.Exception);

            string folder = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            string path = Path.Combine(folder, AddInFile);
            try
            {
                AddIn = Assembly.LoadFrom(path);
                Type entry = AddIn.GetType(AddInEntryType, true);
                MethodInfo init = entry.GetMethod(AddInEntryMethod, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, Type.EmptyTypes, null);
                if (init == null)
                    throw new MissingMethodException(AddInEntryType, AddInEntryMethod);
                init.Invoke(null, null);
                Logger.AddMessage(new LogMessage("Add-in loaded: " + path, LogMessageSeverity.Information));
            }
            catch (Exception ex)
            {
                HostEvents.Report("Loading " + path, (ex as TargetInvocationException)?.InnerException ?? ex);
            }
            Cursor.Current = Cursors.Default;
            return main;
        }
    }
}
