/// <summary>The restriction names the add-in's pages check.</summary>
internal static class AccessCode
{
	public const string PurchaseOrders = "mnuOperPurchaseOrders";
}
