/*
 * Amazon store variant that differs only by reporting WebStoreType.AmazonCOUK.
 */
namespace Warehouse.Sync.Common.WebStore
{
    public class AmazonCOUKWebStore : AmazonWebStore
    {
        public override WebStoreType WebStoreType { get { return WebStoreType.AmazonCOUK; } }
    }
}
