namespace Warehouse.Business.Exchange
{
	/// <summary>The name an export proposes for its file, without the extension.</summary>
	public class FileNameFormat
	{
		public string Format { get; }

		public FileNameFormat (string format)
		{
			Format = format;
		}

		public override string ToString ()
		{
			return Format;
		}
	}
}
