/*
 * Page for the FiscalCheckDailySummary command; it has no settings and one integer result item.
 */
using Warehouse.Business;
using Warehouse.Data;

internal sealed class CopiesSettingsPage : DeviceCommandTable
{
	public CopiesSettingsPage()
		:base(DeviceCommands.FiscalCheckDailySummary)
	{
		// This item fills the only argument slot and receives its value back after execution.
		AddValueItem(new TextParameter(typeof(int), Translator.GetString("Value")));
	}
}
