/*
 * Polls a serial scale for its weight. Connect opens the port at 2400 baud, 7 data bits, one stop
 * bit and even parity with 100 ms timeouts. GetWeight then sends polls repeatedly and lets
 * ReadResponse collect the reply text that follows a marker byte, parsing it as grams.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using System.Threading;
using Mono.Addins;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;

/// <summary>
/// Represents an electronic scale which is polled for the weight.
/// </summary>
[Extension("/Warehouse/Business/Drivers")]
internal sealed class SerialScaleDriver2 : ElectronicScaleBase<SerialDeviceConnector>, IAddinDriver
{
	private HashSet<DeviceCommands> supportedCommands;

	public override HashSet<DeviceCommands> SupportedCommands
	{
		// Created lazily on first read; GetWeight is the only command advertised.
		get { return supportedCommands ?? (supportedCommands = new HashSet<DeviceCommands>{DeviceCommands.GetWeight}); }
	}

	public override SerializableDictionary<string, object> GetAttributes()
	{
		var retVal = new SerializableDictionary<string, object>();

		retVal.Add("UseByteReadWrite", true);
		retVal.Add(StringDecoder.GetString(442650084), true);
		retVal.Add(StringDecoder.GetString(442650001), 2400);
		retVal.Add(StringDecoder.GetString(442649993), true);
		retVal.Add(StringDecoder.GetString(442650029), 7);
		retVal.Add(StringDecoder.GetString(442650188), true);
		retVal.Add(StringDecoder.GetString(442650208), 1);
		retVal.Add(StringDecoder.GetString(442650119), true);
		retVal.Add(StringDecoder.GetString(442650168), 2);

		return retVal;
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new[] { new DeviceInfo("Electronic scales", StringDecoder.GetString(442650332)) };
	}

	public override void Connect(ConnectParametersCollection cp)
	{
		// An open connector is left untouched, so changed parameters take effect only after a
		// disconnect.
		if (Connector.IsConnected)
			return;

		Connector.SetPortName(cp);
		Connector.SetBaudRate(cp, 2400);
		Connector.SetDataBits(cp, 7);
		Connector.SetStopBits(cp, StopBits.One);
		Connector.SetParity(cp, Parity.Even);
		Connector.ReadTimeout = 100;
		Connector.WriteTimeout = 100;

		try
		{
			Connector.Connect();
		}
		catch (System.IO.IOException ex)
		{
			// Each failure path calls Disconnect before the exception leaves. Port-access errors
			// become critical hardware errors, and any other exception is rethrown unchanged.
			Disconnect();
			throw new HardwareErrorException(new ErrorState("The port is null or does not exist.", HardwareErrorSeverity.Critical), ex);
		}
		catch (UnauthorizedAccessException ex)
		{
			Disconnect();
			throw new HardwareErrorException(new ErrorState("The port is null or does not exist.", HardwareErrorSeverity.Critical), ex);
		}
		catch (Exception)
		{
			Disconnect();
			throw;
		}
	}

	/// <summary>
	/// Requests the weight from the scale for up to five seconds.
	/// </summary>
	/// <param name="weight">The current weight in kilograms.</param>
	public override void GetWeight(out double weight)
	{
		DateTime deadline = DateTime.Now.AddMilliseconds(5000);
		while (DateTime.Now < deadline)
		{
			// The first byte of the poll is the same value that ReadResponse waits for as its
			// marker.
			Connector.SendMessage(new byte[] { 83, 13, 10 });

			int grams;
			// The reply is trimmed and a trailing 'g' removed before parsing: " 1250g" gives 1250
			// grams and a weight of 1.25. An empty or unparsable reply leads to a 100 ms pause and
			// another poll.
			if (int.TryParse(ReadResponse().Trim().TrimEnd('g'), out grams))
			{
				weight = grams / 1000d;
				return;
			}

			Thread.Sleep(100);
		}

		// After five seconds without a parsable reply the weight is 0, the same value an empty
		// scale would give.
		weight = 0;
	}

	/// <summary>
	/// Reads the text of a response which follows the 'S' marker up to the line end.
	/// </summary>
	private string ReadResponse()
	{
		var buffer = new List<byte>();
		DateTime deadline = DateTime.Now.AddMilliseconds(1000);
		bool markerFound = false;
		int retries = 0;

		// Reading stops at the line-end byte, after one second, or after MaxReceiveRetries
		// consecutive timeouts or access errors; each stored byte resets the retry count.
		while (retries < Connector.MaxReceiveRetries && DateTime.Now < deadline)
		{
			try
			{
				byte data = Connector.ReceiveByte();
				if (!markerFound)
				{
					// Bytes before the marker are dropped, and the marker itself is not stored.
					if (data == 83)
						markerFound = true;

					continue;
				}

				if (data == 10)
					break;

				buffer.Add(data);
				retries = 0;
			}
			catch (TimeoutException)
			{
				Thread.Sleep(100);
				retries++;
			}
			catch (UnauthorizedAccessException)
			{
				Thread.Sleep(100);
				retries++;
			}
		}

		return Encoding.ASCII.GetString(buffer.ToArray());
	}
}
