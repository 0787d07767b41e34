/*
 * Holds the barcode printer's per-workstation settings as an add-in to the business configuration.
 * Each property keeps its value in a private field and routes writes through SetClassConfig for
 * strings or SetValueConfig for the bool and enum values, passing its own property name. The
 * ConfigurationMember attribute gives each setting its default text and database key. Addin and
 * GetAddin look up the instance registered under this type in a provider's Addins.
 * LimitationWarningDisplayed is a plain static flag with no attribute.
 */
using Mono.Addins;
using Warehouse.Business;

[Extension("/Warehouse/Business/Config")]
internal sealed class BarcodePrinterConfig : ConfigurationBase, IConfigurationAddin
{
	private string lastSheet;
	
	/// <summary>
	/// The empty default text means a new workstation starts with no remembered sheet; the string
	/// settings after it use the same empty default.
	/// </summary>
	[ConfigurationMember("", DbKey = "BarcodePrinterLastSheet", MigrateToDb = true, PerWorkstation = true)]
	public string LastSheet
	{
		get
		{
			return lastSheet;
		}
		set
		{
			SetClassConfig(ref lastSheet, value, "LastSheet");
		}
	}
	
	private string lastLabel;
	
	[ConfigurationMember("", DbKey = "BarcodePrinterLastLabel", MigrateToDb = true, PerWorkstation = true)]
	public string LastLabel
	{
		get
		{
			return lastLabel;
		}
		set
		{
			SetClassConfig(ref lastLabel, value, "LastLabel");
		}
	}
	
	private string barcodePrinter;
	
	[ConfigurationMember("", DbKey = "BarcodePrinterPrinter", MigrateToDb = true, PerWorkstation = true)]
	public string BarcodePrinter
	{
		get
		{
			return barcodePrinter;
		}
		set
		{
			SetClassConfig(ref barcodePrinter, value, "BarcodePrinter");
		}
	}
	
	private bool useDefaultPrinter;
	
	/// <summary>
	/// The default is given as the text "true", so a workstation with no saved value starts out
	/// using the default printer.
	/// </summary>
	[ConfigurationMember("true", DbKey = "BarcodePrinterUseDefaultPrinter", MigrateToDb = true, PerWorkstation = true)]
	public bool UseDefaultPrinter
	{
		get
		{
			return useDefaultPrinter;
		}
		set
		{
			SetValueConfig(ref useDefaultPrinter, value, "UseDefaultPrinter");
		}
	}
	
	private AskDialogState askBeforeBarcodeGeneration;
	
	[ConfigurationMember("NotSaved", DbKey = "BarcodePrinterAskBeforeBarcodeGeneration", MigrateToDb = true, PerWorkstation = true)]
	public AskDialogState AskBeforeBarcodeGeneration
	{
		get
		{
			return askBeforeBarcodeGeneration;
		}
		set
		{
			SetValueConfig(ref askBeforeBarcodeGeneration, value, "AskBeforeBarcodeGeneration");
		}
	}
	
	private AskDialogState askToPrintOnItemSalePriceChange;
	
	/// <summary>
	/// Unlike most settings here, this attribute and the next one leave MigrateToDb unset.
	/// </summary>
	[ConfigurationMember("No", DbKey = "BarcodePrinterAskToPrintOnItemSalePriceChange", PerWorkstation = true)]
	public AskDialogState AskToPrintOnItemSalePriceChange
	{
		get
		{
			return askToPrintOnItemSalePriceChange;
		}
		set
		{
			SetValueConfig(ref askToPrintOnItemSalePriceChange, value, "AskToPrintOnItemSalePriceChange");
		}
	}
	
	private DefaultQuantityValue defaultQttyForBarcodes;
	
	[ConfigurationMember("OriginalInOperation", DbKey = "BarcodePrinterDefaultQttyForBarcodes", PerWorkstation = true)]
	public DefaultQuantityValue DefaultQttyForBarcodes
	{
		get
		{
			return defaultQttyForBarcodes;
		}
		set
		{
			SetValueConfig(ref defaultQttyForBarcodes, value, "DefaultQttyForBarcodes");
		}
	}
	
	private string lastBarcodeTemplateExportFolder;
	
	[ConfigurationMember("", DbKey = "BarcodePrinterLastBarcodeTemplateExportFolder", MigrateToDb = true, PerWorkstation = true)]
	public string LastBarcodeTemplateExportFolder
	{
		get
		{
			return lastBarcodeTemplateExportFolder;
		}
		set
		{
			SetClassConfig(ref lastBarcodeTemplateExportFolder, value, "LastBarcodeTemplateExportFolder");
		}
	}

	public static BarcodePrinterConfig Addin
	{
		get
		{
			// Both casts throw InvalidCastException if the application configuration is not a
			// ConfigurationProvider, or if the entry stored under this type is not a
			// BarcodePrinterConfig.
			return (BarcodePrinterConfig) ((ConfigurationProvider) BusinessDomain.AppConfiguration).Addins [typeof(BarcodePrinterConfig)];
		}
	}

	public static BarcodePrinterConfig GetAddin(ConfigurationHolder provider)
	{
		return (BarcodePrinterConfig)provider.Addins[typeof(BarcodePrinterConfig)];
	}
	
	/// <summary>
	/// The flag is static and has no ConfigurationMember attribute, so all instances share it and
	/// it is kept only in memory for the life of the process.
	/// </summary>
	private static bool limitationWarningDisplayed;

	public static bool LimitationWarningDisplayed {
		get {
			return limitationWarningDisplayed;
		}
		set {
			limitationWarningDisplayed = value;
		}
	}
}
