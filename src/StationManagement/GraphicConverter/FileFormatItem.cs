
/*
 * Combo entry for one export format; ToString supplies the displayed caption.
 */
namespace ValleTia.StationManagement.GraphicConverter
{
	class FileFormatItem
	{
		public string Caption { get; set; }
		public string Filter { get; set; }
		public string DefaultExt { get; set; }

		public override string ToString()
		{
			return Caption;
		}
	}
}
