/*
 * Builds and parses framed device messages: one command byte, a two-byte little-endian payload
 * length, then the payload. One constructor reads a frame byte by byte from a DeviceConnector, and
 * another parses a frame out of a byte list at a moving index. ToBytes writes the same layout back
 * out. Both parsers stop once the length given in the header is reached, and both reject an empty
 * read or a frame that ends short.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware.Drivers;

sealed class DeviceMessage2
{
	#region Properties

	MessageField command;
	List<byte> data = new List<byte>();

	#endregion

	#region Constructors

	public DeviceMessage2(MessageField command)
	{
		this.command = command;
	}

	/// <summary>
	/// Consecutive failed reads are counted in i, which resets after every byte, so
	/// MaxReceiveRetries limits the wait between bytes, not the whole frame. On cancel the
	/// constructor returns and leaves receivedData untouched.
	/// </summary>
	public DeviceMessage2(DeviceConnector device, List<byte> receivedData, ManualResetEvent cancelEvent)
	{
		List<byte> rd = new List<byte>();

		int targetCount = 0;
		bool gotLength = false;

		int i = 0;
		while (i < device.MaxReceiveRetries)
		{
			if (cancelEvent != null && cancelEvent.WaitOne(0))
				return;
			
			try
			{
				byte b = device.ReceiveByte();
				i = 0;
				
				rd.Add(b);

				if (rd.Count == 1)
					command = (MessageField)b;
				else if (rd.Count == 2)
					targetCount = ((b + 2) + 1);
				else if (rd.Count == 3)
				{
					// The target is the full frame size: 3 header bytes plus the payload length.
					// Length bytes 0x02 then 0x01 give 2 + 3 + 256 = 261.
					targetCount += b << 8;
					gotLength = true;
				}
				else
					data.Add(b);

				if (gotLength && rd.Count >= targetCount)
					break;
			}
			catch (TimeoutException)
			{
				i++;
			}
			catch (UnauthorizedAccessException)
			{
				Thread.Sleep(device.ReceiveRetryWait);
				i++;
			}
		}

		// A read that ends before the third byte is not rejected here, because gotLength is still
		// false.
		if (rd.Count == 0 || gotLength && rd.Count < targetCount)
		{
			ErrorHandling.LogError("Length of received data is too short!!! targetCount=" + targetCount + ", received=" + rd.Count + ", received data=" + BitConverter.ToString(rd.ToArray()), ErrorSeverity.Warning);
			throw new CommandNotAcknowledgedException("Incorrect scales answer!");
		}

		receivedData.AddRange(rd);
	}

	/// <summary>
	/// index is moved past every byte this constructor consumes, so calling it again on the same
	/// list parses the next frame.
	/// </summary>
	public DeviceMessage2(List<byte> data, ref int index)
	{
		List<byte> receivedData = new List<byte>();

		int targetCount = 0;
		bool gotLength = false;

		while (index < data.Count)
		{
			byte b = data[index++];

			receivedData.Add(b);

			if (receivedData.Count == 1)
				command = (MessageField)b;
			else if (receivedData.Count == 2)
				targetCount = ((b + 2) + 1);
			else if (receivedData.Count == 3)
			{
				targetCount += b << 8;
				gotLength = true;
			}
			else
				this.data.Add(b);

			if (gotLength && receivedData.Count >= targetCount)
				break;
		}

		if (receivedData.Count == 0 || gotLength && receivedData.Count < targetCount)
		{
			ErrorHandling.LogError("Length of received data is too short!!! targetCount=" + targetCount + ", received=" + receivedData.Count + ", received data=" + BitConverter.ToString(receivedData.ToArray()), ErrorSeverity.Warning);
			throw new CommandNotAcknowledgedException("Incorrect scales answer!");
		}
	}

	#endregion

	#region Methods

	public MessageField GetStatusCode()
	{
		return command;
	}

	public List<byte> GetPayload()
	{
		return data;
	}

	public DeviceMessage2 SetText(string s)
	{
		data.Clear();
		data.AddRange(Encoding.GetEncoding(1251).GetBytes(s));
		return this;
	}

	public string GetText()
	{
		return Encoding.GetEncoding(1251).GetString(data.ToArray());
	}

	public IEnumerable<byte> ToBytes()
	{
		List<byte> dataCommand = new List<byte>() { (byte)command, (byte)(data.Count), (byte)(data.Count >> 8) };
		dataCommand.AddRange(data);
		return dataCommand;
	}

	public override string ToString()
	{
		string binary = GetText();
		// If the decoded text has any control character and the payload is not empty, the output
		// switches to a hex dump of the payload.
		return string.Format("<{0}> {1}", (byte)command, binary.Any(c => char.IsControl(c)) && data.Count > 0 ? "hex: " + BitConverter.ToString(data.ToArray()) : binary);
	}

	#endregion
}
