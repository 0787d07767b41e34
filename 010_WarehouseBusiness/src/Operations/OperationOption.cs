namespace Warehouse.Business.Operations
{
	/// <summary>Marks on an operation's line.</summary>
	[Flags]
	public enum OperationOption
	{
		None = 0,
		/// <summary>The line draws the availability down at its location.</summary>
		SubstractAvailability = 1,
		/// <summary>The operation is read with the copy saved of it before it was changed.</summary>
		LoadBackup = 2,
		/// <summary>The operation's shortages were produced (Operation.AutomaticProduction).</summary>
		WasProduced = 4,
		/// <summary>The operation is not paid yet (the touch screen's end of day asks for such sales).</summary>
		Unpaid = 8,
		/// <summary>A sale whose payment is still to be sent to the hotel link, one closed at the end of the day, and one the hotel link was sent.</summary>
		PendingPayment = Unpaid,
		Closed = 16,
		HotelLinkSynced = 32,
		/// <summary>The line repeats one of another operation (a draft saved twice); the launcher's processing of drafts annuls such operations.</summary>
		HasDuplicate = 64,
		/// <summary>A line of opening stock whose price out is to be averaged from the item's movements (the database copy's stock takings).</summary>
		CalculateAveragePriceOutFromMovements = 128
	}
}
