/*
 * Payment processor add-in that sends card sales to a serial payment terminal while a prompt is
 * shown. ProcessPayment filters out payments it should not handle. PurchaseAndWait then builds a
 * sale request, waits for the response and stores the approval details in the payment's
 * transaction number.
 */
using System;
using System.Globalization;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Payments;
using Warehouse.Data;
using Warehouse.Presentation;

using Mono.Addins;

[Extension("/Warehouse/Business/PaymentProcessor")]
sealed class TerminalPaymentProcessor2 : SerialPaymentTerminal
{
	public override string TypeName => "pos.terminal";
	public override string DisplayTypeName => "dodo";

	protected override int NextMessageNumber() => 101;

	public override PaymentProcessorResult ProcessPayment(Payment payment)
	{
		// A payment is Skipped if it is null, already saved, non-fiscal, non-positive,
		// zero-quantity or of an unsupported type. It is also Skipped if it already carries a
		// CLIENT_BILL transaction number written by an earlier sale.
		if (payment == null ||
			payment.Id > 0 ||
			payment.Mode != PaymentMode.Fiscal ||
			payment.Sign <= 0 ||
			payment.Quantity.IsZero() ||
			!((long[])connectParams[PaymentProcessorParameters.SupportedTypeIdsCsv]).Contains(payment.TypeId) ||
			(payment.TransactionNumber?.StartsWith("CLIENT_BILL") ?? false))
			return PaymentProcessorResult.Skipped;

		if (CheckLicense())
			return PaymentProcessorResult.Skipped;

		if (payment.OperationType == OperationType.Sale)
			return PurchaseAndWait(payment);

		return PaymentProcessorResult.Unsupported;
	}

	private PaymentProcessorResult PurchaseAndWait(Payment payment)
	{
		Payment paymentParam = payment;

		var result = PaymentUIController.Controller.ShowPromptAndWait(paymentParam, (abort, completedCallback) =>
		{
			bool purchaseResult = false;
			try
			{
				Currency currency = Currency.Default;
				// The amount is sent in minor units, so 12.34 with 2 minor digits becomes 1234.
				double amount = Math.Round(paymentParam.Quantity * Math.Pow(10, currency.MinorUnitDigits));

				DeviceMessage request = new DeviceMessage();
				request.GetFrame().SetMode(MessageKind.Request);
				request.GetFrame().SetOperation(ControlCode.SaleTransaction);
				request.SetField(FieldKey.Amount, amount.ToString(CultureInfo.InvariantCulture));
				// The currency code is fitted to exactly three characters.
				request.SetField(FieldKey.CurrencyCode, currency.Code.PadOrTrimLeft(3, ' '));

				DeviceMessage response = ExecuteRequest(abort, request);

				if (!ShowResponseError(abort, response))
				{
					BusinessDomain.FeedbackProvider.TrackEvent(ResourceStrings.GetLocalizedString(1533574347), this.DisplayTypeName, ResourceStrings.GetLocalizedString(1533574318));
					return;
				}

				// Stores the approval code, terminal id and PAN start, joined by commas after the
				// CLIENT_BILL prefix. That prefix later makes ProcessPayment skip this payment.
				paymentParam.TransactionNumber = "CLIENT_BILL" +
												response.GetFieldText(FieldKey.ApprovalCode) + "," +
												response.GetFieldText(FieldKey.TerminalId) + "," +
												response.GetFieldText(FieldKey.PanStart);

				BusinessDomain.FeedbackProvider.TrackEvent(ResourceStrings.GetLocalizedString(1533574347), this.DisplayTypeName, ResourceStrings.GetLocalizedString(1533574277));
				purchaseResult = true;
			}
			catch (Exception e)
			{
				ErrorHandling.LogException(e, null, ErrorSeverity.Error);
			}
			finally
			{
				// The callback runs in every case, including exceptions, so the prompt always
				// receives an outcome.
				completedCallback(purchaseResult);
			}
		}, false, true, BasePaymentType.Card, 30000);

		// A failed result clears any transaction number set inside the request.
		if (result == PaymentProcessorResult.Failed)
			paymentParam.TransactionNumber = null;

		return result;
	}
}
