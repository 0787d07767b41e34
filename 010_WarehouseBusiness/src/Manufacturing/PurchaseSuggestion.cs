using System;
using System.Collections.Generic;

namespace Warehouse.Business.Manufacturing
{
    /// <summary>
    /// A planned receipt proposed for a buyable item whose net requirement is short.
    /// <see cref="MrpLineIds"/> is kept so an action taken on the suggestion can close the
    /// requirement lines it covers.
    /// </summary>
    public class PurchaseSuggestion
    {
        /// <summary>
        /// Identifies the requirement line the row was made from. MrpLineIds lists every line it
        /// covers.
        /// </summary>
        public long MrpLineId { get; set; }
        public long ItemId { get; set; }
        public string ItemName { get; set; }
        public string ItemCode { get; set; }
        public long SupplierId { get; set; }
        public string SupplierName { get; set; }
        /// <summary>
        /// The suggested quantity after minimum order and lot sizing, so it can exceed the
        /// shortfall.
        /// </summary>
        public double Quantity { get; set; }

        /// <summary>When the suggested order must be placed for the need to be covered in time.</summary>
        public DateTime? ReleaseDate { get; set; }

        /// <summary>Date the net requirement is needed by.</summary>
        public DateTime NeedDate { get; set; }

        /// <summary>True when <see cref="ReleaseDate"/> is already before today.</summary>
        public bool Late { get { return ReleaseDate != null && ReleaseDate.Value.Date < DateTime.Today; } }

        /// <summary>The MRP requirement lines this row covers, for closing them off when acted on.</summary>
        public List<long> MrpLineIds { get; } = new List<long>();

        /// <summary>
        /// True once a purchase order or requisition has been created for this suggestion.
        /// </summary>
        public bool Ordered { get; set; }
    }
}
