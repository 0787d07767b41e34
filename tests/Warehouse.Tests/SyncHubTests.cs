using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Gtk;
using Mono.Addins;
using Newtonsoft.Json.Linq;
using Warehouse.Business;
using Warehouse.Business.Licensing;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// The Hub add-in (003): the support information of the group's dealer, from the sync
	/// settings; the telemetry the user allows, reported to the cloud's telemetry service (its
	/// stand-in on 127.0.0.1), and the commands the service hands back, run by the sync command
	/// handlers at /Warehouse/Sync/Common.
	/// </summary>
	[Collection ("ModulesDatabase")]
	public class SyncHubTests : IDisposable
	{
		static readonly Assembly warehouse = typeof (BusinessDomain).Assembly;
		readonly ConfigurationHolder formerConfiguration = BusinessDomain.AppConfiguration;

		// the tests after these find the configuration they had
		public void Dispose () => BusinessDomain.AppConfiguration = formerConfiguration;

		static SyncHubTests ()
		{
			Application.Init ();
		}

		static T Field<T> (object dialog, string name) =>
			(T) dialog.GetType ().GetField (name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue (dialog);

		static object SyncSettings (params (string name, object value) [] values)
		{
			var config = new InMemoryConfigurationHolder ();
			BusinessDomain.AppConfiguration = config;
			BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "sync-hub-addins"));
			object settings = config.Addins [warehouse.GetType ("SyncConfiguration")];
			foreach (var (name, value) in values)
				settings.GetType ().GetProperty (name).SetValue (settings, value);
			return settings;
		}

		[Fact]
		public void SupportInformationShowsTheDealersContactsAndHidesTheButtonsOfThoseNotSet ()
		{
			SyncSettings (("ICSupportCompany", "Dealer Ltd"), ("ICSupportTelephone", "+359 2 123"), ("ICSupportEmail", ""),
				("ICSupportCoordsLat", 42.69), ("ICSupportCoordsLon", 23.32));

			var dialog = (IDisposable) Activator.CreateInstance (warehouse.GetType ("SupportInformationDialog"));
			using (dialog) {
				Assert.Equal ("Support Information", Field<Dialog> (dialog, "dlgSupportInformation").Title);
				Assert.Contains ("Dealer Ltd", ((WrapLabel) Field<Alignment> (dialog, "algCompanyName").Child).Markup);
				Assert.Equal ("+359 2 123", Field<Label> (dialog, "lblTelephoneValue").Text);
				Assert.False (Field<Button> (dialog, "btnEmail").Visible);
				// no address: the coordinates stand in its place, and the button opens the map at them
				Assert.Contains ("Lat: 42.69, Lon: 23.32", ((WrapLabel) Field<Alignment> (dialog, "algAddressValue").Child).Markup);
				Assert.True (Field<Button> (dialog, "btnAddress").Visible);
			}
		}
	
		// a dealer south of the equator and west of Greenwich: its coordinates stand in for the address too
		[Fact]
		public void SupportInformationOffersTheDealersCoordinatesSouthAndWestOfZero ()
		{
			SyncSettings (("ICSupportCompany", "Dealer SA"), ("ICSupportCoordsLat", -34.6), ("ICSupportCoordsLon", -58.38));

			var dialog = (IDisposable) Activator.CreateInstance (warehouse.GetType ("SupportInformationDialog"));
			using (dialog) {
				Assert.Contains ("Lat: -34.6, Lon: -58.38", ((WrapLabel) Field<Alignment> (dialog, "algAddressValue").Child).Markup);
				Assert.True (Field<Button> (dialog, "btnAddress").Visible);
			}
		}

		[Fact]
		public void TheHubsLicenceConsumerIsReadAtItsPathAndHasNoLicenceWithoutOne ()
		{
			SyncSettings ();
			ILicenseConsumer consumer = BusinessDomain.AllLicenseConsumers.Single (c => c.GetType ().Name == "WarehouseLicenseConsumer");
			consumer.Reinit ();
			Assert.Equal ("NavisionLicenseConsumerManager", consumer.Name);
			Assert.Equal (LicenseConsumerStatus.NoLicense, consumer.Status);
			Assert.Equal ("Sale module", consumer.LicenseType);
			Assert.Same (consumer, warehouse.GetType ("WarehouseLicenseConsumer").GetMethod ("GetInstance").Invoke (null, null));
		}

		[Theory, MemberData (nameof (ModulesDatabaseCollection.Providers), MemberType = typeof (ModulesDatabaseCollection))]
		public void TrackedEventsAreReportedOnlyOnceAllowedAndTheCommandsHandedBackRunByTheirHandlers (string kind)
		{
			DataProvider provider = ModulesDatabaseCollection.Connect (kind);
			if (provider == null)
				return;
			using var stub = new TelemetryStub ();
			try {
				object settings = SyncSettings (("ICServer", stub.Url), ("TelemetryClientId", "client-1"));
				stub.AddCommand ("client-1", "c1", "update", new Dictionary<string, string> ());
				stub.AddCommand ("client-1", "c2", "no-such-command", null);

				BusinessDomain.FeedbackProvider.TrackEvent ("Payment", "Cancelled");
				settings.GetType ().GetProperty ("SendTelemetry").SetValue (settings, true);
				BusinessDomain.FeedbackProvider.TrackEvent ("Payment", "New", "cash");

				for (int i = 0; i < 600 && stub.Acks.Count < 2; i++)
					Thread.Sleep (50);
				JObject report = Assert.Single (stub.Reports);
				Assert.Equal ("client-1", (string) report ["clientId"]);
				Assert.Equal ("Inactive", (string) report ["licenseType"]);
				JToken tracked = Assert.Single (report ["events"]);
				Assert.Equal (new [] { "event", "Payment", "New", "cash" },
					new [] { "type", "category", "name", "value" }.Select (key => (string) tracked [key]));
				Assert.Equal (new [] { "c1 done", "c2 unknown" },
					stub.Acks.Select (ack => ack.device + ack.ack ["commandId"] + " " + ack.ack ["status"]).Select (a => a.Substring ("client-1".Length)));
			} finally {
				ModulesDatabaseCollection.Drop (provider);
			}
		}

		[Fact]
		public void TheHubItemIsRestrictedForAdministratorsAndTheSupportItemShowsOnlyWithADealersContact ()
		{
			object settings = SyncSettings (("ICSupportCompany", "Dealer Ltd"));
			FrmMain main = new FrmMain ();
			AddinManager.GetExtensionObjects<IMenuLauncher> ("/Warehouse/Presentation/Menu", false)
				.Single (l => l.GetType ().Name == "SyncMainMenuLauncher").Initialize (main);
			try {
				Assert.NotNull (main.MainMenu.FindMenuItem ("{Hub}Hub", true));
				Assert.True (BusinessDomain.RestrictionTree.FindNode ("{Hub}Hub").IsRestrictedFor (UserLevel.Administrator));
				var support = main.MainMenu.FindMenuItem ("{InfoOnSale}About InfoOnSale", true);
				main.RefreshRestrictions ();
				Assert.True (support.Visible);
				settings.GetType ().GetProperty ("ICSupportCompany").SetValue (settings, "");
				main.RefreshRestrictions ();
				Assert.False (support.Visible);
			} finally {
				main.Window.Destroy ();
			}
		}

		[Fact]
		public void TheHubsStartAndItsReplicaCreatorAreFoundAtTheirPathsAndStopAtTheHubSessionsHiddenName ()
		{
			SyncSettings ();
			IStartupLauncher start = AddinManager.GetExtensionObjects<IStartupLauncher> ("/Warehouse/Presentation/StartUp", false)
				.Single (l => l.GetType ().Name == "StartupLauncher");
			IDatabaseCreator creator = Assert.Single (BusinessDomain.DatabaseCreators);
			Assert.Equal ("ProgressDatabaseCreator", creator.GetType ().Name);
			foreach (System.Action step in new System.Action [] { () => start.Launch (text => { }), () => creator.Create ("replica", false) }) {
				var failed = Assert.Throws<TypeInitializationException> (step);
				Assert.Equal ("ClientSessionHelper", failed.TypeName);
			}
		}

		[Fact]
		public void TheHubsLicenceInstallerStopsAtTheHubSessionsHiddenName ()
		{
			SyncSettings ();
			// the installer registered at the licensing add-in's point
			var installer = (Warehouse.Licensing.ILicenseInstaller) Assert.Single (Mono.Addins.AddinManager.GetExtensionObjects ("/Warehouse/Licensing/LicenseInstaller", false));
			Assert.Equal ("LicenseInstaller", installer.GetType ().Name);
			var failed = Assert.Throws<TypeInitializationException> (() => installer.Launch ());
			Assert.Equal ("ClientSessionHelper", failed.TypeName);
			Assert.Contains ("StringResources", failed.InnerException.StackTrace);
		}

		[Fact]
		public void TheMainWindowsStatusBarShowsTheHubsSyncStateAndItsClickStopsAtTheHubSessionsHiddenName ()
		{
			SyncSettings ();
			DataProvider provider = ModulesDatabaseCollection.Connect ("SQLite");
			// the database was last brought up to date two days ago
			provider.SetLocalConfig ("Sync.LastSyncTime", DateTime.Now.AddDays (-2).ToString ("O"));
			FrmMain main = new FrmMain ();
			MethodInfo setState = warehouse.GetType ("SyncManager").GetMethod ("SetState", BindingFlags.NonPublic | BindingFlags.Static);
			object formerState = warehouse.GetType ("SyncManager").GetMethod ("GetState").Invoke (null, null);
			try {
				// the status bar under the work book holds the Hub's widget from /Warehouse/Presentation/StatusWidget
				var button = (Button) ((HBox) ((VBox) main.Window.Child).Children.Last ()).Children.First ();
				setState.Invoke (null, new object [] { Warehouse.Sync.Common.SyncState.WaitingUpdate, null });
				Label status = ((HBox) button.Child).Children.OfType<Label> ().Single ();
				Assert.Equal ("Update waiting", status.Text);
				Assert.StartsWith ("Updates are available", button.TooltipText);
				// in dark orange: older than a day, not yet a week
				var colour = ((Pango.AttrForeground) status.Layout.Attributes.Iterator.Get (Pango.AttrType.Foreground)).Color;
				Assert.Equal ((0xFFFF, 0x8C8C, 0), (colour.Red, colour.Green, colour.Blue));
				// the click's failure reaches Gtk's handler of callback exceptions, as the program's own
				Exception failed = null;
				GLib.UnhandledExceptionHandler caught = args => { failed = ((Exception) args.ExceptionObject).InnerException; args.ExitApplication = false; };
				GLib.ExceptionManager.UnhandledException += caught;
				button.Click ();
				GLib.ExceptionManager.UnhandledException -= caught;
				Assert.Equal ("ClientSessionHelper", Assert.IsType<TypeInitializationException> (failed).TypeName);
			} finally {
				setState.Invoke (null, new [] { formerState, null });
				main.Window.Destroy ();
				ModulesDatabaseCollection.Drop (provider);
			}
		}

		// the database and group manager loads its layout, then asks the Hub's session whether this database is a replica, which stops at its hidden name
		[Fact]
		public void TheDatabaseManagerStopsAtTheHubSessionsHiddenName ()
		{
			SyncSettings ();
			var failed = Assert.IsType<TypeInitializationException> (Assert.Throws<TargetInvocationException> (() => Activator.CreateInstance (warehouse.GetType ("ManageDatabasesDialog"), new object [] { false })).InnerException);
			Assert.Equal ("ClientSessionHelper", failed.TypeName);
			Assert.Contains ("at ManageDatabasesDialog.UpdateControlsState", failed.StackTrace);
		}

		// the manager's groups panel without a group asks to create or connect one and shows the licensing tab; a group's replicas tab stops at its hidden string
		[Fact]
		public void TheGroupsPanelShowsTheLicensingTabAndAGroupsReplicasStopAtTheirHiddenString ()
		{
			SyncSettings ();
			Type panelType = warehouse.GetType ("SyncGroupsPanel");
			var panel = (Container) Activator.CreateInstance (panelType, new Warehouse.Sync.Common.UserProfileDescription (), null, false);
			var texts = RegisteredDialogsTests.Descendants (panel).OfType<Label> ().Select (l => l.Text).ToList ();
			Assert.Contains ("Use the buttons below to create or connect to a group:", texts);
			Assert.Contains ("Registered user:", texts);
			Assert.Contains ("Start trial", texts);
			// "I have a license" asks for the licence key and its start date; the key sent stops at the Manage service's hidden address
			ChooseEditTests.AnswerNext (dialog => {
				ChooseEditTests.Find<Entry> (dialog, "txtCode").Text = "abcd-efgh-ijkl";
				ChooseEditTests.Find<Button> (dialog, "btnOK").Click ();
			});
			Exception sent = null;
			GLib.UnhandledExceptionHandler caught = args => { sent = ((Exception) args.ExceptionObject).InnerException; args.ExitApplication = false; };
			GLib.ExceptionManager.UnhandledException += caught;
			RegisteredDialogsTests.Descendants (panel).OfType<Button> ().Single (b => b.Name == "btnAddLicense").Click ();
			GLib.ExceptionManager.UnhandledException -= caught;
			Assert.Contains ("at ManageServiceClient.GetEndpointAddress", sent.StackTrace);
			panel.Destroy ();

			var group = new Warehouse.Sync.Common.GroupDescription { Id = Guid.NewGuid (), Name = "Shop", Replicas = new Warehouse.Sync.Common.ReplicaDescription [0],
				Locations = new Warehouse.Sync.Common.LocationDescription [0], Accesses = new Warehouse.Sync.Common.AccessDescription [0], Services = new Warehouse.Sync.Common.ServiceDescription [0] };
			var failed = Assert.Throws<TargetInvocationException> (() => Activator.CreateInstance (panelType, new Warehouse.Sync.Common.UserProfileDescription { Groups = new [] { group } }, null, false));
			Assert.Contains ("at ReplicaGroupPanel.Populate", failed.InnerException.StackTrace);
			Assert.Contains ("ResourceStrings", failed.InnerException.StackTrace);
		}

		// the cloud login offers the last e-mail used; its Continue stops at the Manage service's hidden address
		[Fact]
		public void TheCloudLoginOffersTheLastEmailAndItsContinueStopsAtTheServicesHiddenAddress ()
		{
			SyncSettings (("ICLastEmail", "owner@shop.test"));
			using (var login = (Warehouse.Presentation.Dialogs.DialogBase) Activator.CreateInstance (warehouse.GetType ("SyncUserLoginDialog"))) {
				var widgets = RegisteredDialogsTests.Descendants (login.DialogControl).ToList ();
				Assert.Equal ("owner@shop.test", widgets.OfType<Entry> ().Single (e => e.Name == "txtEmail").Text);
				Exception failed = null;
				GLib.UnhandledExceptionHandler caught = args => { failed = ((Exception) args.ExceptionObject).InnerException; args.ExitApplication = false; };
				GLib.ExceptionManager.UnhandledException += caught;
				widgets.OfType<Button> ().Single (b => b.Name == "btnOK").Click ();
				GLib.ExceptionManager.UnhandledException -= caught;
				Assert.Contains ("at ManageServiceClient.GetEndpointAddress", failed.StackTrace);
			}
		}

		// creating a sync group offers the company's name for the group and the database's name; OK stops at the Manage service's hidden address
		[Fact]
		public void TheGroupCreationOffersTheCompanyAndDatabaseNamesAndItsOkStopsAtTheServicesHiddenAddress ()
		{
			SyncSettings ();
			string database = PresentationTests.ConnectNewDatabase ("sync-group");
			BusinessDomain.AppConfiguration.DbDatabase = "shop";
			Warehouse.Business.Entities.CompanyRecord company = Warehouse.Business.Entities.CompanyRecord.Default;
			company.Name = "Trade Ltd";
			company.CommitChanges ();
			using (var create = (Warehouse.Presentation.Dialogs.DialogBase) Activator.CreateInstance (warehouse.GetType ("SyncGroupCreateDialog"), new object [] { false })) {
				var widgets = RegisteredDialogsTests.Descendants (create.DialogControl).ToList ();
				Assert.Equal (("shop", "Trade Ltd"), (widgets.OfType<Entry> ().Single (e => e.Name == "txtDatabase").Text, widgets.OfType<Entry> ().Single (e => e.Name == "txtGroup").Text));
				Assert.False (widgets.Single (w => w.Name == "algJoinCreate").Visible);
				Exception failed = null;
				GLib.UnhandledExceptionHandler caught = args => { failed = ((Exception) args.ExceptionObject).InnerException; args.ExitApplication = false; };
				GLib.ExceptionManager.UnhandledException += caught;
				widgets.OfType<Button> ().Single (b => b.Name == "btnAdd").Click ();
				GLib.ExceptionManager.UnhandledException -= caught;
				Assert.Contains ("at ManageServiceClient.GetEndpointAddress", failed.StackTrace);
			}
			DatabaseTests.Leave (database);
		}

		// the Hub's data synchronization shortcut enters the accelerator map at the start with Ctrl+Shift+I
		[Fact]
		public void TheHubsShortcutEntersTheAcceleratorMap ()
		{
			SyncSettings ();
			KeyShortcuts.LoadCustomShortcuts ();
			(uint key, Gdk.ModifierType modifier) found = default;
			AccelMap.ForeachUnfiltered (IntPtr.Zero, (data, path, key, mods, changed) => { if (path == "<Warehouse>/server_data_synchronization") found = (key, mods); });
			Assert.Equal (((uint) Gdk.Key.I, KeyShortcuts.ControlModifier | Gdk.ModifierType.ShiftMask), found);
		}

		[Fact]
		public void TheSetupAssistantsHubIntroductionStopsAtItsHiddenTitle ()
		{
			SyncSettings ();
			var step = AddinManager.GetExtensionObjects<Warehouse.Presentation.SetupAssistant.StepBase> ("/Warehouse/Presentation/SetupAssistant/Step", false)
				.Single (s => s.GetType ().Name == "ProductIntroStep");
			Assert.Contains ("StringResources", Assert.ThrowsAny<Exception> (() => step.Title).StackTrace);
		}
	}
}
