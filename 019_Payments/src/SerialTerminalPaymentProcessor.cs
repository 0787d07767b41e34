/*
 * Drives a card terminal over a serial connector for cashless payments. ProcessPayment only
 * screens a new payment; the terminal work starts in PaymentCommitted, which sends a sale through
 * RequestPayment, a cash-in through EncashDevice, or a reversal through PaymentDeleting. Each of
 * these runs inside a payment prompt, builds a TerminalSession of tags and hands it to
 * ProcessReadWrite. ProcessReadWrite relays the terminal's host traffic over TCP until the
 * matching reply arrives, and EvaluateResponse then checks that reply. On success the payment
 * stores "TID:" plus the reply's account-number tag, which later marks it as reversible, and
 * PrintTransaction prints the receipt text. The serial connection and the connectParams settings
 * are shared by every exchange.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;
using System.Threading;
using System.Globalization;

using Mono.Addins;

using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Payments;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Hardware;
using Warehouse.Presentation;


/// <summary>
/// Mono.Addins attribute that registers the class at the payment-processor extension path.
/// </summary>
[Extension("/Warehouse/Business/PaymentProcessor")]
internal sealed class SerialTerminalPaymentProcessor : ReceiptPrinterBase
{
	/// <summary>
	/// Opened on demand by OpenPort and kept open between exchanges; Disconnect closes it, and so
	/// does a failed OpenPort.
	/// </summary>
	readonly SerialDeviceConnector serialDevice = new SerialDeviceConnector();


	#region Translation dictionaries
	
	/// <summary>
	/// Keys are Cyrillic letters and values are Georgian letters; PrintTransaction passes receipt
	/// text through this table with Str.Translate before printing.
	/// </summary>
	static readonly Dictionary<char, char> latinToGeorgianMap = new Dictionary<char, char>
	{
		{ 'Я', 'ქ' }, { 'а', 'ჭ' }, { 'б', 'წ' }, { 'в', 'ე' }, { 'г', 'ღ' },
		{ 'д', 'რ' }, { 'е', 'ტ' }, { 'ж', 'თ' }, { 'з', 'ყ' }, { 'и', 'უ' },
		{ 'й', 'ი' }, { 'к', 'ო' }, { 'л', 'პ' }, { 'м', 'ა' }, { 'н', 'შ' },
		{ 'о', 'ს' }, { 'п', 'დ' }, { 'р', 'ფ' }, { 'с', 'გ' }, { 'т', 'ჰ' },
		{ 'у', 'ჟ' }, { 'ф', 'ჯ' }, { 'х', 'კ' }, { 'ц', 'ლ' }, { 'ч', 'ზ' },
		{ 'ш', 'ძ' }, { 'щ', 'ხ' }, { 'ъ', 'ჩ' }, { 'ы', 'ც' }, { 'ь', 'ვ' },
		{ 'э', 'ბ' }, { 'ю', 'ნ' }, { 'я', 'მ' }
	};
	
	#endregion	// Translation dictionaries
	

	
	#region DocumentProcessorBase members
		
	public override bool IsSelectable
	{
		get
		{
			return true;
		}
	}
	
	
	public override string TypeName
	{
		get
		{
			return "IngenicoDSmart";
		}
	}
	
	
	public override string DisplayTypeName
	{
		get
		{
			return "Ingenico iSMP 4";
		}
	}
	
	
	/// <summary>
	/// AcceptedPayment reads the configured AcceptedPaymentTypes to decide which payments this
	/// processor takes.
	/// </summary>
	public override bool UsesPaymentType
	{
		get
		{
			return true;
		}
	}


	/// <summary>
	/// OpenPort reads PortName and BaudRate from connectParams when it connects.
	/// </summary>
	public override bool UsesSerialPort
	{
		get
		{
			return true;
		}
	}
	
	
	public override bool UsesBaudRate
	{
		get
		{
			return true;
		}
	}
	
	
	public override int? DefaultBaudRate
	{
		get
		{
			return 115200;
		}
	}
	
	
	/// <summary>
	/// Every request sends the configured TerminalId as MessageField.TerminalId, cut with Str.First
	/// to 15.
	/// </summary>
	public override bool UsesTerminalId
	{
		get
		{
			return true;
		}
	}

	
	public override string TerminalIdLabel
	{
		get
		{
			return "Terminal ID";
		}
	}

	#endregion	// DocumentProcessorBase members


	#region Transaction processors
	
	// NOTE: Purchase of goods and/or services
	public override PaymentProcessorResult ProcessPayment(Payment payment)
	{
		// Intercept only non-zero transactions of cashless type configured for the processor
		if (!AcceptedPayment(payment) || payment.Id > 0 || Number.IsZero(payment.Quantity))
			return PaymentProcessorResult.NotProcessed;
		
		// Only outgoing money or Incash
		if (payment.Sign <= 0 && payment.OperationType != OperationType.Incash)
			return PaymentProcessorResult.NotProcessed;
		
		// A true result from CheckLicense stops processing here, as it also does in
		// PaymentCommitted.
		if (CheckLicense())
			return PaymentProcessorResult.NotProcessed;
		
		// No terminal exchange happens yet; the sale or cash-in is sent in PaymentCommitted, which
		// only acts on payments that already have an Id above zero.
		return PaymentProcessorResult.ProcessDialogShown;
	}
	
	// NOTE: Completed purchase of goods and/or services
	public override PaymentProcessorResult PaymentCommitted(Payment payment)
	{
        // Only saved, accepted payments go on. With no transaction number, a Sale goes to
        // RequestPayment and an Incash goes to EncashDevice. Any other type falls through to the
        // reversal test, which needs a "TID:" number, so it ends as NotProcessed. A reversal is
        // sent only when the quantity became zero from a non-zero original.
        if (CheckLicense() || !AcceptedPayment(payment) || payment.Id <= 0)
			return PaymentProcessorResult.NotProcessed;
			
		// New transaction requests in commit phase
		if (string.IsNullOrWhiteSpace(payment.TransactionNumber))
            if (payment.OperationType == OperationType.Sale) return RequestPayment(payment);
            else if (payment.OperationType == OperationType.Incash) return EncashDevice(payment);

		// Reversal request
		if (payment.TransactionNumber != null
			&& payment.TransactionNumber.StartsWith("TID:")
			&& Number.IsZero(payment.Quantity)
			&& !Number.IsZero(payment.OriginalQuantity))
			return PaymentDeleting(payment);
		
		// Nothing to do
		return PaymentProcessorResult.NotProcessed;
	}
	
	/// <summary>
	/// Requires cashless mode. When the AcceptedPaymentTypes array is non-empty, the TypeId must be
	/// in it: with types {3, 7}, TypeId 7 is accepted and 5 is not. When the array is empty, any
	/// payment type whose base type is Cashless is accepted.
	/// </summary>
	bool AcceptedPayment(Payment payment)
	{
        if (payment == null || payment.Mode != PaymentMode.Cashless) return false;

        long[] paymentTypes = (long[])connectParams[PaymentProcessorParameters.AcceptedPaymentTypes];
        if (paymentTypes.Length > 0) return paymentTypes.Contains(payment.TypeId);
        else return payment.Type.BaseType == BasePaymentType.Cashless;
	}


	PaymentProcessorResult RequestPayment(Payment payment)
    {
		var documentItem = payment;
		// The callback receives an event that ProcessReadWrite watches to abandon the wait, plus a
		// result callback; the finally block always reports success or failure through it, so the
		// prompt can close.
		return PaymentUIController.Controller.ShowPromptAndWait(
			documentItem,
			(manualResetEvent, promptResultCallback) =>
			{
				bool success = false;
				try
				{
					var currency = Currency.Default;
					// The amount is converted to minor units as a double and rounded with
					// Math.Round's default round-half-to-even: 12.345 with 2 digits gives 1234.5
					// and rounds to 1234.
					var paymentAmount = Math.Round(documentItem.Quantity * Math.Pow(10, currency.MinorUnitDigits));

					// Sale operation (1)
					var requestData = new TerminalSession();
					requestData.SetTag(MessageField.TransactionAmount, paymentAmount.ToString(CultureInfo.InvariantCulture));
					requestData.SetTag(MessageField.CurrencyCode, Str.PadOrTrimLeft(currency.Code, 3));
					requestData.SetTag(MessageField.FunctionType, 1);
                    requestData.SetTag(MessageField.TerminalId, Str.First((string) connectParams[PaymentProcessorParameters.TerminalId], 15));

                    var responseData = ProcessReadWrite(manualResetEvent, requestData);
					// On failure the transaction number is cleared and saved, so the payment
					// carries no "TID:" and can never be reversed later.
					if (!EvaluateResponse(responseData))
					{
						documentItem.TransactionNumber = null;
						documentItem.CommitChanges();
						BusinessDomain.FeedbackProvider.TrackEvent(FeedbackArea.Purchasing, "Payment", "Failed");
						return;
					}

					// PaymentDeleting strips this "TID:" prefix, splits the rest on ';' and sends
					// the first part back as the account number.
					documentItem.TransactionNumber = "TID:" + responseData.GetTagText(MessageField.PrimaryAccountNumber);
					documentItem.CommitChanges();
					// Printing comes after the commit, so an exception while printing leaves the
					// TID saved even though the prompt is given false.
					PrintTransaction(responseData);
					BusinessDomain.FeedbackProvider.TrackEvent(FeedbackArea.Purchasing, "Payment", "Success");

					// Close transaction processing dialog with OK response
					success = true;
				}
				catch (Exception ex)
				{
					ErrorHandling.LogException(ex);
				}
				finally
				{
					promptResultCallback(success);
				}
			},
			false,
			true,
			BasePaymentType.Cashless,
			0);
	}


	/// <summary>
	/// Works like RequestPayment with function type 29, but adds a processing code, a timestamp and
	/// a STAN. Here the clearing of the transaction number sits in finally, so an exception clears
	/// it too.
	/// </summary>
	PaymentProcessorResult EncashDevice(Payment payment)
    {
		var documentItem = payment;
		return PaymentUIController.Controller.ShowPromptAndWait(
			documentItem,
			(manualResetEvent, promptResultCallback) =>
            {
				bool success = false;
				try
                {
					var currency = Currency.Default;
					var paymentAmount = Math.Round(documentItem.Quantity * Math.Pow(10, currency.MinorUnitDigits));

					var requestData = new TerminalSession();
					requestData.SetTag(MessageField.TransactionAmount, paymentAmount.ToString(CultureInfo.InvariantCulture));
					requestData.SetTag(MessageField.CurrencyCode, Str.PadOrTrimLeft(currency.Code, 3));
					requestData.SetTag(MessageField.ProcessingCode, "200000");
					requestData.SetTag(MessageField.DateAndTime, BusinessDomain.Now.ToString(@"yyMMddHHmmss"));
					requestData.SetTag(MessageField.FunctionType, 29);
					// The remainder keeps the STAN within six digits; OperationId 12345678 gives
					// 345678.
					requestData.SetTag(MessageField.STAN, Str.PadOrTrimLeft((documentItem.OperationId % 1000000).ToString(CultureInfo.InvariantCulture), 6, '0'));
					requestData.SetTag(MessageField.TerminalId, Str.First((string) connectParams[PaymentProcessorParameters.TerminalId], 15));

					var responseData = ProcessReadWrite(manualResetEvent, requestData);
					if (!EvaluateResponse(responseData))
						return;

					documentItem.TransactionNumber = "TID:" + responseData.GetTagText(MessageField.PrimaryAccountNumber);
					documentItem.CommitChanges();
					PrintTransaction(responseData);

					// Close transaction processing dialog with OK response
					success = true;
				}
				catch (Exception ex)
                {
					ErrorHandling.LogException(ex);
				}
				finally
                {
					if (success)
						BusinessDomain.FeedbackProvider.TrackEvent(FeedbackArea.Purchasing, "Payment", "Success");
					else
					{
						BusinessDomain.FeedbackProvider.TrackEvent(FeedbackArea.Purchasing, "Payment", "Failed");
						documentItem.TransactionNumber = null;
						documentItem.CommitChanges();
					}

					promptResultCallback(success);
				}
			},
			false,
			true,
			BasePaymentType.Cashless,
			0);
	}


	/// <summary>
	/// Runs a type-59 request on a background task and pumps UI events every millisecond until that
	/// task signals. Without a prompt event, ProcessReadWrite cannot be told to stop waiting early.
	/// </summary>
	public void WaitForBackgroundTask()
    {
		var completionEvent = new ManualResetEvent(false);
		DataHelper.FireAndForget(SendStatusRequest);
		while (!completionEvent.WaitOne(1))
			ComponentHelper.ProcessUIEvents();
		
		
        void SendStatusRequest()
        {
			var success = false;
			try
			{
				var now = BusinessDomain.Now;
				var requestData = new TerminalSession();
				requestData.SetTag(MessageField.DateAndTime, now.ToString(@"yyMMddHHmmss"));
				requestData.SetTag(MessageField.FunctionType, 59);
				// The STAN format string comes from a resource entry, not from OperationId as in
				// the other requests.
				requestData.SetTag(MessageField.STAN, now.ToString(ResourceStrings.GetLocalizedString(1533550965)));
				requestData.SetTag(MessageField.TerminalId, Str.First((string) connectParams[PaymentProcessorParameters.TerminalId], 15));

				var responseData = ProcessReadWrite(null, requestData);
				if (!EvaluateResponse(responseData))
					return;

				PrintTransaction(responseData);
				success = true;
			}
			catch (Exception ex)
			{
				ErrorHandling.LogException(ex);
			}
			finally
			{
				BusinessDomain.FeedbackProvider.TrackEvent(FeedbackArea.Purchasing, "Payment", success ? "Success" : "Failed");
				// Set in finally so the wait loop above ends even when the exchange throws.
				completionEvent.Set();
			}
		}
	}


	/// <summary>
	/// Only cashless payments holding a "TID:" number are reversed. The request repeats the
	/// original amount (OriginalQuantity), the stored account number, the payment's own timestamp
	/// and the STAN derived from OperationId.
	/// </summary>
	public override PaymentProcessorResult PaymentDeleting(Payment payment)
	{
		var documentItem = payment;
		if (documentItem == null ||
			documentItem.Mode != PaymentMode.Cashless ||
			documentItem.TransactionNumber == null ||
			!documentItem.TransactionNumber.StartsWith("TID:")) return PaymentProcessorResult.NotProcessed;

		// Try to reverse card transaction and abort transaction processing in case of failure
		return PaymentUIController.Controller.ShowPromptAndWait(
			documentItem,
			(manualResetEvent, promptResultCallback) =>
			{
				bool success = false;
				try
				{
					// Substring(4) drops "TID:". "TID:1234;x" gives ["1234", "x"], and a number
					// with no ';' is kept whole as element 0.
					var oldPaymentData = documentItem.TransactionNumber.Substring(4).Split(';');
					var currency = Currency.Default;
					var originalPaymentAmount = Math.Round(documentItem.OriginalQuantity * Math.Pow(10, currency.MinorUnitDigits));

					// Reversal operation (4)
					var requestData = new TerminalSession();
					requestData.SetTag(MessageField.TransactionAmount, originalPaymentAmount.ToString(CultureInfo.InvariantCulture));
					requestData.SetTag(MessageField.CurrencyCode, Str.PadOrTrimLeft(currency.Code, 3));
					requestData.SetTag(MessageField.ProcessingCode, "200000");
					requestData.SetTag(MessageField.PrimaryAccountNumber, oldPaymentData[0]);
					requestData.SetTag(MessageField.DateAndTime, documentItem.TimeStamp.ToString(@"yyMMddHHmmss"));
					requestData.SetTag(MessageField.FunctionType, 4);
					requestData.SetTag(MessageField.STAN, Str.PadOrTrimLeft((documentItem.OperationId % 1000000).ToString(CultureInfo.InvariantCulture), 6, '0'));
                    requestData.SetTag(MessageField.TerminalId, Str.First((string) connectParams[PaymentProcessorParameters.TerminalId], 15));

					// Logged before the exchange, so every attempt is recorded whatever its
					// outcome.
					BusinessDomain.FeedbackProvider.TrackEvent(FeedbackArea.Purchasing, "Payment", "DeleteRequest");
					var responseData = ProcessReadWrite(manualResetEvent, requestData);
					if (!EvaluateResponse(responseData))
                    {
						BusinessDomain.FeedbackProvider.TrackEvent(FeedbackArea.Purchasing, "Payment", "DeleteFailed");
						return;
					}

					PrintTransaction(responseData);
					BusinessDomain.FeedbackProvider.TrackEvent(FeedbackArea.Purchasing, "Payment", "DeleteSuccess");
					success = true;
				}
				catch (Exception ex)
				{
					ErrorHandling.LogException(ex);
				}
				finally
				{
					// Commit resolution flag
					promptResultCallback(success);
				}
			},
			true,
			true,
			BasePaymentType.Cashless,
			0);
	}
	#endregion	// Transaction processors


	#region Commands

	void PrintTransaction(TerminalSession responseData)
	{
		var receiptLines = new List<string[]>();
		var matches = Regex.Matches(responseData.GetTagText(MessageField.ReceiptData), @"([0-9]+)#(\*(.*)\*/|\%(.*)/%)");
		foreach (Match match in matches)
		{
			if (!match.Success)
				continue;

			var subfield = match.Groups[1].Value;
			// Only subfields 49 and 50 are printed; all others are dropped.
			if (subfield != "49" &&
				subfield != "50")
				continue;

			var subfieldData = Str.Translate(match.Groups[3].Value, latinToGeorgianMap);
			receiptLines.Add(subfieldData.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
		}

		if (receiptLines.Count == 0)
			return;

		// The lambda returns true while another operation holds the finalization lock, which by
		// the delay comment asks SafeRepeat to try again, and false once the lines are printed.
		ComponentHelper.SafeRepeat(
			() =>
			{
				// Delay print if finalization operation is in progress
				if (BusinessDomain.DeviceManager.FinalizeOperationLock.WaitOne(0) == false)
					return true;

				try
				{
					foreach (var dataItemValues in receiptLines)
						PrintFreeTextLines(dataItemValues, false);
				}
				finally
				{
					// Reached only after WaitOne(0) took the lock, so each Release pairs with one
					// successful wait.
					BusinessDomain.DeviceManager.FinalizeOperationLock.Release();
				}

				return false;
			},
			1000);
	}


	/// <summary>
	/// Connects only when not already connected. Port errors are wrapped in HardwareErrorException,
	/// and on any failure the outer catch disconnects before rethrowing, so the retry in
	/// ProcessReadWrite reopens from a closed state.
	/// </summary>
	void OpenPort()
	{
		try
		{
			try
			{
				if (!serialDevice.IsConnected)
                {
                    serialDevice.PortName = (string) connectParams[PaymentProcessorParameters.PortName];
                    serialDevice.BaudRate = (int) connectParams[PaymentProcessorParameters.BaudRate];
					serialDevice.Connect();
				}
			}
			catch (IOException ex)
            {
				// Here - rethrow arbitrary exception that may have - as an inner exception - a hardware specific one
				throw new HardwareErrorException(
					new ErrorState("Серийният порт не е достъпен. Моля, проверете настройките!", HardwareErrorSeverity.Error),
					ex);
			}
			catch (UnauthorizedAccessException ex)
			{
				// Here - rethrow arbitrary exception that may have - as an inner exception - a hardware specific one
				throw new HardwareErrorException(
					new ErrorState("Серийният порт не е достъпен. Моля, проверете настройките!", HardwareErrorSeverity.Error),
					ex);
			}
		}
		catch (Exception)
		{
			Disconnect();
			throw;
		}
	}


	// Close connection to EFT client - for cashless payments
	public override void Disconnect()
	{
		if (serialDevice.IsConnected)
			serialDevice.Disconnect();
		
		// The base class gets its own Disconnect after the serial connector is closed.
		base.Disconnect();
	}


	/// <summary>
	/// Sends the request, then reads frames until one echoes the request's function type, and
	/// returns that frame. It returns null when the prompt event is set, and also when the user
	/// declines to retry a hardware error. Between those frames the terminal may ask this code to
	/// open, close, write to or read from a host TCP connection, and each such request gets a reply
	/// frame. A retry resends the request from the start.
	/// </summary>
	TerminalSession ProcessReadWrite(ManualResetEvent manualResetEvent, TerminalSession requestData)
	{
		Socket outgoingSocket = null;
		bool retryOperation;
		do
		{
			retryOperation = false;
			try
			{
				// Open port on each retry
				OpenPort();

				requestData.SendFrame(serialDevice);

				var requestFunctionType = (MessageType) requestData.GetTagNumber(MessageField.FunctionType);
				var responseReceivedSignal = new AutoResetEvent(false);
				var receiveBuffer = new byte[10000];
				while (true)
				{
					// Builds the session from the next frame read from the serial connector; the
					// prompt event is handed along.
					var responseData = new TerminalSession(serialDevice, manualResetEvent);
					if (manualResetEvent != null && manualResetEvent.WaitOne(0))
						return null;

					var receivedRequestFunctionType = (MessageType) responseData.GetTagNumber(MessageField.FunctionType);
					if (receivedRequestFunctionType == requestFunctionType)
						return responseData;

					if (receivedRequestFunctionType == MessageType.InternalTimeOut)
						continue;

					// Terminal requests a host channel operation
					if (receivedRequestFunctionType != MessageType.InternalRequest)
						continue;

					DeviceMessage2 subfieldIdBit;
					DeviceMessage2 hostRequestStatus;
					if (!responseData.GetResponses().TryGetValue(MessageField.SubfieldIdBit, out subfieldIdBit) ||
						!responseData.GetResponses().TryGetValue(MessageField.HostRequestStatus, out hostRequestStatus))
						continue;

					var subfieldIdBitString = subfieldIdBit.GetText();
					var statusString = hostRequestStatus.GetText();
					var replyData = new TerminalSession();
					// Every reply to a host request repeats function type 90 and the terminal's
					// subfield id.
					replyData.SetTag(MessageField.FunctionType, (int) MessageType.InternalRequest);
					replyData.SetTag(MessageField.SubfieldIdBit, subfieldIdBitString);

					DeviceMessage2 hostConnection;
					if (subfieldIdBitString == "101")
					{
						// Under subfield 101, status "NC" closes any open host socket and status
						// "00" opens one; either way the reply carries a code.
						if (statusString == "NC")
						{
							if (outgoingSocket != null)
							{
								var closingSocket = outgoingSocket;
								outgoingSocket = null;
								closingSocket.Shutdown(SocketShutdown.Send);
								closingSocket.Close();
								closingSocket.Dispose();
							}

							replyData.SetTag(MessageField.HostRequestErrorCode, "NC");
						}
						else if (statusString == "00" && responseData.GetResponses().TryGetValue(MessageField.HostSocketConnection, out hostConnection))
						{
							// The connection text is "host;port": element 0 is parsed as an IP
							// address or else resolved through DNS, and element 1 is the port.
							var hostAddressSubstrings = hostConnection.GetText().Split(';');

							IPAddress[] ipAddresses;
							var isIpAddress = IPAddress.TryParse(hostAddressSubstrings[0], out var ipAddressParsed);
							if (isIpAddress)
								ipAddresses = new[] { ipAddressParsed };
							else
								ipAddresses = Dns.GetHostEntry(hostAddressSubstrings[0]).AddressList;

							foreach (var ipAddress in ipAddresses)
							{
								var ipEndPoint = new IPEndPoint(ipAddress, int.Parse(hostAddressSubstrings[1]));
								var newSocket = new Socket(ipEndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
								// Each address gets up to 5000 ms to connect before its socket is
								// closed and the next address is tried; the loop stops at the
								// first one that connects.
								responseReceivedSignal.Reset();
								AsyncCallback connectCallback = ar => responseReceivedSignal.Set();
								newSocket.BeginConnect(ipEndPoint, connectCallback, null);

								// Wait timeout in milliseconds to try first IP address, don't wait if not success
								responseReceivedSignal.WaitOne(5000, false);
								if (newSocket.Connected)
								{
									outgoingSocket = newSocket;
									// With a 100 ms receive timeout, a read with no data waiting
									// throws and is answered with "00" below instead of blocking
									// the serial exchange.
									outgoingSocket.ReceiveTimeout = 100;
									break;
								}

								newSocket.Close();
							}

							// "NC" is sent after a successful connect and "00" when no address
							// connected.
							replyData.SetTag(MessageField.HostRequestErrorCode, outgoingSocket != null ? "NC" : "00");
						}
					}
					else if (subfieldIdBitString == "DAW" && outgoingSocket != null)
					{
						if (statusString == "NC" && responseData.GetResponses().TryGetValue(MessageField.HostSocketConnection, out hostConnection))
                        {
							// Under DAW, status "NC" forwards the terminal's payload bytes to the
							// host.
							outgoingSocket.Send(hostConnection.GetPayload().ToArray());
							replyData.SetTag(MessageField.HostRequestErrorCode, "NC");
						}
						else if (statusString == "00")
						{
							try
                            {
								var bufferReceived = outgoingSocket.Receive(receiveBuffer);
								replyData.SetTag(MessageField.HostRequestErrorCode, "NC");
								// The buffer is reused between reads; Take passes on only the
								// bytes this read filled.
								replyData.SetTag(MessageField.HostSocketConnection, receiveBuffer.Take(bufferReceived));
							}
							catch (Exception)
							{
								replyData.SetTag(MessageField.HostRequestErrorCode, "00");
							}
						}
					}

					// Sent for every host request carrying both tags, even when no branch set an
					// error code, such as DAW with no socket open.
					replyData.SendFrame(serialDevice);
				}
			}
			catch (HardwareErrorException ex)
			{
				// Retry runs the loop again, which reopens the port and resends the request; any
				// other choice returns null.
				if (BusinessDomain.DeviceManager.HandleHardwareError(ex, MessageButtons.All).Retry)
					retryOperation = true;
				else
					return null;
			}
			finally
			{
				// Shutdown socket
				if (outgoingSocket != null)
				{
					outgoingSocket.Shutdown(SocketShutdown.Send);
					outgoingSocket.Close();
					outgoingSocket.Dispose();
					outgoingSocket = null;
				}
			}
		}
		while (retryOperation);

		return null;
	}
	#endregion	// Commands
	

	#region Verifications
	
	/// <summary>
	/// Only acquirer code "00" returns true. A null reply, which also comes from a cancelled or
	/// declined exchange, is only logged, as is a missing code. Codes 101, 102 and 103 show
	/// specific warnings, and any other code shows a general one.
	/// </summary>
	static bool EvaluateResponse(TerminalSession data)
	{
		if (data == null)
		{
			ErrorHandling.LogError("Невалиден отговор от банковият терминал!");
			return false;
		}
		
		DeviceMessage2 acquirerResponseCode;
		if (!data.GetResponses().TryGetValue(MessageField.AcquirerResponseCode, out acquirerResponseCode))
		{
			ErrorHandling.LogError("Липсва код на одобрение от банковият терминал!");
			return false;
		}
		
		var acquirerResponseCodeString = acquirerResponseCode.GetText();
		switch (acquirerResponseCodeString)
		{
			// Approved
			case "00":
				return true;

				// Invalid entry
			case "101":
				PaymentUIController.Controller.ShowWarningMessage(() => Translator.GetString("Невалидни данни за транзакция!"), ErrorSeverity.Warning);
				break;

				// Blocked card
			case "102":
				PaymentUIController.Controller.ShowWarningMessage(() => Translator.GetString("Блокирана карта!"), ErrorSeverity.Warning);
				break;

				// Bad card
			case "103":
				PaymentUIController.Controller.ShowWarningMessage(() => Translator.GetString("Грешна карта или читателски уред!"), ErrorSeverity.Warning);
				break;


				// Other
			default:
				PaymentUIController.Controller.ShowWarningMessage(() => Translator.GetString("Грешка от банковият терминал!"), ErrorSeverity.Warning);
				break;
		}

		return false;
	}
	#endregion	// Verifications

	/// <summary>
	/// The function types the terminal sends in MessageField.FunctionType besides the echo of a
	/// request's own (sale 1, reversal 4, cash in 29, end of day 59): its request for the host
	/// channel and its notice of an internal timeout. The values are this project's choice.
	/// </summary>
	enum MessageType
	{
		/// <summary>
		/// ProcessReadWrite handles this type by serving the host-channel request it carries.
		/// </summary>
		InternalRequest = 90,
		/// <summary>
		/// Frames of this type are skipped, and reading goes on.
		/// </summary>
		InternalTimeOut = 91
	}
}
