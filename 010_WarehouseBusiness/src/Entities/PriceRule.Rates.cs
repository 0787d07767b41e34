using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	public partial class PriceRule
	{
		/// <summary>Stores the rule with its conditions and actions in place of those it had.</summary>
		public void CommitChanges ()
		{
			using (var transaction = new DbTransaction (BusinessDomain.DataAccessProvider)) {
				table.Save (this);
				DeleteParts (Id);
				foreach (PriceRuleCondition condition in Conditions) {
					condition.RuleId = Id;
					PriceRuleCondition.Table.Insert (condition, false);
				}
				foreach (PriceRuleAction action in Actions) {
					action.RuleId = Id;
					PriceRuleAction.Table.Insert (action, false);
				}
				transaction.Complete ();
			}
		}

		public static void Delete (long id)
		{
			DeleteParts (id);
			table.Delete (id);
		}

		private static void DeleteParts (long id)
		{
			var rule = new DbParam ("rule", id);
			foreach (PriceRuleCondition condition in PriceRuleCondition.Table.GetAll ("RuleID = @rule", rule))
				PriceRuleCondition.Table.Delete (condition.Id);
			foreach (PriceRuleAction action in PriceRuleAction.Table.GetAll ("RuleID = @rule", rule))
				PriceRuleAction.Table.Delete (action.Id);
		}
	}

	public partial class PriceRuleCondition
	{
		public void SetValues (object [] values)
		{
			Values = values;
		}
	}

	public partial class PriceRuleAction
	{
		/// <summary>Sets Value to the first of the values.</summary>
		public void SetValues (object [] values)
		{
			Value = values.Length > 0 ? Convert.ToDouble (values [0]) : 0;
		}
	}
}
