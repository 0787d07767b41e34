using System.Text;

namespace Warehouse.Business.Exchange
{
	/// <summary>
	/// Where and how an export is written: the file or folder, and the e-mail it is sent with.
	/// </summary>
	public class ExportSettings
	{
		public string FileName { get; set; }
		public string FolderName { get; set; }
		public Encoding Encoding { get; set; }
		/// <summary>Keep the written file; without it the file is only sent and then deleted.</summary>
		public bool ToFile { get; set; } = true;
		public bool OpenFile { get; set; }
		public string Email { get; set; }
		public string EmailSubject { get; set; }
		public string EmailBody { get; set; }
		public bool EmailBodyIsHtml { get; set; }
		/// <summary>Takes the written lines instead of the file, when a caller keeps them elsewhere.</summary>
		public Action<string []> CustomSaveLines { get; set; }
	}
}
