/*
 * A base for serial scale drivers built on PollingScaleDriver. On a fresh connection it sets the
 * port, baud rate and one-second read and write timeouts, hooks OnDataReceived, and opens the
 * port, turning IO and access errors into HardwareErrorException. It then calls the base Connect.
 */
using System;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Hardware;

internal abstract class TimedSerialDriverBase : PollingScaleDriver<SerialDeviceConnector>
{
	protected TimedSerialDriverBase()
	{
	}

	public override void Connect(ConnectParametersCollection parameters)
	{
		if (!base.Connector.IsConnected)
		{
			base.Connector.SetPortName(parameters);
			base.Connector.SetBaudRate(parameters, 9600);
			base.Connector.ReadTimeout = 1000;
			base.Connector.WriteTimeout = 1000;
			// Removing the handler before adding it keeps a single subscription even when Connect
			// runs again.
			base.Connector.DataReceived -= this.OnDataReceived;
			base.Connector.DataReceived += this.OnDataReceived;
			try
			{
				try
				{
					base.Connector.Connect();
				}
				catch (System.IO.IOException ex)
				{
					throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442647304), HardwareErrorSeverity.Error), ex);
				}
				catch (UnauthorizedAccessException ex2)
				{
					throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442647304), HardwareErrorSeverity.Error), ex2);
				}
			}
			catch (Exception)
			{
				base.Disconnect();
				throw;
			}
		}
		base.Connect(parameters);
	}
}
