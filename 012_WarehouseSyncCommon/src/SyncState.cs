namespace Warehouse.Sync.Common
{
	/// <summary>
	/// The state of the cloud group sync (SyncManager and its SyncWorker), shown by the status
	/// widget and waited on at the start.
	/// </summary>
	public enum SyncState
	{
		None,
		Disabled,
		NotConfigured,
		Unavailable,
		Offline,
		Connecting,
		Provisioning,
		ProvisionError,
		DatabaseError,
		ConnectionLost,
		TriggerDenied,
		DropTriggerDenied,
		DatabaseMismatch,
		VersionMismatch,
		CreateGroup,
		Starting,
		Started,
		Initialized,
		Retry,
		UploadUpdating,
		UploadChanges,
		DownloadUpdating,
		Downloading,
		Downloaded,
		Merging,
		Saving_SynchronizationStatus,
		Finished,
		WaitingUpdate,
		Rejected,
		UpdateNotAllowed,
		NewVersionAvailable,
		Paused,
		Error,
		Cancelled
	}
}
