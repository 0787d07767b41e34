using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Reporting;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.OS;
using Warehouse.Presentation.Workflow;
using Assistant = Warehouse.Presentation.SetupAssistant.Assistant;
using Settings = Warehouse.Presentation.Dialogs.Settings;

namespace Warehouse.Presentation
{
	/// <summary>
	/// Starts the desktop program: the splash, the configuration, the add-ins, the database, the
	/// login and the main window with the menus of the add-ins.
	/// </summary>
	public static partial class PresentationDomain
	{
		static readonly OSIntegration osIntegration = new OSIntegration ();

		public static OSIntegration OSIntegration
		{
			get { return osIntegration; }
		}

		public static FrmMain MainForm { get; private set; }

		/// <summary>The shape of the screen the program runs on, by its width to its height.</summary>
		public static ScreenResolution ScreenResolution
		{
			get
			{
				Gdk.Screen screen = Gdk.Screen.Default;
				double ratio = screen == null || screen.Height == 0 ? 0 : (double) screen.Width / screen.Height;
				return ratio < 1.25 ? ScreenResolution.NarrowScreenResolution :
					ratio <= 1.34 ? ScreenResolution.SquareScreenResolution : ScreenResolution.WideScreenResolution;
			}
		}

		public static UIWorkflowManagerBase WorkflowManager { get; private set; }

		/// <summary>Starts Gtk; false when there is no display to run on.</summary>
		public static bool PreInit (string [] args)
		{
			if (!Application.InitCheck (DataHelper.ProductName ?? "Warehouse", ref args))
				return false;
			ComponentHelper.SetUIThread ();
			return true;
		}

		/// <summary>
		/// Runs the program until its main window closes. <paramref name="forExecutables"/> holds
		/// the start's table of module signatures.
		/// </summary>
		public static void Run (ResourcesProviderBase resources, string pinStyleColor, string [] args, Dictionary<string, byte []> forExecutables)
		{
			if (!PreInit (args))
				return;

			FormHelper.Init (resources);
			SplashScreen.ShowSplash (pinStyleColor);
			SplashScreen.SetProgress ("Loading configuration...", 0.1);
			BusinessDomain.InitAppConfiguration ();
			Translator.Init (new Warehouse.Business.MOTranslator.MOTranslationProvider ());

			SplashScreen.SetProgress (Translator.GetString ("Loading add-ins..."), 0.2);
			BusinessDomain.InitAddins (null);
			ErrorHandlingGlib.HookErrors (null);
			KeyShortcuts.LoadCustomShortcuts ();
			try {
				foreach (IStartupLauncher launcher in GetAddins<IStartupLauncher> ("/Warehouse/Presentation/StartUp"))
					RunAddin (() => launcher.Launch (status => SplashScreen.SetProgress (status, 0.3)));
			} catch (ApplicationAbortException) {
				// A launcher that ends the program (an update being installed) stops the start.
				SplashScreen.HideSplash ();
				return;
			}

			SplashScreen.SetProgress (Translator.GetString ("Connecting to database..."), 0.5);
			if (!ConnectDatabase ()) {
				SplashScreen.HideSplash ();
				return;
			}
			WorkflowManager = UIWorkflowManagerBase.Create ();

			SplashScreen.SetProgress (Translator.GetString ("Loading..."), 1);
			SplashScreen.HideSplash ();
			if (!Login ())
				return;
			RunSetupAssistant ();
			AttachDeviceManagerHandlers ();
			AttachPriceRuleHandlers ();
			AttachErrorMessageHandlers ();

			MainForm = new FrmMain ();
			foreach (IMenuLauncher launcher in GetAddins<IMenuLauncher> ("/Warehouse/Presentation/Menu"))
				RunAddin (() => launcher.Initialize (MainForm));
			MainForm.Show ();
			MainFormShown?.Invoke (MainForm, EventArgs.Empty);
			MainFormLoaded.Set ();
			Application.Run ();
		}

		/// <summary>Raised once the main window shows, after the menu launchers made its menus.</summary>
		public static event EventHandler MainFormShown;

		/// <summary>Set once the main window shows; background work that asks the user waits for it.</summary>
		public static System.Threading.ManualResetEvent MainFormLoaded { get; } = new System.Threading.ManualResetEvent (false);

		/// <summary>The size of the default screen, or null when there is no display.</summary>
		public static Gdk.Size? ScreenSize
		{
			get
			{
				Gdk.Screen screen = Gdk.Screen.Default;
				return screen == null ? (Gdk.Size?) null : new Gdk.Size (screen.Width, screen.Height);
			}
		}

