using System.Collections.Generic;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.GUISupport.Clipboard;

namespace ValleTia.ClipboardManager
{
	/// <summary>
	/// Implements IEditRenameAction and IEditAction for ConveyorConnection
	/// </summary>
	public class ConveyorConnectionHandler : IEditRenameAction, IEditAction
	{
		# region IEditRenameAction members

		public bool CanRename(object obj)
		{
			// Conveyor connections can always be renamed.
			return true;
		}

		#endregion
		
		#region IEditAction parts

		/// <summary>
		/// Checks whether it is allowed to paste the selected objects to passed target
		/// </summary>
		/// <param name="objectsToPaste">Contains the objects to paste (not used)</param>
		/// <param name="pasteTarget">The paste target passed from client</param>
		/// <param name="pasteInfo">Information about paste behaviour (not used)</param>
		/// <returns>Always false, conveyor connections cannot be pasted</returns>
		public bool CanPaste(System.Collections.Generic.List<PasteObjectData> objectsToPaste, object pasteTarget, PasteInfo pasteInfo)
		{
			return false;
		}

		/// <summary>
		/// Does nothing, conveyor connections cannot be pasted
		/// </summary>
		/// <param name="objectsToPaste">Contains the objects to paste (not used)</param>
		/// <param name="pasteTarget">The paste target passed from client</param>
		/// <param name="pasteInfo">Information about paste behaviour (not used)</param>
		public void Paste(System.Collections.Generic.List<PasteObjectData> objectsToPaste, object pasteTarget, PasteInfo pasteInfo)
		{
		}

		#endregion

		#region IDeleteAction parts

        public bool CanDelete(List<object> objectsToDelete)
        {
            // Deletion is always allowed; every item passed to Delete must be a ConveyorConnection
            // or the cast throws.
            return true;
        }

        public void Delete(bool isMoving, List<object> objectsToDelete)
        {
            // The isMoving flag is not used, so a move deletes the connection just like a delete.
            foreach (object obj in objectsToDelete)
            {
                Delete((ConveyorConnection)obj);
            }
        }
		
        void Delete(ConveyorConnection connection)
        {
            //connection is deleted by conveyor.
            (connection.Parent as Conveyor).Layout.ConveyorConnections.Remove(connection);
		}

        # endregion
	}
}
