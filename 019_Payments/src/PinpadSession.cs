/*
 * Drives a card pinpad through the command and response protocol of the base PinpadProtocol class.
 * Read and write commands carry a command class and a payload, and reports, events and raw frames
 * arrive through handlers registered in the constructor. Transaction methods turn amounts into
 * minor units, encode them as TLV tags with the date and other fields, and start the command.
 * Starting a command also arms a ten-minute timer whose expiry calls Disconnect. Event frames let
 * the device ask the host to open a plain or secure socket, write to it and close it, and socket
 * data flows back in chunks no larger than the packet size read by Open.
 */
using System;
using System.Collections.Generic;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Payments.Processors.Sybedor;

internal sealed class PinpadSession : PinpadProtocol
{
	/// <summary>
	/// Opcode given to the base SendCommand by every SendReadCommand call; it is a mutable static,
	/// so changing it affects every session.
	/// </summary>
	public static int ReadOpcode = 61;

	/// <summary>
	/// Opcode given to the base SendCommand by every SendWriteCommand call; it is shared by all
	/// sessions in the same way.
	/// </summary>
	public static int WriteOpcode = 64;

	/// <summary>
	/// Prompt codes that the raw handler casts straight to PinpadPromptState; any other code is
	/// reported as -1.
	/// </summary>
	private static readonly int[] knownPromptCodes = new int[]
	{
		0, 3, 7, 9, 15, 16, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28, 29, 30,
		32, 33, 34, 35, 36, 37, 240, 241, 242, 243, 244, 245, 246, 255
	};

	/// <summary>
	/// Subscriber chains are replaced only through the compare-exchange Add and Remove methods
	/// below and are read without a lock when raised.
	/// </summary>
	private TagsReceivedHandler tagsReceived;

	private StringsReceivedHandler stringsReceived;

	private TagsNotifiedHandler tagsNotified;

	private TagsAuxHandler tagsAux;

	private StatusHandler statusChanged;

	/// <summary>
	/// Stays 1024 until Open reads the device's value; it caps each chunk in ForwardSocketData and
	/// is announced to the device when a socket opens.
	/// </summary>
	private int packetSize = 1024;

	/// <summary>
	/// Guards keepAliveTimer across SendCommand, StopKeepAlive and the timer callback, which runs
	/// on a thread-pool thread.
	/// </summary>
	private readonly object timerLock = new object();

	/// <summary>
	/// Created when an open-socket event asks for socket type 3; other socket types use connection.
	/// </summary>
	private SecureSocket secureSocket;

	private DeviceConnection connection;

	private System.Threading.Timer keepAliveTimer;

	/// <summary>
	/// Recorded by SendCommand and attached to the final result tags in HandleReport.
	/// </summary>
	private PinpadCommand currentCommand;

	public PinpadSession(DeviceConnector connector)
		: base(connector)
	{
		AddReportHandler(HandleReport);
		AddEventHandler(HandleEvent);
		AddRawHandler(delegate(byte[] data)
		{
			// A raw frame whose first byte is 130 carries a big-endian prompt code in bytes 4 and
			// 5. For example, 0x00,0x14 gives 20, which is in the list and becomes that state,
			// while 0x01,0x00 gives 256 and is reported as -1.
			if (data[0] == 130 && statusChanged != null)
			{
				try
				{
					int code = (data[4] << 8) | data[5];
					PinpadPromptState state = (Array.IndexOf(knownPromptCodes, code) >= 0)
						? (PinpadPromptState)code
						: (PinpadPromptState)(-1);
					statusChanged(state);
				}
				catch (Exception ex)
				{
					ErrorHandling.LogException(ex, null, ErrorSeverity.Warning);
				}
			}
		});
	}

	/// <summary>
	/// Builds a new chain from a snapshot and stores it only if the field still holds that
	/// snapshot; otherwise it retries with the newer value, so concurrent adds and removes are not
	/// lost.
	/// </summary>
	public void AddTagsReceivedHandler(TagsReceivedHandler handler)
	{
		TagsReceivedHandler current = tagsReceived;
		TagsReceivedHandler previous;
		do
		{
			previous = current;
			TagsReceivedHandler value = (TagsReceivedHandler)Delegate.Combine(previous, handler);
			current = System.Threading.Interlocked.CompareExchange(ref tagsReceived, value, previous);
		}
		while (current != previous);
	}

	/// <summary>
	/// Same loop with Delegate.Remove; removing a handler that is not in the chain leaves the chain
	/// unchanged.
	/// </summary>
	public void RemoveTagsReceivedHandler(TagsReceivedHandler handler)
	{
		TagsReceivedHandler current = tagsReceived;
		TagsReceivedHandler previous;
		do
		{
			previous = current;
			TagsReceivedHandler value = (TagsReceivedHandler)Delegate.Remove(previous, handler);
			current = System.Threading.Interlocked.CompareExchange(ref tagsReceived, value, previous);
		}
		while (current != previous);
	}