		/// <summary>Closes every page of the main window's work book; <paramref name="force"/> asks none of them.</summary>
		public static void ForceCloseAllPages (bool force)
		{
			if (MainForm == null)
				return;
			while (MainForm.WorkBook.PagesCount > 0)
				MainForm.WorkBook.RemovePage (MainForm.WorkBook.GetPageAt (0));
		}

		/// <summary>Ends the program; <paramref name="force"/> asks nothing before.</summary>
		public static void Quit (bool force)
		{
			ComponentHelper.Invoke (Application.Quit, false, true);
		}

		/// <summary>
		/// Once the Gtk thread is free, starts the program again with the same arguments and ends this
		/// one (after a tool has changed the database it works on).
		/// </summary>
		public static void QueueRestart ()
		{
			GLib.Idle.Add (() => {
				string exe = System.Reflection.Assembly.GetEntryAssembly ().Location;
				string args = string.Join (" ", Environment.GetCommandLineArgs ().Skip (1).Select (a => "\"" + a + "\""));
				if (Type.GetType ("Mono.Runtime") != null)
					System.Diagnostics.Process.Start ("mono", "\"" + exe + "\" " + args);
				else
					System.Diagnostics.Process.Start (exe, args);
				Quit (true);
				return false;
			});
		}

		/// <summary>Runs <paramref name="action"/> on the Gtk thread and waits for it.</summary>
		public static void Invoke (System.Action action)
		{
			ComponentHelper.Invoke (action);
		}

		/// <summary>Device errors are asked about in the error dialog, which offers to retry.</summary>
		public static void AttachDeviceManagerHandlers ()
		{
			DetachDeviceManagerHandlers ();
			BusinessDomain.DeviceManager.HardwareErrorMessage += OnHardwareErrorMessage;
		}

		public static void DetachDeviceManagerHandlers ()
		{
			BusinessDomain.DeviceManager.HardwareErrorMessage -= OnHardwareErrorMessage;
		}

		/// <summary>A price rule's messages are shown in the error dialog (a screen of its own, the kiosk, detaches them while it shows them itself).</summary>
		public static void AttachPriceRuleHandlers ()
		{
			DetachPriceRuleHandlers ();
			BusinessDomain.PriceRuleMessageReceived += OnMessageReceived;
		}

		public static void DetachPriceRuleHandlers ()
		{
			BusinessDomain.PriceRuleMessageReceived -= OnMessageReceived;
		}

		/// <summary>An operation's error messages are shown in the error dialog.</summary>
		public static void AttachErrorMessageHandlers ()
		{
			DetachErrorMessageHandlers ();
			BusinessDomain.ErrorMessageReceived += OnMessageReceived;
		}

		public static void DetachErrorMessageHandlers ()
		{
			BusinessDomain.ErrorMessageReceived -= OnMessageReceived;
		}

		static void OnMessageReceived (object sender, Warehouse.Business.Operations.MessageEventArgs args)
		{
			Invoke (() => MessageError.ShowDialog (args.Message, args.ErrorSeverity));
		}

		static void OnHardwareErrorMessage (object sender, Warehouse.Business.Devices.HandleHardwareErrorArgs args)
		{
			Invoke (() => args.Response = FormHelper.HandleHardwareError (args.Exception));
		}

		/// <summary>
		/// The handlers that receive what a card reader recognises, and what a barcode scanner reads,
		/// while the page or dialog that enabled them is open.
		/// </summary>
		public static event EventHandler<Warehouse.Business.Devices.IdentificationReadArgs> CardRead;

		public static event EventHandler<Warehouse.Business.Devices.IdentificationReadArgs> BarcodeRead;

		public static void EnableCardReader (EventHandler<Warehouse.Business.Devices.IdentificationReadArgs> handler)
		{
			CardRead += handler;
		}

		public static void DisableCardReader (EventHandler<Warehouse.Business.Devices.IdentificationReadArgs> handler)
		{
			CardRead -= handler;
		}

		public static void EnableBarcodeScanner (EventHandler<Warehouse.Business.Devices.IdentificationReadArgs> handler)
		{
			BarcodeRead += handler;
		}

		public static void DisableBarcodeScanner (EventHandler<Warehouse.Business.Devices.IdentificationReadArgs> handler)
		{
			BarcodeRead -= handler;
		}

