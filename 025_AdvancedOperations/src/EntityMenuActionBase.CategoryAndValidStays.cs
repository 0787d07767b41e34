using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Data;

/// <summary>
/// The other half of EntityMenuActionBase: the category the booking actions are tracked under,
/// and which stays of a booking count.
/// </summary>
abstract partial class EntityMenuActionBase
{
	/// <summary>The feedback categories the actions report under.</summary>
	protected static class CategoriesStrings
	{
		/// <summary>The entity menu of a list's rows.</summary>
		public const string ListGridMenu = "List Grid Menu";
	}

	protected const string FEEDBACK_CATEGORY = CategoriesStrings.ListGridMenu;

	/// <summary>A stay counts when a location is booked for it and it is not cancelled.</summary>
	private static bool IsValidAdditionalDetail(BookingDetail detail)
	{
		return detail.LocationId > 0 && detail.BookingStatus != BookingStatus.Cancelled;
	}
}
