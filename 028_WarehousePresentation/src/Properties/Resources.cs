namespace Warehouse.Presentation.Properties
{
	/// <summary>The texts of the presentation's dialogs named by their purpose, translated where they are shown.</summary>
	public static class Resources
	{
		public const string OperationOutlaySalesOrder = "Sales Orders";
		public const string AnnulSalesOrderTitle = "Annul Sales Order";
		public const string AnnulSalesOrderMessage = "Do you want to annul the selected sales order?";
		public const string AnnulSalesOrdersTitle = "Annul Sales Orders";
		public const string AnnulSalesOrdersMessage = "Do you want to annul the {0} selected sales orders?";
		public const string AnnulOperationPartner = "Only documents of one partner can be annulled together.";
		/// <summary>The context of the booking profile's texts, and the texts of its location types dialog.</summary>
		public const string BookingProfile = "BookingProfile";
		public const string Add = "Add {0} types";
		public const string BookingsEditLocationTagMaxAdultInfo = "Seats: the most adult guests a {0} of the type takes.";
	}
}
