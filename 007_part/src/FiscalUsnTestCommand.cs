using System.Collections.Generic;

using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Data;

/// <summary>
/// Sends the command with no settings and shows no values.
/// </summary>
internal sealed class NoArgCommandB : DeviceCommandTable
{
	/// <summary>
	/// Initializes a new instance of the <see cref="NoArgCommandB"/> class.
	/// </summary>
	public NoArgCommandB()
		: base(DeviceCommands.ClearDisplay)
	{
	}
}

internal sealed class TaxDictionaryCommand : DeviceCommandTable
{
	/// <summary>
	/// Initializes a new instance of the <see cref="TaxDictionaryCommand"/> class.
	/// </summary>
	public TaxDictionaryCommand()
		: base(DeviceCommands.PrintCopyReceiptOnLastSlip)
	{
		AddValueItem(new ListViewPage(typeof(Dictionary<FiscalPrinterTaxGroup, double>), Translator.GetString("VATRates")));
	}
}

/// <summary>
/// Two read-only string values. The second uses the same localized label key as the last value of
/// CustomerFieldsCommand.
/// </summary>
internal sealed class TwoStringCommand : DeviceCommandTable
{
	/// <summary>
	/// Initializes a new instance of the <see cref="TwoStringCommand"/> class.
	/// </summary>
	public TwoStringCommand()
		: base(DeviceCommands.InternalExtChar)
	{
		AddValueItem(new TextParameter(typeof(string), Translator.GetString("CharCode")));
		AddValueItem(new TextParameter(typeof(string), Translator.GetString(LocalizedStrings.od(1678791137))));
	}
}

/// <summary>
/// Prints two USN test receipts in a row, each opened with the printer's serial number plus
/// "Prod001".
/// </summary>
internal sealed class FiscalUsnTestCommand : DeviceCommandTable
{
	/// <summary>
	/// Initializes a new instance of the <see cref="FiscalUsnTestCommand"/> class.
	/// </summary>
	public FiscalUsnTestCommand()
		: base(DeviceCommands.OpenFiscalUSNSale)
	{
	}

	protected override void CallObjectHandler(object device, object[] args)
	{
		ICashReceiptPrinterController controller = device as ICashReceiptPrinterController;

		if (controller == null) { return; }
		string serialNumber, registerNumber;
		// The serial number is read again before each receipt, so each one uses the value the
		// printer currently reports.
		controller.GetSerialNumbers(out serialNumber, out registerNumber);
		controller.OpenFiscalUSNSale(serialNumber + "Prod001");
		// 10 × 1.23 = 12.30. The next line adds −2 × 1.23 = −2.46, so the total is 9.84, which
		// matches the payment.
		controller.AddItem("Title", "Опис", 10, "шт", 1.23, 19.99, 0, FiscalPrinterTaxGroup.VAT_A);
		controller.AddItem("Title with discount", "Опис з знижкою", -2, "шт", 1.23, 19.99, 0, FiscalPrinterTaxGroup.VAT_A);
		controller.Payment(9.84, BasePaymentType.Cash);
		string documentNumber;
		controller.CloseFiscal(out documentNumber);

		controller.GetSerialNumbers(out serialNumber, out registerNumber);
		controller.OpenFiscalUSNSale(serialNumber + "Prod001");
		// 14 reduced by 12.34 percent is 12.27. So the payment below matches the total if this
		// argument is a percentage.
		controller.AddItem("Title", "Опис", 1, "шт", 14, 19.99, -12.34, FiscalPrinterTaxGroup.VAT_A);
		controller.Payment(12.27, BasePaymentType.Cash);
		controller.CloseFiscal(out documentNumber);
	}
}

internal sealed class StringParamCommand : DeviceCommandTable
{
	/// <summary>
	/// Initializes a new instance of the <see cref="StringParamCommand"/> class.
	/// </summary>
	public StringParamCommand()
		: base(DeviceCommands.FiscalText)
	{
		AddSetting(new TextSettingItem(typeof(string), Translator.GetString("Text1")));
	}
}

internal sealed class BoolOptionCommand : DeviceCommandTable
{
	/// <summary>
	/// Initializes a new instance of the <see cref="BoolOptionCommand"/> class.
	/// </summary>
	public BoolOptionCommand()
		: base(DeviceCommands.PrinterOff)
	{
		AddValueItem(new TextParameter(typeof(bool), Translator.GetString("IsOutOfRequest")));
	}
}

internal sealed class TextOptionCommand : DeviceCommandTable
{
	/// <summary>
	/// Initializes a new instance of the <see cref="TextOptionCommand"/> class.
	/// </summary>
	public TextOptionCommand()
		: base(DeviceCommands.GetLastDocNo)
	{
		AddValueItem(new TextParameter(typeof(string), Translator.GetString("LastDocNo")));
	}
}

internal sealed class BarcodeCommand : DeviceCommandTable
{
	/// <summary>
	/// Initializes a new instance of the <see cref="BarcodeCommand"/> class.
	/// </summary>
	public BarcodeCommand()
		: base(DeviceCommands.BarcodePrint)
	{
		AddSetting(new ComboParameter(ComboParameter.BarcodeTypeChoices(), typeof(BarcodeType), Translator.GetString(LocalizedStrings.od(1678792751))));
		AddSetting(new TextSettingItem(typeof(string), Translator.GetString("Barcode")));
		AddSetting(new ComboParameter(ComboParameter.BooleanChoices(), typeof(bool), Translator.GetString(LocalizedStrings.od(1678792717))));
	}
}

internal sealed class DictionaryParamCommand : DeviceCommandTable
{
	/// <summary>
	/// Initializes a new instance of the <see cref="DictionaryParamCommand"/> class.
	/// </summary>
	public DictionaryParamCommand()
		: base(DeviceCommands.TransferGoods)
	{
		AddValueItem(new ListViewPage(typeof(Dictionary<int, string>), Translator.GetString(LocalizedStrings.od(1678790904))));
	}
}
