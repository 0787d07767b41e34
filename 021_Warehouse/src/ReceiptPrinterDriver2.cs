using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Licensing;
using Warehouse.Data;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;

internal abstract partial class ReceiptPrinterDriver2 : CashReceiptPrinterBase<SerialDeviceConnector>, ILicenseConsumer
{
	#region Nested Class: PrinterCommand

	/// <summary>
	/// Holds one framed request for the update thread; the retry count defaults to 5 attempts when
	/// not overridden.
	/// </summary>
	protected sealed class PrinterCommand
	{
		private CommandCode Command;
		private IEnumerable<byte> Data;
		private int RepeatCount = 5;

		public CommandCode GetCommandCode()
		{
			return Command;
		}

		public void SetCommandCode(CommandCode cmd)
		{
			Command = cmd;
		}

		public IEnumerable<byte> GetPayload()
		{
			return Data;
		}

		public void SetPayload(IEnumerable<byte> data)
		{
			Data = data;
		}

		public int GetRetryCount()
		{
			return RepeatCount;
		}

		public void SetRetryCount(int Count)
		{
			RepeatCount = Count;
		}
	}
	#endregion

	#region Protected Fields

	/// <summary>
	/// Frame bytes the receive loop keys on; a reply is only collected once it starts with start,
	/// error, ack or nak, and ends at the end marker.
	/// </summary>
	protected byte startMarker = 0xAA;
	protected byte endMarker = 0x0A;
	protected byte errorMarker = 0x0E;
	protected byte ackMarker = 0x06;
	protected byte nakMarker = 0x15;
	/// <summary>
	/// Operator id is sent in every frame except Info, so the admin password is forced to exactly
	/// this many characters.
	/// </summary>
	protected int operatorIdLength = 6;

	protected Queue<PrinterCommand> commandQueue = new Queue<PrinterCommand>();

	protected CommandCode LastResponseCode;
	protected byte[] LastResponse;
	protected byte[] ResponseData;

	#endregion

	#region Private Fields

	private readonly System.Threading.AutoResetEvent MessageQueueEvt = new System.Threading.AutoResetEvent(false);
	private readonly System.Threading.AutoResetEvent ResponseEvt = new System.Threading.AutoResetEvent(false);
	private readonly System.Threading.AutoResetEvent CloseDayEvent = new System.Threading.AutoResetEvent(false);

	private string AdminPassword;
	private Thread UpdateThread; //Thread for communication with CR
	private Exception LastException;
	private License m_license;

	#endregion

	#region Private Fields Filling

	private int FiscalCount;

	#endregion

	#region Constructor

	public ReceiptPrinterDriver2()
	{
		((DeviceConnector)Connector).DataReceived += Connector_DataReceived;
	}

	#endregion

	#region ICashReceiptPrinter Methods

	/// <summary>
	/// Initialize Printer Driver
	/// </summary>
	public override void Initialize()
	{
		// Info must run before the password is set: for this command the frame carries no
		// password, and the reply supplies the value used afterwards.
		var password = GetInfo();
		SetAdminPassword(password);
		Reinit();

		BusinessDomain.RegisterLicenseConsumer(this);
	}

	/// <summary>
	/// Connect to the device.
	/// </summary>
	/// <param name="parameters"></param>
	public override void Connect(ConnectParametersCollection parameters)
	{
		try
		{
			// Only connects when needed, so calling Connect again reuses the open port.
			if (!Connector.IsConnected)
			{
				Connector.Connect();
			}

			// A single update thread serves every queued command; starting a second one would make
			// two readers race on the same port.
			if (UpdateThread == null)
			{
				UpdateThread = new Thread(UpdateThreadFunc);
				UpdateThread.Start();
			}

			// Initialize sends Info, so the update thread must already be running or SendMessage
			// would time out after one second.
			Initialize();
		}
		catch (IOException e)
		{
			throw new HardwareErrorException(
				new ErrorState("Error communicating with the device",
				 HardwareErrorSeverity.Error), e);
		}
		catch (UnauthorizedAccessException e)
		{
			throw new HardwareErrorException(
				new ErrorState("Error communicating with the device",
				 HardwareErrorSeverity.Error), e);
		}

		base.Connect(parameters);
	}

