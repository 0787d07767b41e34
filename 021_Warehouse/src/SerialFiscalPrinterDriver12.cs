/*
 * Serial-port fiscal printer driver, registered as an add-in on the drivers extension path and
 * built on ClPrinterDriver with a SerialDeviceConnector. Connect sets the port, baud rate,
 * password, code page 1251 encoding and line widths, but only when not yet connected. The command
 * set is the base set with PrintDuplicate swapped for Print2 and Subtotal. Tax groups and payment
 * types map to single-character codes, and an open-receipt error raised while closing is replaced
 * by a tape error.
 */
using System.Collections.Generic;

using Warehouse.Business.Devices;
using Warehouse.Data;

using Warehouse.Hardware;
using Warehouse.Business;
using Warehouse.Business.Licensing;

using Mono.Addins;

using Newtonsoft.Json;

[Extension("/Warehouse/Business/Drivers")]
internal sealed class SerialFiscalPrinterDriver12 : ClPrinterDriver<SerialDeviceConnector>, Warehouse.Business.Devices.IAddinDriver
{
	private HashSet<DeviceCommands> supportedCommands;

	public SerialFiscalPrinterDriver12 ()
	{
	}

	/// <summary>
	/// The defaults listed are port COM1, 9600 baud and an expiring time of 60. The other
	/// attributes are flagged true.
	/// </summary>
	public override Warehouse.Data.SerializableDictionary<string, object> GetAttributes ()
	{
		var attributes = new Warehouse.Data.SerializableDictionary<string, object> ();

		attributes.Add (GuidStore.AttributeManufacturer, true);
		attributes.Add (GuidStore.AttributeModelCode, true);
		attributes.Add (GuidStore.AttributePortName, "COM1");
		attributes.Add (GuidStore.AttributeTextEncoding, true);
		attributes.Add (GuidStore.AttributeBaudRate, 9600);
		attributes.Add (GuidStore.AttributeUsesCommand, true);
		attributes.Add (GuidStore.AttributeNotActive, true);
		attributes.Add (GuidStore.AttributeExpiringTime, 60);

		return attributes;
	}

	public override Warehouse.Business.Devices.DeviceInfo[] GetSupportedDevices ()
	{
		return new Warehouse.Business.Devices.DeviceInfo[] {
			new Warehouse.Business.Devices.DeviceInfo(GuidStore.DeviceNameQuantumSObrarix, GuidStore.AddInOwner)
		};
	}

	/// <summary>
	/// Copies the base set instead of editing it, so the base class's own set stays unchanged. The
	/// result is cached on the first read.
	/// </summary>
	public override HashSet<DeviceCommands> SupportedCommands {
		get {
			if (supportedCommands == null) {
				supportedCommands = new HashSet<DeviceCommands> (base.SupportedCommands);

				supportedCommands.Remove (DeviceCommands.PrintDuplicate);
				supportedCommands.Add (DeviceCommands.Print2);
				supportedCommands.Add (DeviceCommands.Subtotal);
			}

			return supportedCommands;
		}
	}


	/// <summary>
	/// Settings are applied only while disconnected, so a repeated Connect on a live port changes
	/// nothing before base.Connect runs. 9600 is the fallback baud rate passed to the connector.
	/// </summary>
	public override void Connect (Warehouse.Business.Devices.ConnectParametersCollection parameters)
	{
		if (!Connector.IsConnected) {
			Connector.SetPortName (parameters);
			Connector.SetBaudRate (parameters, 9600);

			SetPassword (parameters);
			SetEncoding (1251);

			customEnc = CustomEncoding.CorrectedCp1251;

			itemNameCharsPerLine = 29;
			fiscalTextCharsPerLine = 28;
			nonFiscalTextCharsPerLine = 28;
		}

		base.Connect (parameters);
	}

	public override void Initialize ()
	{
		base.Initialize ();

		Reinit ();

		BusinessDomain.RegisterLicenseConsumer (this);
	}

	/// <summary>
	/// If closing throws a HardwareErrorException and Unset of FiscalReceiptOpen returns true,
	/// CheckTapeIsFinished is set as an error in its place. The same exception is then rethrown
	/// with its original stack.
	/// </summary>
	public override void CloseFiscal (out string fiscalNumber)
	{
		try {
			base.CloseFiscal (out fiscalNumber);
		} catch (Warehouse.Business.Devices.HardwareErrorException ex) {
			if (ex.Error.Unset (Strings.FiscalReceiptOpen))
				ex.Error.SetError (Strings.CheckTapeIsFinished);

			throw;
		}
	}
	/// <summary>
	/// A changed last document number means nothing is cancelled and the stored number is updated.
	/// Otherwise command 0x82 is sent with no arguments and the number is read again.
	/// </summary>
	public override void CancelFiscalOperation (out bool receiptCancelled)
	{
		string number;

		GetLastDocumentNumber (out number);

		if (number != lastFiscalReceiptNumber) {
			receiptCancelled = false;

			lastFiscalReceiptNumber = number;
			return;
		}

		SendMessage ((byte) 0x82, DeviceCommands.CancelFiscalReceipt);

		receiptCancelled = true;

		GetLastDocumentNumber (out lastFiscalReceiptNumber);
	}

	/// <summary>
	/// Groups A, B and C become the characters with byte values 1, 2 and 3, and every other group
	/// becomes byte 0.
	/// </summary>
	protected override string TaxGroupToString (FiscalPrinterTaxGroup taxGroup)
	{
		switch (taxGroup) {
		case FiscalPrinterTaxGroup.A:
			return this.defaultEnc.GetString (new byte [] { 1 });
		case FiscalPrinterTaxGroup.B:
			return this.defaultEnc.GetString (new byte [] { 2 });
		case FiscalPrinterTaxGroup.C:
			return this.defaultEnc.GetString (new byte [] { 3 });
		default:
			return this.defaultEnc.GetString (new byte [] { 0 });
		}
	}
	/// <summary>
	/// Cash and PaymentCard map to byte 2, Card1 and Card2 to byte 1, and every other type to byte
	/// 3.
	/// </summary>
	protected override string PaymentTypeToString (BasePaymentType paymentType)
	{
		switch (paymentType) {
		case BasePaymentType.Cash:
		case BasePaymentType.PaymentCard:
			return this.defaultEnc.GetString (new byte [] { 2 });
		case BasePaymentType.Card1:
		case BasePaymentType.Card2:
			return this.defaultEnc.GetString (new byte [] { 1 });
		default:
			return this.defaultEnc.GetString (new byte [] { 3 });
		}
	}
}
