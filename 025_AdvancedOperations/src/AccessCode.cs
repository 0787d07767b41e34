/// <summary>The restriction names the add-in's pages check.</summary>
internal static class AccessCode
{
	public const string PurchaseOrders = "mnuOperPurchaseOrders";
}

/// <summary>The restriction names of the add-in's documents (the main menu's items).</summary>
internal static class AddInAccess
{
	public const string CreditNote = "mnuOperCreditNotes";
}
