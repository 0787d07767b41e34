/*
 * Reads weights from a scale over a serial port and registers itself as a driver through the
 * Mono.Addins extension point. Connect opens base.Connector with fixed settings, and GetWeight
 * then repeats request-and-read cycles until a reply parses or five seconds pass. GetAnswer
 * collects reply bytes until a terminating pair arrives or reads keep failing.
 */
using Mono.Addins;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;

[Extension("/Warehouse/Business/Drivers")]
internal sealed class ElectronicScaleDriver : ElectronicScaleBase<SerialDeviceConnector>, IAddinDriver
{
	/// <summary>
	/// Lazily built on first access to SupportedCommands and then reused, so every caller gets the
	/// same set instance.
	/// </summary>
	private HashSet<DeviceCommands> supportedCommands;

	public override HashSet<DeviceCommands> SupportedCommands
	{
		get
		{
			if (this.supportedCommands == null)
			{
				// Only GetWeight is advertised.
				this.supportedCommands = new HashSet<DeviceCommands>
				{
					DeviceCommands.GetWeight
				};
			}
			return this.supportedCommands;
		}
	}

	public override SerializableDictionary<string, object> GetAttributes()
	{
		SerializableDictionary<string, object> serializableDictionary = new SerializableDictionary<string, object>();
		serializableDictionary.Add(StringDecoder.GetString(442650061), true);
		return serializableDictionary;
	}

	public override DeviceInfo[] GetSupportedDevices()
	{
		return new DeviceInfo[]
		{
			new DeviceInfo(StringDecoder.GetString(442647796), StringDecoder.GetString(442652270)),
			new DeviceInfo(StringDecoder.GetString(442647796), StringDecoder.GetString(442652177)),
			new DeviceInfo(StringDecoder.GetString(442647796), StringDecoder.GetString(442652164))
		};
	}

	public override void Connect(ConnectParametersCollection parameters)
	{
		// Calling Connect on an open port changes nothing and leaves its settings as they are.
		if (!base.Connector.IsConnected)
		{
			base.Connector.SetPortName(parameters);
			// Fixed link settings: 9600 baud, with each read timing out after 1000 ms.
			base.Connector.BaudRate = 9600;
			base.Connector.ReadTimeout = 1000;
			try
			{
				base.Connector.Connect();
			}
			catch (IOException innerException)
			{
				throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442647304), HardwareErrorSeverity.Critical), innerException);
			}
			catch (UnauthorizedAccessException innerException2)
			{
				throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442647304), HardwareErrorSeverity.Critical), innerException2);
			}
			catch
			{
				// Any other failure closes the connector before the original exception propagates.
				base.Disconnect();
				throw;
			}
		}
	}

	public override void GetWeight(out double result)
	{
		// Overall deadline of five seconds; each rejected reply costs at least a 100 ms pause.
		DateTime t = DateTime.Now.AddMilliseconds(5000.0);
		while (DateTime.Now < t)
		{
			base.Connector.StartDataLogging();
			base.Connector.SendMessage(new byte[]
			{
				5,
				13,
				10
			});
			string text = this.GetAnswer();
			string arg = base.Connector.FinishDataLogging();
			// A usable reply starts with 'S' and has at least five characters; anything else is
			// logged with the captured traffic and its length, and the loop tries again.
			if (text.Length < 5 || text[0] != 'S')
			{
				ErrorHandling.LogError(string.Format(StringDecoder.GetString(442647196), arg, text.Length), ErrorSeverity.Error);
				Thread.Sleep(100);
			}
			else
			{
				// Drops the leading 'S' and the last three characters, e.g. "S0012.50XYZ" (length
				// 11) becomes Substring(1, 7) = "0012.50", which parses to 12.5.
				text = text.Substring(1, text.Length - 4).Trim();
				// If parsing fails, TryParse sets result to 0 and the method still returns.
				double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out result);
				return;
			}
		}
		// Reached only after the deadline passes with no usable reply.
		result = 0.0;
	}

	private string GetAnswer()
	{
		List<byte> list = new List<byte>();
		byte previous;
		byte current = 0;
		DateTime t = DateTime.Now.AddMilliseconds(1000.0);
		int retries = 0;
		// retries counts consecutive failed reads, because it is reset whenever a byte is stored.
		while (retries < base.Connector.MaxReceiveRetries)
		{
			try
			{
				byte received = base.Connector.ReceiveByte();
				// These values are discarded, and the one-second deadline is checked only when one
				// of them arrives.
				if (received == 1 || received == 2 || received == 6 || received == 96)
				{
					if (DateTime.Now > t)
					{
						break;
					}
					continue;
				}
				previous = current;
				current = received;
				// A 3 is never stored, but it stays in current so that a following 4 ends the
				// reply.
				if (current == 3)
				{
					continue;
				}
				if (previous == 3 && current == 4)
				{
					break;
				}
				list.Add(current);
				retries = 0;
			}
			catch (TimeoutException)
			{
				Thread.Sleep(5);
				retries++;
			}
			catch (UnauthorizedAccessException)
			{
				Thread.Sleep(5);
				retries++;
			}
		}
		// new char[1] holds a single '\0', so only leading NUL characters are trimmed.
		return Encoding.ASCII.GetString(list.ToArray()).TrimStart(new char[1]);
	}
}
