using System.IO;
using Mono.Addins;
using Warehouse.Business.Entities;
using Warehouse.Business.Payments;
using Warehouse.Data;
using Warehouse.Business.Devices;
using System.Globalization;

namespace Warehouse.Business
{
	/// <summary>
	/// Says whether a connected database is accepted; a handler sets Cancelled to refuse it.
	/// </summary>
	public class DatabaseConnectedArgs : EventArgs
	{
		public bool Cancelled { get; set; }
	}

	/// <summary>
	/// How connecting the configured database ended.
	/// </summary>
	public enum DatabaseConnectResult
	{
		Connected,
		DatabaseNotFound,
		CannotConnect
	}

	/// <summary>
	/// The state the business layer shares: the settings, the add-in host, the database
	/// connection and the logged user.
	/// </summary>
	public static partial class BusinessDomain
	{
		private static WorkflowManagerBase workflowManager;

		public static ConfigurationHolder AppConfiguration { get; set; }

		/// <summary>The languages the program has a translation in (the locale folder's catalogs of the program's package).</summary>
		public static IEnumerable<System.Globalization.CultureInfo> GetAvailableLocales ()
		{
			return Warehouse.Component.ComponentHelper.GetAvailableLocales (AppConfiguration.LocalePackageFileName, StoragePaths.LocaleFolder);
		}

		/// <summary>
		/// The item codes keyed to key shortcuts (KeyShortcuts.KeyToString) that the touch screen adds
		/// at a key press; nothing in this program assigns any yet.
		/// </summary>
		public static Dictionary<string, string> QuickItems { get; } = new Dictionary<string, string> ();

		public static DataProvider DataAccessProvider { get; set; }

		public static User LoggedUser { get; set; }

		/// <summary>The user who logged in, under the name most callers use; the same as LoggedUser.</summary>
		public static User LoggedInUser
		{
			get { return LoggedUser; }
			set { LoggedUser = value; }
		}

		/// <summary>The company the program works for: the database's default company.</summary>
		public static CompanyRecord CurrentCompany => CompanyRecord.Default;

		public static RestrictionTree RestrictionTree { get; } = new RestrictionTree ();

		public static FeedbackProvider FeedbackProvider { get; } = new FeedbackProvider ();

		/// <summary>
		/// Raised after a database is connected; a handler may refuse it.
		/// </summary>
		public static event EventHandler<DatabaseConnectedArgs> DatabaseConnected;

		/// <summary>
		/// Raised after a new database is created and connected.
		/// </summary>
		public static event EventHandler DatabaseCreated;

		/// <summary>Raised before the provider is replaced to open the configured database.</summary>
		public static event EventHandler ChangingDatabase;

		/// <summary>Raised when a database was connected and accepted: this workstation works on it from now on.</summary>
		public static event EventHandler WorkstationInitialized;

		/// <summary>Raised when the database and the add-ins were let go.</summary>
		public static event EventHandler Deinitialized;

		/// <summary>
		/// What a price rule or an operation's check has to tell the user, and a price rule's request
		/// for a user with more rights: the presentation shows them in its dialogs
		/// (PresentationDomain.AttachPriceRuleHandlers/AttachErrorMessageHandlers), and a screen of
		/// its own (the kiosk) takes them over while it is open.
		/// </summary>
		public static event EventHandler<Operations.MessageEventArgs> PriceRuleMessageReceived;

		public static event EventHandler<RequestForImpersonationEventArgs> PriceRuleRequestForImpersonation;

		public static event EventHandler<Operations.MessageEventArgs> ErrorMessageReceived;

		/// <summary>The time now, or the time a <see cref="DateTimeContext"/> of this thread sets.</summary>
		public static DateTime Now => DateTimeContext.Current?.GetTimeNow?.Invoke () ?? DateTime.Now;

		public static DateTime Today => DateTime.Today;

		/// <summary>The locations the logged-in user may work in (the one the user is bound to, else those the data workflow extenders give); empty when there is no such limit.</summary>
		public static HashSet<long> GetAllLocationsWithOperationsAccess ()
		{
			long locked = LoggedUser?.LockedLocationId ?? -1;
			if (locked > 0)
				return new HashSet<long> { locked };

			var locations = new HashSet<long> ();
			foreach (IDataWorkflowExtender extender in DataWorkflowExtenders)
				locations.UnionWith (extender.GetAllLocationsWithOperationsAccess ());
			return locations;
		}

