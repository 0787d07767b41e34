using Warehouse.Business.Operations;

namespace Warehouse.Presentation.Preview
{
	/// <summary>The preview of a stock-taking: its location, user and the differences it booked.</summary>
	public class PreviewStockTaking : PreviewOperation<StockTakingOperation, StockTakingDetail>
	{
		public PreviewStockTaking ()
		{
			PartnerVisible = false;
			Show (null);
		}

		public override void LoadOperation (object shown)
		{
			Show ((StockTakingOperation) shown);
		}
	}
}
