using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Entities
{
	public partial class PriceRule
	{
		/// <summary>
		/// Whether the rule has the conditions and actions of the other, by their types (and
		/// their values, unless <paramref name="ignoreValues"/>); the actions are compared only with <paramref name="compareActions"/>.
		/// </summary>
		public bool IsEqual (PriceRule other, bool ignoreValues, bool compareActions)
		{
			if (Conditions.Count != other.Conditions.Count || compareActions && Actions.Count != other.Actions.Count)
				return false;
			List<PriceRuleCondition> left = other.Conditions.ToList ();
			foreach (PriceRuleCondition condition in Conditions) {
				PriceRuleCondition same = left.FirstOrDefault (c => c.Type == condition.Type && (ignoreValues || c.Value1.IsEqualTo (condition.Value1)));
				if (same == null)
					return false;
				left.Remove (same);
			}
			return !compareActions || Actions.Select (a => a.Type).OrderBy (t => t).SequenceEqual (other.Actions.Select (a => a.Type).OrderBy (t => t));
		}

		/// <summary>
		/// After the operation's location changed from <paramref name="oldLocation"/>: where the
		/// rules that hold for it are others than at the old location, <paramref name="askToApply"/>
		/// is told so and handed the action that applies them.
		/// </summary>
		public static void ReapplyOnLocationChanged<T> (Operation<T> operation, Location oldLocation, Action<string, Action> askToApply, bool checkOnly) where T : OperationDetail
		{
			long location = operation.LocationId;
			operation.LocationId = oldLocation?.Id ?? location;
			List<PriceRule> before = GetAll (operation).Where (r => r.Enabled && r.CheckConditions (operation)).ToList ();
			operation.LocationId = location;
			Reapply (operation, before, askToApply, checkOnly);
		}

		/// <summary>As ReapplyOnLocationChanged, after the operation's date changed from <paramref name="oldDate"/>.</summary>
		public static void ReapplyOnDateChanged<T> (Operation<T> operation, DateTime oldDate, Action<string, Action> askToApply) where T : OperationDetail
		{
			DateTime date = operation.Date;
			operation.Date = oldDate;
			List<PriceRule> before = GetAll (operation).Where (r => r.Enabled && r.CheckConditions (operation)).ToList ();
			operation.Date = date;
			Reapply (operation, before, askToApply, false);
		}

		private static void Reapply<T> (Operation<T> operation, List<PriceRule> before, Action<string, Action> askToApply, bool checkOnly) where T : OperationDetail
		{
			List<PriceRule> now = GetAll (operation).Where (r => r.Enabled && r.CheckConditions (operation)).ToList ();
			if (checkOnly || now.Select (r => r.Id).SequenceEqual (before.Select (r => r.Id)) && now.All (r => r.Id >= 0))
				return;
			askToApply (Translator.GetString ("Other price rules apply to the operation now. Do you want to apply them?"),
				() => ApplyBeforeOperationSaved (operation, null, false, now));
		}
	}

	public static class PriceRuleCacheExtensions
	{
		/// <summary>The stored rules with their conditions and actions, read again each time (<paramref name="onlyEnabled"/>: those enabled).</summary>
		public static IManageableListModel<PriceRule> GetAll (this CacheEntityCollection<PriceRule> cache, bool onlyEnabled = false)
		{
			IManageableListModel<PriceRule> rules = PriceRule.GetAll ();
			return onlyEnabled ? new BindingListModel<PriceRule> (rules.Where (r => r.Enabled).ToList ()) : rules;
		}
	}

	public partial class PriceRuleCondition
	{
		/// <summary>The names the bookings and rates give the kinds of condition.</summary>
		public static class ConditionType
		{
			/// <summary>The operation's location, or the room type of the stay it was made for (its ArrivalClusterId), is tied to the tag of Value1.</summary>
			public const PriceRule.ConditionType LocationTag = PriceRule.ConditionType.LocationTag;
			public const PriceRule.ConditionType mestoTag = LocationTag;
			public const PriceRule.ConditionType LocationType = LocationTag;
			public const PriceRule.ConditionType LocationTypeEqual = LocationTag;
			/// <summary>The operation's child location (a table's hall, a room's building) is tied to the tag of Value1.</summary>
			public const PriceRule.ConditionType ChildLocationTag = PriceRule.ConditionType.ChildLocationTag;
			/// <summary>The day of the stay (the operation's date) is from Value1 to Value2.</summary>
			public const PriceRule.ConditionType Booking = PriceRule.ConditionType.Date;
			/// <summary>The line is of the item (the rate) of Value1.</summary>
			public const PriceRule.ConditionType Item = PriceRule.ConditionType.ItemEquals;
			public const PriceRule.ConditionType rateItem = Item;
			public const PriceRule.ConditionType RateTypeEqual = Item;
			/// <summary>The names the hotel setup's rates dialog gives the room type and the rate.</summary>
			public const PriceRule.ConditionType ObjectProperty = LocationTag;
			public const PriceRule.ConditionType ObjectIsLastOfKind = Item;
		}

		public PriceRuleCondition ()
		{
		}

		/// <summary>A condition of the type on its values (the first two are kept); an exception holds where the condition does not.</summary>
		public PriceRuleCondition (PriceRule.ConditionType type, object [] values, bool isException)
		{
			Type = type;
			Values = values;
			IsException = isException;
		}

		/// <summary>Whether the rule holds where this condition does not.</summary>
		public bool IsException { get; set; }

		/// <summary>The condition's values: Value1, and Value2 where it bounds a range.</summary>
		public object [] Values
		{
			get => Value2 == double.MaxValue ? new object [] { Value1 } : new object [] { Value1, Value2 };
			set {
				Value1 = value != null && value.Length > 0 && value [0] != null ? Convert.ToDouble (value [0]) : 0;
				Value2 = value != null && value.Length > 1 && value [1] != null ? Convert.ToDouble (value [1]) : double.MaxValue;
			}
		}
	}

	public partial class PriceRuleAction
	{
		/// <summary>The names the bookings and rates give the kinds of action.</summary>
		public static class ActionType
		{
			/// <summary>The line sells at the price of Value: a room type's rate, a rate type's fixed price.</summary>
			public const PriceRule.ActionType baseRateAdjustment = PriceRule.ActionType.Price;
			public const PriceRule.ActionType SetFixedPrice = PriceRule.ActionType.Price;
			public const PriceRule.ActionType ChangeRetailPrice = PriceRule.ActionType.Price;
		}

		public PriceRuleAction ()
		{
		}

		public PriceRuleAction (PriceRule.ActionType type, object [] values = null)
		{
			Type = type;
			if (values != null && values.Length > 0)
				Value = Convert.ToDouble (values [0]);
		}

		/// <summary>The action's values: Value.</summary>
		public object [] Values => new object [] { Value };
	}
}
