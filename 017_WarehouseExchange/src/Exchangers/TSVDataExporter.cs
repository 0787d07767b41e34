/*
 * Tab-separated flavour of SVDataExporter, registered with Mono.Addins; the base class does all
 * the writing.
 */
namespace Warehouse.Exchange.Exchangers
{
	[Mono.Addins.Extension("/Warehouse/Business/Exchange")]
	class TSVDataExporter : SVDataExporter
	{
		public TSVDataExporter()
		{
		}

		#region IDataExchanger implementation
		public override string ExchangeId
		{
			get
			{
				return "TSV";
			}
		}

		public override string ExchangeType
		{
			get
			{
				return Warehouse.Business.Translator.GetString("TSV");
			}
		}

		/// <summary>
		/// Mask of used files
		/// </summary>
		public override string[] FileMasks
		{
			get
			{
				// Both masks are accepted, but new files default to .tsv.
				return new[] { "*.tsv", "*.tab" };
			}
		}

		/// <summary>
		/// Default extension to add to selected filename
		/// </summary>
		public override string DefaultFileExtension
		{
			get
			{
				return ".tsv";
			}
		}

		#endregion

		/// <summary>
		/// The base exporter quotes any field that contains a tab.
		/// </summary>
		public override string Separator
		{
			get
			{
				return "\t";
			}
		}
	}
}
