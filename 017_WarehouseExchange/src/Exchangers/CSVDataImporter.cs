/*
 * Declares a semicolon-separated SVDataImporter variant with id CSV that offers only the *.bsv
 * mask and the .bsv default extension.
 */
using Warehouse.Business;

namespace Warehouse.Exchange.Exchangers
{
	[Mono.Addins.Extension("/Warehouse/Business/Exchange")]
	internal class CSVDataImporter : SVDataImporter
	{
		public CSVDataImporter() { }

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
			get { return new[] { "*.bsv" }; }
		}

		public override string DefaultFileExtension
		{
			get { return ".bsv"; }
		}

		/// <summary>
		/// The same semicolon the CSV exporter writes with.
		/// </summary>
		public override string Separator
		{
			get { return ";"; }
		}

		#endregion
	}
}
