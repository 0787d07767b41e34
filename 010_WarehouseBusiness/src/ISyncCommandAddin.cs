using Mono.Addins;

namespace Warehouse.Business
{
    /// <summary>
    /// Marks a sync command handler (Warehouse.Sync.Common.ISyncCommandHandler) that an add-in
    /// registers for the sync to run; the sync reads them at this path.
    /// </summary>
    [TypeExtensionPoint( "/Warehouse/Sync/Common" )]
    public interface ISyncCommandAddin
    {
    }
}
