/*
 * Declares a Mono.Addins extension point whose add-ins each provide an Update method.
 */
using Mono.Addins;

namespace Warehouse.Data
{
    [TypeExtensionPoint("/Warehouse/Business/DBUpdater")]
    public interface IDBUpdater
    {
        void Update();
    }
}
