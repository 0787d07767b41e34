using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;

namespace Warehouse.AdvancedOperations.Business.Documents
{
    /// <summary>
    /// Represents price change protocol detail
    /// </summary>
    public class PriceChangeProtocolDetail : ProtocolDetail
    {
        private string oldPrice;

        /// <summary>
        /// Instantiates a new <see cref="PriceChangeProtocolDetail"/> object
        /// </summary>
        /// <param name="detail">Price change detail to create protocol detail for</param>
        public PriceChangeProtocolDetail(PriceChangeDetail detail) : base(detail)
        {
            // A missing old price prints as a zero sale price.
            OldPrice = Currency.ToString(detail.OldPrice.GetValueOrDefault(), PriceType.Sale);
        }

        /// <summary>
        /// Gets or sets the old price
        /// </summary>
        [FormMemberMapping("OldPrice", FormMemberType.Constant)]
        public string OldPrice
        {
            get { return oldPrice; }
            set { oldPrice = value; }
        }
    }
}
