/*
 * Declares a comma-separated SVDataImporter variant with id CLSV, registered at the business
 * exchange extension path.
 */
using Warehouse.Business;

namespace Warehouse.Exchange.Exchangers
{
	[Mono.Addins.Extension("/Warehouse/Business/Exchange")]
	internal class CLSVDataImporter : SVDataImporter
	{
		public CLSVDataImporter() { }

		#region Properties

		public override string ExchangeId
		{
			get { return "CLSV"; }
		}

		public override string ExchangeType
		{
			get { return Translator.GetString("CLSV"); }
		}

		/// <summary>
		/// Only *.bsv is offered here, while the CLSV exporter also offers *.txt.
		/// </summary>
		public override string[] FileMasks
		{
			get { return new[] { "*.bsv" }; }
		}

		public override string DefaultFileExtension
		{
			get { return ".bsv"; }
		}

		public override string Separator
		{
			get { return ","; }
		}

		#endregion
	}
}
