/*
 * OpenCart store settings with a single key. The item and partner match lists and field lists all
 * contain only Id.
 */
namespace Warehouse.Sync.Common.WebStore
{
    public class OpenCartWebStore : WebStoreBase
    {
        public string SecretKey { get; set; }

        public override WebStoreType WebStoreType { get { return WebStoreType.OpenCart; } }

        public override string[] WebStoreItemMatchFields { get { return new[] { "Id" }; } }

        public override string[] WebStoreItemFields { get { return new[] { "Id" }; } }

        public override string[] WebStorePartnerMatchFields { get { return new[] { "Id" }; } }

        public override string[] WebStorePartnerFields { get { return new[] { "Id" }; } }
    }
}
