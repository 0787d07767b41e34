/*
 * Carries a matched purchase order and its status; a quantity or price variance marks it blocked.
 */
using Warehouse.Business.Entities;

namespace Warehouse.Business.Procurement
{
    public class MatchResult
    {
        public Data.MatchedPurchaseOrder Order { get; set; }
        public MatchStatus Status { get; set; }
        public bool Blocked { get { return Status == MatchStatus.QuantityVariance || Status == MatchStatus.PriceVariance; } }
        public bool ApprovalSuperseded { get; set; }
    }
}
