/*
 * Magento store settings: a store URL, an API user and key, and fixed field lists. Items match on
 * Sku or Id, and partners match on Id or Email. Each match list sits inside its field list, which
 * adds Name for items and contact and billing fields for partners.
 */
namespace Warehouse.Sync.Common.WebStore
{
    public class MagentoWebStore : WebStoreBase
    {
        public string Url { get; set; }

        public string ApiUser { get; set; }

        public string ApiKey { get; set; }

        public override WebStoreType WebStoreType { get { return WebStoreType.Magento; } }

        public override string[] WebStoreItemMatchFields { get { return new[] { "Sku", "Id" }; } }

        public override string[] WebStoreItemFields { get { return new[] { "Sku", "Id", "Name" }; } }

        public override string[] WebStorePartnerMatchFields { get { return new[] { "Id", "Email" }; } }

        public override string[] WebStorePartnerFields { get { return new[] { "Id", "Email", "Fullname", "Phone", "BillingAddress1", "BillingAddress2", "BillingCity", "BillingState" }; } }
    }
}
