/*
 * Receipt document for credit card payments that prints through the "PaymentReceipt" form and
 * never asks the user before printing.
 */
using Warehouse.Business;
using Warehouse.Business.Entities;

#pragma warning disable 1591

internal sealed class CustomerSlipPrinter : PaymentReceiptDocument
{
	public CustomerSlipPrinter()
	{
	}
	public override string Name
	{
		get
		{
			return Translator.GetString(Translator.GetString("Credit card payment receipt", null), null);
		}
	}
	public override string FormName
	{
		get
		{
			return "PaymentReceipt";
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
