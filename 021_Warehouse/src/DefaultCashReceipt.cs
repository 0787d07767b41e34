/*
 * Defines a cash-payment receipt type with a translated display name and a fixed form name, and it
 * never asks the user before printing.
 */
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;


class DefaultCashReceipt: Warehouse.Hardware.Obrarix.Receipts.CashReceiptBase {

	public DefaultCashReceipt() { }


	#region Properties

	public override string Name => Translator.GetString("Cash payment");
	public override string FormName => "Obrarix.cashpayment";
	public override bool CanAskUserBeforePrint => false;

	#endregion
}
