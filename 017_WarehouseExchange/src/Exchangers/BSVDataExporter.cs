/*
 * Declares a semicolon-separated SVDataExporter variant with id BSV and default extension .bsv;
 * apart from its id and display name it matches CSVDataExporter.
 */
using Warehouse.Business;

namespace Warehouse.Exchange.Exchangers
{
	[Mono.Addins.Extension("/Warehouse/Business/Exchange")]
	internal class BSVDataExporter : SVDataExporter
	{
		public BSVDataExporter() { }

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
		/// Semicolon, while the CLSV variants use a comma.
		/// </summary>
		public override string Separator
		{
			get { return ";"; }
		}

		#endregion
	}
}
