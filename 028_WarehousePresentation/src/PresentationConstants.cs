namespace Warehouse.Presentation
{
	/// <summary>
	/// The names the presentation's pages share: restricted resources (the main menu's items and
	/// their buttons), pictures, help topics and the keys their last queries are kept under.
	/// </summary>
	public static class PresentationConstants
	{
		public const string RestrictionSalesEdit = "mnuOperSalesbtnEdit";
		public const string RestrictionSalesDelete = "mnuOperSalesbtnDelete";
		public const string RestrictionSalesEditWithInvoice = "mnuOperSalesbtnEditInvoiced";
		public const string RestrictionDocumentsIssueInvoice = "mnuOperInvoicePublish";
		public const string RestrictionOperationsPayment = "mnuOperSalesbtnPayment";

		public const string DefaultAnimation = "Loading66.gif";

		public const string ImageOperationEdit = "Icons.Edit24.png";
		public const string ImageOperationDelete = "Icons.Delete24.png";
		public const string ImageOperationFilter = "Icons.Filter24.png";
		public const string ImageOperationPayment = "Icons.Payment24.png";

		public const string QueryStateSale = "WbpSaleList";

		public static class HelpSections
		{
			public const string SaleList = "WbpSaleList";
		}
	}
}
