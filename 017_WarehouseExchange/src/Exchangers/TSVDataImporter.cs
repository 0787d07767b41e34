/*
 * Tab-separated flavour of SVDataImporter, registered with Mono.Addins; all parsing happens in the
 * base class.
 */
namespace Warehouse.Exchange.Exchangers
{
	[Mono.Addins.Extension("/Warehouse/Business/Exchange")]
	class TSVDataImporter : SVDataImporter
	{
		public TSVDataImporter()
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
				// Only .tsv is listed here, while the exporter also accepts .tab.
				return new[] { "*.tsv" };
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
		/// The base ReadLine splits on the first character of this string, here a tab.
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
