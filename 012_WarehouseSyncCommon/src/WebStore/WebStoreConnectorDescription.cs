/*
 * Groups an array of web store settings under one user id.
 */
namespace Warehouse.Sync.Common.WebStore
{
    public class WebStoreConnectorDescription
    {
        public long UserId { get; set; }
        public WebStoreBase[] WebStores { get; set; }
    }
}
