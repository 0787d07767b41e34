namespace Warehouse.AdvancedOperations
{
	/// <summary>The restriction names (the main menu's items) the add-in's choosers and printers check, by document.</summary>
	internal static class Restrictions
	{
		internal static class DebitNotes
		{
			public const string Edit = "mnuEditDebitNotes";
		}

		internal static class Consignments
		{
			public const string Edit = "mnuEditConsignments";
			public const string View = "mnuReprintConsignments";
		}

		/// <summary>The bookings' menu item, which the bill of a booking is printed under too.</summary>
		public const string PartnerBooking = "mnuOperPartnerBooking";

		internal static class WriteOffs
		{
			public const string Edit = "mnuEditWriteOffs";
		}
	}
}
