/*
 * Exchanges framed messages with a payment terminal. Each frame is a type byte (1 with a header, 2
 * without), a two-byte little-endian body length, the body, and a two-byte checksum from
 * ComputeChecksum. The connector constructor reads and checks one incoming frame and replies with
 * one byte. The parameterless constructor plus SetTag builds a request that SendFrame encodes.
 * Messages are keyed by status code, so a later one with the same key replaces the earlier one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Threading;
using Warehouse.Business.Devices;
using Warehouse.Hardware.Drivers;

#pragma warning disable 1591

internal sealed class TerminalSession
{
	/// <summary>
	/// Set only when a type 1 frame is received; while it is null, SendFrame writes a type 2 frame.
	/// </summary>
	private readonly DeviceResponseReader header;
	private readonly Dictionary<MessageField, DeviceMessage2> fields = new Dictionary<MessageField, DeviceMessage2>();
	public TerminalSession()
	{
	}
	/// <summary>
	/// Loops until a frame passes its checksum, until cancelEvent is signalled, or until 45 reads
	/// in a row time out. On cancel it returns with partial state and no exception. It throws only
	/// if no byte is held at the end.
	/// </summary>
	public TerminalSession(DeviceConnector connector, ManualResetEvent cancelEvent)
	{
		List<byte> received = new List<byte>();
		byte current;
		int timeouts;
		int expectedLength;
		bool lengthKnown;
		List<byte> extraBytes = new List<byte>();
		expectedLength = 0;
		lengthKnown = false;
		timeouts = 0;
		while (timeouts < 45)
		{
			if (cancelEvent != null && cancelEvent.WaitOne(0))
			{
				return;
			}
			try
			{
				// Only the three prefix bytes are read here; the message readers below take over
				// after that, and current is set to 0 as a placeholder.
				if (received.Count < 3)
				{
					current = connector.ReceiveByte();
					received.Add(current);
				}
				else
				{
					current = 0;
				}
				timeouts = 0;
				if (received.Count == 1)
				{
					// A first byte other than 1 or 2 is dropped, so reading starts over at the
					// next byte.
					if (current != 1 && current != 2)
					{
						received.Clear();
						timeouts = 0;
						continue;
					}
				}
				else if (received.Count == 2)
				{
					// Example: prefix bytes 1, 44, 1 give 44 + 3 + 256 = 303, which is the three
					// prefix bytes plus a 300-byte body.
					expectedLength += current + 3;
				}
				else if (received.Count == 3 && !lengthKnown)
				{
					expectedLength += current << 8;
					lengthKnown = true;
				}
				else if (received[0] == 2)
				{
					DeviceMessage2 message = new DeviceMessage2(connector, received, cancelEvent);
					fields[message.GetStatusCode()] = message;
				}
				else if (received[0] == 1)
				{
					if (header == null)
					{
						header = new DeviceResponseReader(connector, received, cancelEvent);
					}
					else
					{
						// Once the header reader exists, further bytes are read one at a time into
						// extraBytes. They are split into messages only for the "EXACTOL"
						// operation.
						current = connector.ReceiveByte();
						extraBytes.Add(current);
						received.Add(current);
					}
				}
				// A frame can only finish once received holds at least expectedLength bytes.
				if (lengthKnown && received.Count >= expectedLength)
				{
					int computedChecksum = ComputeChecksum(received);
					received.Add(connector.ReceiveByte());
					received.Add(connector.ReceiveByte());
					// The checksum arrives low byte first, the same order in which SendFrame
					// writes it.
					int receivedChecksum = received[received.Count - 1] << 8 | received[received.Count - 2];
					bool valid = computedChecksum == receivedChecksum;
					// Replies 6 on a match and 21 otherwise. On a mismatch, all parsed state is
					// cleared and the loop waits for the next frame.
					connector.SendMessage(new byte[] { valid ? (byte)6 : (byte)21 });
					if (valid)
					{
						if (header == null)
						{
							break;
						}
						if (header.GetPacketText(MessageField.Operation) == "EXACTOL")
						{
							int offset = 0;
							while (offset < extraBytes.Count)
							{
								DeviceMessage2 extra = new DeviceMessage2(extraBytes, ref offset);
								fields[extra.GetStatusCode()] = extra;
							}
						}
						break;
					}
					received.Clear();
					expectedLength = 0;
					lengthKnown = false;
					header = null;
					fields.Clear();
				}
			}
			catch (TimeoutException)
			{
				timeouts++;
			}
			catch (UnauthorizedAccessException)
			{
				Thread.Sleep(connector.ReceiveRetryWait);
				timeouts++;
			}
		}
		if (received.Count == 0)
		{
			throw new CommandNotAcknowledgedException("No data received from payment processor");
		}
	}
	public Dictionary<MessageField, DeviceMessage2> GetResponses()
	{
		return fields;
	}
	/// <summary>
	/// Each overload replaces any message already stored under the same status code.
	/// </summary>
	public void SetTag(MessageField field, int value)
	{
		DeviceMessage2 message = new DeviceMessage2(field).SetText(value.ToString(CultureInfo.InvariantCulture));
		fields[message.GetStatusCode()] = message;
	}
	public void SetTag(MessageField field, string value)
	{
		DeviceMessage2 message = new DeviceMessage2(field).SetText(value);
		fields[message.GetStatusCode()] = message;
	}
	public void SetTag(MessageField field, IEnumerable<byte> value)
	{
		DeviceMessage2 message = new DeviceMessage2(field);
		message.GetPayload().AddRange(value);
		fields[message.GetStatusCode()] = message;
	}
	/// <summary>
	/// Returns null when the field is absent.
	/// </summary>
	public string GetTagText(MessageField field)
	{
		DeviceMessage2 message;
		if (!fields.TryGetValue(field, out message))
		{
			return null;
		}
		return message.GetText();
	}
	/// <summary>
	/// Returns 0 both when the field is absent and when its text is not an integer.
	/// </summary>
	public int GetTagNumber(MessageField field)
	{
		DeviceMessage2 message;
		int number;
		if (!fields.TryGetValue(field, out message) || !int.TryParse(message.GetText(), out number))
		{
			return 0;
		}
		return number;
	}
	public void SendFrame(DeviceConnector connector)
	{
		List<byte> frame = new List<byte>()
		{
			header != null ? (byte)1 : (byte)2,
			(byte)0,
			(byte)0
		};
		if (header != null)
		{
			frame.AddRange(header.SerializePackets());
		}
		foreach (KeyValuePair<MessageField, DeviceMessage2> entry in fields)
		{
			// Fields already in the header's packets are skipped, so they are not written twice.
			if (header == null || !header.GetPackets().ContainsKey(entry.Key))
			{
				frame.AddRange(entry.Value.ToBytes());
			}
		}
		// The length counts the body only, without the prefix or the checksum; a 300-byte body
		// gives frame[1] = 44 and frame[2] = 1.
		int length = frame.Count - 3;
		frame[1] = (byte)length;
		frame[2] = (byte)(length >> 8);
		int checksum = ComputeChecksum(frame);
		frame.Add((byte)checksum);
		frame.Add((byte)(checksum >> 8));
		byte[] data = frame.ToArray();
		connector.SendMessage(data);
	}
	public override string ToString()
	{
		string text = "request {";
		if (header != null)
		{
			text = text + header + " with ";
		}
		return text + string.Join(", ", fields.Select((KeyValuePair<MessageField, DeviceMessage2> entry) =>
		{
			return entry.Value.ToString();
		})) + "}";
	}
	/// <summary>
	/// Bits are processed most significant first. Feedback is the data bit XOR crc bit 15, and the
	/// register shifts left taking feedback into bit 0. Bits 2 and 15 become the old bits 1 and 14
	/// XOR feedback.
	/// </summary>
	private static int ComputeChecksum(List<byte> data)
	{
		uint crc = 0u;
		{
			uint feedback;
			int i;
			for (i = 0; i < data.Count; i++)
			{
				byte value = data[i];
				int bit;
				for (bit = 0; bit < 8; bit++)
				{
					feedback = (uint)((value & 128) != 0 && (crc & 32768u) != 0u || (value & 128) == 0 && (crc & 32768u) == 0u ? 0 : 1);
					int flipHigh = feedback != 0u && (crc & 16384u) != 0u || feedback == 0u && (crc & 16384u) == 0u ? 0 : 1;
					int flipLow = feedback != 0u && (crc & 2u) != 0u || feedback == 0u && (crc & 2u) == 0u ? 0 : 1;
					uint shifted = crc << 1;
					value <<= 1;
					uint withFeedback = shifted | (uint)(feedback != 0u ? 1 : 0);
					uint withLow = flipLow != 0 ? withFeedback | 4u : withFeedback & 65531u;
					crc = flipHigh != 0 ? withLow | 32768u : withLow & 32767u;
				}
			}
		}
		// Swaps the two bytes of the low 16 bits, so 0x1234 becomes 0x3412; bits of crc above 16
		// are dropped here.
		return (ushort)(((ushort)crc << 8) + ((ushort)crc >> 8));
	}
}
