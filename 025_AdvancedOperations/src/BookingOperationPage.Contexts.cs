using System;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;

/// <summary>The booking operation page's state that its halves share, and the other halves of its nested helpers.</summary>
internal sealed partial class BookingOperationPage
{
	/// <summary>Set by the location and rate type evaluations: the last value came from a barcode, and the quantity was handled.</summary>
	private bool barcodeUsed;
	private bool qttyHandled;
	/// <summary>Whether a sale saved from the page was waited for until its other site finished it.</summary>
	private bool pendingCompletionAcknowledged;
	/// <summary>Shows the totals again once the sales added to the booking settle.</summary>
	private GtkDebounceHelper totalsUpdateDebouncer;
	/// <summary>Run when a stay's location changed: the map of the locations selects it.</summary>
	private Action runOnSelectingMapLocationDelegate = () => { };

	private sealed partial class ChildrenCountContext
	{
		public BookingOperationPage Owner;
		public BookingDetail Detail;
		public long ChildId;
	}

	private sealed partial class LocationAssignContext
	{
		public BookingOperationPage Owner;
		public CellPosition CellPosition;
		public LocationsTag LocationTag;
	}

	private sealed class AdultsCountContext
	{
		public BookingOperationPage Owner;
		public BookingDetail Detail;
		public long AdultCount;

		internal void SetAdults()
		{
			Detail.Adults = AdultCount;
			Owner.operation.AdjustSaleDetails(Owner.bookingProfile, Detail);
		}
	}

	private sealed class LocationSetContext
	{
		public BookingOperationPage owner;
		public CellPosition rowPosition;
		public LocationsTag locationTag;

		internal void AdjustLocationType()
		{
			var detailByType = owner.operation.DetailsByType[rowPosition.Row];
			if (detailByType.LocationTypeEvaluate(locationTag))
				owner.operation.AdjustBookingDetails(owner.bookingProfile, detailByType);
		}
	}

	private sealed class RateTypeNameContext
	{
		public string rateTypeName;

		internal bool MatchesRateTypeName(RateTypeSettings o) => o.Name == rateTypeName;
	}

	/// <summary>Gives each rate type listed its base rate for the location type of the edited row.</summary>
	private sealed class RateTypeBaseRateApplier
	{
		public BookingOperationPage page;
		public long? rateTypeId;

		internal RateTypeSettings ApplyBaseRate(RateTypeSettings o)
		{
			var rate = (RateTypeSettings)o.Clone();
			rate.BaseRate = BookingDetail.GetBaseRateAdjustment(rateTypeId, o.ItemId) ?? o.BaseRate;
			return rate;
		}
	}

	/// <summary>A sale saved from the booking: its lines join the booking's sale lines.</summary>
	private sealed class SaleContext
	{
		public PageHolder context;
		public Sale sale;

		internal BookingSaleDetail ConvertToBookingSaleDetail(SaleDetail o) =>
			BookingSaleDetail.GetFromSaleDetail(sale, o, context.Owner.operation.AdditionalDetails);
	}

	/// <summary>The sale made for the booking's deposit from a saved sale: its lines join the booking's sale lines.</summary>
	private sealed class SaleCopyState
	{
		public SaleContext context;
		public Sale sale;

		internal BookingSaleDetail MapToBookingSaleDetail(SaleDetail o) =>
			BookingSaleDetail.GetFromSaleDetail(sale, o, context.context.Owner.operation.AdditionalDetails);
	}
	/// <summary>The stay of the grid's row takes the location type given (LocationAssignContext).</summary>
	private void EvaluateLocations(CellPosition position, LocationsTag locationTag)
	{
		new LocationAssignContext { Owner = this, CellPosition = position, LocationTag = locationTag }.AssignLocationTag();
	}

	/// <summary>A stay not checked in yet: one that can still be checked in or marked a no-show.</summary>
	private static bool IsPendingStatus(BookingDetail o) => o.ProductTrackStockLevel;

	/// <summary>The page's selectors and conditions over its lines, made once.</summary>
	private sealed class DelegateCache
	{
		public static readonly DelegateCache DefaultInstance = new DelegateCache();

		internal bool HasItemId(BookingDetail o) => o.ItemId > 0;
		internal bool HasItemIdByType(BookingDetailByType o) => o.ItemId > 0;
		internal bool HasSaleItemId(BookingSaleDetail o) => o.ItemId > 0;
		internal long GetAdults(BookingDetail o) => o.Adults ?? 0;
		internal long GetChildren(BookingDetail o) => o.Children ?? 0;
		internal long GetLocationId(BookingDetail o) => o.LocationId;
		internal long GetTypeTagIdForRate(LocationTypeSettings o) => o.TagId;
		internal bool IsPendingStatus(BookingDetail o) => BookingOperationPage.IsPendingStatus(o);
	}
}
