using Warehouse.Business.Entities;

namespace Warehouse.Business.Operations
{
	/// <summary>A detail valued at its purchase price, as in documents to and from suppliers.</summary>
	public class PriceInOperationDetail : OperationDetail
	{
		public override bool GetUsePriceIn ()
		{
			return usePriceIn ?? true;
		}

		public override PriceType TotalsPriceType => PriceType.PurchaseTotal;
	}
}
