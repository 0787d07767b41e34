/*
 * Reads a weight from a device over a connector, with shared connect, disconnect and polled-read
 * logic for derived drivers. Connect opens the connector only if it is not already open and then
 * runs Initialize. Any failure in either step closes the connection before the error is raised
 * again as a hardware error. ReadResponse is the helper for reading a reply of known length.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Warehouse.Data;
using Warehouse.Business.Devices;
using Warehouse.Hardware.Drivers;

abstract class DeviceDriverBase<T> : ElectronicScaleBase<T> where T : DeviceConnector, new()
{
	HashSet<DeviceCommands> supportedCommands;

	protected DeviceDriverBase()
	{
	}

	/// <summary>
	/// Built on first use and then cached, so every later call returns the same set, which holds
	/// only GetWeight.
	/// </summary>
	public override HashSet<DeviceCommands> SupportedCommands
	{
		get { return supportedCommands ?? (supportedCommands = new HashSet<DeviceCommands> { DeviceCommands.GetWeight }); }
	}

	public override void Connect(ConnectParametersCollection cp)
	{
		try {
			if (!Connector.IsConnected)
				Connector.Connect();

			Initialize();
		} catch (Exception exc) {
			// Closing first means a failed Initialize leaves no open connector behind, and the
			// original exception is kept as the inner error.
			Disconnect();
			throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442646975), HardwareErrorSeverity.Error), exc);
		}
	}

	public override void Disconnect()
	{
		// The null check lets Disconnect run from Connect's error path even when no connector
		// exists.
		if (Connector != null && Connector.IsConnected)
			Connector.Disconnect();
	}

	/// <summary>
	/// Polls at most 50 times, 20 ms apart, and reads at most one byte per pass. So it returns
	/// after about one second with at most 50 bytes, and with fewer than length bytes if the device
	/// is slow.
	/// </summary>
	protected string ReadResponse(int length)
	{
		var timeout = 0;
		var bytesToRead = new List<byte>();
		while (bytesToRead.Count < length && timeout < 50) {
			if (Connector.BytesToRead > 0)
				bytesToRead.Add(Connector.ReceiveByte());

			Thread.Sleep(20);
			timeout++;
		}

		// Falls back to ASCII when no default encoding has been set.
		return (defaultEnc ?? Encoding.ASCII).GetString(bytesToRead.ToArray());
	}
}
