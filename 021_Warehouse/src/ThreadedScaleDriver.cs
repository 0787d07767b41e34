/*
 * Reads weight from a serial scale in the background. Connect opens the port at 9600 baud and
 * starts a thread that waits for the DataReceived signal, or 300 ms, then parses one reading and
 * stores it with a timestamp. GetWeight never talks to the device; it returns the stored weight
 * while that weight is under ten seconds old.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;

/// <summary>
/// Represents an electronic scale.
/// </summary>
[Mono.Addins.Extension("/Warehouse/Business/Drivers")]
internal sealed class ThreadedScaleDriver : ElectronicScaleBase<SerialDeviceConnector>, IAddinDriver
{
	private Thread readerThread;
	private double weight;
	private HashSet<DeviceCommands> supportedCommands;

	/// <summary>
	/// Set by ConnectorDataReceived, so the reader wakes when data arrives instead of waiting the
	/// full 300 ms.
	/// </summary>
	private readonly System.Threading.AutoResetEvent waiter = new System.Threading.AutoResetEvent(false);
	private Exception readException;
	/// <summary>
	/// MinValue means no reading yet, so GetWeight treats the weight as stale until ThreadFunc
	/// parses one.
	/// </summary>
	private DateTime weightTimestamp = DateTime.MinValue;

	public override HashSet<DeviceCommands> SupportedCommands
	{
		get { return supportedCommands ?? (supportedCommands = new HashSet<DeviceCommands>{DeviceCommands.GetWeight}); }
	}

	public override SerializableDictionary<string, object> GetAttributes()
	{
		var retVal = new SerializableDictionary<string, object>();

		retVal.Add("UseByteReadWrite", true);

		return retVal;
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new[] { new DeviceInfo("Electronic scales", "Obrarix electronic scale") };
	}

	public override void Connect(ConnectParametersCollection cp)
	{
		if (Connector.IsConnected)
			return;
		Connector.SetPortName(cp);
		Connector.BaudRate = 9600;
		Connector.ReadTimeout = 1000;
		Connector.WriteTimeout = 1000;

		// Removing the handler before adding it keeps a single subscription when Connect runs
		// again.
		Connector.DataReceived -= ConnectorDataReceived;
		Connector.DataReceived += ConnectorDataReceived;

		try
		{
			Connector.Connect();
		}
		catch (System.IO.IOException ex)
		{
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

		readerThread = new Thread(ReadThread) {Name = "Obrarix read thread"};
		readerThread.Start();
	}

	void ConnectorDataReceived(object sender, EventArgs e)
	{
		waiter.Set();
	}
	
	public override void Disconnect()
	{
		base.Disconnect();
		
		var thread = readerThread;
		if (thread != null)
		{
			thread.Abort();
			readerThread = null;
		}
	}

	/// <summary>
	/// Gets the current weight and its scale.
	/// </summary>
	/// <param name="weight">The current weight.</param>
	public override void GetWeight(out double weight)
	{
		for (int i = 0; i < 100; i++)
		{
			// Checks every 100 ms, up to 100 times (about ten seconds), for a reading newer than
			// ten seconds; otherwise the weight is 0.
			if (weightTimestamp.AddSeconds(10) > DateTime.Now)
			{
				weight = this.weight;
				return;
			}

			Thread.Sleep(100);
		}
		weight = 0;
	}

	private void ReadThread()
	{
		while (true)
		{
			try
			{
				// While a failure is stored, each pass pauses a second and reopens the port. A
				// failed reopen is stored again, and a successful ThreadFunc clears it.
				if (readException != null)
				{
					Thread.Sleep(1000);
					
					try
					{
						if (Connector.IsConnected)
							Connector.Disconnect();
					}
					catch (Exception)
					{

					}

					Connector.Connect();
					
				}
				
				waiter.WaitOne(300, false);
				ThreadFunc();
				readException = null;
			}
			catch (Exception ex)
			{
				readException = ex;
			}
		}
	}

	private void ThreadFunc()
	{
		var buffer = new List<byte>();
		var result = "";
		
		for (int i = 0; i < 10; i++)
		{
			try
			{
				byte data = Connector.ReceiveByte();
				// Each byte resets the counter, so the loop ends on "kg", a read timeout, or ten
				// access errors in a row.
				i = 0;

				buffer.Add(data);
				result = System.Text.Encoding.ASCII.GetString(buffer.ToArray());

				if (result.EndsWith("kg"))
				{
					break;
				}
			}
			catch (TimeoutException)
			{
				break;
			}
			catch (UnauthorizedAccessException)
			{
				Thread.Sleep(500);
			}
		}

		if (buffer.Count == 0)
		{
			return;
		}

		// The value starts six characters after the last 'W'. Text ending in "kg" loses its last
		// five characters, and only a successful invariant-culture parse refreshes the timestamp.
		int first = result.LastIndexOf("W");
		if (first < 0)
		{
			return;
		}

		result = result.Substring(first + 6);

		if (result.EndsWith("kg"))
			result = result.Substring(0, result.Length - 5);

		if (double.TryParse(result.Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out weight))
		{
			weightTimestamp = DateTime.Now;
		}
	}
}
