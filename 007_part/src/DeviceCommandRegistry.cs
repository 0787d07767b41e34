/*
 * Maps each DeviceCommands value to the class that describes it, and builds command instances from
 * that map. GetCommandTypes fills a shared static dictionary on its first call. CreateCommand then
 * uses that dictionary to build a fresh instance by reflection for each request. Commands with no
 * entry fall back to a NoParameterCommand, so a caller always gets a table back. To add a command,
 * write its class and add one line to this map.
 */
using System;
using System.Collections.Generic;
using Warehouse.Data;

internal static class DeviceCommandRegistry
{
	/// <summary>
	/// This dictionary is shared by all callers and is filled lazily, so it stays empty until the
	/// first GetCommandTypes call.
	/// </summary>
	private static readonly Dictionary<DeviceCommands, Type> inits = new Dictionary<DeviceCommands, Type>();

	/// <summary>
	/// Returns the live dictionary, not a copy, so any change a caller makes is seen by every later
	/// lookup.
	/// </summary>
	public static Dictionary<DeviceCommands, Type> GetCommandTypes()
	{
		// An empty dictionary is the only sign that the map has not been filled yet.
		// Dictionary.Add throws ArgumentException on a repeated key, so each DeviceCommands value
		// may appear only once below.
		if (inits.Count == 0)
		{
			// The entries mix plain command tables with settings pages, panels and sale scenarios.
			// Every mapped type must derive from DeviceCommandTable and have a public
			// parameterless constructor, or CreateCommand fails for that command.
			inits.Add(DeviceCommands.ResourceNote, typeof(ResourceNoteCommand));
			inits.Add(DeviceCommands.NullableDouble, typeof(NullableDoubleCommand));
			inits.Add(DeviceCommands.IntString, typeof(IntStringCommand));
			inits.Add(DeviceCommands.ControllerOptions, typeof(ControllerOptionsCommand));
			inits.Add(DeviceCommands.EnableSettings, typeof(EnableSettingsPage));
			inits.Add(DeviceCommands.ColumnSettings, typeof(ColumnSettingsPage));
			inits.Add(DeviceCommands.BoolChoice, typeof(BoolChoiceCommand));
			inits.Add(DeviceCommands.IntParameter, typeof(IntParameterCommand));
			inits.Add(DeviceCommands.IntOption, typeof(IntOptionCommand));
			inits.Add(DeviceCommands.BoolSetting, typeof(BoolSettingCommand));
			inits.Add(DeviceCommands.IntParam, typeof(IntParamCommand));
			inits.Add(DeviceCommands.QuantitySettings, typeof(QuantitySettingsPage));
			inits.Add(DeviceCommands.IntString2, typeof(IntStringCommand2));
			inits.Add(DeviceCommands.PrinterIdSettings, typeof(PrinterIdSettingsPage));
			inits.Add(DeviceCommands.PrinterSettings, typeof(PrinterSettingsCommand));
			inits.Add(DeviceCommands.BoolOption, typeof(BoolOptionCommand));
			inits.Add(DeviceCommands.ReceiptOption, typeof(ReceiptOptionCommand));
			inits.Add(DeviceCommands.ToggleOption, typeof(ToggleOptionCommand));
			inits.Add(DeviceCommands.IntOption21, typeof(IntOptionCommand21));
			inits.Add(DeviceCommands.CopiesSettings, typeof(CopiesSettingsPage));
			inits.Add(DeviceCommands.Enable, typeof(EnableCommand));
			inits.Add(DeviceCommands.IntParameter2, typeof(IntParameterCommand2));
			inits.Add(DeviceCommands.IntValue, typeof(IntCommand));
			inits.Add(DeviceCommands.Restriction, typeof(RestrictionCommand));
			inits.Add(DeviceCommands.ReceiptSetup, typeof(ReceiptSetupCommand));
			inits.Add(DeviceCommands.MixedOptions, typeof(MixedOptionsCommand28));
			inits.Add(DeviceCommands.PaymentTypeSettings, typeof(PaymentTypeSettingsPage));
			inits.Add(DeviceCommands.PaymentTypeOption, typeof(PaymentTypeOptionCommand));
			inits.Add(DeviceCommands.ThreeStringParams, typeof(ThreeStringParamsCommand));
			inits.Add(DeviceCommands.TextOptions, typeof(TextOptionsCommand36));
			inits.Add(DeviceCommands.BlankDevice, typeof(BlankDevicePage));
			inits.Add(DeviceCommands.Reserved92, typeof(ReservedCommand92));
			inits.Add(DeviceCommands.TextParam, typeof(TextParamCommand));
			inits.Add(DeviceCommands.TextOption2, typeof(TextOptionCommand2));
			inits.Add(DeviceCommands.StringParam, typeof(StringParamCommand));
			inits.Add(DeviceCommands.PrinterLabelSettings, typeof(PrinterLabelSettingsPage));
			inits.Add(DeviceCommands.BoolCombo, typeof(BoolComboCommand));
			inits.Add(DeviceCommands.StringValue, typeof(StringCommand));
			inits.Add(DeviceCommands.StringParameters, typeof(StringParametersCommand));
			inits.Add(DeviceCommands.StringOption, typeof(StringOptionCommand));
			inits.Add(DeviceCommands.NoArgA, typeof(NoArgCommandA));
			inits.Add(DeviceCommands.IntOptions, typeof(IntOptionsCommand49));
			inits.Add(DeviceCommands.Plain, typeof(PlainCommand));
			inits.Add(DeviceCommands.ReceiptHeaderSettings, typeof(ReceiptHeaderSettingsPage));
			inits.Add(DeviceCommands.Options, typeof(OptionsCommand56));
			inits.Add(DeviceCommands.MixedParameter, typeof(MixedParameterCommand));
			inits.Add(DeviceCommands.DeviceNameSettings, typeof(DeviceNameSettingsPage));
			inits.Add(DeviceCommands.BoolValue, typeof(BoolCommand));
			inits.Add(DeviceCommands.TextLineSettings, typeof(TextLineSettingsPage));
			inits.Add(DeviceCommands.Empty62, typeof(EmptyCommand62));
			inits.Add(DeviceCommands.IntOption64, typeof(IntOptionCommand64));
			inits.Add(DeviceCommands.NullDevice, typeof(NullDeviceCommand65));
			inits.Add(DeviceCommands.Barcode, typeof(BarcodeCommand));
			inits.Add(DeviceCommands.BoolParameter, typeof(BoolParameterCommand));
			inits.Add(DeviceCommands.FiscalOptions, typeof(FiscalOptionsCommand));
			inits.Add(DeviceCommands.CustomerFields, typeof(CustomerFieldsCommand));
			inits.Add(DeviceCommands.TaxDictionary, typeof(TaxDictionaryCommand));
			inits.Add(DeviceCommands.TextOption, typeof(TextOptionCommand));
			inits.Add(DeviceCommands.StringOption2, typeof(StringOptionCommand2));
			inits.Add(DeviceCommands.DictionaryOption, typeof(DictionaryOptionCommand));
			inits.Add(DeviceCommands.DateTimeValue, typeof(DateTimeCommand));
			inits.Add(DeviceCommands.DictionaryParam, typeof(DictionaryParamCommand));
			inits.Add(DeviceCommands.TwoString, typeof(TwoStringCommand));
			inits.Add(DeviceCommands.ReportOptions, typeof(ReportOptionsCommand));
			inits.Add(DeviceCommands.TaxRatePanel, typeof(TaxRateSettingsPanel));
			inits.Add(DeviceCommands.ReceiptFooterSettings, typeof(ReceiptFooterSettingsPage));
			inits.Add(DeviceCommands.TaxRateSettings, typeof(TaxRateSettingsPage));
			// IntOption84 and IntOption85 map to separate classes whose constructors add the same
			// two integer settings with the same label keys.
			inits.Add(DeviceCommands.IntOption84, typeof(IntOptionCommand84));
			inits.Add(DeviceCommands.IntOption85, typeof(IntOptionCommand85));
			inits.Add(DeviceCommands.TextParameter, typeof(TextParameterCommand));
			inits.Add(DeviceCommands.MessageOptions, typeof(MessageOptionsCommand));
			inits.Add(DeviceCommands.Reserved88, typeof(ReservedCommand88));
			inits.Add(DeviceCommands.Empty, typeof(EmptyCommand));
			inits.Add(DeviceCommands.Placeholder90, typeof(PlaceholderCommand90));
			inits.Add(DeviceCommands.FiscalSaleScenario, typeof(FiscalSaleScenario));
			inits.Add(DeviceCommands.FiscalSaleTest, typeof(FiscalSaleTestPage));
			inits.Add(DeviceCommands.AllPaymentTypes, typeof(AllPaymentTypesScenario));
			inits.Add(DeviceCommands.FiscalSalesTest, typeof(FiscalSalesTestCommand));
			inits.Add(DeviceCommands.ManyItems, typeof(ManyItemsScenario));
			// BulkItemSale, FiscalSampleSale, TaxGroupSale, FiscalSale and DailyReports map to
			// classes that add no settings. Instead they override CallObjectHandler to drive a
			// cash receipt printer controller.
			inits.Add(DeviceCommands.BulkItemSale, typeof(BulkItemSaleCommand));
			inits.Add(DeviceCommands.FiscalSampleSale, typeof(FiscalSampleSaleCommand));
			inits.Add(DeviceCommands.TaxGroupSale, typeof(TaxGroupSaleCommand));
			inits.Add(DeviceCommands.FiscalUsnSaleTest, typeof(FiscalUsnSaleTestPage));
			inits.Add(DeviceCommands.FiscalSale, typeof(FiscalSaleCommand));
			inits.Add(DeviceCommands.FiscalSampleSale2, typeof(FiscalSampleSaleCommand2));
			inits.Add(DeviceCommands.FiscalSale2, typeof(FiscalSaleCommand2));
			inits.Add(DeviceCommands.FiscalUsnTest, typeof(FiscalUsnTestCommand));
			inits.Add(DeviceCommands.FiscalUsnScenario, typeof(FiscalUsnScenario));
			inits.Add(DeviceCommands.NonFiscalTest, typeof(NonFiscalTestPage));
			inits.Add(DeviceCommands.RegisterCash, typeof(RegisterCashCommand));
			inits.Add(DeviceCommands.DailyReports, typeof(DailyReportsCommand));
			inits.Add(DeviceCommands.Reserved131, typeof(ReservedCommand131));
			inits.Add(DeviceCommands.NoArgB, typeof(NoArgCommandB));
			inits.Add(DeviceCommands.DoubleParameter, typeof(DoubleParameterCommand));
			inits.Add(DeviceCommands.Numeric, typeof(NumericCommand));
			inits.Add(DeviceCommands.Empty2, typeof(EmptyCommand2));
		}
		return inits;
	}

	/// <summary>
	/// Creates a new instance on each call, so callers never share a table object. For example,
	/// DeviceCommands.BulkItemSale yields a new BulkItemSaleCommand, and a value with no entry
	/// yields a NoParameterCommand.
	/// </summary>
	public static DeviceCommandTable CreateCommand(DeviceCommands command)
	{
		// Calling GetCommandTypes here also ensures the map is filled before the lookup.
		if (!GetCommandTypes().ContainsKey(command))
		{
			return new NoParameterCommand();
		}
		// Activator.CreateInstance runs the parameterless constructor, which is where each command
		// adds its settings and value items. The cast throws InvalidCastException if the mapped
		// type is not a DeviceCommandTable.
		return (DeviceCommandTable)Activator.CreateInstance(GetCommandTypes()[command]);
	}
}
