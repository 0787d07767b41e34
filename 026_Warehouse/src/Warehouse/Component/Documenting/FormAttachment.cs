namespace Warehouse.Component.Documenting
{
	/// <summary>
	/// A file a form carries with it, such as a picture it shows: its key in the form, its format
	/// (the file extension) and its bytes. Id is the stored record's, when it comes from one.
	/// </summary>
	public class FormAttachment
	{
		public long Id { get; set; }
		public string Key { get; set; }
		public string Format { get; set; }
		public byte [] Data { get; set; }
	}
}
