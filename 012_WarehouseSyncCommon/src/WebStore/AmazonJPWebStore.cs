/*
 * Amazon store variant that differs only by reporting WebStoreType.AmazonJP.
 */
namespace Warehouse.Sync.Common.WebStore
{
    public class AmazonJPWebStore : AmazonWebStore
    {
        public override WebStoreType WebStoreType { get { return WebStoreType.AmazonJP; } }
    }
}
