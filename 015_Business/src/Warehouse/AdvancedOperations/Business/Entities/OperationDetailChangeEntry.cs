/*
 * Holds one row of operation line change history: the operation and item involved, the recorded
 * quantity, prices and discount, and timestamps and user name. Each property is tied to its data
 * field by a DbColumn attribute.
 */
using Warehouse.Data;

#pragma warning disable CS1591
namespace Warehouse.AdvancedOperations.Business.Entities
{
    public class OperationDetailChangeEntry
    {
        /// <summary>
        /// Holds the operation id column despite its name; the operation's number is kept
        /// separately in OperationNumber.
        /// </summary>
        [DbColumn(DataField.OperationId)]
        public long DetailId { get; set; }

        [DbColumn(DataField.OperationNumber)]
        public long OperationNumber { get; set; }

        /// <summary>
        /// Kept as a raw integer, whereas OperationDetailSummary maps the same column to
        /// OperationType.
        /// </summary>
        [DbColumn(DataField.OperationType)]
        public int OperType { get; set; }

        [DbColumn(DataField.ItemId)]
        public long ItemId { get; set; }

        [DbColumn(DataField.ItemName)]
        public string ItemName { get; set; }

        [DbColumn(DataField.Quantity)]
        public double Quantity { get; set; }

        [DbColumn(DataField.PriceIn)]
        public double PriceIn { get; set; }

        [DbColumn(DataField.PriceOut)]
        public double PriceOut { get; set; }

        [DbColumn(DataField.Discount)]
        public double Discount { get; set; }

        [DbColumn(DataField.OperationUserRealTime)]
        public System.DateTime UserRealTime { get; set; }

        [DbColumn(DataField.OperationCreatedAt)]
        public System.DateTime CreatedAt { get; set; }

        [DbColumn(DataField.OperationDetailUserName)]
        public string UserName { get; set; }
    }
}