	public override void Disconnect()
	{
		if (UpdateThread != null)
		{
			UpdateThread.Abort();
			UpdateThread = null;
		}

		//Disconnect
		if (Connector != null && Connector.IsConnected)
		{
			Connector.Disconnect();
		}
	}

	public override void OpenNonFiscal(bool printTextOnly)
	{
		ScanPrinterStatus();
		OpenFiscal();
	}

	public override void PrintTextNonFiscal(string text)
	{
		PrintTextFiscal(text, DriverBase.TextAlign.Left);
	}

	public override void CloseNonFiscal()
	{
		// A zero cash payment is sent before closing so the non-fiscal text can be closed like a
		// fiscal receipt.
		Payment(0, BasePaymentType.Cash);
		string FisciclalNo;
		CloseFiscal(out FisciclalNo);
	}

	public override void OpenFiscal()
	{
		ScanPrinterStatus();
		SendMessage(CommandCode.Open, Array.Empty<byte>());
		// Resets the unlicensed item counter for each new receipt.
		FiscalCount = 0;
	}

	public override void AddItem(string name, string expCode, double amount, string unitType, double unitPrice,
		double discountAmount, double discount, FiscalPrinterTaxGroup taxGroup, long identity = 0)
	{
		// Runs before any bytes are built, so a refused item is never queued.
		ValidateTransactionLimitations(amount, unitPrice);

		List<byte> data = new List<byte>();

		// The code field is fixed at 24 characters: longer input is cut and shorter input is
		// padded with spaces.
		if (expCode.Length > 24)
			expCode = expCode.Substring(0, 24);
		else if (expCode.Length < 24)
			expCode = expCode.PadRight(24, ' ');
		data.AddRange(GetTextBytes(expCode.ToUpper(), null));
		if (discount != 0)
			unitPrice += ((unitPrice * discount) / 100);
		if (unitPrice > 999999)
			unitPrice = 999999;
		// Price is sent in hundredths, so 12.345 becomes 1235 after rounding away from zero.
		unitPrice = Math.Round(unitPrice * 100, MidpointRounding.AwayFromZero);
		data.AddRange(defaultEnc.GetBytes(((int)unitPrice).ToString(StringDecoder.GetString(442662605))));
		data.AddRange(defaultEnc.GetBytes(StringDecoder.GetString(442649316)));
		//Quantity
		if (amount > 999999)
			amount = 999999;
		// Quantity is sent in thousandths, so 1.5 becomes 1500.
		amount = Math.Round(amount * 1000, MidpointRounding.AwayFromZero);
		data.AddRange(defaultEnc.GetBytes(((int)amount).ToString(StringDecoder.GetString(442686044))));
		data.AddRange(defaultEnc.GetBytes(StringDecoder.GetString(442641795)));

		SendMessage(CommandCode.AddEntry, data.ToArray());
	}

	public override void Payment(double amount, BasePaymentType paymentType, long document = 0)
	{
		List<byte> data = new List<byte>();
		data.AddRange(defaultEnc.GetBytes(StringDecoder.GetString(442686021)));
		switch (paymentType)
		{
			case BasePaymentType.NonFiscal:
				data.AddRange(defaultEnc.GetBytes(StringDecoder.GetString(442649926)));
				data.AddRange(GetTextBytes(StringDecoder.GetString(442686069), null));
				break;
			case BasePaymentType.Bank:
				data.AddRange(defaultEnc.GetBytes(StringDecoder.GetString(442649316)));
				data.AddRange(GetTextBytes("Bank", null));
				break;
			default:
				data.AddRange(defaultEnc.GetBytes(StringDecoder.GetString(442647029)));
				data.AddRange(GetTextBytes("Cash", null));
				break;
		}

		SendMessage(CommandCode.Payment, data.ToArray());
	}

