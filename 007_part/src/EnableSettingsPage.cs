/*
 * Page for the FiscalReport command, with one boolean setting chosen from a combo.
 */
using Warehouse.Business;
using Warehouse.Data;

internal sealed class EnableSettingsPage : DeviceCommandTable
{
	public EnableSettingsPage()
		:base(DeviceCommands.FiscalReport)
	{
		// This boolean is passed as the sole argument.
		AddSetting(new ComboParameter(ComboParameter.BooleanChoices(), typeof(bool), Translator.GetString("Clear report")));
	}
}
