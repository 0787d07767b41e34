using Warehouse.Business.Operations;
using Warehouse.Component.ListView;

namespace Warehouse.Presentation.Preview
{
	/// <summary>The preview of a purchase: its supplier, location, user and lines at their purchase prices.</summary>
	public class PreviewPurchase : PreviewOperation<Purchase, PurchaseDetail>
	{
		public PreviewPurchase ()
		{
			Show (null);
		}

		public override void LoadOperation (object shown)
		{
			Show ((Purchase) shown);
		}

		protected override void InitializeSalePriceColumn (ColumnController columns)
		{
		}
	}
}
