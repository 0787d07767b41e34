using System;

namespace Warehouse.Business.Suggestion
{
	/// <summary>
	/// Looks an entity up by one property's value (a partner by its tax number, say). Providers
	/// register at /Warehouse/Business/Suggestion/FindEntityByProperty; the callback gets the
	/// entity found, and is not called when nothing is found.
	/// </summary>
	[Mono.Addins.TypeExtensionPoint ("/Warehouse/Business/Suggestion/FindEntityByProperty")]
	public abstract class SuggestionPropertyProvider
	{
		public abstract bool CheckAvailableForProperty (string property, SuggestionEntityType entityType);

		public abstract void GetSuggestedEntityByProperty (string property, Action<object> callback);
	}
}
