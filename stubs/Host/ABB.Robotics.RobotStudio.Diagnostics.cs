// Host stand-in: the host's application log (exceptions and information for diagnosis).
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ABB.Robotics.RobotStudio.Diagnostics
{

    /// <summary>
    /// Logs exceptions and information: every entry is traced and kept; exceptions shown to the
    /// user also go to the output window.
    /// </summary>
    public static class ApplicationLogger
    {
        private static readonly List<string> s_entries = new List<string>();
        private static readonly HashSet<string> s_loggedOnce = new HashSet<string>();

        public static string[] Entries
        {
            get { lock (s_entries) return s_entries.ToArray(); }
        }

        public static void LogInfo(string message)
        {
            Write("Info: " + message);
        }

        public static void LogException(Exception ex)
        {
            LogException(ex, true);
        }

        public static void LogException(Exception ex, bool showInOutput)
        {
            Write("Exception: " + ex);
            if (showInOutput)
                Logger.AddMessage(new ExceptionLogMessage(ex.Message, ex));
        }

        public static void LogException(string message, Exception ex)
        {
            LogException(message, ex, true);
        }

        public static void LogException(string message, Exception ex, bool showInOutput)
        {
            Write("Exception: " + message + ": " + ex);
            if (showInOutput)
                Logger.AddMessage(new ExceptionLogMessage(message, ex));
        }

        /// <summary>Logs an exception only the first time one of its type and message occurs.</summary>
        public static void LogExceptionOnce(Exception ex, bool showInOutput)
        {
            string key = ex.GetType().FullName + ":" + ex.Message;
            lock (s_loggedOnce)
            {
                if (!s_loggedOnce.Add(key))
                    return;
            }
            LogException(ex, showInOutput);
        }

        private static void Write(string entry)
        {
            lock (s_entries)
                s_entries.Add(entry);
            Trace.WriteLine(entry);
        }
    }
}
