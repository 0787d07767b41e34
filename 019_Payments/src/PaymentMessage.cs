/*
 * Holds the fixed 12-byte header of a terminal message, with every field written as ASCII decimal
 * digits. One constructor reads the header byte by byte from a device connection and appends the
 * raw bytes to the caller's buffer. Encode writes the same layout back out.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

[SuppressMessage("ReSharper", "StringLiteralTypo")]
[SuppressMessage("ReSharper", "IdentifierTypo")]
sealed class PaymentMessage
{
	/// <summary>
	/// Layout is 3 digits of message number, 1 digit of mode, 2 digits of operation, 3 digits of
	/// status and 3 digits of size.
	/// </summary>
	private const int MessageHeaderLength = 12;

	private int requestCode;
	private MessageKind header;
	private ControlCode serviceType;
	private FrameFlag responseCode;
	private int dataSize;

	/// <summary>
	/// Defaults for a new outgoing request are message number 101, request mode and status NA.
	/// </summary>
	public PaymentMessage()
	{
		requestCode = 101;
		header = MessageKind.Request;
		responseCode = FrameFlag.NA;
	}

	public PaymentMessage(Warehouse.Business.Devices.DeviceConnector com, List<byte> buffer, ManualResetEvent abort)
	{
		List<byte> responseBuffer = new List<byte>();
		// Checks the abort event before every byte; an abort leaves all fields at their defaults
		// and the buffer untouched.
		while (responseBuffer.Count < MessageHeaderLength)
		{
			if (abort.WaitOne(0))
				return;
			responseBuffer.Add(com.ReceiveByte());
		}
		// Each digit is its byte minus '0', so the bytes "101" give 1*100 + 0*10 + 1 = 101.
		requestCode = (responseBuffer[0] - '0') * 100;
		requestCode += (responseBuffer[1] - '0') * 10;
		requestCode += responseBuffer[2] - '0';
		header = (MessageKind)(responseBuffer[3] - '0');
		int serviceType = (responseBuffer[4] - '0') * 10;
		serviceType += responseBuffer[5] - '0';
		this.serviceType = (ControlCode)serviceType;
		int responseCode = (responseBuffer[6] - '0') * 100;
		responseCode += (responseBuffer[7] - '0') * 10;
		responseCode += responseBuffer[8] - '0';
		this.responseCode = (FrameFlag)responseCode;
		dataSize = (responseBuffer[9] - '0') * 100;
		dataSize += (responseBuffer[10] - '0') * 10;
		dataSize += responseBuffer[11] - '0';          
		buffer.AddRange(responseBuffer);
	}

	public int GetMessageNumber()
	{
		return requestCode;
	}

	public void SetMessageNumber(int requestCode)
	{
		this.requestCode = requestCode;
	}

	public MessageKind GetMode()
	{
		return header;
	}

	public void SetMode(MessageKind header)
	{
		this.header = header;
	}

	public ControlCode GetOperation()
	{
		return serviceType;
	}
	public void SetOperation(ControlCode serviceType)
	{
		this.serviceType = serviceType;
	}
	public FrameFlag GetStatus()
	{
		return responseCode;
	}

	public void SetStatus(FrameFlag responseCode)
	{
		this.responseCode = responseCode;
	}

	public int GetReceiptNumber()
	{
		return dataSize;
	}
	
	public void SetReceiptNumber(int dataSize)
	{
		this.dataSize = dataSize;
	}

	/// <summary>
	/// Values wider than their slot keep only their low digits, so a size of 1234 is written as
	/// "234".
	/// </summary>
	public IEnumerable<byte> Encode()
	{
		int serviceTypeInt = (int)serviceType;
		int responseCodeInt = (int)responseCode;
		return new byte[]
		{
			(byte)(requestCode / 100 % 10 + '0'),
			(byte)(requestCode / 10 % 10 + '0'),
			(byte)(requestCode % 10 + '0'),
			(byte)((int)header % 10 + '0'),
			(byte)(serviceTypeInt / 10 % 10 + '0'),
			(byte)(serviceTypeInt % 10 + '0'),
			(byte)(responseCodeInt / 100 % 10 + '0'),
			(byte)(responseCodeInt / 10 % 10 + '0'),
			(byte)(responseCodeInt % 10 + '0'),
			(byte)(dataSize / 100 % 10 + '0'),
			(byte)(dataSize / 10 % 10 + '0'),
			(byte)(dataSize % 10 + '0')
		};
	}
	public override string ToString()
	{
		return string.Format(ResourceStrings.GetLocalizedString(1533560142), requestCode, header, serviceType, responseCode, dataSize);
	}
}
