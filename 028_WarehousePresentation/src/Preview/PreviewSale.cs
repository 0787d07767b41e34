using Warehouse.Business.Operations;
using Warehouse.Component.ListView;

namespace Warehouse.Presentation.Preview
{
	/// <summary>The preview of a sale: its customer, location, user and lines at their sale prices.</summary>
	public class PreviewSale : PreviewOperation<Sale, SaleDetail>
	{
		public PreviewSale ()
		{
			Show (null);
		}

		public override void LoadOperation (object shown)
		{
			Show ((Sale) shown);
		}

		protected override void InitializePurchasePriceColumn (ColumnController columns)
		{
		}
	}
}
