using System.Linq;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;

namespace Warehouse.Presentation
{
	/// <summary>
	/// An operation page whose lines take the price rules when the operation is saved; a save that
	/// fails gives the lines back their prices.
	/// </summary>
	public abstract class WbpOperationWithPriceRules<TOper, TDetail> : WbpOperationBase<TOper, TDetail>
		where TOper : Operation<TDetail> where TDetail : OperationDetail, new ()
	{
		(TDetail detail, double price, double discount) [] pricesBeforeRules = new (TDetail, double, double) [0];

		protected override void PrepareOperationForSaving ()
		{
			base.PrepareOperationForSaving ();
			pricesBeforeRules = operation.Details.Select (d => (d, d.PriceOut, d.Discount)).ToArray ();
			PriceRule.ApplyBeforeOperationSaved (operation, null, false, null);
		}

		/// <summary>Gives the lines back the prices they had before the rules, and shows the total again unless told not to.</summary>
		protected override void ClearDetailsFromPriceRules (bool showTotal = true)
		{
			foreach ((TDetail detail, double price, double discount) in pricesBeforeRules) {
				detail.PriceOut = price;
				detail.Discount = discount;
			}
			if (showTotal)
				SetOperationTotal ();
		}

		protected void ApplyFinalPriceRules ()
		{
			PriceRule.ApplyAfterOperationSaved (operation, null);
		}
	}
}
