/*
 * Declares a semicolon-separated SVDataExporter variant with id CSV; its default extension is
 * .bsv, and its masks and separator match BSVDataExporter.
 */
using Warehouse.Business;

namespace Warehouse.Exchange.Exchangers
{
	[Mono.Addins.Extension("/Warehouse/Business/Exchange")]
	internal class CSVDataExporter : SVDataExporter
	{
		public CSVDataExporter() { }

		#region Properties

		public override string ExchangeId
		{
			get { return "CSV"; }
		}

		public override string ExchangeType
		{
			get { return Translator.GetString("CSV"); }
		}

		public override string[] FileMasks
		{
			get { return new[] { "*.bsv", "*.txt" }; }
		}

		public override string DefaultFileExtension
		{
			get { return ".bsv"; }
		}

		/// <summary>
		/// Semicolon, matching BSV rather than the comma used by CLSV.
		/// </summary>
		public override string Separator
		{
			get { return ";"; }
		}

		#endregion
	}
}
