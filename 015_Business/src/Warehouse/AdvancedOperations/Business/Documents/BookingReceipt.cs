/*
 * Builds the printable receipt for a booking, which the bill and confirmation subclasses only
 * retitle. The constructor fixes the arrival, departure and location header strings, then calls
 * LoadData with currency id 1 and no localization. When the form is localized,
 * SetLocalizationInternal moves the booking to the new currency and runs LoadData again. LoadData
 * fills parties and totals from the booking and turns its sale details, merged first by
 * CombineSimilarDetails when requested, into BookingReceiptDetail rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data.DataBinding;

namespace Warehouse.AdvancedOperations.Business.Documents
{
	public abstract class BookingReceipt : Receipt
	{
		private readonly bool combineDetails;
		private readonly Booking booking;
		private readonly string arrival;
		private readonly string departure;
		private readonly string locationName;

		protected BookingReceipt() : base() { }

		protected BookingReceipt(bool combineDetails, Booking booking, string locationSingleName)
			: this()
		{
			this.combineDetails = combineDetails;
			this.booking = booking;
			// The first letter is capitalized so the value can stand directly as the location
			// column header.
			locationSingleName = Warehouse.Data.Str.ToFirstUpper(locationSingleName);
			this.locationName = locationSingleName;

			// The booking's own arrival wins; otherwise the earliest arrival among the additional
			// details is used, e.g. the 3rd and 5th give the 3rd. With none, the field stays null.
			// Departure below follows the same rule but takes the latest date.
			DateTime? lateDate = booking.Arrival ?? (booking.AdditionalDetails.Count(a => a.Arrival.HasValue) > 0
				? (DateTime?)booking.AdditionalDetails.Where(a => a.Arrival.HasValue).Min(a => a.Arrival.Value)
				: null);

			if (lateDate != null)
			{
				this.arrival = BusinessDomain.GetFormattedDate(lateDate.Value);
			}

			DateTime? earlyDate = booking.Departure ?? (booking.AdditionalDetails.Count(a => a.Departure.HasValue) > 0
				? (DateTime?)booking.AdditionalDetails.Where(a => a.Departure.HasValue).Max(a => a.Departure.Value)
				: null);

			if (earlyDate != null)
			{
				this.departure = BusinessDomain.GetFormattedDate(earlyDate.Value);
			}

			this.LoadData(booking, 1, null);
		}

		[FormMemberMapping("arrival", FormMemberType.String)]
		public string Arrival
		{
			get { return arrival; }
		}

		[FormMemberMapping("arrivalFormat", FormMemberType.Localized)]
		public static string ArrivalFormat
		{
			get { return Translator.GetString(TranslationConstants.DateFormat); }
		}

		[FormMemberMapping("departure", FormMemberType.String)]
		public string Departure
		{
			get { return departure; }
		}

		[FormMemberMapping("departureFormat", FormMemberType.Localized)]
		public static string DepartureFormat
		{
			get { return Translator.GetString(ResourceStrings.GetString(-936514577)); }
		}

		[FormMemberMapping("detailHeaderDate", FormMemberType.String)]
		public static string DetailHeaderDate
		{
			get { return Translator.GetString(TranslationConstants.DetailHeaderDate); }
		}

		[FormMemberMapping("detailHeaderLocation", FormMemberType.String)]
		public string DetailHeaderLocation
		{
			get { return locationName; }
		}

		protected override void SetLocalizationInternal(long currencyId, double currencyRate, string localization)
		{
			base.SetLocalizationInternal(currencyId, currencyRate, localization);
			// The currency is set on the booking before reloading, so LoadData reads the booking
			// after the change.
			booking.SetCurrency(currencyId, currencyRate);
			this.LoadData(booking, currencyId, localization);
		}

		private void LoadData(Booking booking, long currencyId, string localization)
		{
			// Only an empty payment list is filled, and only with bookkeeping-entry payments from
			// AllPayments, so the reload after localization does not add them a second time.
			if (booking.Payments.Count == 0)
			{
				booking.Payments.AddRange(booking.AllPayments.Where(a => a.Mode == PaymentMode.BookkeppingEntry));
			}

			this.FillGeneralProperties(booking);
			this.FillRecipient(booking.PartnerId, false);
			// The supplier is the main location of the booking's location; if that location is not
			// cached or has no main location, the booking's own location id is used.
			this.FillSupplier(Warehouse.Business.Entities.Location.Cache.GetById(booking.LocationId)?.GetMainLocation()?.Id ?? booking.LocationId);

			double vat = booking.VAT;
			// With VAT included, Total is the net amount: a booking total of 120 with VAT 20 gives
			// Total 100 and TotalPlusVat 120; without it, 100 plus VAT 20 gives TotalPlusVat 120.
			if (BusinessDomain.AppConfiguration.VATIncluded)
			{
				this.Total = booking.Total - vat;
				this.Vat = vat;
				this.TotalPlusVat = booking.Total;
			}
			else
			{
				this.Total = booking.Total;
				this.Vat = vat;
				this.TotalPlusVat = booking.Total + vat;
			}

			var details = combineDetails ? CombineSimilarDetails(new BindList<BookingSaleDetail>(booking.Details), true) : booking.Details;

			// Rows show their sale date only when details are not combined.
			this.LoadReceiptDetails(details.Select(a => new BookingReceiptDetail(a, !this.combineDetails, currencyId, localization)));
		}

		private static BindList<BookingSaleDetail> CombineSimilarDetails(BindList<BookingSaleDetail> details, bool clone)
		{
			// Each detail is compared with every later one, scanning from the end so RemoveAt
			// never shifts an index still to be visited. The bound details.Count - 1 is re-read as
			// the list shrinks, and an empty or single-item list comes back unchanged.
			for (int i = 0; i < details.Count - 1; i++)
			{
				var detail = clone ? (BookingSaleDetail)details[i].Clone() : details[i];

				for (int index = details.Count - 1; index > i; index--)
				{
					var item = details[index];
					// A match must also share the location. E.g. quantities 2 at index 0 and 3 at
					// index 2 become 5 at index 0, and index 2 is removed.
					if (detail.IsSimilar(item, false, false, false, true, false, true) && detail.LocationId == item.LocationId)
					{
						detail.Quantity += item.Quantity;
						detail.OriginalQuantity += item.OriginalQuantity;

						details.RemoveAt(index);
					}
				}
				// When clone is true, this puts the clone holding the sums in place of the object
				// taken from the list.
				details[i] = detail;
			}

			return details;
		}
	}
}
