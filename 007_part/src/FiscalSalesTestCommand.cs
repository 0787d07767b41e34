using System;
using System.Collections.Generic;

using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Data;

/// <summary>
/// Shows one read-only yes/no value under the "IsOutOfRequest" label. It takes no settings.
/// </summary>
internal sealed class ToggleOptionCommand : DeviceCommandTable
{
	/// <summary>
	/// Initializes a new instance of the <see cref="ToggleOptionCommand"/> class.
	/// </summary>
	public ToggleOptionCommand()
		: base(DeviceCommands.IsUpdateLicenseOutOfRequest)
	{
		AddValueItem(new TextParameter(typeof(bool), Translator.GetString("IsOutOfRequest")));
	}
}

/// <summary>
/// Prints a complete test sale receipt on the connected printer. The command defines no settings or
/// values.
/// </summary>
internal sealed class FiscalSalesTestCommand : DeviceCommandTable
{
	/// <summary>
	/// Initializes a new instance of the <see cref="FiscalSalesTestCommand"/> class.
	/// </summary>
	public FiscalSalesTestCommand()
		: base(DeviceCommands.OpenFiscal)
	{
	}

	protected override void CallObjectHandler(object device, object[] args)
	{
		// Devices that are not receipt printer controllers are skipped without an error.
		ICashReceiptPrinterController controller = device as ICashReceiptPrinterController;

		if (controller == null) { return; }
		// Order matters: open the fiscal receipt, add the items, take the payment, then close. The
		// printer only accepts items between opening and closing.
		controller.OpenFiscal();
		// Every item is 1 piece at 0.01, so the six items total 0.06. The payment of 1 below
		// covers that total.
		controller.AddItem("Наименование", "Описание услуги", 1, "шт", 0.01, 19.99, 0, FiscalPrinterTaxGroup.VAT_A);
		controller.AddItem("Наименование с инкассацией", "Тоже описание услуги", 1, "шт", 0.01, 19.99, 0, FiscalPrinterTaxGroup.VAT_A);
		controller.AddItem("Testing тест з инкасацией", "Testing тест з инкасацией (описание)", 1, "шт", 0.01, 19.99, 0, FiscalPrinterTaxGroup.VAT_A);
		controller.AddItem("EVP1002 (Server + EVBOX)", "Оn-premise (week plan)", 1, "шт", 0.01, 19.99, 0, FiscalPrinterTaxGroup.VAT_A);
		controller.AddItem("EVP1001 (Server + EVBOX)", "On-premise (month plan)", 1, "шт", 0.01, 19.99, 0, FiscalPrinterTaxGroup.VAT_A);
		// This name and description exercise the printer with a long text, Cyrillic letters,
		// quotes, brackets and a backslash.
		controller.AddItem("1234567890123456789012345678901234567890№;%:?АВЕГДИЙКЛМНПОРСТУХЦЬЮЯ1234567890.=l<>'\"[]\\", "1234567890123456789012345678901234567890№;%:?АВЕГДИЙКЛМНПОРСТУХЦЬЮЯ1234567890", 1, "шт", 0.01, 19.99, 0, FiscalPrinterTaxGroup.VAT_A);
		controller.Payment(1, BasePaymentType.Cash);
		string documentNumber;
		// The document number that comes back is not used. The call is made only to finish the
		// receipt.
		controller.CloseFiscal(out documentNumber);
	}
}

internal sealed class StringCommand : DeviceCommandTable
{
	/// <summary>
	/// Initializes a new instance of the <see cref="StringCommand"/> class.
	/// </summary>
	public StringCommand()
		: base(DeviceCommands.OpenFiscalService)
	{
		AddSetting(new TextSettingItem(typeof(string), Translator.GetString("Text1")));
	}
}

internal sealed class IntCommand : DeviceCommandTable
{
	/// <summary>
	/// Initializes a new instance of the <see cref="IntCommand"/> class.
	/// </summary>
	public IntCommand()
		: base(DeviceCommands.FirstFiscalDocument)
	{
		AddValueItem(new TextParameter(typeof(int), Translator.GetString("FirstMissingFiscalDoc")));
	}
}

internal sealed class DateTimeCommand : DeviceCommandTable
{
	/// <summary>
	/// Initializes a new instance of the <see cref="DateTimeCommand"/> class.
	/// </summary>
	public DateTimeCommand()
		: base(DeviceCommands.TimeOrder)
	{
		AddValueItem(new TextParameter(typeof(DateTime), Translator.GetString("FiscalDateTime")));
	}
}

internal sealed class DictionaryOptionCommand : DeviceCommandTable
{
	/// <summary>
	/// Initializes a new instance of the <see cref="DictionaryOptionCommand"/> class.
	/// </summary>
	public DictionaryOptionCommand()
		: base(DeviceCommands.InternalWordEncoding)
	{
		AddValueItem(new ListViewPage(typeof(Dictionary<string, string>), Translator.GetString("GetResValues")));
	}
}

/// <summary>
/// The combo is the only input. The six values are read-only results.
/// </summary>
internal sealed class CustomerFieldsCommand : DeviceCommandTable
{
	/// <summary>
	/// Initializes a new instance of the <see cref="CustomerFieldsCommand"/> class.
	/// </summary>
	public CustomerFieldsCommand()
		: base(DeviceCommands.DefineServeTariff)
	{
		AddSetting(new ComboParameter(ComboParameter.BooleanChoices(), typeof(bool), Translator.GetString("Sale")));
		AddValueItem(new TextParameter(typeof(string), Translator.GetString("SlipNumber")));
		AddValueItem(new TextParameter(typeof(DateTime), Translator.GetString("DateSale")));
		AddValueItem(new TextParameter(typeof(string), Translator.GetString("CashierRegisterNumber")));
		AddValueItem(new TextParameter(typeof(int), Translator.GetString(LocalizedStrings.od(1678790975))));
		AddValueItem(new TextParameter(typeof(string), Translator.GetString(LocalizedStrings.od(1678790925))));
		AddValueItem(new TextParameter(typeof(string), Translator.GetString(LocalizedStrings.od(1678791137))));
	}
}

internal sealed class BoolCommand : DeviceCommandTable
{
	/// <summary>
	/// Initializes a new instance of the <see cref="BoolCommand"/> class.
	/// </summary>
	public BoolCommand()
		: base(DeviceCommands.DeviceInitialized)
	{
		AddValueItem(new TextParameter(typeof(bool), Translator.GetString("IsInitialized")));
	}
}