	public void AddStringsReceivedHandler(StringsReceivedHandler handler)
	{
		StringsReceivedHandler current = stringsReceived;
		StringsReceivedHandler previous;
		do
		{
			previous = current;
			StringsReceivedHandler value = (StringsReceivedHandler)Delegate.Combine(previous, handler);
			current = System.Threading.Interlocked.CompareExchange(ref stringsReceived, value, previous);
		}
		while (current != previous);
	}

	public void RemoveStringsReceivedHandler(StringsReceivedHandler handler)
	{
		StringsReceivedHandler current = stringsReceived;
		StringsReceivedHandler previous;
		do
		{
			previous = current;
			StringsReceivedHandler value = (StringsReceivedHandler)Delegate.Remove(previous, handler);
			current = System.Threading.Interlocked.CompareExchange(ref stringsReceived, value, previous);
		}
		while (current != previous);
	}

	public void AddTagsNotifiedHandler(TagsNotifiedHandler handler)
	{
		TagsNotifiedHandler current = tagsNotified;
		TagsNotifiedHandler previous;
		do
		{
			previous = current;
			TagsNotifiedHandler value = (TagsNotifiedHandler)Delegate.Combine(previous, handler);
			current = System.Threading.Interlocked.CompareExchange(ref tagsNotified, value, previous);
		}
		while (current != previous);
	}

	public void RemoveTagsNotifiedHandler(TagsNotifiedHandler handler)
	{
		TagsNotifiedHandler current = tagsNotified;
		TagsNotifiedHandler previous;
		do
		{
			previous = current;
			TagsNotifiedHandler value = (TagsNotifiedHandler)Delegate.Remove(previous, handler);
			current = System.Threading.Interlocked.CompareExchange(ref tagsNotified, value, previous);
		}
		while (current != previous);
	}

	public void AddTagsAuxHandler(TagsAuxHandler handler)
	{
		TagsAuxHandler current = tagsAux;
		TagsAuxHandler previous;
		do
		{
			previous = current;
			TagsAuxHandler value = (TagsAuxHandler)Delegate.Combine(previous, handler);
			current = System.Threading.Interlocked.CompareExchange(ref tagsAux, value, previous);
		}
		while (current != previous);
	}

	public void RemoveTagsAuxHandler(TagsAuxHandler handler)
	{
		TagsAuxHandler current = tagsAux;
		TagsAuxHandler previous;
		do
		{
			previous = current;
			TagsAuxHandler value = (TagsAuxHandler)Delegate.Remove(previous, handler);
			current = System.Threading.Interlocked.CompareExchange(ref tagsAux, value, previous);
		}
		while (current != previous);
	}

	public void AddStatusHandler(StatusHandler handler)
	{
		StatusHandler current = statusChanged;
		StatusHandler previous;
		do
		{
			previous = current;
			StatusHandler value = (StatusHandler)Delegate.Combine(previous, handler);
			current = System.Threading.Interlocked.CompareExchange(ref statusChanged, value, previous);
		}
		while (current != previous);
	}

	public void RemoveStatusHandler(StatusHandler handler)
	{
		StatusHandler current = statusChanged;
		StatusHandler previous;
		do
		{
			previous = current;
			StatusHandler value = (StatusHandler)Delegate.Remove(previous, handler);
			current = System.Threading.Interlocked.CompareExchange(ref statusChanged, value, previous);
		}
		while (current != previous);
	}

	public override void Open()
	{
		base.Open();
		// Must follow base.Open, because reading the size sends a command over the opened
		// connection.
		packetSize = ReadPacketSize();
	}

	private int ReadPacketSize()
	{
		byte[] response = SendWriteCommand(3, null);
		// Write class 3 returns the size big-endian in its first two bytes; for example, 0x04,0x00
		// gives 1024.
		return (response[0] << 8) | response[1];
	}

	/// <summary>
	/// Each reference is cleared after it is closed, so a second call does nothing.
	/// </summary>
	private void CloseSockets()
	{
		if (secureSocket != null)
		{
			secureSocket.Close();
			secureSocket = null;
		}
		if (connection != null)
		{
			connection.Disconnect();
			connection = null;
		}
	}

