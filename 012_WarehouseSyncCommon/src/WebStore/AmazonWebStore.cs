/*
 * Amazon store settings: merchant, marketplace and credential fields, plus fixed lists of the item
 * and partner fields that can be matched on and the fields that are available. Each list is a new
 * array on every read, and each match list is a subset of its field list.
 */
namespace Warehouse.Sync.Common.WebStore
{
    public class AmazonWebStore : WebStoreBase
    {
        public string MerchantId { get; set; }

        public string MarketplaceId { get; set; }

        public string AccessKeyId { get; set; }

        public string SecretKey { get; set; }

        public string MerchantToken { get; set; }

        /// <summary>
        /// The regional subclasses override this to report their own type while reusing every other
        /// setting here.
        /// </summary>
        public override WebStoreType WebStoreType { get { return WebStoreType.Amazon; } }

        public override string[] WebStoreItemMatchFields { get { return new[] { "Sku", "Upc", "Asin" }; } }

        public override string[] WebStoreItemFields { get { return new[] { "Sku", "Upc", "Asin", "Id", "Name" }; } }

        public override string[] WebStorePartnerMatchFields { get { return new[] { "Id", "Email", "Fullname" }; } }

        public override string[] WebStorePartnerFields { get { return new[] { "Id", "Email", "Fullname", "Phone", "BillingAddress1", "BillingAddress2", "BillingCity", "BillingState", "BillingPostal"}; } }
    }
}
