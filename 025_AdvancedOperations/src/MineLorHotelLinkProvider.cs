/*
 * Registers a payment processor add-in that ties sales to hotel bookings. Cashiers look up a
 * current reservation by room name or by guest name, and the chosen booking is attached to the
 * sale. SearchReservations turns active bookings covering the current moment into CustomerRecord
 * rows whose code is the booking id written with the invariant culture, the same numeric form
 * ConfirmTransaction parses with long.TryParse. ConfirmTransaction then records that id on the
 * sale's child-operation properties and saves the payment against the sale.
 */
using Mono.Addins;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.AdvancedOperations.HotelLink;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;

[Extension("/Warehouse/Business/PaymentProcessor")]
internal sealed class MineLorHotelLinkProvider : HotelLinkPaymentProcessor {
    public MineLorHotelLinkProvider() : base() { }
    public override string TypeName { get => "HP+"; }
    public override string DisplayTypeName { get => string.Format(Translator.GetString("@MineLor mobile {0} integration", "Translators: Hotel Plus extension, used as a payment gateway type display name in UI"), DataHelper.ProductName); }
    public override HotelLinkType GetLinkType() => HotelLinkType.MineLor;
    protected override HotelReservationSearchType[] GetSearchTypes() => new[] { HotelReservationSearchType.Room, HotelReservationSearchType.Guest };

    protected override CustomerRecord[] SearchReservations(string searchText, HotelReservationSearchType searchType) {
        // Without arrival and departure times, bookings are matched by day only, so Now is cut to
        // midnight and both ends of the range are that date.
        DateTime Now = BusinessDomain.Now;
        if (!BookingProfile.GetCurrent().EnableArrivalAndDepartureTimes) {
            Now = Now.Date;
        }
        switch (searchType) {
            case HotelReservationSearchType.Room: {
                    // Room search filters non-deleted locations by name, then for each match keeps
                    // the bookings in range that have an active detail on that same location.
                    var locations = Location.GetAll(id: null, ids: null, includeDeleted: false);
                    locations.FilterProperties.Add("Name");
                    locations.SetFilter(searchText);
                    return locations.SelectMany(location => {
                        return Booking.GetAll(locationId: location.Id, from: Now, to: Now, loadDetails: true).Where(booking => {
                            return booking.AdditionalDetails.Any(detail => {
                                return detail.BookingStatus == BookingStatus.Active && detail.LocationId == location.Id;
                            });
                        }).Select(booking => {
                            var record = new CustomerRecord();
                            record.SetCode(booking.Id.ToString(CultureInfo.InvariantCulture));
                            record.SetDescription(location.Name);
                            record.SetNumber(location.Id);
                            // The Where above ensures at least one detail on this location exists,
                            // so the guests come from the first such detail.
                            record.SetFirstName(booking.AdditionalDetails.FirstOrDefault(detail => detail.LocationId == location.Id)?.Guests ?? string.Empty);
                            record.SetIsActive(true);
                            return record;
                        });
                    }).ToArray();
                }
            case HotelReservationSearchType.Guest: {
                    // Guest search is case-insensitive because both sides are lower-cased
                    // invariantly; one record is made per matching detail, so a booking with two
                    // matching rooms yields two records.
                    searchText = searchText.ToLowerInvariant();
                    return Booking.GetAll(from: Now, to: Now, loadDetails: true).Where(booking => {
                        return booking.AdditionalDetails.Any(detail => detail.BookingStatus == BookingStatus.Active);
                    }).SelectMany(booking => {
                        List<CustomerRecord> result = new List<CustomerRecord>();
                        foreach (var detail in booking.AdditionalDetails.Where(item => item.Guests.ToLowerInvariant().Contains(searchText))) {
                            var record = new CustomerRecord();
                            record.SetCode(booking.Id.ToString(CultureInfo.InvariantCulture));
                            record.SetDescription(detail.LocationName);
                            record.SetNumber(detail.LocationId);
                            record.SetFirstName(detail.Guests);
                            record.SetIsActive(true);
                            result.Add(record);
                        }
                        return result;
                    }).ToArray();
                }
            default:
                // Unknown search types yield an empty array rather than null.
                return Array.Empty<CustomerRecord>();
        }
    }

    protected override bool ConfirmTransaction(Payment payment, string reservation, string details) {
        // The sale comes from the parent operation or, for sales-order and account payments with a
        // positive operation id, from a lookup by that id; if neither gives a sale, confirmation
        // fails.
        Sale sale = payment.ParentOperation as Sale;
        if (sale == null) {
            if (payment.OperationType == OperationType.SalesOrder || payment.OperationType == OperationType.Account) {
                if (payment.OperationId > 0) {
                    sale = Sale<SaleDetail>.GetById<Sale>(payment.OperationId);
                }
            }
            if (sale == null) {
                return false;
            }
        }
        // The reservation must be a whole number such as "1042"; anything else fails before the
        // sale is changed.
        if (!long.TryParse(reservation, out long id)) {
            return false;
        }
        // Marks the sale as a booking payment and stores the booking id and the details as
        // properties, then commits those properties.
        sale.ChildOperationType = OperationProperty.ChildOperationType.BookingPayment;
        sale.SetPropertyValue("ChildOperationId", id);
        sale.SetPropertyValue("ChildOperationId", details, true);
        sale.CommitProperties(true);
        payment.ParentOperation = sale;
        // The payment is re-parented to the sale with a zero quantity before it is saved.
        payment.Quantity = 0;
        payment.CommitChanges();
        return true;
    }
}
