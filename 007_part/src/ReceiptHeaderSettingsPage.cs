/*
 * Page for the AddItem command, with eight settings and no result items.
 */
using Warehouse.Business;
using Warehouse.Data;

internal sealed class ReceiptHeaderSettingsPage : DeviceCommandTable
{
	public ReceiptHeaderSettingsPage()
		:base(DeviceCommands.AddItem)
	{
		// Arguments are passed positionally, so this order (code, name, quantity, measure, price,
		// VAT rate, discount, tax group) must match the driver method.
		AddSetting(new TextSettingItem(typeof(string), Translator.GetString("Code")));
		AddSetting(new TextSettingItem(typeof(string), Translator.GetString("Name")));
		AddSetting(new TextSettingItem(typeof(double), Translator.GetString("Quantity")));
		AddSetting(new TextSettingItem(typeof(string), Translator.GetString("Measure")));
		AddSetting(new TextSettingItem(typeof(double), Translator.GetString("Price")));
		AddSetting(new TextSettingItem(typeof(double), Translator.GetString("VAT rate")));
		AddSetting(new TextSettingItem(typeof(double), Translator.GetString("Discount")));
		// The tax group choice is passed as a string.
		AddSetting(new ComboParameter(ComboParameter.FiscalTaxGroupChoices(), typeof(string), Translator.GetString("Tax group")));
	}
}
