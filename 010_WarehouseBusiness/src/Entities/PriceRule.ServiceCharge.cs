using Warehouse.Business.Operations;

namespace Warehouse.Business.Entities
{
	public partial class PriceRule
	{
		/// <summary>
		/// Adds to the sale a line for each service charge of the enabled rules whose conditions hold,
		/// the highest priority first: the charge's item at its percent of the sale's total before the
		/// charges. False, and no line added, when the item of a charge is missing.
		/// </summary>
		public static bool TryAddServiceCharge (Sale sale)
		{
			double total = sale.Total;
			List<SaleDetail> charges = new List<SaleDetail> ();
			foreach (PriceRuleAction action in GetAll ().Where (r => r.Enabled && r.CheckConditions (sale)).OrderByDescending (r => r.Priority)
				.SelectMany (r => r.Actions).Where (a => a.Type == ActionType.ServiceCharge)) {
				Item item = Item.GetById (action.ItemId);
				if (item == null)
					return false;

				SaleDetail charge = new SaleDetail ();
				charge.ItemEvaluate (item);
				charge.Quantity = 1;
				charge.PriceOut = Currency.Round (total * action.Value / 100, PriceType.Sale);
				charge.VATEvaluate ();
				charges.Add (charge);
			}
			foreach (SaleDetail charge in charges)
				sale.Details.Add (charge);
			return true;
		}
	}
}
