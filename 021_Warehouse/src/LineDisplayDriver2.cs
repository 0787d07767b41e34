/*
 * Drives a serial customer line display through ESC command packets. Each public display method
 * trims or prepares its data and calls SendCommand, which turns the command byte and data into a
 * packet with BuildPacket and writes it only if the connector is connected. Subclasses can change
 * charsPerLine and override the enum overload of SendCommand.
 */
using System.Collections.Generic;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;

abstract partial class LineDisplayDriver2 : DisplayBase<SerialDeviceConnector>
{
	/// <summary>
	/// Built once on first read of SupportedCommands and reused; only the four display commands are
	/// advertised.
	/// </summary>
	/// <summary>
	/// The command bytes that follow ESC (0x1B) on the line display: reset, character set and code
	/// table, clear, the clock, and the upper and lower text lines (sent as ESC Q line text CR).
	/// </summary>
	protected enum CommandCode : byte
	{
		Initialize = 0x40,
		SelectInternationalSet = 0x52,
		SelectCodeTable = 0x74,
		Clear = 0x0C,
		ShowTime = 0x55,
		SetTime = 0x54,
		UpperLine = 0x41,
		LowerLine = 0x42
	}

	private HashSet<DeviceCommands> supportedCommands;
	/// <summary>
	/// Defaults to 20 and is shared by DisplayCharsPerLine and the trimming in both text methods. A
	/// subclass that changes it moves both together.
	/// </summary>
	protected int charsPerLine = 20;

	protected LineDisplayDriver2() : base() { }

	public override int DisplayCharsPerLine => charsPerLine;

	public override HashSet<DeviceCommands> SupportedCommands => supportedCommands ?? (supportedCommands = new HashSet<DeviceCommands>
	{
		DeviceCommands.DisplayUpperText,
		DeviceCommands.DisplayLowerText,
		DeviceCommands.ClearDisplay,
		DeviceCommands.DisplayShowDateTime
	});

	public override void Initialize()
	{
		SendCommand(CommandCode.Initialize, new byte[] { });
		// Both the international set and the code table are chosen with the same argument byte,
		// 0x52.
		SendCommand(CommandCode.SelectInternationalSet, new byte[] { 0x52 });
		SendCommand(CommandCode.SelectCodeTable, new byte[] { 0x52 });
		SendCommand(CommandCode.Clear, new byte[] { });
	}

	public override void DisplayClear()
	{
		SendCommand(CommandCode.Clear, new byte[] { });
	}

	public override void DisplayShowDateTime()
	{
		var dt = BusinessDomain.Now;
		// The hour and minute go as raw bytes, so 14:05 is sent as 1B 55 0E 05.
		SendCommand(CommandCode.ShowTime, new byte[] { (byte)dt.Hour, (byte)dt.Minute });
	}

	public override void DisplayLowerText(string lineText)
	{
		// Text is cut to charsPerLine first. An empty result is replaced by a fixed StringDecoder
		// string, so a packet is still sent.
		lineText = Str.Trim(lineText, charsPerLine, false);
		if (lineText.Length == 0)
			lineText = StringDecoder.GetString(442648947);
		SendCommand(CommandCode.LowerLine, GetTextBytes(lineText));
	}

	public override void DisplayUpperText(string lineText)
	{
		lineText = Str.Trim(lineText, charsPerLine, false);
		if (lineText.Length == 0)
			lineText = StringDecoder.GetString(442648947);
		SendCommand(CommandCode.UpperLine, GetTextBytes(lineText));
	}

	/// <summary>
	/// Only the two text-line commands get the 0x51 prefix and the trailing CR. Text bytes T on the
	/// upper line become 1B 51 41 T 0D, while Clear becomes 1B 0C.
	/// </summary>
	private byte[] BuildPacket(byte cmd, byte[] data)
	{
		var result = new List<byte> { 0x1B };
		if (cmd == (byte)CommandCode.UpperLine || cmd == (byte)CommandCode.LowerLine)
			result.Add(0x51);
		result.Add(cmd);
		result.AddRange(data);
		if (cmd == (byte)CommandCode.UpperLine || cmd == (byte)CommandCode.LowerLine)
			result.Add(0x0D);
		return result.ToArray();
	}

	protected virtual void SendCommand(CommandCode cmd, byte[] data)
	{
		SendCommand((byte)cmd, data);
	}

	protected void SendCommand(byte cmd, byte[] data)
	{
		var packet = BuildPacket(cmd, data);
		// The packet is built even when disconnected and then dropped. Send exceptions are
		// swallowed, so callers never learn that output failed.
		if (!Connector.IsConnected)
			return;
		try
		{
			Connector.SendMessage(packet);
		}
		catch { }
	}
}
