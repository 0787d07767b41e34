using System.Collections.Generic;

using Warehouse.Business;
using Warehouse.Data;

/// <summary>
/// A yes/no setting, followed by a read-only string and the tax group rates as read-only values.
/// </summary>
internal sealed class ReportOptionsCommand : DeviceCommandTable
{
	/// <summary>
	/// Initializes a new instance of the <see cref="ReportOptionsCommand"/> class.
	/// </summary>
	public ReportOptionsCommand()
		: base(DeviceCommands.ComplexTotals)
	{
		AddSetting(new ComboParameter(ComboParameter.BooleanChoices(), typeof(bool), Translator.GetString(LocalizedStrings.od(1678791214))));
		AddValueItem(new TextParameter(typeof(string), Translator.GetString(LocalizedStrings.od(1678791175))));
		AddValueItem(new ListViewPage(typeof(Dictionary<FiscalPrinterTaxGroup, double>), Translator.GetString("ComplexVATRates")));
	}
}

/// <summary>
/// A single yes/no setting. It resets to "NO".
/// </summary>
internal sealed class BoolComboCommand : DeviceCommandTable
{
	/// <summary>
	/// Initializes a new instance of the <see cref="BoolComboCommand"/> class.
	/// </summary>
	public BoolComboCommand()
		: base(DeviceCommands.SetServeEmployee)
	{
		AddSetting(new ComboParameter(ComboParameter.BooleanChoices(), typeof(bool), Translator.GetString(LocalizedStrings.od(1678792823))));
	}
}

/// <summary>
/// Three free-text settings, sent in the order they are added.
/// </summary>
internal sealed class ThreeStringParamsCommand : DeviceCommandTable
{
	/// <summary>
	/// Initializes a new instance of the <see cref="ThreeStringParamsCommand"/> class.
	/// </summary>
	public ThreeStringParamsCommand()
		: base(DeviceCommands.SetSaleService)
	{
		AddSetting(new TextSettingItem(typeof(string), Translator.GetString(LocalizedStrings.od(1678790720))));
		AddSetting(new TextSettingItem(typeof(string), Translator.GetString(LocalizedStrings.od(1678790740))));
		AddSetting(new TextSettingItem(typeof(string), Translator.GetString(LocalizedStrings.od(1678790696))));
	}
}