		private static List<IDataWorkflowExtender> dataWorkflowExtenders;
		private static DataProvider dataWorkflowProvider;

		/// <summary>
		/// The extenders at /Warehouse/Business/Extend, bound to the open database when first asked
		/// for and let go when the program leaves it (or another provider is set); one that fails to
		/// bind is logged and left out.
		/// </summary>
		public static IList<IDataWorkflowExtender> DataWorkflowExtenders
		{
			get
			{
				if (dataWorkflowProvider != DataAccessProvider)
					DeinitializeDataWorkflowExtenders ();
				if (dataWorkflowExtenders != null || !AddinManager.IsInitialized || DataAccessProvider == null)
					return dataWorkflowExtenders ?? new List<IDataWorkflowExtender> ();

				dataWorkflowExtenders = new List<IDataWorkflowExtender> ();
				dataWorkflowProvider = DataAccessProvider;
				foreach (IDataWorkflowExtenderAddin extender in AddinManager.GetExtensionObjects<IDataWorkflowExtenderAddin> ("/Warehouse/Business/Extend"))
					try {
						extender.Initialize (DataAccessProvider);
						dataWorkflowExtenders.Add (extender);
					} catch (Exception ex) {
						ErrorHandling.LogException (ex, ErrorSeverity.Warning);
					}
				return dataWorkflowExtenders;
			}
		}

		private static void DeinitializeDataWorkflowExtenders ()
		{
			if (dataWorkflowExtenders != null)
				foreach (IDataWorkflowExtender extender in dataWorkflowExtenders)
					extender.Deinitialize ();
			dataWorkflowExtenders = null;
			dataWorkflowProvider = null;
		}

		/// <summary>
		/// Whether the extenders see the operation saved (Ready) within the time in milliseconds; a
		/// page waits so before it prints or pays an operation another site still has to save.
		/// </summary>
		public static bool WaitForPendingOperationToComplete (Operations.Operation operation, int waitSecondCount)
		{
			return DataWorkflowExtenders.All (e => e.WaitForPendingOperationToComplete (operation, waitSecondCount));
		}

		#region Dates and times as the user reads and types them

		/// <summary>The short date of the interface language.</summary>
		public static string GetFormattedDate (DateTime date)
		{
			return date.ToString ("d", System.Globalization.CultureInfo.CurrentCulture);
		}

		/// <summary>Hours and minutes, on a 24-hour clock or, when the settings say so, a 12-hour one.</summary>
		public static string GetFormattedTime (DateTime time)
		{
			return time.ToString (AppConfiguration?.Mode24Hours == false ? "h:mm tt" : "HH:mm", System.Globalization.CultureInfo.CurrentCulture);
		}

		public static string GetFormattedTime (TimeSpan time)
		{
			return GetFormattedTime (DateTime.MinValue.Add (time));
		}

		public static string GetFormattedDateTime (DateTime dateTime)
		{
			return GetFormattedDate (dateTime) + " " + GetFormattedTime (dateTime);
		}

		/// <summary>The date typed in the short date of the interface language; DateTime.MinValue when the text is no date.</summary>
		public static DateTime GetDateValue (string text)
		{
			return DateTime.TryParse (text, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out DateTime value) ? value.Date : DateTime.MinValue;
		}

		/// <summary>The time of day typed; zero when the text is no time.</summary>
		public static TimeSpan GetTimeValue (string text)
		{
			return DateTime.TryParse (text, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.NoCurrentDateDefault, out DateTime value) ? value.TimeOfDay : TimeSpan.Zero;
		}

		/// <summary>The date and time typed; DateTime.MinValue when the text is neither.</summary>
		public static DateTime GetDateTimeValue (string text)
		{
			return DateTime.TryParse (text, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out DateTime value) ? value : DateTime.MinValue;
		}

		/// <summary>The text typed as a value of the type (a number, date, enum or text); null when the text is empty or no such value.</summary>
		public static object GetObjectValue (Type type, string text)
		{
			if (string.IsNullOrEmpty (text))
				return null;
			type = Nullable.GetUnderlyingType (type) ?? type;
			try {
				if (type.IsEnum)
					return Enum.Parse (type, text, true);
				return type == typeof (DateTime) ? DateTime.Parse (text, CultureInfo.CurrentCulture) : Convert.ChangeType (text, type, CultureInfo.CurrentCulture);
			} catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException) {
				return null;
			}
		}

