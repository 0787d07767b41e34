/*
 * A serial port payment terminal processor, registered as a Mono.Addins extension under the
 * payment processor path. Connect builds a serial connector from the stored port and baud rate
 * parameters. It then hands that connector to the base class, which runs the rest of the
 * connection.
 */
using System;
using System.IO.Ports;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Payments;
using Warehouse.Hardware;

[Extension(Path = "/Warehouse/Business/PaymentProcessor")]
sealed class SerialTerminalProcessor : SybedorPaymentProcessor
{
	public override string TypeName
	{
		get
		{
			return ResourceStrings.GetLocalizedString(1533570500);
		}
	}

	public override string DisplayTypeName
	{
		get
		{
			return ResourceStrings.GetLocalizedString(1533553406);
		}
	}

	public override bool UsesSerialPort
	{
		get
		{
			return true;
		}
	}

	public override bool UsesBaudRate
	{
		get
		{
			return true;
		}
	}

	public override int? DefaultBaudRate
	{
		get
		{
			// Used when no baud rate has been configured.
			return 115200;
		}
	}

	protected override string GetTransactionPrefix()
	{
		return "Warehouse.Payments.PdiPaymentProcessor";
	}

	protected override bool IsPinpadCompatible()
	{
		return false;
	}
	/// <summary>
	/// Any existing connection is closed first, so reconnecting never leaves two connectors open.
	/// </summary>
	protected override void Connect()
	{
		if (DeviceConnector != null && DeviceConnector.IsConnected)
		{
			DeviceConnector.Disconnect();
		}

		SerialDeviceConnector dc;
		
		// A failure here, such as a missing or wrongly typed port or baud rate parameter, becomes
		// a critical hardware error with code "PDI50".
		try
		{
			dc = new SerialDeviceConnector();
			dc.PortName = (string)connectParams[PaymentProcessorParameters.Port];
			dc.BaudRate = (int)connectParams[PaymentProcessorParameters.BaudRate];
			// The line is fixed at two stop bits, no parity, no handshake, CRLF line endings and a
			// 300 ms read timeout.
			dc.StopBits = StopBits.Two;
			dc.Parity = Parity.None;
			dc.Handshake = Handshake.None;
			dc.NewLine = "\r\n";
			dc.ReadTimeout = 300;
		}
		catch(Exception ed)
		{
			throw new HardwareErrorException(new ErrorState("PDI50", HardwareErrorSeverity.Critical), ed);
		}

		DeviceConnector = dc;
		
		// The connector must be assigned before base.Connect runs.
		base.Connect();
	}

}
