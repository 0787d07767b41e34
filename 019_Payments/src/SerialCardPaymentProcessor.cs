/*
 * Drives a card payment terminal over a serial port. ProcessPayment filters which payments apply,
 * and a sale runs inside a UI prompt whose callback builds a transaction record, exchanges it with
 * the terminal and stores a transaction number on the payment. RunPeriodClose sends a period-close
 * message the same way, but without a prompt. Communicate opens the port through
 * EstablishConnection, sends a status message ahead of each request, and leaves retry decisions on
 * hardware errors to the device manager, while SendAndReceive does the resending and reading. The
 * shared connector stays open between calls until Disconnect or a failed connect closes it.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;

using Warehouse.Business;
using static Warehouse.Business.BusinessDomain;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Payments;
using Warehouse.Data;
using Warehouse.Hardware;
using Warehouse.Hardware.Drivers;
using Warehouse.Presentation;

/// <summary>
/// EveryPay Terminal connected with serial port.
/// </summary>
[Mono.Addins.Extension("/Warehouse/Business/PaymentProcessor")]
internal sealed class SerialCardPaymentProcessor : LicensedProcessorBase
{
	/// <summary>
	/// Connection to device.
	/// </summary>
	readonly SerialDeviceConnector _connector = new SerialDeviceConnector();

	public SerialCardPaymentProcessor()
	{
	}

	/// <inheritdoc/>
	public override string TypeName
	{
		get { return "EveryPay"; }
	}

	/// <inheritdoc/>
	public override string DisplayTypeName
	{
		get { return "EveryPay"; }
	}

	/// <inheritdoc/>
	public override bool IsSelectable
	{
		get { return true; }
	}

	public override bool UsesPaymentType
	{
		get { return true; }
	}

    /// <inheritdoc/>
    public override bool UsesSerialPort
	{
		get { return true; }
	}

    /// <inheritdoc/>
    public override bool UsesLocationId
    {
        get { return true; }
    }

    /// <inheritdoc/>
    public override string LocationIdLabel
    {
        get { return "label-shop-id"; }
    }

    /// <inheritdoc/>
    public override string DefaultLocationId
    {
        get { return "11037530"; }
    }

    /// <inheritdoc/>
    public override bool UsesTerminalId
    {
        get { return true; }
    }

    /// <inheritdoc/>
    public override string TerminalIdLabel
    {
        get { return "label-till-id"; }
    }

    /// <inheritdoc/>
    public override string DefaultTerminalId
    {
        get { return "1172353"; }
    }

    /// <inheritdoc/>
    public override PaymentProcessorResult ProcessPayment(Payment payment)
    {
        // Only new external payments with a positive sign and a non-zero quantity are candidates;
        // a payment that is already saved (Id above zero) is reported as not applicable.
        if (payment == null || payment.Id > 0L || payment.Mode != PaymentMode.External || payment.Sign <= 0 || Number.IsZero(payment.Quantity))
            return PaymentProcessorResult.NotApplicable;

        // The configured payment types parameter is cast to long[]; a payment whose type is not in
        // that list is not applicable.
        if (!((long[])connectParams[PaymentProcessorParameters.PaymentTypes]).Contains(payment.TypeId))
            return PaymentProcessorResult.NotApplicable;

        // A transaction number starting with EP is the form written after a successful sale below,
        // so such a payment is not sent to the terminal again.
        if (payment.TransactionNumber?.StartsWith("EP") ?? false)
            return PaymentProcessorResult.NotApplicable;

        if (CheckLicense())
            return PaymentProcessorResult.NotApplicable;

        // Operations other than Sale return Handled without contacting the terminal.
        return payment.OperationType == OperationType.Sale ? ProcessPaymentSale(payment) : PaymentProcessorResult.Handled;
    }

    /// <summary>
    /// Processes the specified payment with <c>Sale</c> operation.
    /// </summary>
    /// <param name="payment">The specified payment.</param>
    /// <returns>The result of processing. <see cref="PaymentProcessorResult"/></returns>
    PaymentProcessorResult ProcessPaymentSale(Payment payment)
	{
		// The callback receives the prompt's event, which is passed on as the cancellation signal,
		// and a feedback delegate that must report success or failure.
		PaymentProcessorResult result = PaymentUIController.Controller.ShowPromptAndWait(
			payment,
			(message, feedback) =>
			{
				bool transaction_success = false;

				try
				{
					_connector.StartDataLogging();

					var transaction_record = new TransactionRecord2();
					// The batch number carries the location ID and the sequence number carries the
					// terminal ID; each parses to 0 when its stored text is not a number.
					transaction_record.SetBatchNumber(GetLocationId());
					transaction_record.SetStatus(MessageKind2.SaleWithCardholderId);
					transaction_record.SetAmount(payment.Quantity);
					// The currency code is padded or trimmed on the left to exactly three
					// characters, with spaces as padding.
					transaction_record.SetCurrency(Str.PadOrTrimLeft(Currency.Default.Code, 3, ' '));
					transaction_record.SetSequenceNumber(GetTerminalId());

					DeviceCommand communication_result = Communicate(message, transaction_record);

					// A null result also passes this check, so success additionally requires the
					// response to be a TransactionRecord.
					if (ProcessCommunicationResult(communication_result))
					{
						var transaction_response = communication_result as TransactionRecord;
						if (transaction_response != null)
						{
							// Example: code 12, reference 345 and text "Ref 6-7" give EP12-345-67.
							// The EP prefix is what ProcessPayment later checks.
							payment.TransactionNumber = string.Format("EP{0}-{1}-{2}", transaction_response.GetCode(), transaction_response.GetReference(), Str.Filter(transaction_response.GetText(), char.IsDigit));
							BusinessDomain.FeedbackProvider.TrackEvent("Payment", "Everypay", "Sale");
							transaction_success = true;
						}
					}

					if (!transaction_success)
					{
						// Status responses have already shown a specific warning, and null means
						// no reply or cancellation, so the generic warning is shown only for other
						// response types.
						if (communication_result != null && !(communication_result is StatusResponse))
						{
							PaymentUIController.Controller.ShowWarningMessage(() => Translator.GetString("EP_Unknown"));
						}

						BusinessDomain.FeedbackProvider.TrackEvent("Payment", "Everypay", "Failed");
					}
				}
				catch (Exception ex)
				{
					// A status code that ProcessCommunicationResult does not list throws, ends up
					// here, and counts as a failed sale.
					ErrorHandling.LogException(ex);
				}
				finally
				{
					// The logged data goes to the error log only when the sale did not succeed.
					if (transaction_success)
					{
						_connector.FinishDataLogging();
					}
					else
					{
						ErrorHandling.LogError(_connector.FinishDataLogging());
					}

					// Runs in finally so the waiting prompt always gets an answer, even after an
					// exception.
					feedback(transaction_success);
				}
			},
			false,
			true,
			BasePaymentType.Card,
			30000
		);
		// A failed prompt clears any transaction number the callback may have set.
		if(result == PaymentProcessorResult.Failed)
		{
            payment.TransactionNumber = null;
        }

        return result;
	}

	/// <summary>
	/// Closes the fiscal period.
	/// </summary>
	public void RunPeriodClose()
	{
		bool transaction_success = false;

		try
		{
			_connector.StartDataLogging();

			var transaction_message = new TransactionMessage();
			// The location ID goes in as the sequence number and the terminal ID as the result
			// code.
			transaction_message.SetSequenceNumber(GetLocationId());
			transaction_message.SetStatus(MessageKind2.ClosePeriod);
			transaction_message.SetResultCode(GetTerminalId());

			// A fresh event that is never signalled means this close cannot be cancelled from
			// outside.
			DeviceCommand communication_result = Communicate(new ManualResetEvent(false), transaction_message);
			if (!ProcessCommunicationResult(communication_result) || !(communication_result is DailyReportResponse))
			{
				BusinessDomain.FeedbackProvider.TrackEvent("Payment", "Everypay", "Z Error");
				return;
			}

			transaction_success = true;
		}
		catch (Exception ex)
		{
			ErrorHandling.LogException(ex);
		}
		finally
		{
			if (transaction_success)
			{
				_connector.FinishDataLogging();
			}
			else
			{
				ErrorHandling.LogError(_connector.FinishDataLogging());
			}

			// The final outcome is tracked here on every path, including the early return above.
			BusinessDomain.FeedbackProvider.TrackEvent("Payment", "Everypay", transaction_success ? "Z" : "Z Error");
		}
	}

	/// <summary>
	/// Opens the serial port for communication with the terminal.
	/// </summary>
	void EstablishConnection()
	{
		try
		{
			try
			{
				// An open connection is reused as it is; the line settings below are applied only
				// when connecting.
				if (!_connector.IsConnected)
				{
					_connector.PortName = (string)connectParams[PaymentProcessorParameters.SerialPort];
					_connector.BaudRate = 1200;
					_connector.DataBits = 7;
					_connector.Parity = Parity.Even;
					_connector.StopBits = StopBits.Two;
					_connector.ReadTimeout = 300;
					_connector.Connect();
				}
			}
			catch (IOException ex)
			{
				// Port I/O and access failures both become a PaymentTerminalNotConnected hardware
				// error, which Communicate passes to the device manager.
				throw new HardwareErrorException(new ErrorState("PaymentTerminalNotConnected", HardwareErrorSeverity.Error), ex);
			}
			catch (UnauthorizedAccessException ex)
			{
				throw new HardwareErrorException(new ErrorState("PaymentTerminalNotConnected", HardwareErrorSeverity.Error), ex);
			}
		}
		catch (Exception)
		{
			// Any failure closes the connector before rethrowing, so the next attempt starts with
			// a fresh connect.
			Disconnect();
			throw;
		}
	}

	public override void Disconnect()
	{
		if (_connector.IsConnected)
		{
			_connector.Disconnect();
		}

		base.Disconnect();
	}

	/// <summary>
	/// Executes the communication algorithm connected with specified transaction.
	/// </summary>
	/// <param name="feedback">The event that signals cancellation.</param>
	/// <param name="request">The command of the transaction.</param>
	/// <returns>Transaction communication results</returns>
	DeviceCommand Communicate(ManualResetEvent feedback, DeviceCommand request)
	{
		// Starts at default, and Retry is reset on each pass, so only a new decision after a
		// HardwareErrorException can loop again.
		HardwareErrorResponse error_response = default;

		do
		{
			error_response.Retry = false;

			try
			{
				EstablishConnection();

				// A status message with the location ID is sent first; if it gets no response, the
				// request itself is never sent.
				var status_message = new StatusMessage(GetLocationId());
				if (SendAndReceive(feedback, status_message) == null)
					return null;

				return SendAndReceive(feedback, request);
			}
			catch (HardwareErrorException ex)
			{
				// The device manager decides whether the whole sequence of connect, status message
				// and request is retried.
				error_response = BusinessDomain.DeviceManager.HandleHardwareError(ex);
			}
		} while (error_response.Retry);

		return null;
	}

	/// <summary>
	/// Sends a command to the terminal and waits for its response.
	/// </summary>
	/// <param name="cancel">The event that signals cancellation.</param>
	/// <param name="command">The command to send.</param>
	/// <returns>The response of the terminal, or <c>null</c> if none was received.</returns>
	DeviceCommand SendAndReceive(ManualResetEvent cancel, DeviceCommand command)
	{
		// Up to three sends, with cancellation checked before each one.
		for (int attempt = 0; attempt < 3; attempt++)
		{
			if (cancel.WaitOne(0))
				return null;

			try
			{
				command.SendCommand(_connector);

				bool data_started = false;
				// Two timeouts in a row end this attempt and resend the command; any response
				// resets the count.
				int max_timeouts = 2;
				int timeouts = 0;
				while (timeouts < max_timeouts)
				{
					try
					{
						DeviceCommand response = DeviceCommand.ReadResponse(_connector, cancel);
						timeouts = 0;

						if (cancel.WaitOne(0))
							return null;

						// Responses before the first EmptyPrintData are skipped. Once it arrives,
						// the timeout allowance rises to 700, later EmptyPrintData messages are
						// skipped too, and the first other response is returned.
						if (response is EmptyPrintData)
						{
							data_started = true;
							max_timeouts = 700;
							continue;
						}

						if (!data_started)
							continue;

						return response;
					}
					catch (TimeoutException)
					{
						timeouts++;
					}
				}
			}
			catch (IOException)
			{
				// Port and acknowledgement failures wait three seconds before the next attempt;
				// after three attempts the method returns null.
				Thread.Sleep(3000);
			}
			catch (UnauthorizedAccessException)
			{
				Thread.Sleep(3000);
			}
			catch (CommandNotAcknowledgedException)
			{
				Thread.Sleep(3000);
			}
		}

		return null;
	}

	/// <summary>
	/// Processes the communication result of a transaction.
	/// </summary>
	/// <param name="result">The results of transaction communication.</param>
	/// <returns><c>true</c> if transaction is successful; otherwise, <c>false</c>.</returns>
	/// <exception cref="System.ArgumentOutOfRangeException">result</exception>
	static bool ProcessCommunicationResult(DeviceCommand result)
	{
		var status_response = result as StatusResponse;
		// Anything that is not a StatusResponse, including null, counts as success here, so
		// callers check the concrete type themselves.
		if (status_response == null)
			return true;

		// Each listed code shows its translated warning and yields false; a code not listed throws
		// instead.
		switch (status_response.GetCode())
		{
			case StatusCode.StopCustomer:
				PaymentUIController.Controller.ShowWarningMessage(() => Translator.GetString("EP_StopCustomer"));
				break;
			case StatusCode.TimeOutCustomer:
				PaymentUIController.Controller.ShowWarningMessage(() => Translator.GetString("EP_TimeOutCustomer"));
				break;
			case StatusCode.RejectedByBorica:
				PaymentUIController.Controller.ShowWarningMessage(() => Translator.GetString("EP_RejectedByBorica"));
				break;
			case StatusCode.UnrecoverableProblem:
				PaymentUIController.Controller.ShowWarningMessage(() => Translator.GetString("EP_UnrecoverableProblem"));
				break;
			case StatusCode.TechnicalProblem:
				PaymentUIController.Controller.ShowWarningMessage(() => Translator.GetString("EP_TechnicalProblem"));
				break;
			case StatusCode.BadCurrency:
				PaymentUIController.Controller.ShowWarningMessage(() => Translator.GetString("EP_BadCurrency"));
				break;
			case StatusCode.TechnicalProblemInHost:
				PaymentUIController.Controller.ShowWarningMessage(() => Translator.GetString("EP_TechnicalProblemInHost"));
				break;
			case StatusCode.ProtocolProblem:
				PaymentUIController.Controller.ShowWarningMessage(() => Translator.GetString("EP_ProtocolProblem"));
				break;
			case StatusCode.NotCreditCard:
				PaymentUIController.Controller.ShowWarningMessage(() => Translator.GetString("EP_NotCreditCard"));
				break;
			default:
				throw new ArgumentOutOfRangeException(nameof(result), result, null);
		}

		return false;
	}

	#region private methods

	int GetTerminalId()
	{
		// A null or non-numeric value yields 0 because the TryParse result is ignored;
		// GetLocationId parses the same way.
		int.TryParse((string)connectParams[PaymentProcessorParameters.TerminalId], out int value);
		return value;
	}

	int GetLocationId()
    {
        int.TryParse((string)connectParams[PaymentProcessorParameters.LocationId], out int value);
        return value;
    }

	#endregion
}
