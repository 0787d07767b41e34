/*
 * Page for the CashFreeSale command, with one boolean setting and two result items.
 */
using System.Collections.Generic;
using Warehouse.Business;
using Warehouse.Data;

internal sealed class TaxRateSettingsPage : DeviceCommandTable
{
	public TaxRateSettingsPage()
		:base(DeviceCommands.CashFreeSale)
	{
		this.AddSetting(new ComboParameter(ComboParameter.BooleanChoices(), typeof(bool), Translator.GetString("Cashless sale")));

		// Argument slots follow registration order: the boolean, then a string, then a
		// tax-group-to-amount dictionary; the last two are filled back after execution.
		this.AddValueItem(new TextParameter(typeof(string), Translator.GetString("Password")));
		this.AddValueItem(new ListViewPage(typeof(Dictionary<FiscalPrinterTaxGroup, double>), Translator.GetString("Sales list")));
	}
}
