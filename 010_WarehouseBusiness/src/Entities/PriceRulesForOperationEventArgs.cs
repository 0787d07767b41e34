using Warehouse.Business.Operations;

namespace Warehouse.Business.Entities
{
	/// <summary>The rules gathered for an operation; a handler of PriceRule.GettingPriceRulesForOperation adds its own.</summary>
	public class PriceRulesForOperationEventArgs : EventArgs
	{
		public PriceRulesForOperationEventArgs (Operation operation, List<PriceRule> priceRules)
		{
			Operation = operation;
			PriceRules = priceRules;
		}

		public Operation Operation { get; }

		public List<PriceRule> PriceRules { get; }
	}
}
