/*
 * Takes an incoming payment through PaymentGatewayClient while a modal progress dialog shows
 * status. It filters out payments it must not touch and asks for a customer phone number. Then it
 * starts the sale and polls it until a final answer arrives, the dialog is cancelled or three
 * minutes pass. The transaction number doubles as state: it is tagged pending once the sale
 * starts, then retagged processed or not-dispensed, and payments carrying the pending or
 * not-dispensed tag are skipped on later calls.
 */
using Warehouse.Business;
using Warehouse.Business.Payments;
using Warehouse.Presentation.Dialogs;
using Warehouse.Business.Entities;
using System;
using Warehouse.Data;
using Warehouse.Presentation;
using System.Threading;
using System.Linq;
using Mono.Addins;
using System.Collections.Generic;
using Gtk;

[Extension("/Warehouse/Business/PaymentProcessor")]
internal sealed class MobilePaymentProcessor : LicensedProcessorBase
{
	private PaymentGatewayClient communication;

	public MobilePaymentProcessor()
	{

	}

	public override bool IsSelectable
	{
		get { return true; }
	}

	public override string TypeName => PaymentProcessors.Cashmatic;

	public override string DisplayTypeName => "Cashmatic";

	public override bool UsesPaymentType => true;

	public override bool UsesMerchantId => true;

	public override string MerchantIdLabel => "Operator ID";

	public override bool UsesMerchantKey => true;

	public override string MerchantKeyLabel => "API key";

	public override bool UsesTerminalId => true;

	public override string TerminalIdLabel => "Terminal ID";

	public override string DefaultTerminalId => "POS1";
	public override bool UsesLocationId => true;

	public override string LocationIdLabel => "Location ID";

	public override bool UsesCommunicationKey => true;

	public override string CommunicationKeyLabel => "URL";

	public override string DefaultCommunicationKey => "http://127.0.0.1:8080/api/v1";
	public override bool UsesCommunicationSecret => true;

	public override string CommunicationSecretLabel => "Password";

	public override bool CommunicationSecretIsMandatory => false;

	public override bool UsesDescription => true;

	public override string Description => "Attention: CASHMATIC device is required for terminal payments to work correctly!";

	public override bool UsesLink => true;

	public override string LinkUrl => "http://cashmatic.com/";

	public override string LinkText => "www.cashmatic.com";

