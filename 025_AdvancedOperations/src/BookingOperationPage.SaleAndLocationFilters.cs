/*
 * Manages what happens when a booking's rows, child links, quantities, arrival or departure times,
 * or locations change, and when sales are attached to a booking. Small context classes each hold a
 * BookingOperationPage owner plus the values one change needs. They then feed those values into
 * the owner's booking operation, which recalculates its booking and sale details. Others hold the
 * predicates used by LINQ queries over booking details, sales and payments. Two handlers run once,
 * when a sale page's OperationSaved event fires. They copy the saved sale's results into the
 * booking and then close that page when the GTK main loop is idle.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Location = Warehouse.Business.Entities.Location;
using Sale = Warehouse.Business.Operations.Sale;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Component.ListView;

internal sealed partial class BookingOperationPage : WbpOperationWithPriceRules<Booking, BookingSaleDetail, BookingDetail>
{
    private sealed partial class ChildrenCountContext
    {
        internal void ApplyChildLink()
        {
            // AdjustSaleDetails runs once with the old Children value and once with ChildId, so
            // the sale details are adjusted for both states.
            Owner.operation.AdjustSaleDetails(Owner.bookingProfile, Detail);
            Detail.Children = ChildId;
            Owner.operation.AdjustSaleDetails(Owner.bookingProfile, Detail);
        }
    }

    private sealed class QuantityContext
    {
        internal void ApplyQuantity()
        {
            Detail.Quantity = Quantity;
            Owner.operation.AdjustBookingDetails(Owner.bookingProfile, Detail);
            // The locations entry shows the number of additional details; for example, three rows
            // give "3".
            Owner.cbeLocations.Entry.Text = Owner.operation.AdditionalDetails.Count.ToString();
        }

        public BookingDetailByType Detail;

        public long Quantity;

        public BookingOperationPage Owner;
    }

    private sealed class SaleSelectionState
    {
        internal IEnumerable<Sale> FilterSalesByIds(Booking o)
        {
            // The delegate is created on the first call and cached in IdFilter for reuse. The
            // result is lazy, so OperationIds is read when the query is enumerated, not when it is
            // built.
            return o.AllSales.Where(IdFilter ?? (IdFilter = MatchesSaleId));
        }

        internal bool MatchesSaleId(Sale o)
        {
            return OperationIds.Contains(o.Id);
        }

        public HashSet<long> OperationIds;

        public Func<Sale, bool> IdFilter;
    }

    private sealed class LocationDetailFilter
    {
        internal bool IsOtherDetailAtLocation(BookingDetail o)
        {
            // This is a reference comparison, so only that exact detail instance is left out; a
            // null ExcludedDetail leaves nothing out.
            return o.LocationId == Location.Id && o != ExcludedDetail;
        }

        internal bool IsOtherLocation(Location o)
        {
            return o.Id != Location.Id;
        }

        public Location Location;
        public BookingDetail ExcludedDetail;
    }

    private sealed class DepartureTimeContext
    {
        internal void ApplyDuration()
        {
            // Only the duration argument is passed; the other three adjustment arguments are null.
            Owner.operation.AdjustBookingDetails(Owner.bookingProfile, null, null, null, Duration);
        }

        public TimeSpan ? Duration;
        public BookingOperationPage Owner;
    }

    private sealed class PageHolder
    {
        internal void OnOperationSaved(object sender, OperationSavedEventArgs args)
        {
            SaleContext saleContext = new SaleContext();
            saleContext.context = this;
            // The handler removes itself first, so each subscription handles a single save.
            Page.OperationSaved -= SavedHandler;
            saleContext.sale = (Sale)args.Operation;
            // The follow-up sale is only built once the saved sale's pending work has completed;
            // either way, the page is closed at the end.
            if (Page.WaitForPendingOperationCompletion(saleContext.sale, saleContext.sale.LocationId))
            {
                SaleCopyState copyState = new SaleCopyState();
                copyState.context = saleContext;
                // The new sale takes its partner from the booking, its location from the saved
                // sale and the logged-in user as both users. It is marked as a details-for-parent
                // child of the booking.
                copyState.sale = new Sale { PartnerId = Owner.operation.PartnerId, LocationId = copyState.context.sale.LocationId, UserId = BusinessDomain.LoggedInUser.Id, LoggedInUserId = BusinessDomain.LoggedInUser.Id, ChildOperationType = OperationProperty.ChildOperationType.DetailsForParent };
                copyState.sale.SetParentOperationPropertyValue(Owner.operation, copyState.sale.LocationId.ToString(CultureInfo.InvariantCulture));
                SaleDetail esc = copyState.sale.AddNewDetail();
                esc.ItemEvaluate(new ItemEvaluateArgs { Item = Item });
                // The single detail is evaluated for Item and carries the saved sale's Total as
                // its original price.
                esc.OriginalPriceOut = copyState.context.sale.Total;
                if (SourceDetail != null)
                {
                    // The detail is linked to the booking row only when a source detail exists.
                    esc.SetPropertyValue("Op.ReservationDetailId", SourceDetail.DetailId);
                }

                Owner.PrepareOperationForSaving(copyState.sale);
                copyState.sale.Commit();
                // The flag is cleared before the owner page waits on the newly committed sale.
                Owner.pendingCompletionAcknowledged = false;
                if (Owner.WaitForPendingOperationCompletion(copyState.sale, copyState.sale.LocationId))
                {
                    // Both sales are reloaded by id before their details are converted and
                    // appended to the booking, together with the saved sale's cash payments and a
                    // deposit log entry for its TotalPlusVAT.
                    copyState.context.sale = Sale.GetById(copyState.context.sale.Id);
                    Owner.operation.Details.AddRange(copyState.context.sale.Details.Select(copyState.context.ConvertToBookingSaleDetail));
                    copyState.sale = Sale.GetById(copyState.sale.Id);
                    Owner.operation.Details.AddRange(copyState.sale.Details.Select(copyState.MapToBookingSaleDetail));
                    Owner.operation.AllPayments.AddRange(Payment.GetForOperation(copyState.context.sale, PaymentMode.Cash));
                    Owner.operation.LogAddDeposit(copyState.context.sale.TotalPlusVAT);
                    Owner.totalsUpdateDebouncer?.Signal();
                }
            }

            GLib.Idle.Add(ClosePage);
        }

        internal bool ClosePage()
        {
            Page.RequestClose();
            // Returning false makes GLib remove the idle source, so the close request runs once.
            return false;
        }

        public WbpSale Page;

        public EventHandler<OperationSavedEventArgs> SavedHandler;

        public BookingOperationPage Owner;

        public Item Item;

        public BookingDetail SourceDetail;
    }

    private sealed class ArrivalAdjustState
    {
        internal void ApplyArrival()
        {
            // Only the arrival argument is passed; the other two are null.
            Owner.operation.AdjustBookingDetails(Owner.bookingProfile, null, Arrival);
        }

        public TimeSpan ? Arrival;

        public BookingOperationPage Owner;
    }

    private sealed class DetailCompatibilityFilter
    {
        internal bool IsOtherValidDetail(BookingDetail o)
        {
            // A row counts when it has a location and a DetailId different from the reference row.
            return (o.LocationId > 0L && o.DetailId != ReferenceDetail.DetailId);
        }

        internal bool AreCompatible(BookingDetail o)
        {
            return Owner.operation.AreDetailsCompatible(ReferenceDetail, o, Owner.bookingProfile);
        }

        public BookingDetail ReferenceDetail;

        public BookingOperationPage Owner;
    }

    private sealed class LocationCellChange
    {
        internal void ChangeLocation()
        {
            // Rows outside the AdditionalDetails range are ignored without any change.
            if (Cell.Row < 0 || Cell.Row >= Owner.operation.AdditionalDetails.Count)
                return;

            BookingDetail od = Owner.operation.AdditionalDetails[Cell.Row];
            Location location = od.Location ?? Location.Cache.GetById(od.LocationId);
            // The change is true when exactly one of the old and new locations is null, or when
            // both exist with different ids. For example, 5 to 7 gives true, while null to null
            // gives false.
            bool locationChanged = location == null != (NewLocation == null) || (location != null && NewLocation != null && od.LocationId != NewLocation.Id);
            string failReason = null;
            // A failed replacement check shows its reason as a warning and leaves the row
            // untouched.
            if (NewLocation != null && !od.CheckLocationCanBeReplaced(NewLocation, Owner.bookingProfile, out failReason))
            {
                MessageError.ShowDialog(failReason, Warehouse.Data.ErrorSeverity.Warning);
                return;
            }

            if (od.LocationEvaluate(NewLocation, Owner.bookingProfile))
            {
                // The booking's own location is filled only when it is unset and the new location
                // has a positive id.
                if (Owner.operation.LocationId <= 0)
                {
                    if (NewLocation?.Id > 0)
                    {
                        Owner.operation.LocationId = NewLocation.Id;
                        Owner.operation.Location = NewLocation.Name ?? String.Empty;
                    }
                }

                // The cached item and availability models are dropped before the map-selection
                // delegate runs.
                Owner.itemModel = null;
                Owner.AvailabilityModel = null;
                Owner.runOnSelectingMapLocationDelegate();
                LocationChanged = true;
                // Rate re-evaluation needs both a rate type name and an item.
                if (!String.IsNullOrWhiteSpace(od.RateTypeName) && od.ItemId > 0L)
                {
                    ConfirmRemoveConstantPrice(od);
                    Owner.operation.RateTypeEvaluate(Owner.bookingProfile, od, od.RateTypeName, od.ItemId);
                }
            }

            // This runs even when LocationEvaluate returns false.
            Owner.operation.AdjustSaleDetails(Owner.bookingProfile, od);

            // Price rules are reapplied only outside edit mode, with the previous location passed
            // in.
            if (!Owner.editMode & locationChanged)
            {
                Owner.operation.ReapplyPriceRulesOnLocationChanged(od, location);
            }
        }

        public CellPosition Cell;

        public BookingOperationPage Owner;

        public Location NewLocation;

        public bool LocationChanged;
    }

    private sealed class SaleAddedHandler
    {
        internal void OnSaleSaved(object sender, OperationSavedEventArgs args)
        {
            Page.OperationSaved -= SavedHandler;
            Sale esr = (Sale)args.Operation;
            // The wait uses the location from the event arguments; the sale is added and the
            // totals signaled only after it succeeds.
            if (Page.WaitForPendingOperationCompletion(esr, args.LocationId))
            {
                Owner.operation.AddSale(esr);
                Owner.totalsUpdateDebouncer?.Signal();
            }

            // The sale page is closed when the main loop is idle, whether or not the sale was
            // added.
            GLib.Idle.Add(delegate ()
                                 {
                                     Page.RequestClose();
                                     return false;
                                 });
        }

        public WbpSale Page;

        public EventHandler<OperationSavedEventArgs> SavedHandler;

        public BookingOperationPage Owner;
    }

    private sealed class LocationQueryContext
    {
        internal bool IsInStayRange(BookingDetail o)
        {
            if (o.LocationId > 0)
            {
                DateTime ? dto = o.Arrival;
                DateTime ? dtoa = FromDate;
                // Comparisons on nullable dates are false when either side is null. The detail
                // matches only when its stay covers the whole range. For example, a 1st–5th stay
                // matches a 2nd–4th query, but not a 2nd–6th query.
                if (dto <= dtoa)
                {
                    dtoa = o.Departure;
                    dto = ToDate;
                    return dtoa >= dto;
                }
            }

            return false;
        }

        internal bool IsLocationAvailable(Location o)
        {
            return !ExcludedLocationIds.Contains(o.Id);
        }

        public DateTime ? FromDate;

        public DateTime ? ToDate;

        public HashSet<long> ExcludedLocationIds;
    }

    private sealed class SaleContext2
    {
        internal bool MatchesLocation(BookingDetail o)
        {
            // When the detail's location is neither the sale's location nor its child location,
            // the stored reservation location id is tried. For example, with 3, 4 and "9",
            // location 9 matches, 8 does not, and a missing or unparsable value gives false.
            if (o.LocationId != Sale.LocationId && o.LocationId != Sale.ChildLocationId)
            {
                return long.TryParse(Sale.GetStringPropertyValue("Op.ReservationLocationId"), out var rude) && o.LocationId == rude;
            }

            return true;
        }

        public Sale Sale;
    }

    private sealed class ActiveSaleFilter
    {
        internal bool IsActiveWithDetails(Sale o)
        {
            SaleLocationCheck check = new SaleLocationCheck();
            check.Sale = o;
            // Only closed sales pass. IncludeAll skips the location test; otherwise, an empty
            // Details array rejects every sale.
            return check.Sale.State == OperationState.Closed && (IncludeAll || Details.Any(check.MatchesLocation));
        }

        public BookingDetail[] Details;

        public bool IncludeAll;
    }

    private sealed class SalePaymentFilter2
    {
        internal bool BelongsToSale(Payment ccv)
        {
            // A payment matches only when both its operation type and its operation id match the
            // sale.
            return ccv.OperationType == Sale.OperationType && ccv.OperationId == Sale.Id;
        }

        public Sale Sale;
    }

    private sealed class SaleLocationCheck
    {
        internal bool MatchesLocation(BookingDetail o)
        {
            if (o.LocationId != Sale.LocationId && o.LocationId != Sale.ChildLocationId)
            {
                return long.TryParse(Sale.GetStringPropertyValue("Op.ReservationLocationId"), out var rude) && o.LocationId == rude;
            }

            return true;
        }

        public Sale Sale;
    }
}
