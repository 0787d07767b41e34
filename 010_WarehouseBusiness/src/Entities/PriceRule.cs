using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Entities
{
	/// <summary>
	/// A rule that changes the price of an operation's lines: where all its conditions hold, its
	/// actions apply, the rules of the highest priority first.
	/// </summary>
	public partial class PriceRule : ICacheableEntity<PriceRule>
	{
		public static CacheEntityCollection<PriceRule> Cache { get; } = new CacheEntityCollection<PriceRule> ();

		public enum ConditionType
		{
			/// <summary>The operation's partner is the one of Value1.</summary>
			Partner,
			/// <summary>The operation's partner is in the group of Value1.</summary>
			PartnerGroup,
			/// <summary>What the partner bought so far is between Value1 and Value2.</summary>
			TurnoverSum,
			/// <summary>What was paid for the operation is between Value1 and Value2.</summary>
			PaymentSum,
			/// <summary>What the partner still owes is between Value1 and Value2.</summary>
			UnpaidDocumentsSum,
			/// <summary>The operation is dated on the partner's birthday.</summary>
			PartnersBirthday,
			/// <summary>The operation was paid with the payment type of Value1.</summary>
			PaymentTypeUsed,
			/// <summary>The operation's total with VAT is between Value1 and Value2.</summary>
			DocumentSum
		}

		public enum ActionType
		{
			/// <summary>The line sells at the price of Value.</summary>
			Price,
			/// <summary>The line's price is lowered by Value percent.</summary>
			Discount,
			/// <summary>The operation gets a line of the item of ItemId at Value percent of its total.</summary>
			ServiceCharge
		}

		private static readonly EntityTable<PriceRule> table = new EntityTable<PriceRule> ("pricerules", "Name", "Enabled", "Priority");

		public long Id { get; set; } = -1;
		public string Name { get; set; } = string.Empty;
		public bool Enabled { get; set; } = true;
		public int Priority { get; set; }
		public List<PriceRuleCondition> Conditions { get; } = new List<PriceRuleCondition> ();
		public List<PriceRuleAction> Actions { get; } = new List<PriceRuleAction> ();

		/// <summary>The rules with their conditions and actions.</summary>
		public static IManageableListModel<PriceRule> GetAll ()
		{
			List<PriceRule> rules = table.GetAll ();
			ILookup<long, PriceRuleCondition> conditions = PriceRuleCondition.Table.GetAll ().ToLookup (c => c.RuleId);
			ILookup<long, PriceRuleAction> actions = PriceRuleAction.Table.GetAll ().ToLookup (a => a.RuleId);
			foreach (PriceRule rule in rules) {
				rule.Conditions.AddRange (conditions [rule.Id]);
				rule.Actions.AddRange (actions [rule.Id]);
			}
			return new BindingListModel<PriceRule> (rules);
		}

		/// <summary>
		/// Applies the rules (all of them with null) to every line of the operation before it is
		/// saved, at the price groups of its partner and location; a rule the confirmation refuses
		/// is left out. With <paramref name="checkOnly"/> nothing changes. Whether a rule holds.
		/// </summary>
		public static bool ApplyBeforeOperationSaved<T> (Operation<T> operation, Func<PriceRule, bool> confirmation, bool checkOnly, IEnumerable<PriceRule> rules)
			where T : OperationDetail
		{
			List<PriceRule> holding = (rules ?? GetAll ()).Where (r => r.Enabled && r.CheckConditions (operation) && (confirmation == null || confirmation (r))).ToList ();
			if (checkOnly || holding.Count == 0)
				return holding.Count > 0;

			PriceGroup partnerGroup = Partner.Cache.GetById (operation.PartnerId)?.PriceGroup ?? PriceGroup.RetailPrice;
			PriceGroup locationGroup = Entities.Location.Cache.GetById (operation.LocationId)?.PriceGroup ?? PriceGroup.RetailPrice;
			foreach (T detail in operation.Details)
				detail.ApplyPriceRules (holding, operation, partnerGroup, locationGroup);
			return true;
		}

		/// <summary>
		/// Applies what the rules do once the operation is saved. Their actions, a price and a
		/// discount, change the lines before the save, so none is left to apply here.
		/// </summary>
		public static void ApplyAfterOperationSaved (Operation operation, IEnumerable<PriceRule> rules)
		{
		}

		/// <summary>Whether every condition of the rule holds for the operation.</summary>
		public bool CheckConditions (Operation operation)
		{
			return Conditions.All (c => c.Check (operation));
		}
	}

	public class PriceRuleCondition : IIdentifiableEntity
	{
		internal static readonly EntityTable<PriceRuleCondition> Table = new EntityTable<PriceRuleCondition> ("pricerule_conditions",
			"RuleID=RuleId", "Type", "Value1", "Value2");

		public long Id { get; set; } = -1;
		public long RuleId { get; set; }
		public PriceRule.ConditionType Type { get; set; }
		public double Value1 { get; set; }
		public double Value2 { get; set; }

		/// <summary>Whether the condition holds for the operation.</summary>
		public bool Check (Operation operation)
		{
			DataProvider provider = BusinessDomain.DataAccessProvider;
			var type = new DbParam ("type", operation.OperationType);
			var id = new DbParam ("id", operation.Id);
			var partner = new DbParam ("partner", operation.PartnerId);
			var paid = new DbParam ("paid", PaymentMode.Paid);
			switch (Type) {
			case PriceRule.ConditionType.Partner:
				return operation.PartnerId == (long) Value1;
			case PriceRule.ConditionType.PartnerGroup:
				return Partner.Cache.GetById (operation.PartnerId)?.GroupId == (long) Value1;
			case PriceRule.ConditionType.PartnersBirthday:
				DateTime? birthday = Partner.Cache.GetById (operation.PartnerId)?.Birthday;
				return birthday?.Month == operation.Date.Month && birthday?.Day == operation.Date.Day;
			case PriceRule.ConditionType.DocumentSum:
				return InRange (operation.TotalPlusVAT);
			case PriceRule.ConditionType.TurnoverSum:
				return InRange (provider.ExecuteScalar<double> (
					"SELECT COALESCE(SUM(Qtty * (PriceOut + VATOut)), 0) FROM operations WHERE OperType = @sale AND PartnerID = @partner",
					new DbParam ("sale", OperationType.Sale), partner));
			case PriceRule.ConditionType.PaymentSum:
				return InRange (provider.ExecuteScalar<double> (
					"SELECT COALESCE(SUM(Qtty), 0) FROM payments WHERE OperType = @type AND Acct = @id AND Mode = @paid", type, id, paid));
			case PriceRule.ConditionType.PaymentTypeUsed:
				return provider.ExecuteScalar<long> ("SELECT COUNT(*) FROM payments WHERE OperType = @type AND Acct = @id AND Mode = @paid AND Type = @paymentType",
					type, id, paid, new DbParam ("paymentType", (long) Value1)) > 0;
			case PriceRule.ConditionType.UnpaidDocumentsSum:
				return InRange (provider.ExecuteScalar<double> (
					"SELECT COALESCE(SUM(CASE WHEN Mode = @paid THEN -Qtty ELSE Qtty END), 0) FROM payments WHERE PartnerID = @partner", partner, paid));
			default:
				return false;
			}
		}

		private bool InRange (double value)
		{
			return value >= Value1 && value <= Value2;
		}
	}

	public class PriceRuleAction : IIdentifiableEntity
	{
		internal static readonly EntityTable<PriceRuleAction> Table = new EntityTable<PriceRuleAction> ("pricerule_actions",
			"RuleID=RuleId", "Type", "Value", "ItemID=ItemId");

		public long Id { get; set; } = -1;
		public long RuleId { get; set; }
		public PriceRule.ActionType Type { get; set; }
		public double Value { get; set; }
		/// <summary>The item a service charge is sold as.</summary>
		public long ItemId { get; set; }

		/// <summary>Sets the line's sale price as the action says, with its VAT; a service charge is a line of its own.</summary>
		public void Apply (OperationDetail detail)
		{
			if (Type == PriceRule.ActionType.ServiceCharge)
				return;
			if (Type == PriceRule.ActionType.Price)
				detail.PriceOut = Value;
			else {
				detail.Discount = Value;
				detail.PriceOut = Currency.Round (detail.PriceOut * (1 - Value / 100), PriceType.Sale);
			}
			detail.VATEvaluate ();
		}
	}
}
