namespace Warehouse.Business
{
	/// <summary>The restriction names (the main menu's items) the add-ins' printers check.</summary>
	public static class AccessKeys
	{
		public const string OperationsConsignmentReturn = "mnuOperConsignation";
		public const string OperationsProduction = "mnuOperProduction";
		public const string OperationsSaleReceipt = "mnuOperSales";
	}
}
