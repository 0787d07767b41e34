/*
 * A SaleDetail subtype that carries sale header values (id, date with time, user ids, location)
 * and a link back to the booking detail it was produced for. GetFromSaleDetail clones a sale
 * detail, copies the sale fields, resolves the location name from the cache and then matches the
 * source booking detail with SetSourceDetail. Documents linked to the sale are fetched once and
 * cached. CheckEditingAllowed throws ReadOnlyOperationException when any exist, and
 * EnableAutoCheckForEditing attaches that check to every property change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.DataBinding;

namespace Warehouse.AdvancedOperations.Business.Operations
{
    /// <summary>
    /// Extends the standard SaleDetail to include additional data supporting the UX forms (LocationName) and make available
    /// some related data of the Sale (i.e. date of sale) that is preferred to have it after the detail objects are retrieved
    /// from the database. Making these methods, we avoid extra database round trips.
    /// </summary>
    public class BookingSaleDetail : SaleDetail
    {
        private DateTime saleDate;
        private long saleId;
        private long saleUserId;
        private long saleLoggedInUserId;
        private BookingDetail sourceDetail;
        private BookingSaleDetail sourceSaleDetail;
        /// <summary>
        /// Set to null by OnPropertyChanged whenever Price changes.
        /// </summary>
        private double? originalPriceOutBeforePackages;
        /// <summary>
        /// -1 marks no location; a name is looked up only for positive ids.
        /// </summary>
        private long locationId = -1;
        private string locationName = string.Empty;
        private OperationProperty.ChildOperationType childOperationType;
        /// <summary>
        /// Null means not loaded yet; filled by GetAllChildDocuments(true) and cleared by
        /// InvalidateChildDocumentsCache.
        /// </summary>
        private List<DocumentDescription> childDocuments;

        public BookingSaleDetail()
        {
        }

        public DateTime SaleDate
        {
            get { return saleDate; }
            set
            {
                if (saleDate == value) return;
                saleDate = value;
                OnPropertyChanged();
            }
        }

        public long SaleId
        {
            get { return saleId; }
            set
            {
                if (saleId == value) return;
                saleId = value;
                OnPropertyChanged();
            }
        }

        public long SaleUserId
        {
            get { return saleUserId; }
            set
            {
                if (saleUserId == value) return;
                saleUserId = value;
                OnPropertyChanged();
            }
        }

        public long SaleLoggedInUserId
        {
            get { return saleLoggedInUserId; }
            set
            {
                if (saleLoggedInUserId == value) return;
                saleLoggedInUserId = value;
                OnPropertyChanged();
            }
        }

        [JsonIgnore]
        public BookingDetail SourceDetail
        {
            get { return sourceDetail; }
            set { sourceDetail = value; }
        }

        [JsonIgnore]
        public long? SourceDetailId
        {
            get { return GetIntPropertyValue(PropertyName.SourceDetailId); }
            set
            {
                // Ids of zero or less are stored as null; the event fires only when
                // SetPropertyValue returns true.
                if (SetPropertyValue(PropertyName.SourceDetailId, value > 0 ? value : (long?)null))
                    OnPropertyChanged();
            }
        }

        [JsonIgnore]
        public BookingSaleDetail SourceSaleDetail
        {
            get { return sourceSaleDetail; }
            set { sourceSaleDetail = value; }
        }

        [JsonIgnore]
        public double? OriginalPriceOutBeforePackages
        {
            get { return originalPriceOutBeforePackages; }
            set { originalPriceOutBeforePackages = value; }
        }

        [DbColumn(DataField.OperationLocationId)]
        public long LocationId
        {
            get { return locationId; }
            set
            {
                if (locationId == value) return;
                locationId = value;
                OnPropertyChanged();
            }
        }

        [DbColumn(DataField.LocationName)]
        public string LocationName
        {
            get { return locationName; }
            set
            {
                if (locationName == value) return;
                locationName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The child operation type of the sale. The client needs to know this to properly render credit/payment amount in UX forms.
        /// </summary>
        public OperationProperty.ChildOperationType ChildOperationType
        {
            get { return childOperationType; }
            set { childOperationType = value; }
        }

        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string property = null)
        {
            base.OnPropertyChanged(property);
            // Any price change drops the stored pre-package price, so it never refers to an
            // outdated price.
            if (property == PropertyName.Price)
                OriginalPriceOutBeforePackages = null;
        }

        public static BookingSaleDetail GetFromSaleDetail(Sale sale, SaleDetail saleDetail, BindList<BookingDetail> bookingDetails)
        {
            var result = saleDetail.Clone<BookingSaleDetail>(false, true);

            result.SaleId = sale.Id;
            result.SaleDate = sale.Date;
            result.SaleUserId = sale.UserId;
            result.SaleLoggedInUserId = sale.LoggedInUserId;

            var time = sale.GetDateTimePropertyValue(PropertyName.SaleTime);
            // Adds the sale time's seconds to the date; e.g. a time of 09:30 adds 34200 seconds.
            if (time.HasValue) result.SaleDate = result.SaleDate.AddSeconds(time.Value.TimeOfDay.TotalSeconds);

            result.LocationId = sale.LocationId;
            if (result.LocationId > 0)
                result.LocationName = Warehouse.Business.Entities.Location.Cache.GetById(result.LocationId)?.Name;

            // Must run after SaleDate and LocationId are set, because the fallback match uses
            // both.
            result.SetSourceDetail(bookingDetails);
            result.ChildOperationType = sale.ChildOperationType;

            return result;
        }

        public void SetSourceDetail(BindList<BookingDetail> bookingDetails)
        {
            // Matches by stored id first; when the id is null, any SourceDetail already set is
            // kept.
            var sourceDetailId = SourceDetailId;

            if (sourceDetailId != null)
                SourceDetail = bookingDetails.FirstOrDefault(a => a.DetailId == sourceDetailId);

            // An id match, or an earlier link, ends the search.
            if (SourceDetail != null) return;

            // Fallback by location: a single candidate is taken whatever its dates.
            var bdLocationAvail = bookingDetails.Where(a => a.LocationId == locationId).ToList();
            if (bdLocationAvail.Count == 0) return;
            if (bdLocationAvail.Count == 1)
            {
                SourceDetail = bdLocationAvail[0];
                return;
            }

            // With several candidates, the first whose arrival and departure dates enclose the
            // sale date wins; e.g. two stays at one location, only one covering the sale. Without
            // such a stay the result is null.
            SourceDetail = bdLocationAvail.FirstOrDefault(a => a.ArrivalDate <= saleDate && saleDate <= a.DepartureDate);
        }

        // IMPORTANT: call check to validate edit is permitted.
        // The child documents are loaded once and then taken from the cache.

        public void CheckEditingAllowed()
        {
            // Uses the cached list; when documents exist, the first one's number is reported in
            // the exception.
            var co = GetAllChildDocuments(true);
            if (co.Count > 0)
                throw new ReadOnlyOperationException { Reason = ReadOnlyOperationException.ErrorReason.LinkedDocuments, SaleId = saleId, InvoiceNumber = childDocuments[0].Number };
        }

        private bool IsEditingAllowed()
        {
            // Same test as CheckEditingAllowed, but it returns false instead of throwing.
            var co = GetAllChildDocuments(true);
            if (co.Count > 0)
                return false;

            return true;
        }

        public List<DocumentDescription> GetAllChildDocuments(bool cache)
        {
            // With cache set, a loaded list is returned even if stale, until
            // InvalidateChildDocumentsCache is called.
            if (cache && childDocuments != null) return childDocuments;

            // no sale exists yet, or it is not saved, so no documents
            if (saleId <= 0) return new List<DocumentDescription>();

            // When cache is false the fresh list is returned and the cached one is left as it was.
            var items = BusinessDomain.DataAccessProvider.GetAllDocumentsForOperation<DocumentDescription>(saleId, OperationType.Sales);
            if (cache) childDocuments = items;
            return items;
        }

        public void InvalidateChildDocumentsCache()
        {
            childDocuments = null;
        }

        public void EnableAutoCheckForEditing()
        {
            // The handler is attached only if documents already exist; when editing is allowed
            // now, nothing is hooked.
            if (IsEditingAllowed()) return;

            // Removing first keeps repeated calls from attaching the handler twice.
            PropertyChanged -= Check;
            PropertyChanged += Check;
        }

        public void DisableAutoCheckForEditing()
        {
            PropertyChanged -= Check;
        }

        private void Check(object sender, PropertyChangedEventArgs args)
        {
            try
            {
                CheckEditingAllowed();
            }
            catch (Exception)
            {
                // Unhooks itself before rethrowing, so the exception is thrown once rather than on
                // every later property change.
                DisableAutoCheckForEditing();
                throw;
            }
        }
    }
}
