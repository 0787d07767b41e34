using System;
using System.IO.Ports;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Payments;
using Warehouse.Hardware;

/// <summary>
/// PinpadSerialDevice
/// </summary>
[Mono.Addins.Extension("/Warehouse/Business/PaymentProcessor")]
sealed class PinpadSerialDevice : MyPosProcessorBase
{
	#region Constructors

	/// <summary>
	/// Constructor
	/// </summary>
	public PinpadSerialDevice()
	{
	}

	#endregion
	
	#region Properties
	
	/// <summary>
	/// Type Name
	/// </summary>
	public override string TypeName
	{
		get { return PaymentProcessor.PaymentDeviceASM20; }
	}
	
	/// <summary>
	/// Display Type Name
	/// </summary>
	public override string DisplayTypeName
	{
		get { return PaymentProcessor.PaymentDeviceASM20; }
	}
	
	/// <summary>
	/// Returns if this connector uses the SerialDeviceConnector
	/// </summary>
	public override bool UsesSerialPort { get { return true; } }
	
	/// <summary>
	/// Transaction prefix of the device
	/// </summary>
	protected override string GetTransactionPrefix() { return "ASM20"; }
	
	/// <summary>
	/// Whether a prompt is shown
	/// </summary>
	protected override bool ShouldShowPrompt() { return false; }
	#endregion
	
	#region Protected Methods
	
	/// <summary>
	/// Creates the serial connector and initializes the terminal
	/// </summary>
	protected override void InitializeTerminal()
	{
		// A connector left open from an earlier initialization is disconnected before being
		// replaced, so the port is not held twice.
		if (connector != null && connector.IsConnected)
		{
			connector.Disconnect();
		}
		
		try
		{
			// The port name comes from the configured parameters; the line settings are fixed at
			// 115200 baud, 8 data bits, no parity and one stop bit.
			connector = new SerialDeviceConnector
			{
				PortName = (string)(connectParams[PaymentProcessorParameters.ComPort]),
				BaudRate = 115200,
				StopBits = StopBits.One,
				Parity = Parity.None,
				DataBits = 8
			};
		}
		catch (Exception e)
		{
			// Any failure building the connector, including a missing or non-string port
			// parameter, is reported as a connection failure with the cause attached.
			throw new HardwareErrorException(new ErrorState("Failed to create connector", HardwareErrorSeverity.Error), e);
		}

		// The base initialization runs only after the new connector is assigned, so it works on
		// this serial connector.
		base.InitializeTerminal();
	}
	#endregion
}
