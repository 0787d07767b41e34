/// <summary>
/// The names of the add-in's restricted resources (menu items and printers) as the restriction
/// tree and the shortcuts' accelerator paths know them.
/// </summary>
internal static class Accesses
{
	public static class Operations
	{
		public static class Documents
		{
			public static class PresentationAccesses
			{
				public const string GuestReservationSearchMenuItem = "mnuOperGuestReservationSearch";
			}
		}

		public static class OperationPrinters
		{
			public const string PrintWarrantyCard = "mnuOperPrintWarrantyCard";
		}
	}
}
