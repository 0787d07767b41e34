/*
 * Page for the SetDateTime command; its single argument is a date setting.
 */
using Warehouse.Business;
using Warehouse.Data;

internal sealed class ReceiptFooterSettingsPage : DeviceCommandTable
{
	public ReceiptFooterSettingsPage()
		:base(DeviceCommands.SetDateTime)
	{
		AddSetting(new DateParameter(Translator.GetString("Date")));
	}
}
