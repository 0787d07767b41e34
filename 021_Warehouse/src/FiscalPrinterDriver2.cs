/*
 * Drives a serial fiscal printer. It sets port, baud, password, encoding and line widths before
 * the shared connect, and remaps payment types before passing them on. It adds a serial-number
 * command to the base command set and removes QR printing. The serial number and the fiscal-memory
 * register count are read from a diagnostic reply, first with a regex and otherwise by splitting
 * on commas.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Addins;
using Warehouse.Data;
using Warehouse.Business.Devices;
using Warehouse.Hardware;

[Extension("/Warehouse/Business/Drivers")]
sealed class FiscalPrinterDriver2 : LicensedPrinterDriver2<SerialDeviceConnector>, IAddinDriver
{
	HashSet<DeviceCommands> supportedCommands;

	public FiscalPrinterDriver2()
	{
	}

	public override SerializableDictionary<string, object> GetAttributes()
	{
		return new SerializableDictionary<string, object> {
			{ StringDecoder.GetString(442650061), true },
			{ StringDecoder.GetString(442648955), true },
			{ StringDecoder.GetString(442648855), StringDecoder.GetString(442649926) },
			{ StringDecoder.GetString(442650084), true },
			{ StringDecoder.GetString(442650001), 38400 },
			{ StringDecoder.GetString(442647933), true },
			{ StringDecoder.GetString(442647913), (int) 1251 },
			{ StringDecoder.GetString(442648881), true },
			{ StringDecoder.GetString(442649046), true }
		};
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[] {
			new DeviceInfo(StringDecoder.GetString(442651627), StringDecoder.GetString(442654621)),
			new DeviceInfo(StringDecoder.GetString(442651627), StringDecoder.GetString(442654604)),
			new DeviceInfo(StringDecoder.GetString(442651627), StringDecoder.GetString(442654643))
		};
	}

	public override HashSet<DeviceCommands> SupportedCommands
	{
		get {
			if (supportedCommands == null) {
				// The set starts as a copy of the base set, so changing it leaves the base set
				// unchanged. It is cached after the first call.
				supportedCommands = new HashSet<DeviceCommands>(base.SupportedCommands);
				supportedCommands.Add(DeviceCommands.GetSerialNumber);
				supportedCommands.Remove(DeviceCommands.PrintQrCode);
			}
			return supportedCommands;
		}
	}

	public override void Connect(ConnectParametersCollection cp)
	{
		// Settings are applied only on a fresh connection, so calling Connect while already
		// connected keeps the earlier port, password, encoding and widths.
		if (!Connector.IsConnected) {
			Connector.SetPortName(cp);
			Connector.SetBaudRate(cp, 9600);
			SetPassword(cp);
			SetEncoding(cp);
			itemNameCharsPerLine = 22;
			fiscalTextCharsPerLine = 36;
			nonFiscalTextCharsPerLine = 36;
		}

		base.Connect(cp);
	}

	public override void Payment(double amount, BasePaymentType paymentType, long id = 0)
	{
		// Credit and PaymentCard both become Agency, and Agency becomes PaymentCard. The two kinds
		// swap before they reach the base Payment.
		if (paymentType == BasePaymentType.Credit || paymentType == BasePaymentType.PaymentCard)
			paymentType = BasePaymentType.Agency;
		else if (paymentType == BasePaymentType.Agency)
			paymentType = BasePaymentType.PaymentCard;

		base.Payment(amount, paymentType, id);
	}

	public override void GetSerialNumbers(out string fiscalSerialNumber, out string fiscalMemoryRegistersCount)
	{
		// The reply to diagnostic command 90 is read back from receivedArguments and decoded with
		// the driver's encoding.
		SendMessage(90, DeviceCommands.GetDiagnosticInfo, new byte[] { });

		string str = defaultEnc.GetString(receivedArguments);
		var resArgs = Regex.Match(str, StringDecoder.GetString(442654627));
		if (resArgs.Success) {
			// When the regex matches, groups 5 and 6 hold the two values and the comma parsing is
			// skipped.
			fiscalSerialNumber = resArgs.Groups[5].Value;
			fiscalMemoryRegistersCount = resArgs.Groups[6].Value;
			return;
		}

		// Text up to the first space is dropped only when the space is not the first character.
		// For example, "X 1,2,3,4,ABC,7" becomes "1,2,3,4,ABC,7", which gives the serial number
		// "ABC" and the count "7".
		var spaceIndex = str.IndexOf(' ');
		if (spaceIndex > 0)
			str = str.Substring(Math.Min(spaceIndex + 1, str.Length));

		var values = str.Split(',');
		// At least six comma-separated fields are needed because the fifth and sixth fields are
		// used.
		if (values.Length < 6)
			throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442652688), HardwareErrorSeverity.Error), null);

		fiscalSerialNumber = values[4];
		fiscalMemoryRegistersCount = values[5];
	}
}
