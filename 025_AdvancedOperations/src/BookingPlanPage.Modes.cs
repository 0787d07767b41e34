using Warehouse.AdvancedOperations.Business.Operations;

/// <summary>The booking plan page's modes and the tabs of its side panel.</summary>
internal sealed partial class BookingPlanPage
{
	/// <summary>What a press on the plan does: open a room's booking or edit the plan.</summary>
	private enum LocationMode
	{
		None,
		Booking,
		Add,
		Remove,
		Move,
		Resize,
		Rotate
	}

	/// <summary>The side panel's tabs, in the order of nbkActions' pages.</summary>
	private enum NotebookPage
	{
		None,
		LocationManage,
		LocationsEdit,
		GridEdit
	}

	private sealed partial class LocationBookingFinder
	{
		/// <summary>Whether the stay is on the finder's location.</summary>
		private bool IsLocationDetail (BookingDetail detail)
		{
			return detail.LocationId == location.Id;
		}
	}
}
