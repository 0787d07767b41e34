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
			DocumentSum,
			/// <summary>The sum of the operation's lines is between Value1 and Value2 (the loyalty rules' name).</summary>
			ConditionByItemTotalSum = DocumentSum,
			/// <summary>The operation is dated on one of the weekdays in the mask Value1 (bit 1 &lt;&lt; DayOfWeek).</summary>
			WeekDayEquals,
			VendorWekDays = WeekDayEquals,
			/// <summary>The line is of the item of Value1 (an operation: one of its lines).</summary>
			ItemEquals,
			/// <summary>The line's item is marked with the tag of Value1 (an operation: one of its lines).</summary>
			ItemTagEquals,
			/// <summary>The operation is dated from Value1 to Value2 (OLE automation dates).</summary>
			Date,
			/// <summary>The operation is at the location of Value1.</summary>
			Location,
			/// <summary>The operation's location, or the room type of its stay (ArrivalClusterId), is tied to the location tag of Value1.</summary>
			LocationTag,
			/// <summary>The operation's child location is tied to the location tag of Value1.</summary>
			ChildLocationTag
		}

		public enum ActionType
		{
			/// <summary>The line sells at the price of Value.</summary>
			Price,
			/// <summary>The line's price is lowered by Value percent.</summary>
			Discount,
			/// <summary>The operation gets a line of the item of ItemId at Value percent of its total.</summary>
			ServiceCharge,
			/// <summary>The loyalty rules' names of the discount: Value is a percent (a coupon caps it at Value percent of 500).</summary>
			ItemDiscountRate = Discount,
			FixedDiscountForItem = Discount,
			/// <summary>The operation gets one line of the item of ItemId at the price of Value.</summary>
			AddItem,
			OperationAdditionAmountWithVAT = AddItem
		}

		/// <summary>
		/// Raised when the rules for an operation are gathered: a handler adds rules of its own (a
		/// loyalty card's discounts and coupons), which are kept nowhere.
		/// </summary>
		public static event EventHandler<PriceRulesForOperationEventArgs> GettingPriceRulesForOperation;

		private static readonly EntityTable<PriceRule> table = new EntityTable<PriceRule> ("pricerules", "Name", "Enabled", "Priority");

		public long Id { get; set; } = -1;
		public string Name { get; set; } = string.Empty;
		public bool Enabled { get; set; } = true;
		public int Priority { get; set; }
		public List<PriceRuleCondition> Conditions { get; private set; } = new List<PriceRuleCondition> ();
		public List<PriceRuleAction> Actions { get; private set; } = new List<PriceRuleAction> ();
		/// <summary>The operation types the rule is for; any type while empty.</summary>
		public List<OperationType> Operations { get; private set; } = new List<OperationType> ();

		/// <summary>Adds a condition: a list of weekdays, or its value and the upper bound (none: no bound).</summary>
		public PriceRule AddCondition (ConditionType type, params object [] values)
		{
			var condition = new PriceRuleCondition { Type = type, Value2 = double.MaxValue };
			if (values [0] is IEnumerable<DayOfWeek> days)
				condition.Value1 = days.Aggregate (0, (mask, day) => mask | 1 << (int) day);
			else
				condition.Value1 = Convert.ToDouble (values [0]);
			if (values.Length > 1 && values [1] != null)
				condition.Value2 = Convert.ToDouble (values [1]);
			Conditions.Add (condition);
			return this;
		}

		/// <summary>Adds an action at the value; a line to add gives its item and price.</summary>
		public PriceRule AddAction (ActionType type, object value)
		{
			var action = new PriceRuleAction { Type = type };
			if (value is OperationDetail line) {
				action.ItemId = line.ItemId;
				action.Value = line.PriceOut;
			} else
				action.Value = Convert.ToDouble (value);
			Actions.Add (action);
			return this;
		}

		public object Clone ()
		{
			var clone = (PriceRule) MemberwiseClone ();
			clone.Operations = new List<OperationType> (Operations);
			clone.Conditions = new List<PriceRuleCondition> (Conditions);
			clone.Actions = new List<PriceRuleAction> (Actions);
			return clone;
		}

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
			List<PriceRule> holding = (rules ?? GetAll (operation)).Where (r => r.Enabled && r.CheckConditions (operation) && (confirmation == null || confirmation (r))).ToList ();
			if (checkOnly || holding.Count == 0)
				return holding.Count > 0;

			PriceGroup partnerGroup = Partner.Cache.GetById (operation.PartnerId)?.PriceGroup ?? PriceGroup.RetailPrice;
			PriceGroup locationGroup = Entities.Location.Cache.GetById (operation.LocationId)?.PriceGroup ?? PriceGroup.RetailPrice;
			foreach (T detail in operation.Details)
				detail.ApplyPriceRules (holding, operation, partnerGroup, locationGroup);
			foreach (PriceRuleAction action in holding.SelectMany (r => r.Actions).Where (a => a.Type == ActionType.AddItem).ToList ()) {
				Item item = Item.GetById (action.ItemId);
				if (item == null || operation.Details.Any (d => d.ItemId == item.Id))
					continue;

				T line = Activator.CreateInstance<T> ();
				line.ItemEvaluate (item);
				line.Quantity = 1;
				line.PriceOut = action.Value;
				line.VATEvaluate ();
				operation.Details.Add (line);
			}
			return true;
		}

		/// <summary>
		/// Applies what the rules do once the operation is saved. Their actions, a price and a
		/// discount, change the lines before the save, so none is left to apply here.
		/// </summary>
		public static void ApplyAfterOperationSaved (Operation operation, IEnumerable<PriceRule> rules)
		{
		}

		/// <summary>
		/// Whether the rules let an operation of <paramref name="targetType"/> be made from the
		/// operation. No condition or action of the rules is about transformations, so none refuses.
		/// </summary>
		public static bool ApplyOnTransformationStarted (Operation operation, OperationType targetType)
		{
			return true;
		}

		/// <summary>What the rules do once the operation made from this one is saved; as with ApplyAfterOperationSaved, none is left to apply.</summary>
		public static void ApplyOnTransformationCompleted (Operation operation, OperationType targetType)
		{
		}

		/// <summary>The stored rules and those that the handlers of GettingPriceRulesForOperation add for the operation.</summary>
		public static List<PriceRule> GetAll (Operation operation)
		{
			var args = new PriceRulesForOperationEventArgs (operation, GetAll ().ToList ());
			GettingPriceRulesForOperation?.Invoke (null, args);
			return args.PriceRules;
		}

		/// <summary>Whether the rule is for the operation's type and every condition holds for it (for the line, where one is given).</summary>
		public bool CheckConditions (Operation operation, OperationDetail detail = null)
		{
			return (Operations.Count == 0 || Operations.Contains (operation.OperationType)) && Conditions.All (c => c.Check (operation, detail));
		}
	}

	public partial class PriceRuleCondition : IIdentifiableEntity
	{
		internal static readonly EntityTable<PriceRuleCondition> Table = new EntityTable<PriceRuleCondition> ("pricerule_conditions",
			"RuleID=RuleId", "Type", "Value1", "Value2");

		public long Id { get; set; } = -1;
		public long RuleId { get; set; }
		public PriceRule.ConditionType Type { get; set; }
		public double Value1 { get; set; }
		public double Value2 { get; set; }

		/// <summary>Whether the condition holds for the operation (an item condition: for the line, or else for one of its lines).</summary>
		public bool Check (Operation operation, OperationDetail detail = null)
		{
			return CheckType (operation, detail) != IsException;
		}

		private bool CheckType (Operation operation, OperationDetail detail)
		{
			IEnumerable<OperationDetail> lines = detail != null ? new [] { detail } : operation.DetailsBase;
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
			case PriceRule.ConditionType.Date:
				return InRange (operation.Date.ToOADate ());
			case PriceRule.ConditionType.Location:
				return operation.LocationId == (long) Value1;
			case PriceRule.ConditionType.LocationTag:
				return operation.GetIntPropertyValue ("ArrivalClusterId") == (long) Value1 ||
					LocationsTag.ConnectionCache.CheckIfAssigned (operation.LocationId, (long) Value1, TagConnectionType.Attached) ||
					LocationsTag.ConnectionCache.CheckIfAssigned (operation.LocationId, (long) Value1, TagConnectionType.Location);
			case PriceRule.ConditionType.ChildLocationTag:
				return LocationsTag.ConnectionCache.CheckIfAssigned (operation.ChildLocationId, (long) Value1, TagConnectionType.Attached) ||
					LocationsTag.ConnectionCache.CheckIfAssigned (operation.ChildLocationId, (long) Value1, TagConnectionType.Location);
			case PriceRule.ConditionType.WeekDayEquals:
				return ((int) Value1 & 1 << (int) operation.Date.DayOfWeek) != 0;
			case PriceRule.ConditionType.ItemEquals:
				return lines.Any (l => l.ItemId == (long) Value1);
			case PriceRule.ConditionType.ItemTagEquals:
				return lines.Any (l => ItemsTag.ConnectionCache.CheckIfAssigned (l.ItemId, (long) Value1));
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

	public partial class PriceRuleAction : IIdentifiableEntity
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
			if (Type == PriceRule.ActionType.ServiceCharge || Type == PriceRule.ActionType.AddItem)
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
