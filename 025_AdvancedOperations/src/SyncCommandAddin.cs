/*
 * Exposes the recalculate-costs command as a common sync command extension, adding no members of
 * its own.
 */
using Warehouse.Business;
[Mono.Addins.Extension("/Warehouse/Sync/Common")]
internal sealed class SyncCommandAddin : RecalculateCostsCommand, ISyncCommandAddin
{
}
