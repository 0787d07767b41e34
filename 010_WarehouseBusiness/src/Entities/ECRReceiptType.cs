namespace Warehouse.Business.Entities
{
	/// <summary>What a cash register's receipt was printed as.</summary>
	public enum ECRReceiptType
	{
		/// <summary>A fiscal receipt of a sale, numbered by the fiscal device.</summary>
		FiscalReceipt = 1,
		/// <summary>A booking's name of a sale's fiscal receipt.</summary>
		Sale = FiscalReceipt,
		Fiscal = FiscalReceipt,
		/// <summary>A receipt of an order that is not fiscal (a touch-screen bill).</summary>
		Receipt = 2,
		/// <summary>A receipt of money given back (a return or a credit note).</summary>
		Refund
	}
}
