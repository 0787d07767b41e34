using System.Collections.Generic;
using Warehouse.Data;

namespace Warehouse.AdvancedOperations.Business.Reporting
{
    /// <summary>The booking reports run on a query, through the running database's data access extender (Configuration.DataProviderExtender).</summary>
    public static class DataQueryReportExtensions
    {
        public static DataQueryResult ReportBookableLocations(this DataQuery dataQuery, bool dailyBooking, List<long> locationTypeTagIds, string bookingArrivalKey,
            string bookingDepartureKey, string bookingStatusKey, string objectColumnName, string objectGroupColumnName, string objectTagsColumnName) =>
            Configuration.DataProviderExtender.ReportBookableLocations(dataQuery, dailyBooking, locationTypeTagIds, bookingArrivalKey, bookingDepartureKey,
                bookingStatusKey, objectColumnName, objectGroupColumnName, objectTagsColumnName);

        public static DataQueryResult ReportBookedGuestsDetails(this DataQuery dataQuery, string bookingArrivalKey, string bookingDepartureKey, string attachedPartnerKey,
            string partnerCountryTypeId, string partnerDocumentCountryTypeId, string partnerDocumentTypeId, string partnerGenderTypeId, string partnerBirthdayTypeId) =>
            Configuration.DataProviderExtender.ReportBookedGuestsDetails(dataQuery, bookingArrivalKey, bookingDepartureKey, attachedPartnerKey,
                partnerCountryTypeId, partnerDocumentCountryTypeId, partnerDocumentTypeId, partnerGenderTypeId, partnerBirthdayTypeId);
    }
}
