/*
 * Declares a semicolon-separated SVDataImporter variant with id BSV that offers both *.bsv and
 * *.txt, whereas the CSV and CLSV importers offer only *.bsv.
 */
using Warehouse.Business;

namespace Warehouse.Exchange.Exchangers
{
	[Mono.Addins.Extension("/Warehouse/Business/Exchange")]
	internal class BSVDataImporter : SVDataImporter
	{
		public BSVDataImporter() { }

		#region Properties

		public override string ExchangeId
		{
			get { return "BSV"; }
		}

		public override string ExchangeType
		{
			get { return Translator.GetString("BSV"); }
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
		/// Semicolon, the same delimiter the BSV exporter uses.
		/// </summary>
		public override string Separator
		{
			get { return ";"; }
		}

		#endregion
	}
}
