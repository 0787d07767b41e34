using Warehouse.Business.Entities;

namespace Warehouse.Business.Operations
{
	public partial class OperationDetail
	{
		private string mUnitName;
		private string itemCode;

		/// <summary>The unit the line is measured in: the one typed on it, else the item's.</summary>
		public string MUnitName
		{
			get { return mUnitName ?? Item?.MUnit; }
			set { mUnitName = value; }
		}

		public string ItemCode
		{
			get { return itemCode ?? Item?.Code; }
			set { itemCode = value; }
		}

		/// <summary>
		/// Takes the item for this line at its price in the price group, with its cost and the VAT
		/// of its group; false when there is no item.
		/// </summary>
		public bool ItemEvaluate (Item item, PriceGroup priceGroup, bool forWorksheet = false)
		{
			if (item == null)
				return false;

			ItemEvaluate (item);
			PriceOut = item.GetPriceGroupPrice (priceGroup);
			VATEvaluate ();
			return true;
		}

		/// <summary>
		/// Prices the line at the price group of the partner, or else of the location, then applies
		/// the rules whose conditions hold for the operation, the highest priority first.
		/// </summary>
		public void ApplyPriceRules (IEnumerable<PriceRule> rules, Operation operation, PriceGroup partnerPriceGroup, PriceGroup locationPriceGroup)
		{
			Item item = Item;
			if (item != null) {
				PriceOut = item.GetPriceGroupPrice (Operation.GetPriceGroup (partnerPriceGroup, locationPriceGroup));
				Discount = 0;
				VATEvaluate ();
			}

			foreach (PriceRule rule in rules.Where (r => r.Enabled).OrderByDescending (r => r.Priority))
				if (rule.CheckConditions (operation))
					foreach (PriceRuleAction action in rule.Actions)
						action.Apply (this);
		}
	}
}
