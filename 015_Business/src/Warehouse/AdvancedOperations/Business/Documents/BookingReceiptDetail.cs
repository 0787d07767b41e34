/*
 * Represents one printed row of a booking receipt, adding a sale date and a location name to the
 * fields the ReceiptDetail base fills from the sale detail.
 */
using System;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Documents;

namespace Warehouse.AdvancedOperations.Business.Documents
{
	public class BookingReceiptDetail : ReceiptDetail
	{
		private string date;
		private string location;

		public BookingReceiptDetail()
			: base()
		{
		}

		public BookingReceiptDetail(BookingSaleDetail detail, bool showDate, long currencyId, string localization)
			: base(detail, false, currencyId, localization, -1)
		{
			this.date = showDate ? BusinessDomain.GetFormattedDate(detail.SaleDate) : string.Empty;

			// A blank location name with a positive id is looked up in the location cache and
			// written back onto the sale detail. An uncached id leaves it null.
			if (string.IsNullOrWhiteSpace(detail.LocationName) && detail.LocationId > 0)
			{
				detail.LocationName = Warehouse.Business.Entities.Location.Cache.GetById(detail.LocationId)?.Name;
			}

			this.location = detail.LocationName;
		}

		[FormMemberMapping("Date", FormMemberType.String)]
		public string Date
		{
			get { return date; }
		}

		[FormMemberMapping("Location", FormMemberType.String)]
		public string Location
		{
			get { return location; }
		}
	}
}
