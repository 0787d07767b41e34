namespace Warehouse.Presentation.OS
{
	/// <summary>A named set of file masks ("*.json") a file chooser offers.</summary>
	public class FileChooserFilter
	{
		public string Name { get; set; }

		public string [] FileMasks { get; set; } = new string [0];
	}
}