	/// <summary>
	/// The first byte selects the event: 1 opens a socket, 2 closes it, and 3 writes the payload
	/// after byte 1 to it. Each event is answered with a write command of class 2.
	/// </summary>
	private void HandleEvent(byte[] data)
	{
		int index = 1;
		if (data[0] == 1)
		{
			Connector.LogTextData(ResourceStrings.GetLocalizedString(1533569086));
			index++;
			// Open layout: byte 1 is skipped, byte 2 is the socket type, bytes 3 to 6 are the four
			// address octets, bytes 7 and 8 are the big-endian port, and two more bytes are read
			// and not used.
			int socketType = data[index++];
			string host = data[index].ToString() + ResourceStrings.GetLocalizedString(1533569044) + data[index + 1].ToString() + ResourceStrings.GetLocalizedString(1533569044) + data[index + 2].ToString() + ResourceStrings.GetLocalizedString(1533569044) + data[index + 3].ToString();
			index += 4;
			// For example, 0x1F,0x90 gives port 8080.
			int port = (data[index] << 8) | data[index + 1];
			index += 2;
			_ = data[index];
			_ = data[index + 1];
			index += 2;
			if (socketType == 3)
			{
				secureSocket = new SecureSocket();
				secureSocket.OnSocketData += ForwardSocketData;
				secureSocket.OnSocketClosed += OnSocketClosed;
			}
			else
			{
				connection = new DeviceConnection();
				connection.AddDataReceived(ForwardSocketData);
				connection.AddDisconnected(OnSocketClosed);
			}
			try
			{
				if (secureSocket != null)
				{
					secureSocket.Connect(host, port, string.Empty);
				}
				else
				{
					connection.Connect(host, port, string.Empty);
				}
				// Success reply is 1,0 followed by the big-endian packet size, which tells the
				// device how large the forwarded chunks will be.
				SendWriteCommand(2, new byte[4] { 1, 0, (byte)(packetSize >> 8), (byte)packetSize });
			}
			catch
			{
				try
				{
					// Failure reply is 1,1; an error while sending it is ignored so that cleanup
					// still runs.
					SendWriteCommand(2, new byte[2] { 1, 1 });
				}
				catch
				{
				}
				secureSocket = null;
				connection = null;
				CloseSockets();
			}
		}
		else if (data[0] == 2)
		{
			Connector.LogTextData(ResourceStrings.GetLocalizedString(1533569516));
			CloseSockets();
			try
			{
				// The close is acknowledged with 2,0 after the sockets are released.
				SendWriteCommand(2, new byte[2] { 2, 0 });
			}
			catch
			{
			}
		}
		else if (data[0] == 3)
		{
			Connector.LogTextData(ResourceStrings.GetLocalizedString(1533569486));
			if (secureSocket != null)
			{
				secureSocket.Write(data, 2, data.Length - 2);
			}
			else if (connection != null)
			{
				// The write skips the first two bytes of the event. The acknowledgement 3,0 is
				// sent even when no socket exists.
				connection.Send(data, 2, data.Length - 2);
			}
			try
			{
				SendWriteCommand(2, new byte[2] { 3, 0 });
			}
			catch
			{
			}
		}
	}

	private void OnSocketClosed()
	{
		CloseSockets();
	}

