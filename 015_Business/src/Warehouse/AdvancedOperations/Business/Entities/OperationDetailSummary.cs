/*
 * Holds a summary row for one operation line and offers static queries. Get loads these rows for
 * an optional date range and row limit through Configuration.DataProviderExtender. The first and
 * last date queries give the span of recorded operations.
 */
using System;
using System.Collections.Generic;
using Warehouse.Data;

#pragma warning disable CS1591
namespace Warehouse.AdvancedOperations.Business.Entities
{
    public class OperationDetailSummary
    {
        [DbColumn(DataField.OperationType)]
        public OperationType OperationType { get; set; }

        [DbColumn(DataField.OperationNumber)]
        public long OperationNumber { get; set; }

        [DbColumn(DataField.OperationLocationId)]
        public long LocationId { get; set; }

        [DbColumn(DataField.LocationDate)]
        public DateTime Date { get; set; }

        [DbColumn(DataField.OperationId)]
        public long DetailId { get; set; }

        [DbColumn(DataField.OperationDetailItemId)]
        public long ItemId { get; set; }

        [DbColumn(DataField.Quantity)]
        public double Quantity { get; set; }

        /// <summary>
        /// Read from the price-change detail sign field, not from a general detail field.
        /// </summary>
        [DbColumn(DataField.PriceChangeDetailSign)]
        public int Sign { get; set; }

        [DbColumn(DataField.PriceIn)]
        public double PriceIn { get; set; }

        [DbColumn(DataField.ReferenceId)]
        public long ReferenceId { get; set; }

        /// <summary>
        /// The dates and limit go to the data provider unchanged. The provider builds one summary
        /// per row through the DbColumn mappings.
        /// </summary>
        public static List<OperationDetailSummary> Get(DateTime? fromDate, DateTime? toDate, int? limit = null)
        {
            return Configuration.DataProviderExtender.GetOperationDetailsSummary<OperationDetailSummary>(fromDate, toDate, limit);
        }

        /// <summary>
        /// Nullable, so callers must handle the provider returning no date.
        /// </summary>
        public static DateTime? GetFirstOperationDate()
        {
            return Configuration.DataProviderExtender.GetFirstOperationDate();
        }

        public static DateTime? GetLastOperationDate()
        {
            return Configuration.DataProviderExtender.GetLastOperationDate();
        }
    }
}