		#endregion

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
		/// Whether the operation may use the location: it must exist, and a user locked to a
		/// location may use only that one.
		/// </summary>
		public static bool CanUseLocationInOperation (Operations.Operation operation, long locationId, out string error, out string warning)
		{
			warning = null;
			error = null;
			if (Location.Cache.GetById (locationId) == null)
				error = Translator.GetString ("The location does not exist.");
			else if (LoggedInUser != null && LoggedInUser.LockedLocationId > 0 && LoggedInUser.LockedLocationId != locationId)
				error = Translator.GetString ("You may work only in your own location.");
			else if (operation != null)
				foreach (IDataWorkflowExtender extender in DataWorkflowExtenders)
					if (!extender.CanUseLocationInOperation (operation, locationId, out error, out warning))
						return false;
			return error == null;
		}

		/// <summary>Whether the transfer brings its goods into its target location here: no extender keeps the target elsewhere.</summary>
		public static bool CanIncreaseStoreAvailabilityOnTransfer (object context)
		{
			return DataWorkflowExtenders.All (extender => extender.CanIncreaseStoreAvailabilityOnTransfer (context));
		}

		public static bool IsDatabaseConnected => DataAccessProvider != null && DataAccessProvider.IsDatabaseConnected;

		/// <summary>Whether the open database is a local file (SQLite) rather than one on a server.</summary>
		public static bool IsLocalDatabase => DataAccessProvider is Warehouse.Data.SQLite.DataProvider;

		/// <summary>When the sync last brought the database up to date (the local setting Sync.LastSyncTime that the Hub's
		/// sync adapter writes); DateTime.MinValue when it never did.</summary>
		public static DateTime GetDatabaseLastUpdate ()
		{
			return DateTime.TryParse (DataAccessProvider?.GetLocalConfigByKey ("Sync.LastSyncTime"), out DateTime date) ? date : DateTime.MinValue;
		}

		/// <summary>The exchangers at /Warehouse/Business/Exchange that write files.</summary>
		public static IList<Exchange.IDataExporter> DataExporters =>
			AddinManager.GetExtensionObjects<Exchange.IDataExchanger> ("/Warehouse/Business/Exchange").OfType<Exchange.IDataExporter> ().ToList ();

		/// <summary>The exchangers at /Warehouse/Component/InvoiceExchange that send issued invoices on.</summary>
		public static IList<Exchange.IDataExchanger> InvoiceExporters => AddinManager.IsInitialized ?
			AddinManager.GetExtensionObjects<Exchange.IDataExchanger> ("/Warehouse/Component/InvoiceExchange").ToList () : new List<Exchange.IDataExchanger> ();

		/// <summary>The ways to create a database, at /Warehouse/Business/DatabaseCreator.</summary>
		public static IList<IDatabaseCreator> DatabaseCreators =>
			AddinManager.GetExtensionObjects<IDatabaseCreator> ("/Warehouse/Business/DatabaseCreator").ToList ();

		/// <summary>What is offered where an item or partner is not found: the providers at
		/// /Warehouse/Business/Suggestion/FindMissingEntity, by their order.</summary>
		public static IList<Suggestion.SuggestionProvider> SuggestionProviders {
			get {
				var providers = AddinManager.GetExtensionObjects<Suggestion.SuggestionProvider> ("/Warehouse/Business/Suggestion/FindMissingEntity").ToList ();
				providers.Sort (Suggestion.SuggestionProvider.CompareOrder);
				return providers;
			}
		}

		/// <summary>The lookups of an entity by a property's value, at /Warehouse/Business/Suggestion/FindEntityByProperty.</summary>
		public static IList<Suggestion.SuggestionPropertyProvider> SuggestionPropertyProviders =>
			AddinManager.GetExtensionObjects<Suggestion.SuggestionPropertyProvider> ("/Warehouse/Business/Suggestion/FindEntityByProperty").ToList ();

		/// <summary>The exchangers at /Warehouse/Business/Exchange that read files.</summary>
		public static IList<Exchange.IDataImporter> DataImporters =>
			AddinManager.GetExtensionObjects<Exchange.IDataExchanger> ("/Warehouse/Business/Exchange").OfType<Exchange.IDataImporter> ().ToList ();