	public override void CloseFiscal(out string fName)
	{
		SendMessage(CommandCode.Close, Array.Empty<byte>());
		//Wait no longer than 10 seconds to close the fiscal receipt
		CloseDayEvent.WaitOne(10000, false);
		fName = null;
	}

	public override void PrintTextFiscal(string text, DriverBase.TextAlign align)
	{
		text = DriverBase.GetAlignedString(text, 22, align);
		text = text.PadRight(22);
		text = text.ToUpper();
		foreach (var wrappedText in Str.WrapLines(text, 22, 100, true, null))
		{
			SendMessage(CommandCode.Text, GetTextBytes(wrappedText, null));
		}
	}

	public override void PaperFeed(int num)
	{
		for (int i = 0; i < num; i++)
		{
			SendMessage(CommandCode.PaperFeed, Array.Empty<byte>());
		}
	}

	public override void PaperCut()
	{
		SendMessage(CommandCode.PaperCut, Array.Empty<byte>());
	}

	#endregion

	#region Supplemenatry Methods

	//Queries the printer status with an extended number of attempts
	private void ScanPrinterStatus()
	{
		PrinterCommand cmd = new PrinterCommand();
		cmd.SetCommandCode(CommandCode.Info);
		// Retries 50 times instead of 5 so a printer that is still busy has time to answer.
		cmd.SetRetryCount(50);
		SendMessage(cmd);
	}

	private string GetInfo()
	{
		SendMessage(CommandCode.Info, Array.Empty<byte>());
		ParseStatus(LastResponse);

		return new string(defaultEnc.GetChars(ResponseData));
	}

	//Sets current password for admin
	private void SetAdminPassword(string password)
	{
		AdminPassword = password;
		// Example with length 6: "12" becomes "120000" and "12345678" becomes "123456".
		if (AdminPassword.Length > operatorIdLength)
		{
			AdminPassword = AdminPassword.Substring(0, operatorIdLength);
			return;
		}
		else if (AdminPassword.Length < operatorIdLength)
		{
			AdminPassword = AdminPassword.PadRight(operatorIdLength, '0');
			return;
		}
	}

	//Adds command byte and a new row to the command buffer
	private void SendMessage(CommandCode command, byte[] data)
	{
		PrinterCommand msg = new PrinterCommand();
		msg.SetCommandCode(command);
		msg.SetPayload(data);
		SendMessage(msg);
	}

	//Insert the message to command list
	private void SendMessage(PrinterCommand msg)
	{
		// Clears the error from any earlier command so a stale exception is not rethrown here.
		LastException = null;

		// Reset before enqueueing so a signal left over from an earlier command cannot release
		// this wait early.
		ResponseEvt.Reset();

		//Insert into command list and signal to the printer
		lock (commandQueue)
			commandQueue.Enqueue(msg);
		MessageQueueEvt.Set();

		//Wait for response as long as the update thread may retry the command, one read timeout and 50 ms each
		if (!ResponseEvt.WaitOne(msg.GetRetryCount() * (Connector.ReadTimeout + 50) + 1000, false))
		{
			//Throw error if exception handler was not fired
			if (LastException == null)
			{
				lastErrorState.SetError("Communication Error");
				throw new HardwareErrorException(lastErrorState, null);
			}
		}

		//Pass the captured exception to upper level
		if (LastException != null)
		{
			throw LastException;
		}
	}

