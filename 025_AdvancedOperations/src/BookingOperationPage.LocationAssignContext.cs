/*
 * Assigns a location tag to one booking detail row, and declares small nested classes that only
 * carry fields (a detail id to match, price-rule, rate-type and date-retry state, a text value).
 * AssignLocationTag reads the row's detail from the owning page's operation. It then works on the
 * page's item model, location cell and sale details.
 */
using System;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business.Entities;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation;

internal sealed partial class BookingOperationPage : WbpOperationWithPriceRules<Booking, BookingSaleDetail, BookingDetail>
{
	private sealed partial class LocationAssignContext
	{
		/// <summary>
		/// If the detail's current location is not linked to the tag, the location is cleared, and
		/// the sale details are then adjusted. If the tag does not fit the detail, the tag is
		/// replaced by the one matching the location's type and checked again.
		/// </summary>
		internal void AssignLocationTag()
		{
			BookingDetail detail = Owner.operation.AdditionalDetails[CellPosition.Row];
			bool tagChanged;
			// The loop runs again only when a replacement tag was found. The next pass then
			// evaluates the detail against that new tag.
			do
			{
				tagChanged = false;
				if (detail.LocationTypeEvaluate(LocationTag))
				{
					Owner.itemModel = null;
					// A location id of 0 or less means no location is set, so there is nothing to
					// clear.
					if (detail.LocationId > 0L && !LocationsTag.ConnectionCache.CheckIfAssigned(detail.LocationId, LocationTag.Id, TagConnectionType.LocationsAssigned))
					{
						Owner.SetLocationByText(CellPosition, null);
					}
					Owner.operation.AdjustSaleDetails(Owner.bookingProfile, detail, null);
				}
				else if (detail.LocationId > 0L)
				{
					long locationType = Owner.bookingProfile.GetLocationType(detail.LocationId);
					if (locationType > 0L)
					{
						LocationTag = LocationsTag.Cache.GetById(locationType);
						if (LocationTag != null)
						{
							tagChanged = true;
						}
					}
				}
			}
			while (tagChanged);
		}
	}

	private sealed class DetailIdMatcher2
	{
		public object detailId;

		internal bool MatchesDetailId(BookingDetail o)
		{
			// detailId must hold a boxed long, because the unboxing cast throws for any other
			// boxed type.
			return o.DetailId == (long)detailId;
		}
	}

	private sealed class PriceRuleContext
	{
		public CellPosition cellPosition;
		public BookingOperationPage owner;
		public DateTime date;
		public Func<bool> condition;
	}

	private sealed class RateTypeUpdate
	{
		public BookingOperationPage owner;
		public BookingDetail detail;
		public RateTypeSettings rateSettings;
	}

	private sealed class DateRetryContext
	{
		public BookingOperationPage owner;
		public int hour;
		public DateTime date;
		public Func<bool> condition;
	}

	private sealed class TextHolder
	{
		public string text;
	}
}
