namespace Warehouse.AdvancedOperations.Presentation.Operations
{
	/// <summary>The restriction names (the main menu's items) the purchase return page and editor check.</summary>
	internal static class TaskIds
	{
		public const string ProcessPurchaseReturns = "mnuOperPurchaseReturns";
	}
}
