using System.Threading.Tasks;

namespace ValleTia.GUISupport
{
    public interface IDialogPageAsync : IDialogPageBase
    {
        /// <summary>
        /// Applies the page; false keeps the dialog open.
        /// </summary>
        Task<bool> ApplyAsync();

        /// <summary>
        /// True when the dialog stays open until ApplyAsync has finished.
        /// </summary>
        bool WaitForApply { get; }
    }
}
