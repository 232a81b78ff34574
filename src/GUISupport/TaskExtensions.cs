using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ValleTia.GUISupport
{
    /// <summary>
    /// Waiting for a task on the user interface thread while its messages are still handled,
    /// so continuations posted to that thread can run.
    /// </summary>
    public static class TaskExtensions
    {
        public static void PumpingWait(this Task task)
        {
            Pump(task);
            task.GetAwaiter().GetResult();
        }

        public static T PumpingResult<T>(this Task<T> task)
        {
            Pump(task);
            return task.GetAwaiter().GetResult();
        }

        private static void Pump(Task task)
        {
            bool uiThread = SynchronizationContext.Current is WindowsFormsSynchronizationContext;
            while (!task.IsCompleted)
            {
                if (uiThread)
                    Application.DoEvents();
                task.Wait(10);
            }
        }
    }
}