		/// <summary>
		/// Makes the provider the configuration names and opens the configured database on it.
		/// The provider is kept even when the database is missing, so that it can be created.
		/// </summary>
		public static DatabaseConnectResult InitDataAccessProvider ()
		{
			ConfigurationHolder config = AppConfiguration;
			ChangingDatabase?.Invoke (null, EventArgs.Empty);
			DeinitializeDataWorkflowExtenders ();
			DataAccessProvider?.Dispose ();
			DataAccessProvider = CreateProvider (config.DbProvider, config.DbServer, config.DbServerPort, config.DbUser, config.DbPassword);
			try {
				if (!DataAccessProvider.CheckDatabaseExists (config.DbDatabase))
					return DatabaseConnectResult.DatabaseNotFound;

				DataAccessProvider.Database = config.DbDatabase;
				return DataAccessProvider.IsDatabaseConnected ? DatabaseConnectResult.Connected : DatabaseConnectResult.CannotConnect;
			} catch (Exception ex) {
				ErrorHandling.LogException (ex, ErrorSeverity.Warning);
				return DatabaseConnectResult.CannotConnect;
			}
		}

		/// <summary>
		/// Whether the server answers with these settings and, when a database is named, holds it.
		/// </summary>
		public static bool TryConnect (string provider, string server, uint port, string user, string password, string database)
		{
			try {
				using (DataProvider dataProvider = CreateProvider (provider, server, port, user, password))
					return string.IsNullOrEmpty (database) ?
						dataProvider.ExecuteScalar<int> ("SELECT 1") == 1 :
						dataProvider.CheckDatabaseExists (database);
			} catch (Exception ex) {
				ErrorHandling.LogException (ex, ErrorSeverity.Information);
				return false;
			}
		}

		private static DataProvider CreateProvider (string provider, string server, uint port, string user, string password)
		{
			DataProvider dataProvider = DataProvider.CreateProvider (provider, Translator.GetHelper (), server, port, user, password);
			dataProvider.ConnectTimeout = AppConfiguration.DbConnectTimeout;
			dataProvider.CommandTimeout = AppConfiguration.DbCommandTimeout;
			return dataProvider;
		}

		/// <summary>Tells the handlers that the program is about to leave the database it is on.</summary>
		public static void OnChangingDatabase ()
		{
			ChangingDatabase?.Invoke (null, EventArgs.Empty);
		}

		/// <summary>
		/// Creates the database on the current provider and makes it the current one; with
		/// WithBasicInformation it gets what a first login needs.
		/// </summary>
		public static void CreateDatabase (string databaseName, CreateDatabaseType type, Action<double> progressCallback)
		{
			DataAccessProvider.CreateDatabase (databaseName);
			if (type == CreateDatabaseType.WithBasicInformation)
				OnDatabaseCreated ();
			progressCallback?.Invoke (100);
		}

		/// <summary>
		/// Tells the handlers that a database was connected. Returns false when one refused it.
		/// </summary>
		public static bool OnDatabaseConnected ()
		{
			workflowManager = null;
			ReinitializePaymentProcessors ();
			AppConfiguration.DatabaseLoad ();
			var args = new DatabaseConnectedArgs ();
			InvokeEach (DatabaseConnected, args);
			if (!args.Cancelled)
				InvokeEach (WorkstationInitialized, EventArgs.Empty);
			return !args.Cancelled;
		}

		/// <summary>Calls each handler in turn; one that fails is logged, as an add-in's failure is, and the next goes on.</summary>
		static void InvokeEach (Delegate handlers, EventArgs args)
		{
			foreach (Delegate handler in handlers?.GetInvocationList () ?? new Delegate [0])
				try {
					handler.DynamicInvoke (null, args);
				} catch (System.Reflection.TargetInvocationException ex) {
					ErrorHandling.LogException (ex.InnerException);
				}
		}

