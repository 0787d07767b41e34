/*
 * A card payment processor that exchanges request and reply messages through internal log entries
 * instead of a device connection. ProcessPayment filters the payment, checks the license and
 * terminal id, and writes a request that carries a random token. It then blocks in
 * WaitForResponse, which polls the log for a reply with the same token while keeping the UI
 * responsive. PaymentCommitted later writes a mark message for the saved payment in the
 * background. Both methods build their messages from the prefix produced by TryGetLogPrefix.
 */
using Warehouse.Business.EventLog;
using System;
using System.Linq;
using System.Threading;
using Mono.Addins;
using Newtonsoft.Json;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Payments;
using Warehouse.Data;
using Warehouse.Presentation;

[Extension(Path = "/Warehouse/Business/PaymentProcessor")]
sealed class TerminalPaymentProcessor5 : LicensedProcessorBase
{
	/// <summary>
	/// Shared by all instances. randomLock serializes access, because Random is not safe for
	/// concurrent use.
	/// </summary>
	private static readonly Random random = new Random();
	private static readonly object randomLock = new object();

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
			return ResourceStrings.GetLocalizedString(1533594523);
		}
	}

	public override string DisplayTypeName
	{
		get
		{
			return Translator.GetString(ResourceStrings.GetLocalizedString(1533594471));
		}
	}

	public override bool UsesPaymentType
	{
		get
		{
			return true;
		}
	}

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
			return Translator.GetString(ResourceStrings.GetLocalizedString(1533594444));
		}
	}

	public override bool UsesDescription
	{
		get
		{
			return true;
		}
	}

	public override string Description
	{
		get
		{
			return Translator.GetString(ResourceStrings.GetLocalizedString(1533594435));
		}
	}

	/// <summary>
	/// The outcome drives the caller. RecommittedPayment means the payment was updated, Temporary
	/// means a retryable failure, and NotSupported means it was cancelled or not handled.
	/// </summary>
	public override PaymentProcessorResult ProcessPayment(Payment payment)
	{
		if (payment == null)
		{
			return PaymentProcessorResult.NotSupported;
		}

		// Only a new, unsaved deposit qualifies. It must have a positive sign, a non-zero
		// quantity, an allowed type id, and no transaction number yet.
		if (payment.Id > 0 || payment.Mode != PaymentMode.Deposit || payment.Sign <= 0 || payment.Quantity.IsZero() || !((long[])connectParams[PaymentProcessorParameters.AllowedTypeIds]).Contains(payment.TypeId) || !string.IsNullOrEmpty(payment.TransactionNumber))
		{
			return PaymentProcessorResult.NotSupported;
		}

		// Runs after the eligibility checks, so the license warning appears only for payments this
		// processor would handle.
		if (CheckLicense())
		{
			return PaymentProcessorResult.NotSupported;
		}

		if (!TryGetLogPrefix(out string prefix))
		{
			return PaymentProcessorResult.Temporary;
		}

		BusinessDomain.FeedbackProvider.TrackEvent(FeedbackChannel.Operations, TypeName, "Execute");

		// The token ties the reply to this request. WaitForResponse ignores entries that carry any
		// other token.
		string token = NewRequestToken();
		PaymentRecord record = new PaymentRecord
				{
					Token = token,
					Timestamp = BusinessDomain.Now,
					TypeId = payment.TypeId,
					Quantity = payment.Quantity,
					Sign = payment.Sign,
					Mode = payment.Mode,
					CurrencyId = payment.CurrencyId
				};

		// Handed to the prompt and polled by WaitForResponse. Once it is set, the wait ends with
		// null.
		ManualResetEvent cancelEvent = new ManualResetEvent(false);

		PaymentUIController.Controller.ShowPrompt(payment, false, false, true, cancelEvent, BasePaymentType.Card);
		PaymentUIController.Controller.SetPromptTitle(() => Translator.GetString(TranslationContext.CardSecurePaymentPromptTitle));
		PaymentUIController.Controller.SetPromptMessage(() => Translator.GetString(TranslationContext.AmountToPay) + ": " + Currency.ToString(payment.Quantity, numberOfDecimals: null), BasePaymentType.Card);

		TransactionResponse response = WaitForResponse(prefix, "payment/execute", "paymentresponse:", JsonConvert.SerializeObject(record), token, cancelEvent);

		PaymentUIController.Controller.HidePrompt();

		if (response == null)
		{
			// A set event means the user cancelled. Otherwise the 180 second deadline passed. A
			// failed request write also returns null and takes this timeout path.
			if (cancelEvent.WaitOne(1))
			{
				BusinessDomain.FeedbackProvider.TrackEvent(FeedbackChannel.Operations, TypeName, "PaymentCancelled");

				return PaymentProcessorResult.NotSupported;
			}

			BusinessDomain.FeedbackProvider.TrackEvent(FeedbackChannel.Operations, TypeName, "TimeoutExpired");

			PaymentUIController.Controller.ShowWarningMessage(() => Translator.GetString(TranslationContext.PDITimeoutExpired), ErrorSeverity.Warning);

			return PaymentProcessorResult.Temporary;
		}

		switch (response.Result)
		{
			case ResponseCode.Success:
				// A reply quantity of 0 keeps the payment's own amount. A reply of 12.5 replaces
				// it.
				payment.Quantity = response.Quantity > 0.0 ? response.Quantity : payment.Quantity;
				payment.TransactionNumber = response.TransactionNumber;

				return PaymentProcessorResult.RecommittedPayment;
			// The transaction number is kept, but the payment is reported as not processed.
			case ResponseCode.MinorError:
				payment.TransactionNumber = response.TransactionNumber;

				return PaymentProcessorResult.NotSupported;
			default:
				BusinessDomain.FeedbackProvider.TrackEvent(FeedbackChannel.Operations, TypeName, "ErrorResponse" + response.ErrorMessage);

				string errorDetails;

				errorDetails = (string.IsNullOrEmpty(response.ErrorMessage) ? string.Empty : ": " + response.ErrorMessage);

				PaymentUIController.Controller.ShowWarningMessage(() => Translator.GetString(TranslationContext.PDIPaymentUnsuccessful) + errorDetails, ErrorSeverity.Warning);

				return PaymentProcessorResult.Temporary;
		}
	}

	/// <summary>
	/// Handles only saved payments (Id &gt; 0) of an allowed type. It returns before the mark
	/// message is written.
	/// </summary>
	public override PaymentProcessorResult PaymentCommitted(Payment payment)
	{
		if (payment == null)
		{
			return PaymentProcessorResult.NotSupported;
		}

		if (payment.Id <= 0 || !((long[])connectParams[PaymentProcessorParameters.AllowedTypeIds]).Contains(payment.TypeId))
		{
			return PaymentProcessorResult.NotSupported;
		}

		if (!TryGetLogPrefix(out string prefix))
		{
			return PaymentProcessorResult.Temporary;
		}

		BusinessDomain.FeedbackProvider.TrackEvent(FeedbackChannel.Operations, TypeName, "PaymentCommitted");

		string token = NewRequestToken();
		PaymentTokenRecord record = new PaymentTokenRecord
				{
					Token = token,
					Timestamp = BusinessDomain.Now,
					PaymentId = payment.Id
				};
		string message = prefix + "payment/mark?-reference:" + JsonConvert.SerializeObject(record);

		DataHelper.FireAndForget(() =>
		{
			// The message is written one second later, off the calling thread. Failures are only
			// logged.
			Thread.Sleep(1000);
			try
			{
				InternalLogEntry.AddNew(message);
			}
			catch (Exception ex)
			{
				ErrorHandling.LogException(ex);
			}
		});

		return PaymentProcessorResult.RecommittedPayment;
	}

	#region Miscellaneous Functions

	/// <summary>
	/// The terminal id is left-padded to two digits, so "7" becomes "07" while "123" stays
	/// unchanged. Without a terminal id, a warning is shown and false is returned.
	/// </summary>
	private bool TryGetLogPrefix(out string prefix)
	{
		prefix = null;
		string terminalId = (string)connectParams[PaymentProcessorParameters.TerminalId];

		if (string.IsNullOrWhiteSpace(terminalId))
		{
			PaymentUIController.Controller.ShowWarningMessage(() => Translator.GetString(ResourceStrings.GetLocalizedString(1533594623)), ErrorSeverity.Warning);

			return false;
		}

		prefix = ResourceStrings.GetLocalizedString(1533595035) + terminalId.PadLeft(2, '0') + ":";

		return true;
	}

	/// <summary>
	/// Returns the first reply whose token matches. It returns null on cancel, on timeout, or when
	/// the request cannot be written.
	/// </summary>
	private static TransactionResponse WaitForResponse(string prefix, string command, string responseKey, string payload, string token, ManualResetEvent cancelEvent)
	{
		TransactionContext currentTransaction = TransactionContext.GetCurrent(BusinessDomain.DataAccessProvider);

		try
		{
			// The request write and the polling run with no current transaction. The finally block
			// restores the caller's transaction on every exit.
			if (currentTransaction != null)
			{
				TransactionContext.SetCurrent(null, BusinessDomain.DataAccessProvider);
			}

			try
			{
				InternalLogEntry.AddNew(prefix + command + ":" + payload);
			}
			catch (Exception ex)
			{
				ErrorHandling.LogException(ex);

				return null;
			}

			string responsePrefix = prefix + responseKey;
			DateTime deadline = DateTime.Now.AddSeconds(180);

			while (DateTime.Now < deadline)
			{
				// Each loop waits up to 200 ms for cancellation, so cancelling takes effect within
				// about that time.
				if (cancelEvent.WaitOne(200))
				{
					return null;
				}

				// Keeps the prompt responsive during the blocking wait.
				PaymentUIController.Controller.ProcessUI();

				foreach (InternalLogEntry entry in InternalLogEntry.GetAll(responsePrefix))
				{
					TransactionResponse response;

					try
					{
						// Entries that cannot be parsed are logged and skipped. Entries with other
						// tokens stay in the log for their own requesters.
						response = JsonConvert.DeserializeObject<TransactionResponse>(entry.Message.Substring(responsePrefix.Length));
					}
					catch (Exception ex)
					{
						ErrorHandling.LogException(ex);

						continue;
					}

					if (response == null || response.Token != token)
					{
						continue;
					}

					// The matched reply is deleted so a later scan cannot pick it up again.
					InternalLogEntry.Delete(entry.Id);

					return response;
				}
			}

			return null;
		}
		finally
		{
			if (currentTransaction != null)
			{
				TransactionContext.SetCurrent(currentTransaction, BusinessDomain.DataAccessProvider);
			}
		}
	}


	private static string NewRequestToken()
	{
		lock (randomLock)
		{
			// Gives a non-negative int as an invariant-culture string, for example "1804289383".
			int value = random.Next();

			return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}
	}

	#endregion
}