		/// <summary>
		/// Opens the report of the menu item <paramref name="sender"/>: the entry of the reports tree
		/// of the item's name makes its report, whose filters are asked for, and the result opens in
		/// a page of its own.
		/// </summary>
		public static void CreateReport (object sender)
		{
			string name = (sender as Warehouse.Presentation.OS.MenuItemBase)?.Name;
			ReportEntryNode node = ReportsTree.FindNode (entry => entry.Name == name && entry.Value != null);
			if (node == null)
				return;
			var report = (ReportQueryBase) Activator.CreateInstance (node.Value, node.Args as object [] ?? new object [0]);
			WbpReportResult page;
			using (var filter = new ReportFilter (report)) {
				filter.SetDataQuery ();
				if (filter.Run () != ResponseType.Ok)
					return;
				page = new WbpReportResult (filter.ExecuteReport (true), report) { Title = filter.Title };
			}
			MainForm.AddNewPage (page);
		}

		/// <summary>Applies the logged user's restrictions to the main window's menus again.</summary>
		public static void RefreshMainFormRestrictions (bool fullReload = false)
		{
			if (MainForm != null)
				MainForm.RefreshRestrictions ();
		}

		/// <summary>Shows the main window's status after the program switched its database (its title, the product's name, stays).</summary>
		public static void RefreshMainFormTitleAndStatusBar ()
		{
			MainForm?.RefreshStatusBar ();
		}

		/// <summary>
		/// The designer of documents' print forms, registered at /Warehouse/Presentation/DocumentDesigner
		/// (the print preview's Document designer); null when no add-in gives one.
		/// </summary>
		/// <summary>Whether the logged user may not see purchase prices (the restriction "mnuOperPurchasePrices").</summary>
		public static bool CheckPurchasePricesDisabled () => !BusinessDomain.RestrictionTree.HasAccess ("mnuOperPurchasePrices");

		public static IDocumentDesigner DocumentDesigner => GetAddins<IDocumentDesigner> ("/Warehouse/Presentation/DocumentDesigner").FirstOrDefault ();

		internal static IEnumerable<T> GetAddins<T> (string path) where T : class
		{
			var found = new List<T> ();
			foreach (TypeExtensionNode node in AddinManager.GetExtensionNodes (path)) {
				T addin = null;
				RunAddin (() => addin = node.CreateInstance () as T);
				if (addin != null)
					found.Add (addin);
			}
			return found;
		}

		/// <summary>An add-in that fails is logged and the program goes on without it.</summary>
		internal static void RunAddin (System.Action action)
		{
			try {
				action ();
			} catch (ApplicationAbortException) {
				throw;
			} catch (Exception ex) {
				ErrorHandling.LogException (ex);
			}
		}

		/// <summary>While the sync service brings the database up to date at the start, the splash screen says so.</summary>
		public static void DisplayUpgradingDatabaseProgress (bool busy)
		{
			if (busy)
				SplashScreen.SetProgress (Translator.GetString ("Upgrading database..."), 0.7);
		}

		/// <summary>Asks for a login again (another user, or another database); the program ends when none is made.</summary>
		public static void ChangeUser ()
		{
			if (Login ())
				RefreshMainFormRestrictions (true);
			else
				Quit (true);
		}

		static bool Login ()
		{
			using (UserLoginBase login = UserLoginBase.Create (UserLoginBase.LoginAction.Login)) {
				if (login.Run () != ResponseType.Ok)
					return false;
				BusinessDomain.LoggedUser = login.SelectedUser;
				return true;
			}
		}

		/// <summary>
		/// Connects the database the configuration names, creating it (with the data a first login
		/// needs) when it does not exist yet. False when it cannot be reached or a handler of
		/// BusinessDomain.DatabaseConnected refuses it.
		/// </summary>
		static bool ConnectDatabase ()
		{
			ConfigurationHolder config = BusinessDomain.AppConfiguration;
			if (string.IsNullOrEmpty (config.DbDatabase)) {
				config.DbDatabase = DataHelper.ProductName;
				config.SaveSetting (() => config.DbDatabase);
			}

			try {
				switch (BusinessDomain.InitDataAccessProvider ()) {
				case DatabaseConnectResult.DatabaseNotFound:
					SplashScreen.SetProgress (Translator.GetString ("Creating database..."), 0.6);
					BusinessDomain.DataAccessProvider.CreateDatabase (config.DbDatabase);
					BusinessDomain.OnDatabaseCreated ();
					break;
				case DatabaseConnectResult.CannotConnect:
					throw new InvalidOperationException (config.DbProvider + ": " + config.DbServer);
				}
			} catch (Exception ex) {
				ErrorHandling.LogException (ex);
				SplashScreen.HideSplash ();
				MessageError.ShowDialog (string.Format (Translator.GetString ("Cannot connect to the database \"{0}\"!"), config.DbDatabase), ErrorSeverity.Error, ex);
				return false;
			}

			if (BusinessDomain.OnDatabaseConnected ())
				return true;

			BusinessDomain.DataAccessProvider = null;
			return false;
		}

