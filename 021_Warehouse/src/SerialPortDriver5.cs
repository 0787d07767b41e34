/*
 * Registers a fiscal registrar driver that controls the device through a COM object. When
 * connecting, it takes the numeric part of the configured port name and a baud rate, selects
 * device 0 and passes both values to the COM object.
 */
using System;
using System.IO.Ports;
using Mono.Addins;
using Warehouse.Data;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Hardware.Drivers;

[Extension("/Warehouse/Business/Drivers")]
sealed class SerialPortDriver5 : OleCashReceiptPrinter, IAddinDriver
{
    public SerialPortDriver5()
    {
    }

	#region Implementation of IAddinDriver

	public override SerializableDictionary<string, object> GetAttributes()
	{
		return new SerializableDictionary<string, object>
		{
			{ "readDTR", true },
			{ "readCTS", true },
			{ "baudRate", 115200 },
			{ "dataBits", true },
			{ "dtrEnable", false }
		};
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new[] { new DeviceInfo(DeviceClasses.FiscalRegistrar, "NDIS-B06-L") };
	}

	#endregion

	protected override void ApplyConnectParameters(ConnectParametersCollection connectParameters)
	{
		//separate parameter from port name
		string portNumberString = Str.Filter((string)connectParameters[ConnectParameters.Port], Char.IsDigit);

		if (String.IsNullOrWhiteSpace(portNumberString))
		{
			throw new HardwareErrorException(new ErrorState(ErrorText.ConnectionProblem, HardwareErrorSeverity.TimeProblem), null);
		}

		// A missing baud rate falls back to 115200. A stored value that is not an int makes the
		// cast throw.
		int baudRate = (int?)connectParameters[ConnectParameters.BaudRate] ?? 115200;       //либо указанная битрейт либо 115200

		((dynamic)comObject).SelectDevice(0);
		((dynamic)comObject).SetPortName(Int32.Parse(portNumberString), baudRate);

	}
}
