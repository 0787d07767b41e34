using Warehouse.Business;
using Warehouse.Data;

/// <summary>
/// A single free-text setting.
/// </summary>
internal sealed class StringOptionCommand : DeviceCommandTable
{
	/// <summary>
	/// Initializes a new instance of the <see cref="StringOptionCommand"/> class.
	/// </summary>
	public StringOptionCommand()
		: base(DeviceCommands.EjectSlip)
	{
		AddSetting(new TextSettingItem(typeof(string), Translator.GetString("Text1")));
	}
}

/// <summary>
/// The item count setting must convert to int.
/// </summary>
internal sealed class IntOptionCommand : DeviceCommandTable
{
	/// <summary>
	/// Initializes a new instance of the <see cref="IntOptionCommand"/> class.
	/// </summary>
	public IntOptionCommand()
		: base(DeviceCommands.PrintReceiptForLastNoFiscalDoc)
	{
		AddSetting(new TextSettingItem(typeof(int), Translator.GetString("ItemCount")));
	}
}

/// <summary>
/// The items count setting must convert to int.
/// </summary>
internal sealed class IntParamCommand : DeviceCommandTable
{
	/// <summary>
	/// Initializes a new instance of the <see cref="IntParamCommand"/> class.
	/// </summary>
	public IntParamCommand()
		: base(DeviceCommands.CashIncomeDescription)
	{
		AddSetting(new TextSettingItem(typeof(int), Translator.GetString("ItemsCount")));
	}
}

/// <summary>
/// The combo chooses between receipt and report. false is the default after reset.
/// </summary>
internal sealed class BoolChoiceCommand : DeviceCommandTable
{
	/// <summary>
	/// Initializes a new instance of the <see cref="BoolChoiceCommand"/> class.
	/// </summary>
	public BoolChoiceCommand()
		: base(DeviceCommands.PrintLastJournalSlip)
	{
		AddSetting(new ComboParameter(ComboParameter.BooleanChoices(), typeof(bool), Translator.GetString("ReceiptOrReport")));
	}
}