	//Send the message to the printer. 
	private void CmdSEND(PrinterCommand msg)
	{
		byte[] buff = GetMessageBytes(msg.GetCommandCode(), msg.GetPayload());

		//Repeat command if no answer received
		bool GotErrorNAK = false;

		// Each attempt resends the whole frame; ack or error ends the loop, while nak or no reply
		// waits 50 ms and tries again.
		for (int i = 0; i < msg.GetRetryCount(); i++)
		{
			try
			{
				Connector.SendMessage(buff);
			}
			catch (System.TimeoutException)
			{
				//receive command timeouted but we don't check - continue
			}

			//No answer is expected for this command
			if (msg.GetCommandCode() == CommandCode.Serial)
			{
				return;
			}

			try
			{
				LastResponse = CmdRCV();
				//Check 
				if (LastResponse[0] == ackMarker || LastResponse[0] == errorMarker)
				{
					return;
				}

				GotErrorNAK = LastResponse[0] == nakMarker;
			}
			catch (CommandNotAcknowledgedException)
			{
				//Fall through to repeat the command
			}

			System.Threading.Thread.Sleep(50);
		}

		// The message depends only on the last attempt: a nak there reports no answer, anything
		// else a communication error.
		if (GotErrorNAK)
		{
			lastErrorState.SetError("Printer Not Answers");
		}
		else
		{
			lastErrorState.SetError("Communication Error");
		}

		throw new HardwareErrorException(lastErrorState, null);
	}

	//event for Connector DataReceived
	private void Connector_DataReceived(object sender, EventArgs e)
	{
		//Raise event and signal to the Update
		MessageQueueEvt.Set();

		//Do not do anything here. In synchronous mode things might brake. Our Update thread will read and parse the network message
	}

	/// <summary>
	/// Update current settings from the printer. Update Thread
	/// </summary>
	private void UpdateThreadFunc()
	{
		//Set while a queued command is processed, so that its sender is signaled on error
		bool exception = false;

		do
		{
			try
			{
				//Wait for command in the queue until 1 second
				MessageQueueEvt.WaitOne(1000, false);

				//Proccess command list
				while (true)
				{
					PrinterCommand msg;
					lock (commandQueue)
					{
						if (commandQueue.Count == 0)
							break;
						msg = commandQueue.Dequeue();
					}
					// Marks that a caller is waiting, so a failure inside CmdSEND still releases
					// it through ResponseEvt.
					exception = true;

					//Decode command
					CmdSEND(msg);

					exception = false;
					ResponseEvt.Set();
				}

				//Get response from the printer. No wait (only available bytes could be read)
				if (Connector.BytesToRead > 0)
				{
					try
					{
						byte[] buff = CmdRCV();
						//Parse status
						ParseStatus(buff);

						//Close day and return z number
						if (LastResponseCode == CommandCode.Z)
						{
							//Send 'Confirm CloseDay' command
							PrinterCommand msg = new PrinterCommand();
							msg.SetCommandCode(CommandCode.Serial);
							CmdSEND(msg);
							CloseDayEvent.Set();
						}
					}
					catch (CommandNotAcknowledgedException)
					{
						//we receive cr response but it has wrong format - continue poll
					}
				}
			}
			catch (HardwareErrorException e)
			{
				LastException = e;
				if (exception)
				{
					ResponseEvt.Set();
				}
			}
		}
		while (true);
	}

	//Receive message from the printer
	private byte[] CmdRCV()
	{
		List<byte> rcvBuffer = new List<byte>();
		// The counter is reset on every byte, so only ten reads in a row without a byte end the
		// loop; a timeout ends it at once.
		for (int i = 0; i < 10; i++)
		{
			try
			{
				var recv = Connector.ReceiveByte();
				i = 0;
				// Bytes before the first recognised marker are dropped, which skips noise left on
				// the line.
				if (rcvBuffer.Count != 0 || recv == startMarker || recv == errorMarker || recv == ackMarker || recv == nakMarker)
					rcvBuffer.Add(recv);
				if (recv == endMarker)
					break;
			}
			catch (System.TimeoutException)
			{
				break;
			}
			catch (UnauthorizedAccessException)
			{
				Thread.Sleep(500);
			}
		}
		if (rcvBuffer.Count == 0)
			throw new CommandNotAcknowledgedException(StringDecoder.GetString(442659160));
		return rcvBuffer.ToArray();
	}

