/*
 * Drives a fiscal receipt printer through a device connector, adding USN receipt openings, barcode
 * printing, license-based limits and status decoding to a base printer. Each Open* method resets
 * the shared balance and itemCount, starts data logging and sends one framed command. AddItem and
 * Payment then check against those per-receipt values. The license is looked up during Initialize,
 * and while none is held AddItem caps item count, price and quantity. The instance registers
 * itself as a license consumer in Initialize and unregisters in Dispose.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Licensing;
using Warehouse.Data;
using Warehouse.Hardware.Drivers;

#endregion

internal class ClPrinter<TConnector>: ICLPrinter<TConnector>, ILicenseConsumer where TConnector: DeviceConnector, new ()
{
	private HashSet<DeviceCommands> supportedCommands;
	/// <summary>
	/// Built on the first read and cached in supportedCommands. It starts from a copy of the base
	/// set, drops DialPhone, and adds the six USN commands and PrintBarcode. Later reads return the
	/// same set, so changes to the base set after the first read are not seen.
	/// </summary>
	public override HashSet<DeviceCommands> SupportedCommands
	{
		get
		{
			if (supportedCommands is null)
			{
				supportedCommands = new HashSet<DeviceCommands> (base.SupportedCommands);

				supportedCommands.Remove (DeviceCommands.DialPhone);

				// USN commands
				supportedCommands.Add (DeviceCommands.USN_OpenFiscalSale);
				supportedCommands.Add (DeviceCommands.USN_OpenFiscalAnnul);
				supportedCommands.Add (DeviceCommands.USN_OpenFiscalReturn);
				supportedCommands.Add (DeviceCommands.USN_OpenFiscal);
				supportedCommands.Add (DeviceCommands.USN_Payment);
				supportedCommands.Add (DeviceCommands.USN_AddItem);

				// print barcode
				supportedCommands.Add(DeviceCommands.PrintBarcode);
			}

			return supportedCommands;
		}
	}

	/// <summary>
	/// Every receipt-opening method here resets balance and itemCount first, so the unlicensed
	/// limits in AddItem and the clamp in Payment apply per receipt. The payload is the operator
	/// password and two fixed "1" fields, separated by \x1C and framed by \x05 and \x03.
	/// </summary>
	public override void OpenFiscal()
	{
		balance = 0;
		itemCount = 0;
		Connector.StartDataLogging ();
		SendMessage (0x30, DeviceCommands.OpenFiscal, defaultEnc.GetBytes ("\x05" + operatorPassword + "\x1C" + "1" + "\x1C" + "1" + "\x03"));
	}

	public override void OpenFiscalUSNSale(string uic)
	{
		balance = 0;
		itemCount = 0;
		Connector.StartDataLogging ();
		// Uses the same framing as OpenFiscal, with uic inserted as the first field after the
		// password.
		SendMessage (0x30, DeviceCommands.USN_OpenFiscalSale, defaultEnc.GetBytes ("\x05" + operatorPassword + "\x1C" + uic + "\x1C" + "1" + "\x1C" + "1" + "\x03"));
	}

	/// <summary>
	/// Annul and return share one command byte and one field layout, and differ only in the
	/// DeviceCommands value passed. The invoice date is written as six digits in yyMMdd form.
	/// </summary>
	public override void OpenFiscalUSNAnnul(string invoiceNumber, string uic, DateTime invoiceDate, string fiscalSerial)
	{
		balance = 0;
		itemCount = 0;
		Connector.StartDataLogging ();
		SendMessage (0x2E, DeviceCommands.USN_OpenFiscalAnnul, defaultEnc.GetBytes (string.Format("\x05{0}\x1C{1}\x1C{2}\x1C{3:yyMMdd}\x1C{4}\x03", operatorPassword, invoiceNumber, uic, invoiceDate, fiscalSerial)));
	}

	public override void OpenFiscalUSNReturn (string invoiceNumber, string uic, DateTime invoiceDate, string fiscalSerial)
	{
		balance = 0;
		itemCount = 0;
		Connector.StartDataLogging ();
		SendMessage (0x2E, DeviceCommands.USN_OpenFiscalReturn, defaultEnc.GetBytes (string.Format("\x05{0}\x1C{1}\x1C{2}\x1C{3:yyMMdd}\x1C{4}\x03", operatorPassword, invoiceNumber, uic, invoiceDate, fiscalSerial)));
	}

	/// <summary>
	/// Without a license an item is rejected when five items are already on the receipt, when
	/// priceWithVAT is 10.0 or more, or when quantity is 3.0 or more. For example, a sixth item or
	/// one priced exactly 10.0 throws. itemCount rises before the base call, so a failing base call
	/// still counts the item.
	/// </summary>
	public override void AddItem (string name, string code, double quantity, string measureUnitName, double priceWithVAT, double vatAmount, double price, FiscalPrinterTaxGroup taxGroup, long internalCode = 0)
	{
		// without a license the receipts are limited
		if (license == null)
		{
			if (itemCount >= 5)
				throw new HardwareErrorException (new ErrorState ("Maximum 5 items per receipt are allowed.", HardwareErrorSeverity.Error));

			if (priceWithVAT >= 10.0)
				throw new HardwareErrorException (new ErrorState ("Item price can't be more than 10BGN", HardwareErrorSeverity.Error));

			if (quantity >= 3.0)
				throw new HardwareErrorException (new ErrorState ("Item quantity can't be more than 3kg", HardwareErrorSeverity.Error));
		}

		itemCount++;
		base.AddItem (name, code, quantity, measureUnitName, priceWithVAT, vatAmount, price, taxGroup, internalCode);
	}

	public override void CancelFiscalOperation (out bool annulled)
	{
		// Delegates to CancelFiscalOperationWithAnnul, which sets annulled.
		CancelFiscalOperationWithAnnul (out annulled);
	}

	public override void GetSerialNumbers(out string fiscalSerial, out string deviceSerial)
	{
		// The received arguments are decoded with defaultEnc and matched first against the full
		// certificate pattern. On a match, groups 5 and 6 are the first two comma fields after the
		// dotted version number.
		SendMessage (0x5a, DeviceCommands.GetDtm, new byte[]{});
		string response = defaultEnc.GetString(receivedArguments);
		Match parts = Regex.Match(response, $@"(\d+).(\d+)(.(\d+))?,(\d+),(\d+),(\d+/\d+/\d+\s+\d+:\d+:\d+),(\d+),(\d+)\n((\d+))\s+Фискален\s+паметен\s+пристрой\s+ФП\sмобиле\s+-\s+(\d+),(\d+),СуперТех\s+-\s+\d+\s+\d+\s+2016");
		if (parts.Success)
		{
			fiscalSerial = parts.Groups[5].Value;
			deviceSerial = parts.Groups[6].Value;
			return;
		}

		// Fallback: text up to the first space is dropped, but only when that space is not at
		// index 0. Fields 4 and 5 of the comma split are then used, so "x 1,2,3,4,F,D" yields F
		// and D. Fewer than six fields throws.
		var index = response.IndexOf(' ');
		if (index > 0)
			response = response.Substring(Math.Min(index + 1, response.Length));
		var pieces = response.Split (',');
		if (pieces.Length < 6)
			throw new HardwareErrorException (new ErrorState ("The FPPS certificate is malformed", HardwareErrorSeverity.Error));
		fiscalSerial = pieces [4];
		deviceSerial = pieces [5];
	}

	public override void PrintBarcode(BarcodeType type, string data, bool showCode)
	{
		int encoding;
		// EAN13 is sent as encoding 1, and every other barcode type as 2.
		if (type == BarcodeType.EAN13)
			encoding = 1;
		else
			encoding = 2;
		SendMessage (0x54, DeviceCommands.PrintBarcode, GetTextBytes ($"\x1C{encoding}\x1C{data}"));
	}

	protected override string PaymentTypeToString(BasePaymentType forPaymentType)
	{
		// Types not listed fall through to the final label; CLCash and ExtraCashInVoucher share
		// one label.
		switch (forPaymentType)
		{
		case BasePaymentType.CLCash:
		case BasePaymentType.ExtraCashInVoucher:
			return "Izplashtane";
		case BasePaymentType.Voucher:
			return "Kart banka";
		case BasePaymentType.Credit:
			return "Davane";
		case BasePaymentType.BankCheck:
			return "IvcharPlashtane";
		case BasePaymentType.Ticket:
			return "IzpratenaSMS";
		}

		return "VbroiPlashtaniq";
	}

	public override void Payment(double amount, BasePaymentType paymentType, long internalCode = 0)
	{
		// non-cash payments can't exceed the balance
		if (balance < amount && paymentType != BasePaymentType.Cash)
			amount = balance;
		base.Payment (amount, paymentType, internalCode);
	}

	protected override void ParseStatus(byte[] status)
	{
		lastErrorState.Clear ();
		// The status must be exactly six bytes, or only a warning is recorded. Bytes 0, 1, 2, 4
		// and 5 are tested bit by bit and each set bit adds its own message. Byte 3 and any
		// unlisted bits are ignored.
		if (status == null || status.Length != 6)
		{
			lastErrorState.SetWarning ("The FPPS device returned invalid status. Please, repeat the operation and contact the support if the problem persists.");
			return;
		}
		byte result = status [0];
		if ((result & 1) != 0)
			lastErrorState.SetError ("Syntax error");
		if ((result & 2) != 0)
			lastErrorState.SetError ("Illegal command");
		if ((result & 4) != 0)
			lastErrorState.SetWarning ("Operation cancelled");
		if ((result & 32) != 0)
			lastErrorState.SetError ("The FPPS certificate is malformed");

		byte status3 = status [1];
		if ((status3 & 1) != 0)
			lastErrorState.SetError ("General error");
		if ((status3 & 2) != 0)
			lastErrorState.SetError ("Years missmatch");

		byte status4 = status [2];
		if ((status4 & 1) != 0)
			lastErrorState.SetInformation ("Out of paper");
		if ((status4 & 4) != 0)
			lastErrorState.SetInformation ("Paper is near end");
		if ((status4 & 8) != 0)
			lastErrorState.SetInformation ("Cutter is jamed");
		if ((status4 & 16) != 0)
			lastErrorState.SetInformation ("Printer is open");
		if ((status4 & 32) != 0)
			lastErrorState.SetInformation ("Printing in Progress");

		byte status6 = status [4];
		if ((status6 & 1) != 0)
			lastErrorState.SetError ("Wrong date");
		if ((status6 & 4) != 0)
			lastErrorState.SetInformation ("Fiscalized");
		if ((status6 & 8) != 0)
			lastErrorState.SetInformation ("Pozicionirane na HKL");
		if ((status6 & 16) != 0)
			lastErrorState.SetError ("Open receipt");
		if ((status6 & 32) != 0)
			lastErrorState.SetError ("Open jorfal");

		byte status7 = status [5];
		if ((status7 & 2) != 0)
			lastErrorState.SetInformation ("Out of space");
		if ((status7 & 8) != 0)
			lastErrorState.SetInformation ("NRA 123%");
		if ((status7 & 16) != 0)
			lastErrorState.SetInformation ("Low battery");
	}

	public string Name {
		get {
			return "FPPS";
		}
	}

	public string Description
	{
		get
		{
			return Translator.GetString ("fpPS firmware compatible devices");
		}
	}

	public string LicenseType
	{
		get
		{
			return Translator.GetString ("Order number:", "Order number:");
		}
	}

	License license = null;

	/// <summary>
	/// Valid only while the last Reinit found an active license.
	/// </summary>
	public Warehouse.Business.Licensing.LicenseConsumerStatus Status => license is null ? LicenseConsumerStatus.Invalid : LicenseConsumerStatus.Valid;

	public void Reinit ()
	{
		license = new LicenseManager ().FindActiveLicense (true);
	}

	public override void Initialize ()
	{
		// The license is looked up after base initialization, and the instance is then registered
		// as a license consumer. Dispose unregisters it before base disposal.
		base.Initialize ();

		Reinit ();

		BusinessDomain.RegisterLicenseConsumer (this);
	}

	/// <summary>
	/// Counts items on the current receipt for the unlicensed limit, and is reset by each Open*
	/// method.
	/// </summary>
	int itemCount;

	public override void Dispose ()
	{
		BusinessDomain.UnregisterLicenseConsumer (this);

		base.Dispose ();
	}
}
