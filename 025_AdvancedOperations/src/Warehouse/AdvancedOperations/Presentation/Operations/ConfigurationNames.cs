namespace Warehouse.AdvancedOperations.Presentation.Operations
{
	/// <summary>The names the purchase return page's questions are shown under.</summary>
	internal static class ConfigurationNames
	{
		public const string SaveEditedPurchaseReturn = "SaveEditedPurchaseReturn";
	}
}
