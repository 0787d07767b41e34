/*
 * Stands in for a card terminal: a sale is approved after a five-second prompt that can be
 * cancelled. Approval is recorded by writing a fixed localized tag into the transaction number,
 * and the entry filter uses that same tag to skip payments already approved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Payments;
using Warehouse.Data;
using Warehouse.Presentation;

[Extension("/Warehouse/Business/PaymentProcessor")]
internal sealed class PromptPaymentProcessor : LicensedProcessorBase
{
	public PromptPaymentProcessor()
	{
	}

	public override string TypeName => ResourceStrings.GetLocalizedString(1533550735);

	public override string DisplayTypeName => ResourceStrings.GetLocalizedString(1533550722);

	public override bool IsSelectable => true;

	public override bool UsesPaymentType => true;

	public override PaymentProcessorResult ProcessPayment(Payment payment)
	{
		if (payment == null || payment.Id > 0
			|| payment.Mode != PaymentMode.Input || payment.Sign <= 0
			|| Number.IsZero(payment.Quantity) || !((long[])((Dictionary<PaymentProcessorParameters, object>)connectParams)[PaymentProcessorParameters.ApplicableToPaymentTypes]).Contains(payment.TypeId)
			|| (payment.TransactionNumber?.StartsWith(ResourceStrings.GetLocalizedString(1533550777)) ?? false))
		{
			return PaymentProcessorResult.OK;
		}

		if (CheckLicense())
		{
			return PaymentProcessorResult.OK;
		}

		// Operations other than sales skip the prompt and return OKPrintReceipt directly.
		if (payment.OperationType == OperationType.Sale)
		{
			return ProcessPrompt(payment);
		}

		return PaymentProcessorResult.OKPrintReceipt;
	}

	private PaymentProcessorResult ProcessPrompt(Payment payment)
	{
		PaymentProcessorResult result = PaymentUIController.Controller.ShowPromptAndWait(payment, (ManualResetEvent cancelEvent, Action<bool> callback) =>
		{
			bool success = false;
			try
			{
				// Amounts of 10 or more are refused with a warning: 9.99 is approved after the
				// wait, while 10 is rejected.
				if (payment.Quantity >= 10d)
				{
					PaymentUIController.Controller.ShowWarningMessage(() =>
						string.Format(Translator.GetString(ResourceStrings.GetLocalizedString(1533550820), (string)null),
							Currency.ToString(10d, PriceType.Purchase, null)), ErrorSeverity.Warning);
					return;
				}

				if (cancelEvent.WaitOne(5000))
				{
					return;
				}

				payment.TransactionNumber = ResourceStrings.GetLocalizedString(1533550777);
				BusinessDomain.FeedbackProvider.TrackEvent(Operations.Payment, TypeName, ResourceStrings.GetLocalizedString(1533574277));
				success = true;
			}
			catch (Exception ex)
			{
				ErrorHandling.LogException(ex, null, ErrorSeverity.Error);
			}
			finally
			{
				// Runs on every path, so the prompt always gets exactly one answer, and it is true
				// only after the tag is set.
				callback(success);
			}
		}, false, true, BasePaymentType.Card, 5000);

		if (result == PaymentProcessorResult.Failed)
		{
			// Clearing the tag on failure keeps the entry filter from skipping a retry.
			payment.TransactionNumber = null;
		}

		return result;
	}
}
