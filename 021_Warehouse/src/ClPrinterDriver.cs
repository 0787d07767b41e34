/*
 * Extends a generic CL printer driver with text-field and payment-name commands, extra status-bit
 * decoding and a license gate on sale items. Payment names live in printer text fields 60 to 63,
 * so the payment methods reuse SetTextField and GetTextField, which send a short text command
 * encoded with defaultEnc through SendMessage. Initialize loads the license and registers the
 * driver as a license consumer, and Dispose unregisters it. OpenFiscal resets the per-receipt
 * counter that CheckLicenseLimit reads before AddItem passes an item to the base driver.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Licensing;
using Warehouse.Data;
using Warehouse.Hardware.Drivers;

internal class ClPrinterDriver<T> : ICLPrinter<T>, ILicenseConsumer where T : DeviceConnector, new()
{
	#region Protected Fields

	/// <summary>
	/// Built on the first read of SupportedCommands and reused afterwards; null means it has not
	/// been built yet.
	/// </summary>
	HashSet<DeviceCommands> _supportedCommands = null;

	/// <summary>
	/// Set by Reinit; null means no active license was found, which turns on the limits in
	/// CheckLicenseLimit.
	/// </summary>
	protected License license;

	/// <summary>
	/// Counts the items CheckLicenseLimit has accepted since the last OpenFiscal.
	/// </summary>
	private int _attemptsCounter;

	#endregion

	#region Supported Commands

	public override HashSet<DeviceCommands> SupportedCommands
	{
		get
		{

			if (_supportedCommands == null)
			{
				// Copies the base driver's commands and adds the four text-field and payment-name
				// commands, so every later read returns this same set.
				_supportedCommands = new HashSet<DeviceCommands>(base.SupportedCommands)
				{
					DeviceCommands.SetTextField,
					DeviceCommands.GetTextField,
					DeviceCommands.SetPaymentName,
					DeviceCommands.GetPaymentName
				};

			}
			return _supportedCommands;
		}
	}

	#endregion

	#region Rewritings

	public override void SetTextField(int fieldNumber, string text)
	{
		StringBuilder builder = new StringBuilder();
		// The command text is P, the field number in invariant digits, a comma and the text; for
		// example, field 60 with Cash gives P60,Cash.
		builder.Append('P');
		builder.Append(fieldNumber.ToString(CultureInfo.InvariantCulture));
		builder.Append(',');
		builder.Append(text);
		SendMessage(0x95, DeviceCommands.SetTextField, defaultEnc.GetBytes(builder.ToString()));
	}

	public override void GetTextField(int fieldNumber, out string text)
	{
		StringBuilder builder = new StringBuilder();
		builder.Append('R');
		builder.Append(fieldNumber.ToString(CultureInfo.InvariantCulture));
		// Sends R plus the field number, for example R61, then reads the reply that SendMessage
		// left in receivedArguments.
		SendMessage(0x95, DeviceCommands.GetTextField, defaultEnc.GetBytes(builder.ToString()));
		// Only the part of the reply before the first comma is returned as the field text.
		string[] words = defaultEnc.GetString(receivedArguments).Split(',');
		if (words.Length > 0)
		{
			text = words[0];
		}
		else
		{
			text = string.Empty;
		}
	}

	public override void SetPaymentName(BasePaymentType paymentType, string name)
	{
		// Each payment type owns one field: Cash 60, Bank 61, Card 62 and NonFiscal 63. Any other
		// type sends nothing.
		switch (paymentType)
		{
			case BasePaymentType.Cash:
				SetTextField(60, name);
				break;
			case BasePaymentType.Bank:
				SetTextField(61, name);
				break;
			case BasePaymentType.Card:
				SetTextField(62, name);
				break;
			case BasePaymentType.NonFiscal:
				SetTextField(63, name);
				break;
		}
	}

	public override void GetPaymentName(BasePaymentType paymentType, out string name)
	{
		switch (paymentType)
		{
			case BasePaymentType.Cash:
				GetTextField(60, out name);
				break;
			case BasePaymentType.Bank:
				GetTextField(61, out name);
				break;
			case BasePaymentType.Card:
				GetTextField(62, out name);
				break;
			case BasePaymentType.NonFiscal:
				GetTextField(63, out name);
				break;
			// Types without a field get an empty name without contacting the printer.
			default:
				name = string.Empty;
				break;
		}
	}

	#endregion

	#region Parse Status

	protected override void ParseStatus(byte[] buff)
	{
		// The base status is parsed first, so these bits add to its error state. Only a six-byte
		// buffer carries the extra bytes 3 to 5.
		base.ParseStatus(buff);
		if (buff == null || buff.Length != 6)
			return;

		// Bits 4, 5 and 6 of byte 3 only add information messages and set no error.
		byte param1 = buff[3];
		if ((param1 & (1 << 4)) != 0)
		{
			lastErrorState.SetInformation("Printer End of Paper");
		}
		if ((param1 & (1 << 5)) != 0)
		{
			lastErrorState.SetInformation("Release Paper");
		}
		if ((param1 & (1 << 6)) != 0)
		{
			lastErrorState.SetInformation("Paper End");
		}

		// Bit 1 of byte 4 is reported as information, and bit 2 as an error.
		byte param2 = buff[4];
		if ((param2 & (1 << 1)) != 0)
		{
			lastErrorState.SetInformation("Loss Power");
		}
		if ((param2 & (1 << 2)) != 0)
		{
			lastErrorState.SetError("Error of IK RAM");
		}

		byte param3 = buff[5];
		if ((param3 & 1) != 0)
		{
			// The Duplet failure entry is cleared and replaced by the low-string error.
			lastErrorState.Unset("Duplet failure");
			lastErrorState.SetError("Duplet low string");
		}
	}

	#endregion 

	#region License

	public string Name
	{
		get { return "CR55LBLAN"; }
	}

	public string Description
	{
		get { return Translator.GetString("Obrarix CR-55LB LAN printer driver"); }
	}

	public string LicenseType
	{
		get { return Translator.GetString("CLPrinter", "CLPrinter license"); }
	}

	public LicenseConsumerStatus Status
	{
		get
		{
			// Valid only while Reinit has found an active license.
			if (license != null)
				return LicenseConsumerStatus.Valid;
			return LicenseConsumerStatus.Invalid;
		}
	}

	/// <summary>
	/// Refreshes license, which Status and CheckLicenseLimit read. Initialize calls it once, and it
	/// can be overridden.
	/// </summary>
	public virtual void Reinit()
	{
		license = new LicenseManager ().FindActiveLicense (false);
	}

	#endregion

	#region Overrides

	public override void Initialize()
	{
		base.Initialize();
		// Reinit runs before registration, so Status already reflects the license when the
		// consumer is registered.
		Reinit();
		BusinessDomain.RegisterLicenseConsumer(this);
	}


	public override void OpenFiscal()
	{
		base.OpenFiscal();
		// Reset after the base call so the item limit counts per receipt.
		_attemptsCounter = 0;
	}

	public override void AddItem(string name, string expCode, double amount, string unitType, double unitPrice, double discountAmount, double discount, FiscalPrinterTaxGroup taxGroup, long identity = 0)
	{
		// Checked before the base driver sees the item, so a rejected item is never sent.
		CheckLicenseLimit(amount, unitPrice);
		base.AddItem(name, expCode, amount, unitType, unitPrice, discountAmount, discount, taxGroup, identity);
	}

	#endregion

	#region Transaction limitations validation front

	/// <summary>
	/// Performs Transaction Limitations validation
	/// </summary>
	/// <param name="amount">Transaction amount</param>
	/// <param name="unitPrice">Unit price</param>
	protected void CheckLicenseLimit(double amount, double unitPrice)
	{
		// Without a license, an item is refused from the sixth one in a receipt on, or when
		// unitPrice is 10 or more, or when amount is 3 or more. For example, unitPrice 9.99 with
		// amount 2 passes. The counter rises on every accepted item, licensed or not.
		if (license == null)
		{
			if (_attemptsCounter >= 5)
				throw new HardwareErrorException(new ErrorState("Exceeded Fiscal printer attempts count", HardwareErrorSeverity.Error), null);

			if (unitPrice >= 10)
				throw new HardwareErrorException(new ErrorState("Price is below minimal item price", HardwareErrorSeverity.Error), null);

			if (amount >= 3)
				throw new HardwareErrorException(new ErrorState("Purchase items exceeded", HardwareErrorSeverity.Error), null);
		}

		//Validation passed, increment the attempts count
		_attemptsCounter++;
	}

	#endregion

	#region Disposable

	/// <inheritdoc />
	public override void Dispose()
	{
		// Unregisters before the base disposal, mirroring the registration in Initialize.
		BusinessDomain.UnregisterLicenseConsumer(this);
		base.Dispose();
	}

	#endregion
}
