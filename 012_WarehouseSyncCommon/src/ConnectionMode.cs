namespace Warehouse.Sync.Common
{
	/// <summary>
	/// The state of the local replica mirror (003's DatabaseSyncManager), shown by the replica status
	/// widget and read by the location guard.
	/// </summary>
	public enum ConnectionMode
	{
		Stopped,
		TryingConnect,
		Started,
		ConnectionLost,
		ErrorLicense,
		ErrorSQLiteNotSupported,
		Disconnected,
		NotConfigured,
		Checking,
		Fetching,
		Online,
		Offline,
		Error
	}
}
