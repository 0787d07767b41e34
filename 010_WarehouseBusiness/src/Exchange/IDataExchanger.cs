namespace Warehouse.Business.Exchange
{
	/// <summary>
	/// A file format that data can be exported to or imported from. The exchangers register at
	/// /Warehouse/Business/Exchange and the program offers them by ExchangeType.
	/// </summary>
	[Mono.Addins.TypeExtensionPoint ("/Warehouse/Business/Exchange")]
	public interface IDataExchanger
	{
		string ExchangeId { get; }
		string ExchangeType { get; }
		string [] FileMasks { get; }
		string DefaultFileExtension { get; }
		string DefaultFileName { get; }
		bool IsAvailable { get; }
		bool UsesFile { get; }
		bool UsesFolder { get; }
		bool AllowExportedFileOpen { get; }
		bool AllowFileFormat { get; }
		bool UsesEmail { get; }
		bool UsesEmailMessage { get; }
		string Separator { get; }

		object GetCustomWidget (DataExchangeSet data);

		/// <summary>Whether the exchanger handles data of the given entity type.</summary>
		bool SupportsType (Type type);
	}

	public interface IDataExporter : IDataExchanger
	{
		void Export (ExportSettings settings, DataExchangeSet exportData);
	}

	public interface IDataImporter : IDataExchanger
	{
		/// <summary>True when the rows come as text columns that the caller maps to properties by the headers.</summary>
		bool UsesPropertyMap { get; }
		bool UsesEncoding { get; }

		string [] GetDataHeaders (ImportSettings settings);

		void ImportWithPropertyMap (ImportSettings settings, out string [] [] data);

		void Import (ImportSettings settings, out object [] data);
	}
}
