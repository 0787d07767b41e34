/*
 * Looks up a location by id. When the location is missing, one stale booking-plan entry of type
 * lastEntryActiveTab or lastEntryCloseTab for that id is deleted.
 */
using System.Linq;
using Warehouse.AdvancedOperations.Bookings;
using Warehouse.Business.Entities;
using Warehouse.Data;

internal static class LocationPlanHelper
{
	public static Location GetLocation(long o)
	{
		Location entity = Location.Cache.GetById(o);
		if (entity is null)
			DeleteTempEntries(o, x => x.Type == "lastEntryActiveTab" || x.Type == "lastEntryCloseTab");

		return entity;
	}

	private static void DeleteTempEntries(long o, System.Func<BookingPlanEntity, bool> type)
	{
		// Only the first matching entry is removed.
		var deltemp = BookingPlanEntity.Get().Where(x => x.EntityId == o).FirstOrDefault(type);
		if (deltemp != null)
			BookingPlanEntity.Delete(deltemp.Id);
	}

}
