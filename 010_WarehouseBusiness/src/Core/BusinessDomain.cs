using System.IO;
using Mono.Addins;
using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Business
{
	/// <summary>
	/// Says whether a connected database is accepted; a handler sets Cancelled to refuse it.
	/// </summary>
	public class DatabaseConnectedEventArgs : EventArgs
	{
		public bool Cancelled { get; set; }
	}

	/// <summary>
	/// The state the business layer shares: the settings, the add-in host, the database
	/// connection and the logged user.
	/// </summary>
	public static class BusinessDomain
	{
		private static WorkflowManagerBase workflowManager;

		public static ConfigurationHolder AppConfiguration { get; set; }

		public static DataProvider DataAccessProvider { get; set; }

		public static User LoggedUser { get; set; }

		public static RestrictionTree RestrictionTree { get; } = new RestrictionTree ();

		/// <summary>
		/// Raised after a database is connected; a handler may refuse it.
		/// </summary>
		public static event EventHandler<DatabaseConnectedEventArgs> DatabaseConnected;

		/// <summary>
		/// Raised after a new database is created and connected.
		/// </summary>
		public static event EventHandler DatabaseCreated;

		public static DateTime Now => DateTime.Now;

		public static DateTime Today => DateTime.Today;

		/// <summary>
		/// The workflow of the connected database, made on first use after connecting.
		/// </summary>
		public static WorkflowManagerBase WorkflowManager =>
			workflowManager ??= WorkflowManagerBase.Create (AppConfiguration?.LocalizationCode);

		public static void InitAppConfiguration ()
		{
			AppConfiguration = new ConfigurationProvider ();
		}

		/// <summary>
		/// Starts the add-in host with Warehouse.dll as its root; the registry is kept in the
		/// given folder, or in the user's data folder. An add-in that fails to load is logged
		/// and the program goes on.
		/// </summary>
		public static void InitAddins (string registryFolder)
		{
			if (AddinManager.IsInitialized)
				return;

			registryFolder ??= Path.Combine (StoragePaths.UserAppDataFolder, "addins");
			Directory.CreateDirectory (registryFolder);
			AddinManager.AddinLoadError += (sender, args) => ErrorHandling.LogException (args.Exception, args.Message, ErrorSeverity.Warning);
			AddinManager.Initialize (registryFolder);
			AddinManager.Registry.Update (null);
		}

		/// <summary>
		/// Tells the handlers that a database was connected. Returns false when one refused it.
		/// </summary>
		public static bool OnDatabaseConnected ()
		{
			workflowManager = null;
			var args = new DatabaseConnectedEventArgs ();
			DatabaseConnected?.Invoke (null, args);
			return !args.Cancelled;
		}

		public static void OnDatabaseCreated ()
		{
			DatabaseCreated?.Invoke (null, EventArgs.Empty);
		}

		public static void Deinitialize ()
		{
			LoggedUser = null;
			if (AddinManager.IsInitialized)
				AddinManager.Shutdown ();
		}
	}
}
