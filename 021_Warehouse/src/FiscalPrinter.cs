/*
 * Drives a fiscal printer through a framed serial protocol: each operation selects the station
 * with RegNum, starts a command with Init, sends DataBlocks and finishes with Eoc or, for queries,
 * Ack. InitFiscal picks one of two modes. In check-based mode (positive cashier and bill numbers),
 * OpenFiscal opens one check, each record carries a 2-byte record counter, and CloseFiscal sends
 * the single closing Eoc. Otherwise each item, discount, payment or text line is its own
 * OpenCheck…Eoc exchange. SendRequest serializes all traffic, retries and turns device replies
 * into HardwareErrorException. Without an active license, AddItem enforces small line, price and
 * quantity limits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Licensing;
using Warehouse.Data;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;

internal abstract partial class FiscalPrinter : CashReceiptPrinterBase<SerialDeviceConnector>, IExternalDisplayController, ILicenseConsumer
{
	/// <summary>
	/// Each byte read in ReadReply waits at most this long; ReadReply tolerates only two failed
	/// reads per reply.
	/// </summary>
	internal FiscalPrinter()
	{
		Connector.ReadTimeout = 1000;
		Connector.WriteTimeout = 1000;
	}

	#region ILicenseConsumer

	/// <summary>
	/// Stays null until Reinit finds an active license; null makes Status Invalid and switches on
	/// the limits in AddItem.
	/// </summary>
	private Warehouse.Business.Licensing.License license = null;

	public string Name
	{
		get { return "Fiscal"; }
	}

	public string Description
	{
		get { return Translator.GetString("The only fiscal printer, which is realized in WARX", null); }
	}

	public string LicenseType
	{
		get { return Translator.GetString("Limited functionality", "NFR"); }
	}

	public Warehouse.Business.Licensing.LicenseConsumerStatus Status
	{
		get
		{ 
			if (license != null)
			{
				return Warehouse.Business.Licensing.LicenseConsumerStatus.Valid;
			}
			return Warehouse.Business.Licensing.LicenseConsumerStatus.Invalid;
		}
	}

	public void Reinit()
	{
		license = new LicenseManager ().FindActiveLicense (false);
	}

	#endregion

	#region DriverBase<SerialDeviceConnector>

	/// <summary>
	/// Runs on every Connect. Units are read from the device only when PrintBarCode is supported;
	/// otherwise the empty map makes AddItem send unit code 0. Dispose removes the license
	/// registration made here.
	/// </summary>
	public override void Initialize()
	{
		if (SupportedCommands.Contains(DeviceCommands.PrintBarCode))
		{
			GetMeasuringUnits(out measuringUnits);
		}
		else
		{
			measuringUnits = new Dictionary<int, string>();
		}

		Reinit();

		BusinessDomain.RegisterLicenseConsumer(this);
	}

	/// <summary>
	/// Port errors from opening the connection or from the first device queries in Initialize are
	/// rethrown as critical hardware errors, so callers see one exception type.
	/// </summary>
	public override void Connect(ConnectParametersCollection cpc)
	{
		try
		{
			if (!Connector.IsConnected)
			{
				Connector.Connect();
			}

			Initialize();
		}
		catch (System.IO.IOException ex)
		{
			throw new HardwareErrorException(new ErrorState("Device is not connected", HardwareErrorSeverity.Critical), ex);
		}
		catch (UnauthorizedAccessException ex)
		{
			throw new HardwareErrorException(new ErrorState("Device is not connected", HardwareErrorSeverity.Critical), ex);
		}

		base.Connect(cpc);
	}

	/// <summary>
	/// The station number comes from the LPTPort parameter and must parse as a byte from 0 to 255;
	/// RegNum sends it in every exchange.
	/// </summary>
	protected void LoadStationNumber(ConnectParametersCollection cpc)
	{
		StationNumberText = (string)cpc[ConnectParameters.LPTPort];
		if (!byte.TryParse(StationNumberText, out StationNumber))
		{
			throw new HardwareErrorException(new ErrorState("Incorrect printer's status", HardwareErrorSeverity.Critical), null);
		}
	}

	/// <summary>
	/// Set initial tax rates in device.
	/// </summary>
	/// <param name="tax1">Tax1 rate.</param>
	/// <param name="tax2">Tax2 rate.</param>
	/// <param name="tax3">Tax3 rate.</param>
	/// <param name="tax4">Tax4 rate.</param>
	/// <param name="tax5">Tax5 rate.</param>
	/// <param name="tax6">Tax6 rate.</param>
	public override void SetVATRates(double? tax1, double? tax2, double? tax3, double? tax4, double? tax5, double? tax6)
	{
		// Device-setup commands are refused while check-based fiscalization is active.
		if (checkBasedFiscalization)
		{
			throw new HardwareErrorException(new ErrorState("Incorrect printer's status", HardwareErrorSeverity.Critical), null);
		}

		RegNum(true);

		Init(FiscalCommand.TaxRates, 6);

		List<byte> data = new List<byte>();
		// Each rate becomes a 12-byte block: a 10-character label followed by the rate in
		// hundredths. An empty slot among the first four is written as 100, which GetVATRatesInfo
		// reads back as "no rate".
		data.AddRange(tax1.HasValue ? GetVATRatesDataBlock("RATE1  = " + tax1.Value.ToString() + "\n\r", tax1.Value) : GetVATRatesDataBlock("RATE1  =   0 \n\r", 100));
		data.AddRange(tax2.HasValue ? GetVATRatesDataBlock("RATE1  = " + tax2.Value.ToString() + "\n\r", tax2.Value) : GetVATRatesDataBlock("RATE1  =   0 \n\r", 100));
		data.AddRange(tax3.HasValue ? GetVATRatesDataBlock("RATE1  = " + tax3.Value.ToString() + "\n\r", tax3.Value) : GetVATRatesDataBlock("RATE1  =   0 \n\r", 100));
		data.AddRange(tax4.HasValue ? GetVATRatesDataBlock("RATE1  = " + tax4.Value.ToString() + "\n\r", tax4.Value) : GetVATRatesDataBlock("RATE1  =   0 \n\r", 100));
		data.AddRange(tax5.HasValue ? GetVATRatesDataBlock("RATEV  =   0 \n\r", tax5.Value) : GetVATRatesDataBlock("RATEV  =   0 \n\r", 0));
		data.AddRange(tax6.HasValue ? GetVATRatesDataBlock("RATEG  =   0 \n\r", tax6.Value) : GetVATRatesDataBlock("RATEG  =   0 \n\r", 0));

		// BlockType.None means DataBlock appends no trailing type byte.
		DataBlock(BlockType.None, data.ToArray());

		eoc();
	}

	/// <summary>
	/// Forces the label to exactly 10 characters by truncating or padding with NULs, then stores
	/// the rate as hundredths in two little-endian bytes. For example, 19.5 becomes 1950 = 0x079E,
	/// sent as 0x9E 0x07. Only the low 16 bits are kept.
	/// </summary>
	private byte[] GetVATRatesDataBlock(string name, double tax)
	{
		if (name.Length > 10)
		{
			name = name.Substring(0, 10);
		}
		else if (name.Length < 10)
		{
			name = name.PadRight(10, '\0');
		}

		List<byte> result = new List<byte>();
		result.AddRange(GetTextBytes(name, null));

		int ltax = (int)Math.Round(tax * 100);

		result.Add((byte)ltax);
		result.Add((byte)(ltax >> 8));

		return result.ToArray();
	}

	/// <summary>
	/// Initialize fiscal transation.
	/// </summary>
	/// <param name="num">Sell num.</param>
	/// <param name="cashier">Cashier id.</param>
	/// <param name="tillNum">Cash id.</param>
	/// <param name="billNum">Cash-register check number.</param>
	public override void InitFiscal(int num, int cashier, int tillNum, int billNum)
	{
		this.num = num;
		this.cashier = cashier;
		this.tillNum = tillNum;
		this.billNum = billNum;

		checkBasedFiscalization = this.cashier > 0 && this.billNum > 0;
	}

	/// <summary>
	/// Resets both counters at the start of each receipt. In check-based mode the Init value is the
	/// plain sum of the four ids; for example, 10 + 3 + 1 + 57 = 71.
	/// </summary>
	public override void OpenFiscal()
	{
		paymentCount = 0;
		recordNum = 0;

		if (checkBasedFiscalization)
		{
			RegNum(true);

			Init(FiscalCommand.OpenFiscalCheck, num + cashier + tillNum + billNum);
		}
	}

	public override void AddItem(string code, string name, double quantity, string unit, double price, double sum, double discount, FiscalPrinterTaxGroup taxGroup, long barcodeId = 0)
	{
		// Lines with zero or negative price are dropped without sending anything or touching the
		// counters.
		if (price <= 0)
		{
			return;
		}

		#region License check

		if (license == null)
		{
			// paymentCount counts both items and payments since OpenFiscal, so payments also use
			// up the unlicensed limit.
			if (this.paymentCount >= 5)
			{
				throw new HardwareErrorException(new ErrorState("Doar p칙n캒 la 5 linii dac캒 nu ave탵i licen탵캒", HardwareErrorSeverity.Critical), null);
			}

			if (price >= 10)
			{
				throw new HardwareErrorException(new ErrorState("Doar p칙n캒 la 10 lei per item dac캒 nu ave탵i licen탵캒", HardwareErrorSeverity.Critical), null);
			}

			if (quantity >= 3)
			{
				throw new HardwareErrorException(new ErrorState("Doar p칙n캒 la 3 unit캒탵i dac캒 nu ave탵i licen탵캒", HardwareErrorSeverity.Critical), null);
			}
		}

		#endregion

		// In per-record mode this item opens its own check here and closes it with eoc further
		// below.
		if (!checkBasedFiscalization)
		{
			RegNum(true);

			Init(FiscalCommand.OpenCheck, 1);
		}

		List<byte> data = new List<byte>();

		// The record counter goes first, low byte then high byte.
		if (checkBasedFiscalization)
		{
			data.Add((byte)this.recordNum);
			data.Add((byte)(this.recordNum >> 8));
		}

		// The name field has a fixed width of TextLength characters (24 by default): longer names
		// are cut and shorter ones are NUL-padded.
		if (name.Length > TextLength)
		{
			name = name.Substring(0, TextLength);
		}

		data.AddRange(GetTextBytes(name, null));

		for (int i = name.Length; i < TextLength; i++)
		{
			data.Add(0);
		}

		// unit
		bool found = false;
		// Sends the key of the first unit whose name matches exactly; otherwise 0.
		foreach (KeyValuePair<int, string> ent in measuringUnits)
		{
			if (ent.Value == unit)
			{
				data.Add((byte)ent.Key);
				found = true;
				break;
			}
		}
		if (!found)
		{
			data.Add(0);
		}

		// department
		data.Add(1);

		// NoTax and TaxFree share code 0x01, groups 1 to 4 map to 0x02 to 0x05, and ReducedRate
		// maps to 0x06. Any other value adds no byte here.
		switch (taxGroup)
		{
			case FiscalPrinterTaxGroup.NoTax:
			case FiscalPrinterTaxGroup.TaxFree:
				{
					data.Add(0x01);
				}
				break;
			case FiscalPrinterTaxGroup.TaxGroup1:
				{
					data.Add(0x02);
				}
				break;
			case FiscalPrinterTaxGroup.TaxGroup2:
				{
					data.Add(0x03);
				}
				break;
			case FiscalPrinterTaxGroup.TaxGroup3:
				{
					data.Add(0x04);
				}
				break;
			case FiscalPrinterTaxGroup.TaxGroup4:
				{
					data.Add(0x05);
				}
				break;
			case FiscalPrinterTaxGroup.ReducedRate:
				{
					data.Add(0x06);
				}
				break;
		}

		// Taken from the unrounded price and quantity; only the fractional-discount branch below
		// uses it.
		double total = price * quantity;

		#region price

		// Price is sent in hundredths as four little-endian bytes; for example, 3.75 becomes 375 =
		// 0x177, sent as 0x77 0x01 0x00 0x00.
		price = Math.Round(price * 100, MidpointRounding.AwayFromZero);
		int lprice = (int)price;
		data.Add((byte)lprice);
		data.Add((byte)(lprice >> 8));
		data.Add((byte)(lprice >> 16));
		data.Add((byte)(lprice >> 24));

		#endregion

		#region quantity

		// Quantity is sent in thousandths, so 1.5 becomes 1500.
		quantity = Math.Round(quantity * 1000, MidpointRounding.AwayFromZero);
		int lquantity = (int)quantity;
		data.Add((byte)lquantity);
		data.Add((byte)(lquantity >> 8));
		data.Add((byte)(lquantity >> 16));
		data.Add((byte)(lquantity >> 24));

		#endregion

		#region discount

		// These fields are fixed bytes; a discount is sent as a separate Discount record after
		// this one.
		data.Add(0);
		data.Add(0);

		data.Add(0x01);

		#endregion

		#region Print

		data.Add(0);
		data.Add(0);
		data.Add(0);

		#endregion

		DataBlock(BlockType.Record, data.ToArray());

		recordNum++;
		if (!checkBasedFiscalization)
		{
			eoc();
		}

		// A whole-number discount is sent as a percentage, for example 10 as 10%. A fractional one
		// becomes an amount of total × discount / 100; for example, 2.5 on a total of 40 gives
		// 1.0.
		if (discount != 0)
		{
			if ((int)discount == discount)
			{
				AddDiscount(discount, true);
			}
			else
			{
				AddDiscount(total * discount / 100, false);
			}
		}

		paymentCount++;

	}

	/// <summary>
	/// Builds one Discount record. The type byte is 0x00 for a positive amount and 0x01 otherwise,
	/// and the absolute value follows. A percentage is capped at 99 and truncated to an integer in
	/// the percent field, leaving the price field zero. An amount goes in the price field in
	/// hundredths.
	/// </summary>
	private void AddDiscount(double amount, bool isPercent)
	{
		if (!checkBasedFiscalization)
		{
			RegNum(true);

			Init(FiscalCommand.OpenCheck, 1);
		}

		List<byte> data = new List<byte>();

		if (checkBasedFiscalization)
		{
			data.Add((byte)this.recordNum);
			data.Add((byte)(this.recordNum >> 8));
		}


		data.Add((byte)(amount > 0 ? 0x00 : 0x01)); // type 
		data.Add(0); // code

		data.Add(0x01);

		amount = Math.Abs(amount);

		#region percent

		if (isPercent)
		{
			if (amount > 99)
			{
				amount = 99;
			}

			int lpercent = (int)amount;
			data.Add((byte)lpercent);
			data.Add((byte)(lpercent >> 8));
		}
		else
		{
			data.Add(0);
			data.Add(0);
		}

		#endregion

		#region price

		if (isPercent)
		{
			data.Add(0);
			data.Add(0);
			data.Add(0);
			data.Add(0);
		}
		else
		{
			amount = Math.Round(amount * 100, MidpointRounding.AwayFromZero);
			int lamount = (int)amount;
			data.Add((byte)lamount);
			data.Add((byte)(lamount >> 8));
			data.Add((byte)(lamount >> 16));
			data.Add((byte)(lamount >> 24));
		}

		#endregion

		data.Add((byte)(isPercent ? 0x00 : 0x01));

		// The record is zero-padded to a fixed size: 17 + TextLength bytes (41 by default), or 43
		// with the record counter. DataBlock then adds the type byte.
		int size = 17 + TextLength;
		if (checkBasedFiscalization)
		{
			size += 2;
		}

		while (data.Count < size)
		{
			data.Add(0);
		}

		DataBlock(BlockType.Discount, data.ToArray());
		recordNum++;

		if (!checkBasedFiscalization)
		{
			eoc();
		}
	}

	/// <summary>
	/// Sends the amount in hundredths, then a type code: 0x01 for Card, 0x02 for VouRo and 0x00 for
	/// everything else. An id byte and a fixed description follow.
	/// </summary>
	public override void Payment(double amount, BasePaymentType paymentType, long barCodeId = 0)
	{
		if (!checkBasedFiscalization)
		{
			RegNum(true);

			Init(FiscalCommand.OpenCheck, 1);
		}

		List<byte> data = new List<byte>();

		if (checkBasedFiscalization)
		{
			data.Add((byte)this.recordNum);
			data.Add((byte)(this.recordNum >> 8));
		}

		#region amount

		amount = Math.Round(amount * 100, MidpointRounding.AwayFromZero);
		int lamount = (int)amount;
		data.Add((byte)lamount);
		data.Add((byte)(lamount >> 8));
		data.Add((byte)(lamount >> 16));
		data.Add((byte)(lamount >> 24));

		#endregion

		#region type
		switch (paymentType)
		{
			default:
				{
					data.Add(0x00);
				}
				break;
			case BasePaymentType.Card:
				{
					data.Add(0x01);
				}
				break;
			case BasePaymentType.VouRo:
				{
					data.Add(0x02);
				}
				break;
		}
		#endregion

		data.Add(0x00); // id

		data.AddRange(defaultEnc.GetBytes("At) 01012345 AAAS19AAS")); // description

		// The loop starts at 1, so it adds 10 + TextLength zero bytes, which is 34 with the
		// default width.
		for (int i = 1; i < 11 + TextLength; i++)
		{
			data.Add((byte)0);
		}

		DataBlock(BlockType.Payment, data.ToArray());
		recordNum++;

		if (!checkBasedFiscalization)
		{
			eoc();
		}
		// Shares the counter with AddItem for the unlicensed line limit.
		paymentCount++;
	}

	/// <summary>
	/// Only check-based mode still needs its closing Eoc here. Resetting the ids and the mode makes
	/// the next receipt go through InitFiscal again.
	/// </summary>
	public override void CloseFiscal(out string additionalInfo)
	{
		if (checkBasedFiscalization)
		{
			eoc();
		}

		num = -1;
		cashier = -1;
		tillNum = -1;
		billNum = -1;
		checkBasedFiscalization = false;

		additionalInfo = null;
	}

	public override void PrintTextFiscal(string text, DriverBase.TextAlign align)
	{
		if (!checkBasedFiscalization)
		{
			RegNum(true);

			Init(FiscalCommand.OpenCheck, 1);
		}

		List<byte> data = new List<byte>();

		if (checkBasedFiscalization)
		{
			data.Add((byte)this.recordNum);
			data.Add((byte)(this.recordNum >> 8));
		}

		// Text is aligned and padded to TextLength. The 17 fixed bytes that follow complete the
		// Record layout.
		text = DriverBase.GetAlignedString(text, TextLength, align);
		data.AddRange(GetTextBytes(text, null));

		for (int i = text.Length; i < TextLength; i++)
		{
			data.Add(0x00);
		}

		data.Add(0x08);
		data.Add(0x01);
		data.Add(0x01);
		data.Add(0x01);
		data.Add(0x00);
		data.Add(0x00);
		data.Add(0x00);
		data.Add(0x01);
		data.Add(0x00);
		data.Add(0x00);
		data.Add(0x00);
		data.Add(0x00);
		data.Add(0x00);
		data.Add(0x01);
		data.Add(0x00);
		data.Add(0x00);
		data.Add(0x00);

		DataBlock(BlockType.Record, data.ToArray());
		recordNum++;

		if (!checkBasedFiscalization)
		{
			eoc();
		}
	}

	/// <summary>
	/// In check-based mode GetConstants would throw, so status only clears the stored errors.
	/// Otherwise a full constants round trip lets SendRequest raise any error the device reports.
	/// </summary>
	public override void GetStatus()
	{
		if (checkBasedFiscalization)
		{
			this.lastErrorState.Clear();
		}
		else
		{
			Dictionary<string, string> constants;
			GetConstants(out constants);
		}
	}

	public override void GetSerialNumbers(out string printer, out string ecr)
	{
		if (checkBasedFiscalization)
		{
			throw new HardwareErrorException(new ErrorState("Incorrect printer's status", HardwareErrorSeverity.Critical), null);
		}

		// The second RegNum, sent without a break pulse, fetches the reply whose data lands in
		// rec. The first 12 bytes are the printer number. GetBlockNext then acknowledges the
		// transfer.
		RegNum(true);
		Init(FiscalCommand.GetPrtInfo, 1);
		RegNum(false);

		printer = defaultEnc.GetString(rec, 0, 12);
		printer = printer.Trim('\0');
		ecr = String.Empty;

		GetBlockNext();
	}

	public override void GetVATRatesInfo(out Dictionary<FiscalPrinterTaxGroup, double> taxRates)
	{
		if (checkBasedFiscalization)
		{
			throw new HardwareErrorException(new ErrorState("Incorrect printer's status", HardwareErrorSeverity.Critical), null);
		}

		RegNum(true);

		Init(FiscalCommand.GetRates, 1);

		RegNum(false);

		// The reply holds six 68-byte tax records, each with its rate in hundredths at offset 10.
		// Rates of 100 or more are treated as unset and left out.
		taxRates = new Dictionary<FiscalPrinterTaxGroup, double>();
		double rate = GetTax(0);
		if (rate < 100)
		{
			taxRates.Add(FiscalPrinterTaxGroup.NoTax, rate);
		}

		rate = GetTax(68);
		if (rate < 100)
		{
			taxRates.Add(FiscalPrinterTaxGroup.TaxGroup1, rate);
		}

		rate = GetTax(136);
		if (rate < 100)
		{
			taxRates.Add(FiscalPrinterTaxGroup.TaxGroup2, rate);
		}

		rate = GetTax(204);
		if (rate < 100)
		{
			taxRates.Add(FiscalPrinterTaxGroup.TaxGroup3, rate);
		}

		rate = GetTax(272);
		if (rate < 100)
		{
			taxRates.Add(FiscalPrinterTaxGroup.TaxGroup4, rate);
		}

		rate = GetTax(340);
		if (rate < 100)
		{
			taxRates.Add(FiscalPrinterTaxGroup.ReducedRate, rate);
		}

		GetBlockNext();
	}

	private double GetTax(int index)
	{
		// Reads a little-endian 16-bit value; for example, 0x6C 0x07 gives 1900, which is 19.0.
		return ((rec[index + 10] | (rec[index + 11] << 8)) / 100.0);
	}

	public override void GetConstants(out Dictionary<string, string> constants)
	{
		if (checkBasedFiscalization)
		{
			throw new HardwareErrorException(new ErrorState("Incorrect printer's status", HardwareErrorSeverity.Critical), null);
		}

		RegNum(true);

		Init(FiscalCommand.ECRConstants, 1);

		RegNum(false);

		// rec has a fixed layout: NUL-padded text fields in the first 32 bytes, then 16-bit
		// little-endian counters every two bytes from offset 32 to offset 50.
		string sdata = defaultEnc.GetString(rec);
		Dictionary<string, string> data = new Dictionary<string, string>();
		data.Add("CashierName", sdata.Substring(0, 3).TrimEnd('\0'));
		data.Add("CashierPassword", sdata.Substring(3, 10).TrimEnd('\0'));
		data.Add("CashierTillNum", sdata.Substring(13, 3).TrimEnd('\0'));
		data.Add("CashRegNum", sdata.Substring(16, 4).TrimEnd('\0'));
		data.Add("PrinterNumber", sdata.Substring(20, 12).TrimEnd('\0'));
		data.Add("TaxNumber", GetConstant(32));
		data.Add("TaxGroup", GetConstant(34));
		data.Add("TransitSum1_1", GetConstant(36));
		data.Add("TransitSum2_1", GetConstant(38));
		data.Add("TransitSum3_1", GetConstant(40));
		data.Add("TransitSum4_1", GetConstant(42));
		data.Add("TransitSum1_2", GetConstant(44));
		data.Add("TransitSum2_2", GetConstant(46));
		data.Add("TransitSum3_2", GetConstant(48));
		data.Add("TransitSum4_2", GetConstant(50));
		constants = data;
		GetBlockNext();
	}

	private string GetConstant(int offset)
	{
		int i = rec[offset];
		i |= rec[offset + 1] << 8;
		return i.ToString();
	}

	public override void GetMeasuringUnits(out Dictionary<int, string> units)
	{
		if (checkBasedFiscalization)
		{
			throw new HardwareErrorException(new ErrorState("Incorrect printer's status", HardwareErrorSeverity.Critical), null);
		}

		RegNum(true);

		Init(FiscalCommand.GetMeasUnits, 1);

		RegNum(false);

		// The reply carries eight unit names of 3 bytes each; the keys 0 to 7 are the codes
		// AddItem sends.
		Dictionary<int, string> data = new Dictionary<int, string>();
		data.Add(0, defaultEnc.GetString(rec, 0, 3).TrimEnd('\0'));
		data.Add(1, defaultEnc.GetString(rec, 3, 3).TrimEnd('\0'));
		data.Add(2, defaultEnc.GetString(rec, 6, 3).TrimEnd('\0'));
		data.Add(3, defaultEnc.GetString(rec, 9, 3).TrimEnd('\0'));
		data.Add(4, defaultEnc.GetString(rec, 12, 3).TrimEnd('\0'));
		data.Add(5, defaultEnc.GetString(rec, 15, 3).TrimEnd('\0'));
		data.Add(6, defaultEnc.GetString(rec, 18, 3).TrimEnd('\0'));
		data.Add(7, defaultEnc.GetString(rec, 21, 3).TrimEnd('\0'));

		units = data;
		GetBlockNext();
	}

	/// <summary>
	/// The external display members do nothing here and report 30 columns; derived printers can
	/// override them.
	/// </summary>
	public virtual int DisplayCharsPerLine
	{
		get
		{
			return 30;
		}
	}

	public virtual void DisplayClear()
	{
	}

	public virtual void DisplayLowerText(string text)
	{
	}

	public virtual void DisplayUpperText(string text)
	{
	}

	public virtual void DisplayText(string text)
	{
	}

	public virtual void DisplayNumber(string text)
	{
	}

	public virtual void DisplayShowDateTime()
	{
	}

	public override void Disconnect()
	{
		if (Connector != null && Connector.IsConnected)
		{
			Connector.Disconnect();
		}
	}

	/// <summary>
	/// Undoes the license-consumer registration made in Initialize.
	/// </summary>
	public override void Dispose()
	{
		BusinessDomain.UnregisterLicenseConsumer(this);
		base.Dispose();
	}
	#endregion

	#region Send/Receive
	/// <summary>
	/// The value is the frame-type byte that follows the 0xFE start byte.
	/// </summary>
	protected enum FrameType
	{
		None = -1,
		RegNum = 0x00,
		Init = 0x01,
		DataBlock = 0x02,
		Ack = 0x03,
		Eoc = 0x04,
	};

	/// <summary>
	/// Frame layout: 0xFE, the type, the data length as two little-endian bytes, the data, then a
	/// checksum that is the plain sum of the data bytes as two little-endian bytes. For example,
	/// RegNum for station 5 is FE 00 01 00 05 05 00.
	/// </summary>
	private static byte[] GetDataMessage(FrameType package, byte[] data)
	{
		var frame = new List<byte>
		{
			0xFE,
			(byte) package,
			(byte) data.Length,
			(byte) (data.Length >> 8),
	    };
		frame.AddRange(data);
		int crc16 = 0;
		for (int i = 0; i < data.Length; ++i)
			crc16 += data[i];
		frame.Add((byte)crc16);
		frame.Add((byte)(crc16 >> 8));
		return frame.ToArray();
	}

	/// <summary>
	/// Sends under syncRoot with up to three attempts. A reply that ReadReply rejects
	/// (CommandNotAcknowledgedException) waits 100 ms and retries; any other exception escapes at
	/// once. Stored errors and LastFrameType are cleared before each reply is parsed.
	/// </summary>
	private void SendRequest(FrameType package, bool isEocClose, byte[] data)
	{
		var request = GetDataMessage(package, data);
		const int occ = 3;
		int currentAttempt;

		lock (syncRoot)
		{
			for (currentAttempt = 0; currentAttempt < occ; currentAttempt++)
			{
				if (!Connector.IsConnected)
				{
					// With the port closed the request fails, so the caller knows it was not sent.
					throw new HardwareErrorException(new ErrorState("Device is not connected", HardwareErrorSeverity.Critical), null);
				}

				try
				{
					Connector.SendMessage(request);
					lastErrorState.Clear();
					LastFrameType = FrameType.None;
					if (isEocClose)
					{
						response = ReadReply();
						if (response.Length != 0)
							ParsResponse(response);
					}
					break;
				}
				catch (CommandNotAcknowledgedException)
				{
				}

				Thread.Sleep(100);
			}
		}

		// A count below occ means one attempt broke out of the loop.
		if (currentAttempt < occ)
		{
			// If the device answered with its own Eoc frame, it is confirmed with an Eoc that
			// reads no reply. Because that call sends Eoc, it cannot recurse further.
			if (package != FrameType.Eoc && LastFrameType == FrameType.Eoc)
			{
				SendRequest(FrameType.Eoc, false, new byte[1]);
			}

			if (lastErrorState.Errors.Count > 0)
			{
				// Any device error leaves check-based mode, so the next receipt starts from
				// InitFiscal again.
				checkBasedFiscalization = false;
				throw new HardwareErrorException(lastErrorState, package);
			}
		}
		else
		{
			lastErrorState.SetError("Maximum retries has been exceeded");
			checkBasedFiscalization = false;
			throw new HardwareErrorException(lastErrorState, null);
		}
	}

	private void RegNum(bool isDtr)
	{
		// With UseBreakReset set, a 15 ms break pulse followed by a 20 ms pause comes before the
		// station number.
		if (isDtr && UseBreakReset && Connector != null)
		{
			Connector.BreakState = true;
			Thread.Sleep(15);
			Connector.BreakState = false;
			Thread.Sleep(20);
		}

		SendRequest(FrameType.RegNum, true, new byte[] { StationNumber });
	}

	private void Init(FiscalCommand code, int value)
	{
		// Six bytes: the device address plus 0x20, the command code, then the value as its high
		// 16-bit word followed by its low word, each little-endian. For example, 0x00010002 is
		// sent as 01 00 02 00.
		byte[] preBytes = { (byte)(DeviceAddress + 0x20), (byte)code, (byte)(value >> 16), (byte)(value >> 24), (byte)value, (byte)(value >> 8), };
		SendRequest(FrameType.Init, true, preBytes);
	}

	private void DataBlock(BlockType code, byte[] data)
	{
		List<byte> _data = new List<byte>();
		_data.AddRange(data);

		if (code != BlockType.None)
		{
			_data.Add((byte)code);
		}

		SendRequest(FrameType.DataBlock, true, _data.ToArray());
	}

	private void GetBlockNext()
	{
		// An Ack frame with one zero byte asks for the next reply block, or ends a query.
		SendRequest(FrameType.Ack, true, new byte[1]);
	}

	private void eoc()
	{
		SendRequest(FrameType.Eoc, true, new byte[1]);
	}

	private void ParsResponse(byte[] source)
	{
		if (source == null)
		{
			throw new ArgumentNullException("source");
		}

		// A reply needs at least the 4 header bytes and 2 checksum bytes. A DataException here is
		// not caught by the retry loop in SendRequest.
		if (source.Length < 6)
		{
			throw new System.Data.DataException();
		}

		if (source[0] != 0xFE)
		{
			throw new System.Data.DataException();
		}

		this.LastFrameType = (FrameType)source[1];
		List<byte> tmp = new List<byte>();
		// rec keeps only the payload, without the 4 header bytes and the 2 trailing checksum
		// bytes.
		for (int i = 4; i < source.Length - 2; i++)
		{
			tmp.Add(source[i]);
		}

		rec = tmp.ToArray();

		ParsAck();
	}

	/// <summary>
	/// Only Ack frames carry a status, and it must be a single byte: 0x00 is success, 0x1B is a
	/// warning, and other codes are errors. Errors are what make SendRequest throw.
	/// </summary>
	private void ParsAck()
	{
		if (LastFrameType != FrameType.Ack)
		{
			return;
		}


		if (rec == null || rec.Length != 1)
		{
			lastErrorState.SetWarning("Underfined response");
			return;
		}

		switch (rec[0])
		{
			case 0x04:
				{
					lastErrorState.SetError("Operation is not allowed");
				}
				break;
			case 0x09:
				{
					lastErrorState.SetError("Maximum number of records reseted");
				}
				break;
			case 0x0A:
				{
					lastErrorState.SetError("Decimal separator is not Decimal point");
				}
				break;
			case 0x10:
				{
					lastErrorState.SetError("Incorrect printer's status");
				}
				break;
			case 0x1B:
				{
					lastErrorState.SetWarning("Paper not detected!");
				}
				break;
			case 0x8C:
				{
					lastErrorState.SetError("Receipt is being closed");
				}
				break;

			case 0x00:
				{

				}
				break;

			default:
				{
					lastErrorState.SetError("Underfined response");
					break;
				}
		}
	}

	/// <summary>
	/// Reads bytes until the count reaches the declared length plus 6. The length comes from bytes
	/// 2 and 3 once five bytes have arrived; for example, a 1-byte payload makes a 7-byte reply.
	/// After two failed reads a short reply raises CommandNotAcknowledgedException, which makes
	/// SendRequest retry.
	/// </summary>
	private byte[] ReadReply()
	{
		var result = new List<byte>();
		int dataLength = 0;
		int i = 0;
		while (i < 2)
		{
			try
			{
				var b = Connector.ReceiveByte();
				result.Add(b);
				if (result.Count == 5)
				{
					dataLength = result[2] + (result[3] << 8);
				}
				if (result.Count == (dataLength + 6))
					break;
			}
			catch (Exception)
			{
				Thread.Sleep(100);
				i++;
			}
		}

		if (result.Count != (dataLength + 6))
			throw new CommandNotAcknowledgedException("Invalid length of reply");

		return result.ToArray();
	}
	#endregion

	#region Device Attributes

	/// <summary>
	/// DeviceAddress goes into the first Init byte, and TextLength sets the text field width in
	/// every record layout.
	/// </summary>
	protected byte DeviceAddress;
	protected string StationNumberText;
	protected byte StationNumber;
	protected int TextLength = 24;
	protected bool UseBreakReset;

	/// <summary>
	/// Set by InitFiscal and reset to -1 by CloseFiscal.
	/// </summary>
	private int num;
	private int cashier;
	private int tillNum;
	private int billNum;

	/// <summary>
	/// Both are reset by OpenFiscal. recordNum is the counter sent before each record in
	/// check-based mode.
	/// </summary>
	private int paymentCount;
	private int recordNum;

	////////
	// In fiscalization based on check always there are 2-bytes of recro-record(block count)
	private bool checkBasedFiscalization;
	// last received response
	private byte[] response;
	// last received command code
	protected FrameType LastFrameType;
	// last received data block
	private byte[] rec;

	/// <summary>
	/// Unit code to name map, filled by Initialize and searched by AddItem.
	/// </summary>
	private Dictionary<int, string> measuringUnits;
	#endregion
}
