using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Reporting;
using Warehouse.Data;

namespace Warehouse.AdvancedOperations.Business.Reporting
{
    /// <summary>The change history of one booking told in sentences (BookingChangeHistoryTranslator).</summary>
    public class BookingChangeHistoryNaturalLanguageQuery : ReportQueryBase
    {
        private readonly long bookingId;

        public BookingChangeHistoryNaturalLanguageQuery(long bookingId)
        {
            this.bookingId = bookingId;
            Name = Translator.GetString("Change history");
        }

        public override DataQueryResult ExecuteReport(DataQuery dataQuery)
        {
            return new BookingChangeHistoryTranslator().GetBookingChangeHistoryDescriptions(bookingId);
        }
    }
}
