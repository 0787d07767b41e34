using System;
using System.Collections.Generic;

using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.Business;
using Warehouse.Data;

internal sealed class BookingLocation : OperationPageBase
{
	private List<Warehouse.AdvancedOperations.Business.Operations.Booking> bookings;
	private readonly Int64 _reservationId;

	public BookingLocation( Int32 hotelLinkReservationType, BookingConfiguration configuration, BookingProfile profile )
	{
		if( configuration.BookingSheetViewType.IsIn( BookingSheetViewType.Locations, BookingSheetViewType.LocationAndLocationType ) )
		{
			// Only one of the two names is set from the view type; the other keeps its empty
			// default.
			LocationName = String.Format( Translator.GetString( "This {1} hasn't a {0} in the system - you can update reservation number", "HotelLink" ), profile.LocationPluralName )
									 .ToFirstUpper();
		}
		else
		{
			LocationTypeName = String.Format( Translator.GetString( "This {1} hasn't a {0} in the system - you can update reservation number", "HotelLink" ), profile.LocationPluralName )
										 .ToFirstUpper();
		}

		// The Int32 reservation type is widened to Int64 and returned as the location id.
		_reservationId = hotelLinkReservationType;
	}

	public override String LocationName { get; } = String.Empty;

	public override String LocationTypeName { get; } = String.Empty;

	public override Int32 LocationStatus
	{
		get => (Int32)LocationStatuses.Unavailable;
		// Writes are dropped on purpose so the status can never leave Unavailable.
		set { }
	}

	public List<Warehouse.AdvancedOperations.Business.Operations.Booking> GetBookings()
	{
		return bookings;
	}

	public void SetBookings( List<Warehouse.AdvancedOperations.Business.Operations.Booking> bookings )
	{
		this.bookings = bookings;
	}

	public long GetLocationId()
	{
		return _reservationId;
	}

	public override void AssignBookings( List<Warehouse.AdvancedOperations.Business.Operations.Booking> value )
	{
		SetBookings( value );
	}
}
