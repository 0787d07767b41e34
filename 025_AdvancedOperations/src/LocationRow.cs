using System.Collections.Generic;
using System.Linq;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business.Entities;
using Warehouse.Business.Geometry;
using Warehouse.Data;

/// <summary>
/// A row of the booking sheet: a location with its type, or a location type alone (the types view).
/// It holds the bookings shown in it, where each stay was drawn (by detail id), and the state of a
/// stay being dragged (its detail id, which end, the columns and rows moved) or of a new stay
/// being marked (the columns of the layout).
/// </summary>
internal sealed class LocationRow : LocationBase
{
	readonly Location location;
	readonly LocationsTag locationType;
	readonly BookingProfile profile;
	readonly Dictionary<long, RectangleI> rectangles = new Dictionary<long, RectangleI> ();
	List<Booking> bookings;
	ObjectsContainer<int, int> layout;
	RectangleI bounds;
	long? firstFilterId;
	long? secondFilterId;
	ItemKind? filterKind;
	double scale = 1;
	int rowIndex;
	int columnIndex;
	bool selected;
	Booking selectedBooking;

	public LocationRow (Location location, long locationTypeId, BookingProfile profile)
	{
		this.location = location;
		this.profile = profile;
		locationType = LocationsTag.Cache.GetById (locationTypeId);
	}

	public override string LocationName => location?.Name ?? string.Empty;

	public override string LocationTypeName => locationType?.Name ?? string.Empty;

	/// <summary>The location's status (LocationBookingStatusProperty); a location that has none is free.</summary>
	public override int LocationStatus
	{
		get => (int) (StatusProperty ()?.IntValue ?? 0);
		set {
			LocationsProperty property = StatusProperty () ?? new LocationBookingStatusProperty { LocationId = location.Id };
			property.IntValue = value;
			property.CommitChanges ();
		}
	}

	LocationsProperty StatusProperty () =>
		location == null ? null : LocationsProperty.Cache.Get (location.Id).OfType<LocationBookingStatusProperty> ().FirstOrDefault ();

	public Location GetLocation () => location;

	public LocationsTag GetLocationType () => locationType;

	/// <summary>How many locations are of the row's type.</summary>
	public long GetLocationsCount () => locationType == null ? 0 : profile.GetLocationsCountForLocationType (locationType.Id);

	/// <summary>The bookings that have a stay in the row: at its location, or, in a type row, of its type.</summary>
	public List<Booking> GetBookings () => bookings;

	public override void AssignBookings (List<Booking> all)
	{
		rectangles.Clear ();
		bookings = all?.Where (booking => booking.AdditionalDetails.Any (detail => location != null ?
			detail.LocationId == location.Id : detail.LocationTypeId == locationType?.Id)).ToList ();
	}

	/// <summary>Where each stay of the row was drawn, by its detail id, in the list's coordinates.</summary>
	public Dictionary<long, RectangleI> GetRectangles () => rectangles;

	/// <summary>The first and last columns of a new stay being marked in the row, or null.</summary>
	public ObjectsContainer<int, int> GetLayout () => layout;

	public void SetLayout (ObjectsContainer<int, int> value) => layout = value;

	public void SetBounds (RectangleI value) => bounds = value;

	/// <summary>The detail id of the stay under the pointer.</summary>
	public long? GetFirstFilterId () => firstFilterId;

	public void SetFirstFilterId (long? value) => firstFilterId = value;

	/// <summary>The detail id of the stay being dragged.</summary>
	public long? GetSecondFilterId () => secondFilterId;

	public void SetSecondFilterId (long? value) => secondFilterId = value;

	/// <summary>Which part of the stay is dragged: its start, its end or all of it.</summary>
	public ItemKind? GetFilterKind () => filterKind;

	public void SetFilterKind (ItemKind? value) => filterKind = value;

	/// <summary>Whether a stay of the row is being dragged.</summary>
	public bool HasFilterPair () => secondFilterId.HasValue && filterKind.HasValue;

	public double GetScale () => scale;

	public void SetScale (double value) => scale = value;

	/// <summary>The columns the dragged stay moved.</summary>
	public int GetRowIndex () => rowIndex;

	public void SetRowIndex (int value) => rowIndex = value;

	/// <summary>The rows the dragged stay moved.</summary>
	public int GetColumnIndex () => columnIndex;

	public void SetColumnIndex (int value) => columnIndex = value;

	/// <summary>Whether the dragged stay left the cell it was pressed in.</summary>
	public bool IsSelected () => selected;

	public void SetSelected (bool value) => selected = value;

	/// <summary>The booking dragged over this row, drawn as where it would go.</summary>
	public Booking GetSelectedBooking () => selectedBooking;

	public void SetSelectedBooking (Booking value) => selectedBooking = value;

	public bool HasSelectedBooking () => selectedBooking != null;
}

/// <summary>The part of a stay on the booking sheet that is dragged.</summary>
internal enum ItemKind
{
	Start,
	Finish,
	AreaFull,
	/// <summary>The names the booking sheet's rooms view gives them.</summary>
	Left = Start,
	Right = Finish,
	Center = AreaFull
}
