/*
 * Registers the inherited sync reload command handler as a common sync add-in.
 */
using Mono.Addins;

using Warehouse.Business;

[Extension("/Warehouse/Sync/Common")]
internal sealed class CommandSyncAddin : BusinessSyncReloadCommandHandler, ISyncCommandAddin
{
}
