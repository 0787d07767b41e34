using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.AdvancedOperations.Business.Entities;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.AdvancedOperations.Business.Operations
{
    /// <summary>
    /// The half of Booking that reaches its sales (the sales made for its stays, which carry its
    /// lines and payments), the usage of its rooms and the preparing of its stays to be saved.
    /// </summary>
    public partial class Booking
    {
        List<DocumentDescription> allChildDocumentsCache;

        /// <summary>The saved sales made for the booking's stays (read once), each with its lines and its payments (read again where none are held, as after ReloadPayments).</summary>
        public List<Sale> AllSales
        {
            get
            {
                if (allSales == null)
                {
                    allSales = new List<Sale>();
                    if (id > 0)
                        foreach (var saleId in GetAllPossibleBookingIds().Select(a => a.Item1).Distinct())
                        {
                            var sale = Sale.GetById(saleId);
                            if (sale != null)
                                allSales.Add(sale);
                        }
                }

                foreach (var sale in allSales.Where(a => a.Id > 0 && a.Payments.Count == 0))
                    foreach (var payment in Payment.GetForOperation(sale))
                        sale.Payments.Add(payment);

                return allSales;
            }
        }

        /// <summary>A new stay, added to the booking's stays.</summary>
        public BookingDetail AddNewAdditionalDetail()
        {
            var detail = additionalDetails.AddNew();
            detail.Parent = this;
            return detail;
        }

        /// <summary>Before the stays are saved: each belongs to the booking and is saved at its room.</summary>
        void PrepareDetailsForSave()
        {
            foreach (var detail in additionalDetails)
            {
                detail.Parent = this;
                ((OperationDetail)detail).LocationId = detail.LocationId;
            }
        }

        /// <summary>Reads the booking's values again from the database, keeping those given and not saved yet.</summary>
        public void ReLoadAllProperties()
        {
            LoadAllProperties();
        }

        /// <summary>
        /// The usage of the rooms of each room type (a location tag of <paramref name="locationTagIds"/>)
        /// by the stays from one moment to another, the stays of <paramref name="skippedDetailIds"/>
        /// and those cancelled or not shown left out; each type's capacity is the number of its rooms.
        /// </summary>
        static Dictionary<long, DateTimeHourlyUsageContainer> GetLocationTypesUsage(long[] locationTagIds, DateTime? from, DateTime? to, HashSet<long> skippedDetailIds)
        {
            var result = new Dictionary<long, DateTimeHourlyUsageContainer>();
            foreach (var usage in BookingUsage.GetAllUsages(from, to, locationTagIds))
            {
                if (skippedDetailIds != null && skippedDetailIds.Contains(usage.DetailId) || !OccupiesLocation(usage) ||
                    usage.LocationTypeId is not long type || !locationTagIds.Contains(type))
                    continue;

                if (!result.TryGetValue(type, out var container))
                    result.Add(type, container = new DateTimeHourlyUsageContainer { MaxCapacity = Warehouse.Business.Entities.Location.GetCount(null, new[] { type }) });
                container.SetRangeInUse(usage.Arrival.Value, usage.Departure.Value);
            }

            return result;
        }

        /// <summary>The rooms of the room types that no stay (but those of <paramref name="skippedDetailIds"/>) takes from one moment to another.</summary>
        public static IManageableListModel<Location> GetAllAvailableLocations(long[] locationTagIds, DateTime? from, DateTime? to, HashSet<long> skippedDetailIds)
        {
            var taken = new HashSet<long>(BookingUsage.GetAllUsages(from, to, locationTagIds)
                .Where(a => (skippedDetailIds == null || !skippedDetailIds.Contains(a.DetailId)) && OccupiesLocation(a))
                .Select(a => a.LocationId));
            return new BindingListModel<Location>(Warehouse.Business.Entities.Location.GetAll(locationTagIds).Where(a => !taken.Contains(a.Id)).ToList());
        }

        /// <summary>Whether the stay takes its room for its dates: it has them, and it was not cancelled or missed.</summary>
        static bool OccupiesLocation(BookingUsage usage) =>
            usage.Arrival.HasValue && usage.Departure.HasValue && usage.BookingStatus != BookingStatus.Cancelled && usage.BookingStatus != BookingStatus.NoShow;
    }
}