	public override PaymentProcessorResult ProcessPayment(Payment payment)
	{
		// Returns OK without device work for: no payment, a saved one (Id > 0), anything but a
		// positive input, a zero amount, a type absent from ApplicableToPaymentTypes, or a number
		// already carrying a queue tag. connectParams must hold a long[] under that key, or the
		// casts throw.
		if (payment == null || payment.Id > 0
			|| payment.Mode != PaymentMode.Input || payment.Sign <= 0
			|| payment.Quantity.IsZero() || !((long[])((Dictionary<PaymentProcessorParameters, object>)connectParams)[PaymentProcessorParameters.ApplicableToPaymentTypes]).Contains(payment.TypeId)
			|| payment.TransactionNumber != null && (payment.TransactionNumber.StartsWith("CashmaticPendingQueue") || payment.TransactionNumber.StartsWith("CashmaticNotDispensedQueue")))
		{
			return PaymentProcessorResult.OK;
		}

		// When CheckLicense returns true the payment also passes as OK without contacting the
		// device.
		if (CheckLicense())
		{
			return PaymentProcessorResult.OK;
		}

		BusinessDomain.FeedbackProvider.TrackEvent(Operations.Payment, TypeName, "Process start: dry run");

		// The client is built once from the current connectParams and reused until Disconnect, so
		// changed settings apply only after a disconnect.
		if (communication == null)
		{
			communication = new PaymentGatewayClient(connectParams);
		}

		string phoneNumber = null;
		// A cancelled dialog or a blank number fails the payment before anything is sent.
		using (var ch = new ChoosePhoneNumber(new PhoneNumberHelper2(), Translator.GetString("Please enter customer's 9 or 10 digit telephone number:", (string)null)))
		{
			if ((int)ch.Run() == (int)ResponseType.Ok && !string.IsNullOrWhiteSpace(ch.PhoneNumber))
			{
				phoneNumber = ch.PhoneNumber;
			}
			else
			{
				BusinessDomain.FeedbackProvider.TrackEvent(Operations.Payment, TypeName, "Process declined: custom cancel");
				return PaymentProcessorResult.Failed;
			}
		}
		// This single event is the shared cancel signal. The dialog's Response handler sets it,
		// every client call receives it, and every wait below ends early once it is set.
		ManualResetEvent resetEvent = new ManualResetEvent(false);
		bool isSuccessfull = false;
		bool isNotDispensed = false;
		string failedMessage = null;

		using (MessageProgress mp = new MessageProgress(Translator.GetString("Checking payment status..."), null, null, false))
		{
			mp.Message = Translator.GetString("Sending payment to Cashmatic...");
			mp.Response += (o, r) =>
			{
				resetEvent.Set();
			};
			mp.Show();

			// Only ResponseCode "SUCCESS" leads to polling. Any other reply, or none, shows its
			// description (or a generic text) and fails.
			var startPaymentResponse = communication.ProcessSale(phoneNumber, (decimal)payment.Quantity, resetEvent, mp.PulseCallback);

			if (startPaymentResponse != null && startPaymentResponse.ResponseCode == "SUCCESS")
			{
				string itemId = startPaymentResponse.CheckoutRequestId;

				// The payment is tagged pending at once, so if the flow stops from here on, the
				// entry filter skips it on later calls.
				payment.TransactionNumber = "CashmaticPendingQueue" + itemId;

				DateTime start;

				mp.Message = Translator.GetString("Waiting for customer to input cash...");

				// Waits about ten seconds before the first status poll, pulsing the dialog every
				// 100 ms.
				start = DateTime.Now.AddSeconds(10);
				do
				{
					mp.PulseCallback();
				} while (start > DateTime.Now && !resetEvent.WaitOne(100));

				// Each pass polls once and then pauses about five seconds, so roughly 36 polls fit
				// before the deadline.
				DateTime deadline = DateTime.Now.AddSeconds(180); // 3 minutes
				do
				{
					MpesaStkResponse getPaymentResult = communication.ProcessReversal(itemId, resetEvent, mp.PulseCallback);
					// ErrorCode is checked before ResultCode. CANCELLED, QUEUED_WAITING and ERROR
					// only change the dialog text and keep polling.
					if (!(string.IsNullOrEmpty(getPaymentResult?.ErrorCode)))
					{
						if (getPaymentResult.ErrorCode == "CANCELLED")
						{
							mp.Message = Translator.GetString("Customer cancelled payment.");
						}
						else if (getPaymentResult.ErrorCode == "QUEUED_WAITING")
						{
							mp.Message = Translator.GetString("Input of cash canceled. Please wait...");

							BusinessDomain.FeedbackProvider.TrackEvent(Operations.Payment, TypeName, "Process declined: no cash input, queued");
						}
						else if (getPaymentResult.ErrorCode == "ERROR")
						{
							mp.Message = Translator.GetString("Payment error occured. Please wait...");

							BusinessDomain.FeedbackProvider.TrackEvent(Operations.Payment, TypeName, "Process declined: error during operation");
						}
						else
						{
							// Any other error code ends polling with a final answer.
							// isNotDispensed stays false, so the payment later fails with this
							// message, for example "Subject: X" when code X arrives without a
							// message.
							failedMessage = getPaymentResult.ErrorMessage ?? ("Subject: " + getPaymentResult.ErrorCode);
							isSuccessfull = true;
							payment.TransactionNumber = "CashmaticProcessed" + itemId;
							break;
						}
					}
					else if (!(string.IsNullOrEmpty(getPaymentResult?.ResultCode)))
					{
						isSuccessfull = true;
						// Only a "SUCCESS" result code sets isNotDispensed, the single path to
						// OKPrintReceipt. That path tags the payment with the receipt number
						// instead of the item id.
						if (getPaymentResult.ResultCode == "SUCCESS")
						{
							isNotDispensed = true;
							payment.TransactionNumber = "CashmaticNotDispensedQueue" + getPaymentResult.MpesaReceiptNumber;
							break;
						}
						else
						{
							payment.TransactionNumber = "CashmaticProcessed" + itemId;
							failedMessage = getPaymentResult.ResultDescription;
							break;
						}
					}
					else if (getPaymentResult != null && getPaymentResult.ResponseCode == "SUCCESS")
					{
						mp.Message = Translator.GetString("Unexpectected device response. Please wait...");
					}

					start = DateTime.Now.AddSeconds(5);
					do
					{
						mp.PulseCallback();
					} while (start > DateTime.Now && !resetEvent.WaitOne(100));

					if (!(deadline > DateTime.Now))
					{
						break;
					}
				} while (!resetEvent.WaitOne(100));
			}
			else
			{
				string errorMessage = startPaymentResponse?.ResponseDescription ?? "Unknown communication error";
				BusinessDomain.FeedbackProvider.TrackEvent(Operations.Payment, TypeName, "Process ended with failure: " + errorMessage);

				PaymentUIController.Controller.ShowWarningMessage(delegate
					{
						return string.Format(Translator.GetString("Communication with Cashmatic device failed! Reason: {0}"), errorMessage);
					}, ErrorSeverity.Error);

				return PaymentProcessorResult.Failed;
			}
		}

		// A set cancel event takes precedence over every other outcome and fails the payment.
		if (resetEvent.WaitOne(1))
		{
			BusinessDomain.FeedbackProvider.TrackEvent(Operations.Payment, TypeName, "Process declined: externally canceled");
			return PaymentProcessorResult.Failed;
		}

		// Reached when the deadline passed with no final answer.
		if (!(isSuccessfull))
		{
			BusinessDomain.FeedbackProvider.TrackEvent(Operations.Payment, TypeName, "Process declined: no response from device");

			PaymentUIController.Controller.ShowWarningMessage(delegate
				{
					return Translator.GetString("Entry canceled or communication error occurred. Please make sure device is working properly, check device logs and try again.");
				},
					ErrorSeverity.Warning);

			return PaymentProcessorResult.Failed;
		}

		if (!(isNotDispensed))
		{
			BusinessDomain.FeedbackProvider.TrackEvent(Operations.Payment, TypeName, "Process declined: error code");

			if (failedMessage == null)
			{
				failedMessage = Translator.GetString("Unknown error");
			}

			PaymentUIController.Controller.ShowWarningMessage(delegate
				{
					return Translator.GetString(failedMessage);
				},
				ErrorSeverity.Warning);

			return PaymentProcessorResult.Failed;
		}
		BusinessDomain.FeedbackProvider.TrackEvent(Operations.Payment, TypeName, "Process ended with success");

		return PaymentProcessorResult.OKPrintReceipt;
	}

	/// <summary>
	/// Releases the client so the next payment builds a new one from the current settings.
	/// </summary>
	public override void Disconnect()
	{
		communication?.Dispose();
		communication = null;
		base.Disconnect();
	}
}
