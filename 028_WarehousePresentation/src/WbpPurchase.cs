using Warehouse.Business;
using Warehouse.Business.Operations;

namespace Warehouse.Presentation
{
	/// <summary>
	/// The purchase page: the goods a partner delivers to a location, at their purchase and sale
	/// prices; Save commits the purchase and starts the next one.
	/// </summary>
	public class WbpPurchase : WbpSale<Purchase, PurchaseDetail>
	{
		public WbpPurchase () : base (null)
		{
		}

		public override string PageTitle => GetOperationTitle (Translator.GetString ("Purchase"));

		protected override void InitializeForm (long? operationId)
		{
			ReInitializeForm (operationId);
		}

		protected override Purchase GetById (long operationId) => Purchase.GetById (operationId);
	}
}