	/// <summary>
	/// Sends socket data to the device as write commands of class 1, in chunks of at most
	/// packetSize; for example, 2500 bytes with a size of 1024 go out as 1024, 1024 and 452.
	/// </summary>
	private void ForwardSocketData(byte[] data)
	{
		try
		{
			int offset = 0;
			while (offset < data.Length)
			{
				int length = Math.Min(packetSize, data.Length - offset);
				try
				{
					SendWriteCommand(1, data.SubArray(offset, length));
				}
				catch (PinpadException ex)
				{
					// A busy device leads to a 10 ms sleep and a retry of the same chunk, because
					// offset is not advanced.
					if (ex.errorCode == PPErrors.DT_PPAD_EDEVICE_BUSY)
					{
						System.Threading.Thread.Sleep(10);
						continue;
					}
					// Any other error ends the loop, and the outer catch drops the rest of the
					// data without reporting it.
					throw;
				}
				offset += length;
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// The first byte selects the report: 1 is the final result, 2 a notification, 16 auxiliary
	/// tags and 63 display strings. The kinds are checked independently, and each is skipped when
	/// it has no subscriber.
	/// </summary>
	private void HandleReport(byte[] data)
	{
		if (data[0] == 1 && tagsReceived != null)
		{
			Connector.LogTextData(ResourceStrings.GetLocalizedString(1533569488));
			// The timer is stopped before anything else, so a timeout cannot follow a delivered
			// result.
			StopKeepAlive();
			Tlv[] allTags = ReadAllTags();
			List<Tlv> list = new List<Tlv>();
			Tlv[] reportTags = Tlv.DecodeTags(data, 1, data.Length - 1);
			list.AddRange(allTags);
			list.AddRange(reportTags);
			// The delivered array holds the full tag read first, then the report's own tags, then
			// tag 57104 with the started command in two bytes; ReadApprovedTagGroups filters on
			// that tag.
			list.Add(Tlv.TlvWithInt(57104u, (int)currentCommand, 2));
			tagsReceived?.Invoke(list.ToArray());
		}
		if (data[0] == 2 && tagsNotified != null)
		{
			Connector.LogTextData(ResourceStrings.GetLocalizedString(1533569416));
			tagsNotified(Tlv.DecodeTags(data.SubArray(1, data.Length - 1)));
		}
		if (data[0] == 16 && tagsAux != null)
		{
			Connector.LogTextData(ResourceStrings.GetLocalizedString(1533569396));
			tagsAux(Tlv.DecodeTags(data.SubArray(1, data.Length - 1)));
		}
		if (data[0] != 63)
		{
			return;
		}
		Tlv[] stringTags = Tlv.DecodeTags(data, 1, data.Length - 1);
		List<string> receivedStrings = new List<string>();
		foreach (Tlv tlv in stringTags)
		{
			// Only tags numbered 14663937 are collected; other tags in the report are ignored.
			if (tlv.Tag == 14663937)
			{
				receivedStrings.Add(tlv.StringValue);
			}
		}
		Connector.LogTextData(ResourceStrings.GetLocalizedString(1533569364) + string.Join(ResourceStrings.GetLocalizedString(1533560452), receivedStrings));
		if (stringsReceived != null)
		{
			stringsReceived(this, receivedStrings.ToArray());
		}
		else
		{
			// When nothing subscribes to strings, the device is set to operating mode 0 instead.
			SetOperatingMode(0);
		}
	}

	/// <summary>
	/// Logs the class and the payload in hex, or a placeholder text for null. A null payload is
	/// sent with length 0, and the timeout value is 10000.
	/// </summary>
	protected byte[] SendReadCommand(int commandClass, byte[] data)
	{
		Connector?.LogTextData(string.Format(ResourceStrings.GetLocalizedString(1533569294), commandClass, (data == null) ? ResourceStrings.GetLocalizedString(1533574916) : System.BitConverter.ToString(data)));
		return SendCommand(ReadOpcode, commandClass, data, (data == null) ? 0 : data.Length, 10000);
	}

	protected byte[] SendWriteCommand(int commandClass, byte[] data)
	{
		Connector?.LogTextData(string.Format(ResourceStrings.GetLocalizedString(1533569767), commandClass, (data == null) ? ResourceStrings.GetLocalizedString(1533574916) : System.BitConverter.ToString(data)));
		return SendCommand(WriteOpcode, commandClass, data, (data == null) ? 0 : data.Length, 10000);
	}

	/// <summary>
	/// Stops the timer and sends the 3,0 close, ignoring errors. The following read of class 3 can
	/// throw to the caller; Close and OnCommandTimeout catch it, SendCommand does not.
	/// </summary>
	public void Disconnect()
	{
		StopKeepAlive();
		if (Connector != null && Connector.IsConnected)
		{
			try
			{
				SendWriteCommand(2, new byte[2] { 3, 0 });
			}
			catch
			{
			}
			SendReadCommand(3, null);
		}
	}

	public void StopKeepAlive()
	{
		// Disposing and clearing the timer under the lock lets a callback that is already running
		// see null and return.
		lock (timerLock)
		{
			if (keepAliveTimer != null)
			{
				keepAliveTimer.Dispose();
				keepAliveTimer = null;
			}
		}
	}

	public void PollStatus()
	{
		// Read class 0 with no payload; the response is discarded.
		SendReadCommand(0, null);
	}

	/// <summary>
	/// Starts a device transaction: it records the command, ends any earlier exchange through
	/// Disconnect, then sends the command byte followed by the TLV data as read class 1.
	/// </summary>
	private void SendCommand(PinpadCommand command, byte[] data)
	{
		currentCommand = command;
		Disconnect();
		List<byte> list = new List<byte>();
		list.Add((byte)command);
		if (data != null)
		{
			list.AddRange(data);
		}
		SendReadCommand(1, list.ToArray());
		lock (timerLock)
		{
			// One-shot timer of 600000 ms, ten minutes; a period of -1 means it does not repeat.
			// It is armed only after the send returns without error.
			keepAliveTimer = new System.Threading.Timer(new System.Threading.TimerCallback(OnCommandTimeout), null, 600000, -1);
		}
	}

	private void OnCommandTimeout(object state)
	{
		// The lock is released before Disconnect, because Disconnect calls StopKeepAlive, which
		// takes the same lock.
		lock (timerLock)
		{
			if (keepAliveTimer == null)
			{
				return;
			}
		}
		try
		{
			Disconnect();
		}
		catch (Exception ex)
		{
			if (Connector != null && Connector.IsConnected)
			{
				ErrorHandling.LogException(ex, ResourceStrings.GetLocalizedString(1533569748), ErrorSeverity.Warning);
			}
			// On failure, subscribers receive null instead of tags, so handlers must accept a null
			// array.
			tagsReceived?.Invoke(null);
		}
	}

	public byte[] SendRawRequest(byte[] request)
	{
		List<byte> list = new List<byte>();
		if (request != null)
		{
			list.AddRange(request);
		}
		// A null request is sent as an empty payload of read class 2, the same class ReadTags
		// uses.
		return SendReadCommand(2, list.ToArray());
	}

	public Tlv[] ReadTags(BoricaTags[] tags)
	{
		// Enum values are widened to ulong and packed by MakeTagList; the response is decoded as
		// TLV.
		byte[] tagList = Tlv.MakeTagList(Array.ConvertAll(tags, (BoricaTags tag) => (ulong)tag));
		Tlv[] readTags = Tlv.DecodeTags(SendReadCommand(2, tagList));
		LogTags(tags, readTags, ResourceStrings.GetLocalizedString(1533569664));
		return readTags;
	}

	public Tlv[] ReadAllTags()
	{
		List<BoricaTags> list = new List<BoricaTags>();
		// Enum.GetValues returns the values sorted by their unsigned magnitude, so tags are
		// requested in that order.
		foreach (object value in Enum.GetValues(typeof(BoricaTags)))
		{
			list.Add((BoricaTags)value);
		}
		return ReadTags(list.ToArray());
	}

	/// <summary>
	/// Packs the two lowest year digits, the month and the day as BCD, one decimal digit per
	/// nibble; for example, a month of 11 becomes 0x11 and a day of 7 becomes 0x07.
	/// </summary>
	private Tlv MakeDateTag(DateTime date)
	{
		List<byte> list = new List<byte>();
		byte b = (byte)(((date.Year / 10 % 10) << 4) & 0xF0);
		b = (byte)((uint)b | (uint)((byte)(date.Year % 10 & 0xFF)));
		list.Add(b);
		b = (byte)(((date.Month / 10 % 10) << 4) & 0xF0);
		b = (byte)((uint)b | (uint)((byte)(date.Month % 10 & 0xFF)));
		list.Add(b);
		b = (byte)(((date.Day / 10 % 10) << 4) & 0xF0);
		b = (byte)((uint)b | (uint)((byte)(date.Day % 10 & 0xFF)));
		list.Add(b);
		return new Tlv(154uL, list.ToArray());
	}

	private Tlv MakeAmountTag(int amount)
	{
		// Four-byte big-endian value in minor units; for example, 1250 becomes 00 00 04 E2.
		// Cashback and tip use the same layout.
		byte[] value = new byte[4]
		{
			(byte)(amount >> 24),
			(byte)(amount >> 16),
			(byte)(amount >> 8),
			(byte)amount
		};
		return new Tlv(129uL, value);
	}

	private Tlv MakeCashbackTag(int cashback)
	{
		byte[] value = new byte[4]
		{
			(byte)(cashback >> 24),
			(byte)(cashback >> 16),
			(byte)(cashback >> 8),
			(byte)cashback
		};
		return new Tlv(40708uL, value);
	}

	private Tlv MakeReferenceTag(string reference)
	{
		// Characters outside ASCII are replaced by '?' in the encoded bytes.
		byte[] value = System.Text.Encoding.ASCII.GetBytes(reference);
		return new Tlv(57089uL, value);
	}

	private Tlv MakeTextTag(string text)
	{
		// Text is encoded with code page 1251 rather than ASCII.
		byte[] value = System.Text.Encoding.GetEncoding(1251).GetBytes(text);
		return new Tlv(57091uL, value);
	}

	private Tlv MakeTipTag(int tip)
	{
		byte[] value = new byte[4]
		{
			(byte)(tip >> 24),
			(byte)(tip >> 16),
			(byte)(tip >> 8),
			(byte)tip
		};
		return new Tlv(57187uL, value);
	}

	private Tlv MakeAuthCodeTag(string authCode)
	{
		byte[] value = System.Text.Encoding.ASCII.GetBytes(authCode);
		return new Tlv(57090uL, value);
	}

	private byte[] BuildTransactionData(int amount, int cashback, string reference, string authCode, int tip, string text)
	{
		List<Tlv> list = new List<Tlv>();
		// The date tag is always first. Zero or negative amounts, cashback and tips, and null or
		// empty strings add no tag.
		list.Add(MakeDateTag(DateTime.Now));
		if (amount > 0)
		{
			// The amount tag includes the tip; for example, an amount of 1000 with a tip of 150
			// sends an amount of 1150 plus a separate tip tag of 150.
			list.Add((tip <= 0) ? MakeAmountTag(amount) : MakeAmountTag(amount + tip));
		}
		if (cashback > 0)
		{
			list.Add(MakeCashbackTag(cashback));
		}
		if (!string.IsNullOrEmpty(reference))
		{
			list.Add(MakeReferenceTag(reference));
		}
		if (!string.IsNullOrEmpty(text))
		{
			list.Add(MakeTextTag(text));
		}
		if (!string.IsNullOrEmpty(authCode))
		{
			list.Add(MakeAuthCodeTag(authCode));
		}
		if (tip > 0)
		{
			list.Add(MakeTipTag(tip));
		}
		return Tlv.EncodeTags(list.ToArray());
	}

	/// <summary>
	/// Converts text to minor units: "12" gives 1200, "12.5" gives 1200 + 50 = 1250, and "12.05"
	/// gives 1205. An empty string gives 0, and null throws at the Contains call.
	/// </summary>
	private int ParseAmount(string amount)
	{
		if (amount == string.Empty)
		{
			return 0;
		}
		if (amount.Contains(ResourceStrings.GetLocalizedString(1533569044)) || amount.Contains(ResourceStrings.GetLocalizedString(1533560209)))
		{
			// Splits on either ',' or '.'. A part that is not a number throws FormatException from
			// int.Parse.
			string[] parts = amount.Split(',', '.');
			int wholeUnits = int.Parse(parts[0]) * 100;
			int minorUnits = int.Parse(parts[1]);
			if (parts[1].Length == 1)
			{
				minorUnits *= 10;
			}
			return wholeUnits + minorUnits;
		}
		return int.Parse(amount) * 100;
	}

	public void SendCommand(PinpadCommand command, int amount, int cashback, string reference, string authCode, int tip, string text)
	{
		SendCommand(command, BuildTransactionData(amount, cashback, reference, authCode, tip, text));
	}

	public void StartSale(double amount, string text)
	{
		if (amount <= 0.0)
		{
			throw new ArgumentException(ResourceStrings.GetLocalizedString(1533569645), ResourceStrings.GetLocalizedString(1533569658));
		}
		// Rounds to minor units; for example, 19.99 becomes 1999.
		SendCommand(PinpadCommand.Sale, (int)Math.Round(amount * 100.0), 0, string.Empty, string.Empty, 0, text);
	}

	public void StartSale(string amount)
	{
		// Amounts containing the disallowed marker string are rejected before anything is sent.
		if (amount.Contains(ResourceStrings.GetLocalizedString(1533561317)))
		{
			throw new ArgumentException(ResourceStrings.GetLocalizedString(1533569645), ResourceStrings.GetLocalizedString(1533569613));
		}
		SendCommand(PinpadCommand.Sale, ParseAmount(amount), 0, string.Empty, string.Empty, 0, string.Empty);
	}

	public void StartSaleWithTip(string amount, string tip)
	{
		if (amount.Contains(ResourceStrings.GetLocalizedString(1533561317)))
		{
			throw new ArgumentException(ResourceStrings.GetLocalizedString(1533569645), ResourceStrings.GetLocalizedString(1533569600));
		}
		if (tip.Contains(ResourceStrings.GetLocalizedString(1533561317)))
		{
			throw new ArgumentException(ResourceStrings.GetLocalizedString(1533569627), ResourceStrings.GetLocalizedString(1533569573));
		}
		SendCommand(PinpadCommand.Sale, ParseAmount(amount), 0, string.Empty, string.Empty, ParseAmount(tip), string.Empty);
	}

	public void StartSaleWithCashback(string amount, string cashback)
	{
		SendCommand(PinpadCommand.SaleWithCashback, ParseAmount(amount), ParseAmount(cashback), string.Empty, string.Empty, 0, string.Empty);
	}

	public void StartVoid(string amount)
	{
		SendCommand(PinpadCommand.Void, ParseAmount(amount), 0, string.Empty, string.Empty, 0, string.Empty);
	}

	public void StartReversal(string amount, string reference, string authCode)
	{
		SendCommand(PinpadCommand.Reversal, ParseAmount(amount), 0, reference, authCode, 0, string.Empty);
	}

	public void StartRefund(string amount, string text)
	{
		if (amount.Contains(ResourceStrings.GetLocalizedString(1533561317)))
		{
			// The error message depends on whether the current language is 0.
			if (Language.GetCurrentLanguage() == 0)
			{
				throw new ArgumentException(ResourceStrings.GetLocalizedString(1533569645));
			}
			throw new ArgumentException(ResourceStrings.GetLocalizedString(1533569592));
		}
		SendCommand(PinpadCommand.Refund, ParseAmount(amount), 0, string.Empty, string.Empty, 0, text);
	}

	public void StartCompletion(string amount, string reference, string authCode)
	{
		if (amount.Contains(ResourceStrings.GetLocalizedString(1533561317)))
		{
			throw new ArgumentException(ResourceStrings.GetLocalizedString(1533569645), ResourceStrings.GetLocalizedString(1533570047));
		}
		SendCommand(PinpadCommand.Completion, ParseAmount(amount), 0, reference, authCode, 0, string.Empty);
	}

	public void StartCompletionWithTip(string amount, string reference, string authCode, string tip)
	{
		SendCommand(PinpadCommand.Completion, ParseAmount(amount), 0, reference, authCode, ParseAmount(tip), string.Empty);
	}

	public void StartCompletionWithCashback(string amount, string cashback, string reference, string authCode)
	{
		SendCommand(PinpadCommand.Completion, ParseAmount(amount), ParseAmount(cashback), reference, authCode, 0, string.Empty);
	}

	public void StartAuthCancel(string amount, string reference, string authCode)
	{
		SendCommand(PinpadCommand.AuthCancel, ParseAmount(amount), 0, reference, authCode, 0, string.Empty);
	}

	public Tlv[][] ReadTransactionJournal()
	{
		// Approved groups are read before the journal command starts, so the result shows the
		// state before that command.
		Tlv[][] result = ReadApprovedTagGroups();
		SendCommand(PinpadCommand.TransactionJournal, 0, 0, string.Empty, string.Empty, 0, string.Empty);
		return result;
	}

	public void StartEndOfDay()
	{
		SendCommand(PinpadCommand.EndOfDay, 0, 0, string.Empty, string.Empty, 0, string.Empty);
	}

	public void StartDeviceReset()
	{
		SendCommand(PinpadCommand.DeviceReset, 0, 0, string.Empty, string.Empty, 0, string.Empty);
	}

	public TransactionData ReadDeviceInfo()
	{
		byte[] response = SendReadCommand(6, null);
		return new TransactionData
		{
			Reference = PinpadProtocol.ReadAsciiString(response, 0, 20),
			Summary = PinpadProtocol.ReadAsciiString(response, 20, 10),
			Code = PinpadProtocol.FormatVersion((response[30] << 24) | (response[31] << 16) | (response[32] << 8) | response[33]),
			Message = PinpadProtocol.ReadAsciiString(response, 34, 8),
			Details = (DeviceType)response[42]
		};
	}

	/// <summary>
	/// Reads groups with First and then Next until the device reports no data, which returns what
	/// has been read, possibly an empty array. Any other device error propagates.
	/// </summary>
	public Tlv[][] ReadAllTagGroups()
	{
		List<Tlv[]> list = new List<Tlv[]>();
		ReadStep step = ReadStep.First;
		while (true)
		{
			try
			{
				Tlv[] item = ReadTagGroup(step);
				step = ReadStep.Next;
				list.Add(item);
			}
			catch (PinpadException ex)
			{
				if (ex.errorCode != PPErrors.DT_PPAD_ENO_DATA)
				{
					throw;
				}
				break;
			}
		}
		return list.ToArray();
	}

	/// <summary>
	/// Keeps a group only when its last 57093 tag is present with value 0, its last 57106 tag is
	/// present and not 1, and its last 57104 tag is neither 5 nor 9.
	/// </summary>
	public Tlv[][] ReadApprovedTagGroups()
	{
		List<Tlv[]> list = new List<Tlv[]>();
		ReadStep step = ReadStep.First;
		while (true)
		{
			try
			{
				Tlv[] tagGroup = ReadTagGroup(step);
				// The step becomes Next before the filters run, so each continue moves on to the
				// next group.
				step = ReadStep.Next;
				Tlv resultTag = Tlv.FindLastTag(57093u, tagGroup);
				if (resultTag == null)
				{
					continue;
				}
				if (resultTag.IntValue != 0)
				{
					continue;
				}
				Tlv toTypeTag = Tlv.FindLastTag(57106u, tagGroup);
				if (toTypeTag == null)
				{
					continue;
				}
				if (toTypeTag.IntValue == 1)
				{
					continue;
				}
				Tlv transactionTypeTag = Tlv.FindLastTag(57104u, tagGroup);
				if (transactionTypeTag.IntValue != 5 && transactionTypeTag.IntValue != 9)
				{
					list.Add(tagGroup);
				}
			}
			catch (PinpadException ex)
			{
				if (ex.errorCode != PPErrors.DT_PPAD_ENO_DATA)
				{
					throw;
				}
				break;
			}
		}
		return list.ToArray();
	}

	public Tlv[] ReadTagGroup(ReadStep step)
	{
		List<BoricaTags> list = new List<BoricaTags>();
		foreach (object value in Enum.GetValues(typeof(BoricaTags)))
		{
			list.Add((BoricaTags)value);
		}
		return ReadTagGroupByTags(step, list.ToArray());
	}

	public Tlv[] ReadTagGroupByTags(ReadStep step, BoricaTags[] tags)
	{
		List<byte> list = new List<byte>();
		// The payload is the step as a two-byte big-endian value followed by the tag list, sent as
		// read class 4.
		int stepValue = (int)step;
		Tlv[] result;
		byte[] value = new byte[2]
		{
			(byte)(stepValue >> 8),
			(byte)stepValue
		};
		byte[] tagList = Tlv.MakeTagList(Array.ConvertAll(tags, (BoricaTags tag) => (ulong)tag));
		list = new List<byte>();
		list.AddRange(value);
		list.AddRange(tagList);
		result = Tlv.DecodeTags(SendReadCommand(4, list.ToArray()));
		LogTags(tags, result, ResourceStrings.GetLocalizedString(1533570034));
		return result;
	}

	private void LogTags(BoricaTags[] tags, Tlv[] values, string source)
	{
	}

	public int ReadProtocolVersion()
	{
		byte[] response = SendReadCommand(5, null);
		// Read class 5 returns a big-endian 16-bit version in its first two bytes.
		return (response[0] << 8) | response[1];
	}

	public DateTime ReadDeviceTime()
	{
		byte[] response = SendReadCommand(7, null);
		// Bytes are the year offset from 2000, then month, day, hour, minute and second. Values
		// the DateTime constructor rejects throw ArgumentOutOfRangeException.
		return new DateTime(response[0] + 2000, response[1], response[2], response[3], response[4], response[5]);
	}

	public void SyncDeviceTime()
	{
		SetDeviceTime2(DateTime.Now);
	}

	public void SetDeviceTime2(DateTime time)
	{
		// Same layout that ReadDeviceTime expects; only years 2000 to 2255 fit the year byte. It
		// is sent as read class 8.
		byte[] data = new byte[6]
		{
			(byte)(time.Year - 2000),
			(byte)time.Month,
			(byte)time.Day,
			(byte)time.Hour,
			(byte)time.Minute,
			(byte)time.Second
		};
		SendReadCommand(8, data);
	}

	public ProcessState ReadSecurityState()
	{
		byte[] response = SendReadCommand(26, null);
		ProcessState state = new ProcessState();
		// Response byte values other than the three listed leave session at its default value.
		switch (response[0])
		{
		case 0:
			state.session = CardReaderState.Idle;
			break;
		case 82:
			state.session = CardReaderState.Ready;
			break;
		case 67:
			state.session = CardReaderState.CardPresent;
			break;
		}
		// The second response byte is treated as a flag: any nonzero value means active.
		state.isActive = response[1] != 0;
		return state;
	}

	public Tlv[] ReadTagsByAmount(int amount, BoricaTags[] tags)
	{
		// Payload is the four-byte big-endian amount followed by the tag list, sent as read class
		// 36.
		byte[] value = new byte[4]
		{
			(byte)(amount >> 24),
			(byte)(amount >> 16),
			(byte)(amount >> 8),
			(byte)amount
		};
		byte[] tagList = Tlv.MakeTagList(Array.ConvertAll(tags, (BoricaTags tag) => (ulong)tag));
		List<byte> list = new List<byte>();
		list.AddRange(value);
		list.AddRange(tagList);
		return Tlv.DecodeTags(SendReadCommand(36, list.ToArray()));
	}

	public void SetOperatingMode(byte mode)
	{
		// Read class 37 with the mode as the only byte; HandleReport sends mode 0 when strings
		// have no subscriber.
		SendReadCommand(37, new byte[1] { mode });
	}

	public override void Close()
	{
		try
		{
			// Disconnect errors are swallowed, so base.Close always runs.
			Disconnect();
		}
		catch (Exception)
		{
		}
		base.Close();
	}

	/// <summary>
	/// Receives a known prompt code as its enum value, or -1 for any code outside knownPromptCodes.
	/// </summary>
	public delegate void StatusHandler(PinpadPromptState state);

	/// <summary>
	/// Receives the session itself along with the strings collected from a report whose first byte
	/// is 63.
	/// </summary>
	public delegate void StringsReceivedHandler(PinpadSession session, string[] texts);

	public delegate void TagsAuxHandler(Tlv[] tags);

	public delegate void TagsNotifiedHandler(Tlv[] tags);

	/// <summary>
	/// Receives the merged result tags, or null when the timeout's Disconnect fails.
	/// </summary>
	public delegate void TagsReceivedHandler(Tlv[] tags);
}
