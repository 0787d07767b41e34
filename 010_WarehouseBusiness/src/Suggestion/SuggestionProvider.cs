using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;

namespace Warehouse.Business.Suggestion
{
	/// <summary>
	/// Offers entries where an item or partner typed in an operation is not found. Providers
	/// register at /Warehouse/Business/Suggestion/FindMissingEntity and are asked by their order.
	/// </summary>
	[Mono.Addins.TypeExtensionPoint ("/Warehouse/Business/Suggestion/FindMissingEntity")]
	public abstract class SuggestionProvider
	{
		protected virtual int Order => 0;

		public abstract bool CheckAvailableFor (string text, OperationDetail operationDetail, SuggestionEntityType entityType);

		public abstract SuggestionEntity [] GetSuggestions (string text, Operation operation, OperationDetail operationDetail, OperationType operationType, PriceGroup priceGroup);

		internal static int CompareOrder (SuggestionProvider x, SuggestionProvider y) => x.Order.CompareTo (y.Order);
	}
}
