using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio.Environment;

namespace ValleTia.EnvironmentAPI
{
    /// <summary>
    /// Runs commands later, from the user interface thread's message loop.
    /// </summary>
    public static class EventDispatcher
    {
        /// <summary>
        /// Raises the button's command once the current event has been handled. The task
        /// completes when the command's handlers have.
        /// </summary>
        public static Task RaiseExecuteCommandAsync(CommandBarButton button, ExecuteCommandReason reason, object parameter)
        {
            Form main = UIEnvironment.MainWindow;
            if (main == null || !main.IsHandleCreated)
                return button.Raise(reason);

            TaskCompletionSource<Task> raised = new TaskCompletionSource<Task>();
            main.BeginInvoke(new Action(() =>
            {
                try
                {
                    raised.SetResult(button.Raise(reason));
                }
                catch (Exception ex)
                {
                    raised.SetException(ex);
                }
            }));
            return raised.Task.Unwrap();
        }
    }
}
