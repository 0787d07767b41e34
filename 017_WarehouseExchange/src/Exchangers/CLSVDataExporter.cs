/*
 * Declares a comma-separated SVDataExporter variant with id CLSV; it shares the *.bsv and *.txt
 * masks and the .bsv default extension with the BSV and CSV exporters.
 */
using Warehouse.Business;

namespace Warehouse.Exchange.Exchangers
{
	[Mono.Addins.Extension("/Warehouse/Business/Exchange")]
	internal class CLSVDataExporter : SVDataExporter
	{
		public CLSVDataExporter() { }

		#region Properties

		public override string ExchangeId
		{
			get { return "CLSV"; }
		}

		public override string ExchangeType
		{
			get { return Translator.GetString("CLSV"); }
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
		/// Comma, unlike the semicolon used by BSV and CSV.
		/// </summary>
		public override string Separator
		{
			get { return ","; }
		}

		#endregion
	}
}