		/// <summary>
		/// The program's reports, under the Reports menu's name: each is registered with a
		/// restriction node of its name, whose text (the report's name) a report chooser shows.
		/// </summary>
		public static ReportEntryNode ReportsTree { get; } = CreateReportsTree ();

		static ReportEntryNode CreateReportsTree ()
		{
			var restrictions = new RestrictionNode ("mnuReports", () => Translator.GetString ("Reports"));
			BusinessDomain.RestrictionTree.Nodes.Add (restrictions);
			var reports = new ReportEntryNode ("mnuReports", null);
			foreach (Type report in new [] { typeof (ReportQuerySales), typeof (ReportQuerySalesByGoods), typeof (ReportQuerySalesByPointsOfSale) }) {
				string name = "mnuRep" + report.Name.Substring ("ReportQuery".Length);
				restrictions.Children.Add (new RestrictionNode (name, () => ((ReportQueryBase) Activator.CreateInstance (report)).Name));
				reports.Children.Add (new ReportEntryNode (name, report));
			}
			return new ReportEntryNode (null, null, reports);
		}

		/// <summary>
		/// Until the user finishes it, the setup assistant opens at each start with the steps and
		/// purposes of the add-ins; finishing it marks the setup as done.
		/// </summary>
		public static void RunSetupAssistant ()
		{
			ConfigurationHolder config = BusinessDomain.AppConfiguration;
			if (config.AppSetupFinished)
				return;

			var defaults = new Dictionary<string, string> (ConfigurationProvider.CustomDefaults);
			using (Assistant assistant = Assistant.CreateFromAddins ()) {
				if (!assistant.HasSteps || assistant.Run () != ResponseType.Ok)
					return;
			}
			// The custom defaults the chosen purpose set (AutoCreateInvoiceOnSale ...) apply from now on.
			config.SaveCustomDefaults (ConfigurationProvider.CustomDefaults
				.Where (d => !defaults.TryGetValue (d.Key, out string before) || before != d.Value).Select (d => d.Key).ToList ());
			config.AppSetupFinished = true;
			config.SaveSetting (() => config.AppSetupFinished);
		}

		/// <summary>Opens the settings dialog on the page of type <paramref name="page"/>, or on the first one.</summary>
		public static void ShowSettings (Type page = null)
		{
			using (Settings settings = new Settings ()) {
				if (page != null)
					settings.SelectPage (page);
				settings.Run ();
			}
		}

		/// <summary>
		/// Tells the user that the database connection was lost when the error, or one it wraps,
		/// is a <see cref="DbConnectionLostException"/>; false, with nothing shown, for any other error.
		/// The handlers at /Warehouse/Presentation/DatabaseConnectionLostHandler may add buttons to
		/// the message and take the answer.
		/// </summary>
		public static bool ShowDatabaseConnectionLostMessage (Exception ex)
		{
			for (Exception e = ex; e != null; e = e.InnerException) {
				if (!(e is DbConnectionLostException))
					continue;

				List<IDatabaseConnectionLostHandler> handlers = GetAddins<IDatabaseConnectionLostHandler> ("/Warehouse/Presentation/DatabaseConnectionLostHandler").ToList ();
				using (MessageError message = new MessageError (Translator.GetString ("The connection to the database was lost."), ErrorSeverity.Error, e)) {
					foreach (IDatabaseConnectionLostHandler handler in handlers)
						RunAddin (() => handler.OnErrorMessageCreated (message));
					ResponseType response = message.Run ();
					foreach (IDatabaseConnectionLostHandler handler in handlers) {
						bool handled = false;
						RunAddin (() => handled = handler.OnErrorMessageResponse (response));
						if (handled)
							break;
					}
				}
				return true;
			}
			return false;
		}
	}
}
