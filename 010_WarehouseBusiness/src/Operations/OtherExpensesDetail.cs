using Warehouse.Business.Entities;

namespace Warehouse.Business.Operations
{
	/// <summary>One expense of a document: its text in Note and its amount in PriceIn.</summary>
	public class OtherExpensesDetail : OperationDetail
	{
		public OtherExpensesDetail ()
		{
			SetUsePriceIn (true);
		}

		public override PriceType TotalsPriceType => PriceType.PurchaseTotal;
	}
}