		/// <summary>
		/// Puts in a new database what the first login needs (an owner without a password, a
		/// location, a partner, a VAT group, the company, the base currency and the ways to pay,
		/// cash first) and tells the handlers.
		/// </summary>
		public static void OnDatabaseCreated ()
		{
			new User { Name = Translator.GetString ("Owner"), UserLevel = UserLevel.Owner }.CommitChanges ();
			new Location { Name = Translator.GetString ("Default location") }.CommitChanges ();
			new Partner { Name = Translator.GetString ("Default partner") }.CommitChanges ();
			new VATGroup { Name = Translator.GetString ("Default VAT group") }.CommitChanges ();
			new CompanyRecord { Name = Translator.GetString ("Default company"), IsDefault = true }.CommitChanges ();
			new Currency { Name = Translator.GetString ("Default currency"), ExchangeRate = 1 }.CommitChanges ();
			new PaymentType { Name = Translator.GetString ("Cash"), BaseType = BasePaymentType.Cash }.CommitChanges ();
			new PaymentType { Name = Translator.GetString ("Card"), BaseType = BasePaymentType.Card }.CommitChanges ();
			new PaymentType { Name = Translator.GetString ("Bank transfer"), BaseType = BasePaymentType.BankTransfer }.CommitChanges ();
			if (AddinManager.IsInitialized)
				foreach (IDBCustomizer customizer in AddinManager.GetExtensionObjects<IDBCustomizer> ("/Warehouse/Business/DBCustomizer"))
					try {
						customizer.DbCreated (DataAccessProvider.Database, CreateDatabaseType.WithBasicInformation);
					} catch (Exception ex) {
						ErrorHandling.LogException (ex);
					}
			DatabaseCreated?.Invoke (null, EventArgs.Empty);
		}

		#region Payment processors

		static List<PaymentProcessorBase> allPaymentProcessors;
		static List<PaymentProcessorBase> paymentProcessors;

		/// <summary>
		/// One processor of each type at /Warehouse/Business/PaymentProcessor, made once: what each
		/// type is and uses. A processor that fails to name its type is logged and left out.
		/// </summary>
		public static IList<PaymentProcessorBase> AllPaymentProcessors
		{
			get { return allPaymentProcessors ?? (allPaymentProcessors = AddinManager.GetExtensionObjects<PaymentProcessorBase> ("/Warehouse/Business/PaymentProcessor").Where (HasTypeName).ToList ()); }
		}

		static bool HasTypeName (PaymentProcessorBase processor)
		{
			try {
				return processor.TypeName != null;
			} catch (Exception ex) {
				ErrorHandling.LogException (ex, processor.GetType ().FullName);
				return false;
			}
		}

		/// <summary>For each enabled PaymentProcessor record, a processor of each registered type of its type name, connected with its settings.</summary>
		public static IList<PaymentProcessorBase> PaymentProcessors
		{
			get
			{
				if (paymentProcessors != null)
					return paymentProcessors;

				paymentProcessors = new List<PaymentProcessorBase> ();
				foreach (PaymentProcessor record in PaymentProcessor.GetAll ().Where (p => p.Enabled))
					foreach (PaymentProcessorBase type in AllPaymentProcessors.Where (p => p.TypeName == record.TypeName)) {
						var processor = (PaymentProcessorBase) Activator.CreateInstance (type.GetType (), true);
						processor.Connect (record.GetParameters ());
						paymentProcessors.Add (processor);
					}
				return paymentProcessors;
			}
		}

		/// <summary>Disconnects the processors; they are made again from the records when next needed.</summary>
		/// <summary>
		/// Refreshes what the data access extenders keep of the report dates after the replica's id
		/// changed; the rows here hold only the replica's id, so nothing is kept to refresh.
		/// </summary>
		public static void InitializeDateAccessExtenders ()
		{
		}

		public static void ReinitializePaymentProcessors ()
		{
			if (paymentProcessors != null)
				foreach (PaymentProcessorBase processor in paymentProcessors)
					processor.Disconnect ();
			paymentProcessors = null;
		}

		/// <summary>
		/// Hands a payment to each processor (each one charges only the payments of its own
		/// types); false as soon as one refuses it (Failed or Cancelled).
		/// </summary>
		public static bool OnPaymentProcessed (Payment payment)
		{
			foreach (PaymentProcessorBase processor in PaymentProcessors) {
				PaymentProcessorResult result = processor.ProcessPayment (payment);
				if (result == PaymentProcessorResult.Failed || result == PaymentProcessorResult.Cancelled)
					return false;
			}
			return true;
		}

		/// <summary>Tells the processors that a payment was saved.</summary>
		public static void OnPaymentCommitted (Payment payment)
		{
			foreach (PaymentProcessorBase processor in PaymentProcessors)
				processor.PaymentCommitted (payment);
		}

		#endregion

