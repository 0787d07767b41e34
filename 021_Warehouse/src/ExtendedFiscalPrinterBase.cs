/*
 * Extends the base fiscal printer with a long item command: names get a 40-character field instead
 * of 20, and the supported set gains RegisterSales, the device command RegisterCash reports under.
 * AddItem builds the same quantity, price and tax digits as the base class, lays them out in a
 * different order and sends them through the inherited framing in SendCommand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Warehouse.Business.Devices;
using Warehouse.Data;

internal abstract class ExtendedFiscalPrinterBase<T> : FiscalPrinterBase<T>
	where T : DeviceConnector, new()
{
	#region Constructors

	protected ExtendedFiscalPrinterBase()
	{
	}

	#endregion

	#region Supported commands

	HashSet<DeviceCommands> _supportedCommands;
	public override HashSet<DeviceCommands> SupportedCommands
	{
		get
		{
			// Built once on first read; the base set is copied into a new HashSet, so adding
			// RegisterSales leaves the base class's own cached set unchanged.
			if (_supportedCommands == null)
			{
				_supportedCommands = new HashSet<DeviceCommands>(base.SupportedCommands);
				_supportedCommands.Add(DeviceCommands.RegisterSales);
			}
			return _supportedCommands;
		}
	}

	#endregion

	#region Hardware specific code

	public override void AddItem(string id, string Name,
		double quantity, string measureUnit, double price, double discountSum,
		double discountPercent, FiscalPrinterTaxGroup taxGroup, long knownValue = 0)
	{
		// Items under 0.01 in price or quantity are dropped without any command.
		if (price < .01 || quantity < .01)
			return;

		// VAT-à
		int article;
		switch (taxGroup)
		{
			case FiscalPrinterTaxGroup.TaxA:
				article = 1;
				break;
			case FiscalPrinterTaxGroup.TaxC:
				article = 3;
				break;
			case FiscalPrinterTaxGroup.TaxD:
				article = 4;
				break;
			default:
				article = 2;
				break;
		}

		// The name goes last and is padded to exactly 40 characters, except the 11-character
		// fallback StringEmpty, which is sent unpadded.
		if (String.IsNullOrEmpty(Name))
			Name = "StringEmpty";
		else if (Name.Length > 40)
			Name = Name.Substring(0, 40);
		else
			Name = Name.PadRight(40);

		// úîìåñòòàíå íà OTS çà îòñòúïêà
		if (discountPercent > 0)
			price += price * discountPercent / 100;

		// çàîêðúãëÿíå ïî òðè çíàêà ñëåä äåñåòè÷íàòà òî÷êà
		price = Math.Round(price * 100, MidpointRounding.AwayFromZero);
		if (price > 9999999)
			price = 9999999;
		quantity = Math.Round(quantity * 1000, MidpointRounding.AwayFromZero);
		if (quantity > 9999999)
			quantity = 9999999;

		// Layout: seven quantity digits in thousandths, ten zeros, seven price digits in
		// hundredths, '1', the tax digit, '1', '0', then the name; e.g. quantity 2 and price 3.50
		// give 0002000, 0000000000, 0000350.
		StringBuilder command = new StringBuilder();
		command.Append(((int)quantity).ToString("D07"));
		command.Append("0000000000");
		command.Append(((int)price).ToString("D07"));
		command.Append('1');
		command.Append(article);
		command.Append('1');
		command.Append('0');
		command.Append(Name);

		SendCommand(PrinterCommand.FiscalReceiptLongItemAdd, DeviceCommands.ReceiptItemAdd,
			GetTextBytes(command.ToString(), null)
		);
	}

	#endregion
}
