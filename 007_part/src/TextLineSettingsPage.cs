/*
 * Page for the FiscalPrintHeader command.
 */
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Data;

internal sealed class TextLineSettingsPage : DeviceCommandTable
{
	public TextLineSettingsPage()
		:base(DeviceCommands.FiscalPrintHeader)
	{
		AddSetting(new TextSettingItem(typeof(string), Translator.GetString("Text")));
		// The second argument is an alignment value chosen from a combo of DriverBase.TextAlign
		// choices.
		AddSetting(new ComboParameter(ComboParameter.TextAlignChoices(), typeof(DriverBase.TextAlign), Translator.GetString("Text Alignment")));
	}
}
