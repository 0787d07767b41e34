/*
 * Describes a cash-receipt form variant on the receipt base class. Its display name comes from the
 * translator, its form identifier is a fixed string, and it reports that the user is not asked
 * before printing.
 */
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Hardware.Obrarix.Receipts;

internal sealed class CashReceiptForm : CashReceiptBase {
    public CashReceiptForm ( ) : base()
    {
    }
    public override string Name
    {
        get {
            // The result of the inner Translator call is passed to Translator.GetString again, so
            // the text goes through translation twice; both calls pass a null second argument.
            return Translator.GetString( Translator.GetString( @"Заполните поставку для существующей квитанции поставки", (string)null ), (string)null );
        }
    }
    public override string FormName
    {
        get {
            return @"CashReceipt.CashReceiptFormV3";
        }
    }
    public override bool CanAskUserBeforePrint
    {
        get {
            return false;
        }
    }
}
