namespace Warehouse.Business.Exchange
{
	/// <summary>
	/// What the exchangers that read or write their own text or XML files have in common: a
	/// file, no folder, no custom widget. Their id is their class name.
	/// </summary>
	public abstract class TextFileExchanger
	{
		public string ExchangeId => GetType ().Name;
		public string DefaultFileName => null;
		public bool UsesFolder => false;
		public bool AllowExportedFileOpen => true;
		public bool AllowFileFormat => true;
		public bool UsesEmail => false;
		public bool UsesEmailMessage => false;
		public string Separator => ";";

		public object GetCustomWidget (DataExchangeSet data)
		{
			return null;
		}
	}

	/// <summary>
	/// An exporter that writes the file it is given, and beside it the files of the data it refers to.
	/// </summary>
	public abstract class TextFileExporter : TextFileExchanger
	{
		public void Export (ExportSettings settings, DataExchangeSet exportData)
		{
			Export (settings.FileName, settings.ToFile, settings.Email, settings.EmailSubject, exportData);
		}

		public abstract void Export (string file, bool toFile, string email, string emailSubject, DataExchangeSet exportData);
	}

	/// <summary>
	/// An importer that reads the rows of its file as text columns for the caller to map.
	/// </summary>
	public abstract class TextFileImporter : TextFileExchanger
	{
		public bool UsesPropertyMap => true;
		public bool UsesEncoding => false;

		public string [] GetDataHeaders (ImportSettings settings)
		{
			return GetDataHeaders (settings.FileName);
		}

		public void ImportWithPropertyMap (ImportSettings settings, out string [] [] data)
		{
			Import (settings.FileName, out data);
		}

		public void Import (ImportSettings settings, out object [] data)
		{
			throw new NotSupportedException ();
		}

		public abstract string [] GetDataHeaders (string file);

		public abstract void Import (string file, out string [] [] data);
	}
}