		public static void Deinitialize ()
		{
			ReinitializePaymentProcessors ();
			allPaymentProcessors = null;
			LoggedUser = null;
			DeinitializeDataWorkflowExtenders ();
			DataAccessProvider?.Dispose ();
			DataAccessProvider = null;
			if (AddinManager.IsInitialized)
				AddinManager.Shutdown ();
			Deinitialized?.Invoke (null, EventArgs.Empty);
		}

		/// <summary>The devices the operations are finished on.</summary>
		public static DeviceManager DeviceManager { get; } = new DeviceManager ();

		/// <summary>Whether the Tanzanian online fiscal device works with the tax service's test hosts (the setting of that name).</summary>
		public static bool TanzaniaVFDTestMode => AppConfiguration?.TanzaniaVFDTestMode ?? false;

		/// <summary>Raised with a message a device or a background job has for the user.</summary>
		public static event EventHandler<Operations.MessageEventArgs> ErrorMessage;

		/// <summary>Hands a message for the user to the ErrorMessage handlers; with none, it goes to the error log.</summary>
		public static void OnErrorMessage (Operations.MessageEventArgs args)
		{
			if (ErrorMessage != null)
				ErrorMessage (null, args);
			else
				ErrorHandling.LogError (args.Message, args.ErrorSeverity);
		}

		/// <summary>The date in the given format; the short date of the interface language when there is none.</summary>
		public static string GetFormattedDate (DateTime date, string format)
		{
			return string.IsNullOrEmpty (format) ? GetFormattedDate (date) : date.ToString (format, CultureInfo.CurrentCulture);
		}

		/// <summary>The date typed in the given format (any date the interface language reads when there is none); DateTime.MinValue when the text is no date.</summary>
		public static DateTime GetDateValue (string text, string format)
		{
			if (string.IsNullOrEmpty (format))
				return GetDateValue (text);
			return DateTime.TryParseExact (text, format, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime value) ? value : DateTime.MinValue;
		}

		/// <summary>This computer's workstation in the connected database, stored there at the first read.</summary>
		public static Workstation CurrentWorkstation => Workstation.GetOrAdd (Environment.MachineName);

		/// <summary>Takes the edit of an operation that another site manages, to send it there (the part that syncs with the sites sets it).</summary>
		public static Func<Operations.Operation, bool> OperationEditRequestHandler { get; set; }

		/// <summary>Takes the annulment of an operation that another site manages (the part that syncs with the sites sets it).</summary>
		public static Action<Operations.Operation> OperationAnnulRequestHandler { get; set; }

		/// <summary>Whether the operation may be annulled here; no rule of the core refuses it, so there is no message.</summary>
		public static bool CanAnnulOperation (Operations.Operation operation, out string error, out string warning)
		{
			error = null;
			warning = null;
			return true;
		}

		/// <summary>Hands the annulment of an operation to the site that manages it.</summary>
		public static void RequestOperationAnnul (Operations.Operation operation)
		{
			OperationAnnulRequestHandler?.Invoke (operation);
			foreach (IDataWorkflowExtender extender in DataWorkflowExtenders)
				extender.RequestOperationAnnul (operation);
		}

		/// <summary>Raised when a document (an invoice or a note) is saved for an operation.</summary>
		public static event Action<Documents.InvoiceBase, Operations.Operation> DocumentAdded;

		public static void OnDocumentAdded (Documents.InvoiceBase document, Operations.Operation operation)
		{
			DocumentAdded?.Invoke (document, operation);
			foreach (IDataWorkflowExtender extender in DataWorkflowExtenders)
				extender.OnDocumentAdded (document, operation);
		}

		/// <summary>Raised when an operation is made from another (a transformation), with the operation it started from and the new one.</summary>
		public static event Action<Operations.Transformation, Operations.Operation, Operations.Operation> TransformationAdded;

		public static void OnTransformationAdded (Operations.Transformation transformation, Operations.Operation rootOperation, Operations.Operation newOperation)
		{
			TransformationAdded?.Invoke (transformation, rootOperation, newOperation);
			foreach (IDataWorkflowExtender extender in DataWorkflowExtenders)
				extender.OnTransformationAdded (transformation, rootOperation, newOperation);
		}

		/// <summary>Hands the edit of an operation to the site that manages it: true when it was taken and nothing is saved here.</summary>
		public static bool RequestOperationEdit (Operations.Operation operation)
		{
			return OperationEditRequestHandler?.Invoke (operation) ?? DataWorkflowExtenders.Any (e => e.RequestOperationEdit (operation));
		}
	}
}
