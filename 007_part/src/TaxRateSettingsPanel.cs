/*
 * Page for the CashFree2080Sale command, with the same layout as the CashFreeSale page.
 */
using System.Collections.Generic;
using Warehouse.Business;
using Warehouse.Data;

internal sealed class TaxRateSettingsPanel : DeviceCommandTable
{
	public TaxRateSettingsPanel()
		:base(DeviceCommands.CashFree2080Sale)
	{
		this.AddSetting(new ComboParameter(ComboParameter.BooleanChoices(), typeof(bool), Translator.GetString("Cashless sale")));
		// Slot order is boolean, string, then tax-group dictionary; the two result slots are
		// applied back to these items after execution.
		this.AddValueItem(new TextParameter(typeof(string), Translator.GetString("Password")));
		this.AddValueItem(new ListViewPage(typeof(Dictionary<FiscalPrinterTaxGroup, double>), Translator.GetString("Sales list")));
	}
}
