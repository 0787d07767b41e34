/*
 * Amazon store variant that differs only by reporting WebStoreType.AmazonFR.
 */
namespace Warehouse.Sync.Common.WebStore
{
    public class AmazonFRWebStore : AmazonWebStore
    {
        public override WebStoreType WebStoreType { get { return WebStoreType.AmazonFR; } }
    }
}
