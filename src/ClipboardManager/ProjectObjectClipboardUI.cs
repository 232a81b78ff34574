using System.Windows.Forms;
using ABB.Robotics.RobotStudio.Environment;
using ValleTia.StationManagement.Clipboard;

namespace ValleTia.ClipboardManager
{
    /// <summary>
    /// This class contains shared ClipboardManager function that incorporates ClipboardManager UI-components
    /// Ideally these function only should be called by Copy/Cut/Paste classes.
    /// </summary>
    internal class ProjectObjectClipboardUI
    {
        /// <summary>
        /// Displays the UI related to Delete Target Paste Option dialog (where user can specify "Delete" or "Delete in All Instructions".
        /// </summary>
        internal static DialogResult ConfirmDeleteTargetDialog()
        {
            string caption = ClipboardRes.CONFIRM_DELETE_TARGET_TITLE;
            string msg1 = ClipboardRes.CONFIRM_DELETE_TARGET_MESSAGE;
            string msg2 = ClipboardRes.CONFIRM_DELETE_MESSAGE;

            // Display message
            return MessageBox.Show(UIEnvironment.MainWindow, msg1 + "\n" + msg2, caption, MessageBoxButtons.YesNo,
                                   MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);

        }

        /// <summary>
        /// Displays the Dialog: Yes,No,Cancel dialog: The procedure is embedded within a "BeginUndoStep" 
        /// prior to the Delete of WorkObject.
        /// Depending on the user alternative the deletion follows one of these paths
        /// - Yes -> repositioning by Undo, followed by a Delete and an EndUndoStep.
        /// - No -> cancel undo step and follow the Delete Path to EndUndoStep.
        /// - Cancel -> cancel the undo step allreaady at this stage.
        /// </summary>
        internal static DialogResult DialogRepositionTargetAfterWobjDelete(string name, bool instructionsModified, bool targetsMoved)
        {
            // Nothing changed, so no dialog is shown and the caller treats it as No.
            if (!instructionsModified && !targetsMoved)
                return DialogResult.No;

            string strMsg = string.Empty;
            if (instructionsModified)
                strMsg = ClipboardRes.INSTRUCTIONS_CHANGED_TO_WOBJ0;
            if (targetsMoved)
            {
                if (instructionsModified)
                    strMsg += System.Environment.NewLine;
                // Targets moved adds a blank line and the reposition question, which switches the
                // dialog to Yes/No.
                strMsg += ClipboardRes.TARGETS_MOVED_TO_WOBJ0 + System.Environment.NewLine + System.Environment.NewLine + ClipboardRes.REPOS_UNNAMED_OBJECTS_QUESTION;

            }
            // Without moved targets this is only an information box with OK.
            MessageBoxButtons buttons = targetsMoved ? MessageBoxButtons.YesNo : MessageBoxButtons.OK;
            MessageBoxIcon icon = targetsMoved ? MessageBoxIcon.Question : MessageBoxIcon.Information;
            string caption = targetsMoved ? ClipboardRes.REPOS_TITLE : ClipboardRes.CONFIRM_OBJECT_DELETE_TITLE;
            DialogResult result = MessageBox.Show(strMsg, caption, buttons, icon);
            // OK from the information box is reported as No so callers see only Yes or No.
            if (result != DialogResult.OK)
                return result;
            else
                return DialogResult.No;

        }
    
    }
}
