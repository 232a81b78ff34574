/*
 * Groups an online document provider, a gallery popup and folder info into one settable holder.
 */
using ABB.Robotics.RobotStudio.Documents;

namespace ValleTia.StationManagement
{
	internal class OnlineContentUpdate
	{
		public OnlineDocumentProvider Odp { get; set; }

		public ABB.Robotics.RobotStudio.Environment.CommandBarGalleryPopup ProviderGallery { get; set; }

		public FolderInfo FolderInfo { get; set; }
	}
}
