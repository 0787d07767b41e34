/*
 * Registers the common data sync command handler as a sync add-in.
 */
using Mono.Addins;

using Warehouse.Business;

[Extension("/Warehouse/Sync/Common")]
sealed class SyncCommandAddin2: DataSyncCommandHandler, ISyncCommandAddin {
	
	public SyncCommandAddin2() {
	}
}
