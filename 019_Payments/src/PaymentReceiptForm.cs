/*
 * A receipt document type with a translated name and a fixed form name. It never asks the user
 * before printing.
 */
using Warehouse.Business;
using Warehouse.Business.Entities;

sealed class PaymentReceiptForm : PaymentReceiptDocument
{
	public PaymentReceiptForm() : base()
	{
	}
	public override string Name
	{
		get
		{
			return Translator.GetString(Translator.GetString(TranslationContext.PaymentCardSecure));
		}
	}
	public override string FormName
	{
		get
		{
			return "Warehouse.Payments.CardSecureBillForm";
		}
	}
	public override bool CanAskUserBeforePrint
	{
		get
		{
			return false;
		}
	}
}