	//Parse the received buffer and update status
	private void ParseStatus(byte[] buff)
	{
		List<byte> data = new List<byte>();
		if (buff != null && buff.Length > 0)
		{
			if (buff[0] == startMarker && buff.Length > 7)
			{
				//Get printer state
				LastResponseCode = (CommandCode)defaultEnc.GetChars(buff, 7, 1)[0];
				if (LastResponseCode == CommandCode.Z)
				{
					for (int i = 8; i < 13 && i < buff.Length; i++)
					{
						data.Add(buff[i]);
					}
				}
			}
			else if (buff[0] == errorMarker)
			{
				LastResponseCode = CommandCode.Info;
				// For an error frame the six bytes after the marker become the response data.
				for (int i = 1; i < 7 && i < buff.Length; i++)
				{
					data.Add(buff[i]);
				}
			}
		}
		//Set result
		ResponseData = data.ToArray();
	}

	//Returns command with command byte
	private byte[] GetMessageBytes(CommandCode cmd, IEnumerable<byte> data)
	{
		List<byte> newData = new List<byte>();

		//SOH
		newData.Add(cmd == CommandCode.Serial ? ackMarker : startMarker);


		//Fill administrator password
		if (cmd != CommandCode.Info)
		{
			newData.AddRange(GetTextBytes(AdminPassword));
		}

		//Fill command name
		if (cmd != CommandCode.Serial)
		{
			newData.Add((byte)cmd);

			//Add data to the command 
			if (data != null)
			{
				newData.AddRange(data);
			}
		}

		// Checksum is the XOR of every byte so far, sent as two nibbles offset by 0x30; 0x5C is
		// sent as '5' and '<'.
		int BCC = 0;
		for (int i = 0; i < newData.Count; i++)
		{
			BCC = BCC ^ newData[i];
		}
		newData.Add((byte)(((int)(BCC / 16)) + 0x30));
		newData.Add((byte)((int)((BCC & 0x0F) + 0x30)));
		newData.Add(endMarker);
		return newData.ToArray();
	}
	#endregion

	#region Supplementary Properties

	/// <summary>
	/// Printer name
	/// </summary>
	public string Name
	{
		get { return "CR55LB"; }
	}

	/// <summary>
	/// Printer Driver description.
	/// </summary>
	public string Description
	{
		get { return Translator.GetString("Obrarix CR-55LB printer driver"); }
	}

	/// <summary>
	/// This Printer Dirver must have valid CLPrinter license
	/// </summary>
	public string LicenseType
	{
		get { return Translator.GetString("CLPrinter", "CLPrinter license"); }
	}

	/// <summary>
	/// Type of clients
	/// </summary>
	public LicenseConsumerStatus Status
	{
		get
		{
			if (m_license != null)
				return LicenseConsumerStatus.Valid;
			return LicenseConsumerStatus.Invalid;
		}
	}

	public void Reinit()
	{
		m_license = new LicenseManager ().FindActiveLicense (false);
	}

	#endregion

	#region Transaction limitations validation

	private void ValidateTransactionLimitations(double amount, double unitPrice)
	{
		if (m_license == null)
		{
			// Without a licence a receipt allows at most five items, each priced below 10 and with
			// quantity below 3.
			if (FiscalCount >= 5)
				throw new HardwareErrorException(new ErrorState("Exceeded Fiscal printer attempts count", HardwareErrorSeverity.Error), null);

			if (unitPrice >= 10)
				throw new HardwareErrorException(new ErrorState("Price is below minimal item price", HardwareErrorSeverity.Error), null);

			if (amount >= 3)
				throw new HardwareErrorException(new ErrorState("Purchase items exceeded", HardwareErrorSeverity.Error), null);
		}

		// Counts every accepted item, licensed or not, so the limit applies at once if the licence
		// is later lost.
		FiscalCount++;
	}

	#endregion

	#region Disposable

	/// <inheritdoc />
	public override void Dispose()
	{
		BusinessDomain.UnregisterLicenseConsumer(this);
		base.Dispose();
	}

	#endregion
}
