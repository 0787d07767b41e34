using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Exchange;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.SetupAssistant;
using Xunit;
using static Warehouse.Tests.ChooseEditTests;
using static Warehouse.Tests.RegisteredDialogsTests;
using Item = Warehouse.Business.Entities.Item;
using Assistant = Warehouse.Presentation.SetupAssistant.Assistant;
using Warehouse.Component;
using Warehouse.Presentation.Widgets;

namespace Warehouse.Tests
{
	/// <summary>
	/// The setup assistant's items and locations import steps (017) and database choice (018), the
	/// stock-taking printer and the item editor's lots page (025), and the shift settings page of
	/// Tools > Settings with its payment types chooser (028).
	/// </summary>
	[Collection ("ModulesDatabase")]
	public class SetupStepsAndShiftSettingsTests
	{
		static readonly Assembly warehouse = typeof (Assistant).Assembly;

		static SetupStepsAndShiftSettingsTests ()
		{
			Application.Init ();
		}

		static void Set (object target, string field, object value) =>
			target.GetType ().GetField (field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue (target, value);

		static object Call (object target, string method, params object [] args) =>
			target.GetType ().GetMethod (method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke (target, args);

		/// <summary>Runs the main loop until <paramref name="done"/>, for ten seconds at most.</summary>
		static void Pump (Func<bool> done)
		{
			DateTime end = DateTime.Now.AddSeconds (10);
			while (!done () && DateTime.Now < end) {
				while (Application.EventsPending ())
					Application.RunIteration (false);
				System.Threading.Thread.Sleep (10);
			}
			Assert.True (done ());
		}

		static IDataImporter Tsv (string file, params string [] lines)
		{
			File.WriteAllLines (file, lines);
			IDataImporter importer = BusinessDomain.DataImporters.First (i => i.GetType ().Name == "TSVDataImporter");
			for (Type type = importer.GetType (); type != null; type = type.BaseType)
				type.GetProperty ("SuppressLicenseLimitationWarning", BindingFlags.Static | BindingFlags.NonPublic)?.SetValue (null, true);
			return importer;
		}

		/// <summary>The import page with the importer chosen and the file typed, as its widget (whose texts are hidden) would hold them.</summary>
		static T ImportPage<T> (IDataImporter importer, string file) where T : new ()
		{
			var page = new T ();
			var combo = new ComboBox ();
			combo.Load (new [] { new KeyValuePair<string, IDataImporter> (importer.ExchangeType, importer) }, "Value", "Key");
			Set (page, "comboExchanger", combo);
			Set (page, "entryFileName", new Entry { Text = file });
			Set (page, "labelFileName", new Label ());
			Set (page, "buttonChoose", new Button ());
			return page;
		}

		static void Start (string kind, System.Action test) => BusinessServicesTests.Run (kind, provider => {
			BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "setup-steps-addins"));
			BusinessDomain.AppConfiguration = new ConfigurationProvider ();
			BusinessDomain.LoggedUser = new User { Id = 1, Name = "Owner", UserLevel = UserLevel.Owner };
			Warehouse.Component.ComponentHelper.SetUIThread ();
			try {
				test ();
			} finally {
				BusinessDomain.LoggedUser = null;
			}
		});

		// Items import: the step shows its registered page, which stops at its hidden texts (logged);
		// the page itself asks the column of each property and leaves the import to a background job,
		// which stops at its hidden progress text and fails the step
		[Theory, MemberData (nameof (ModulesDatabaseCollection.Providers), MemberType = typeof (ModulesDatabaseCollection))]
		public void TheItemsImportPageMapsTheFileAndItsJobStopsAtItsHiddenProgressText (string kind) => Start (kind, () => {
			var step = new StepItems ();
			Assert.True (step.IsAvailable);
			using (var assistant = new Assistant (step)) {
				Assert.Equal ("Items", assistant.DialogControl.Title);
				string file = Path.Combine (Path.GetTempPath (), "setup-items-" + Guid.NewGuid ().ToString ("N") + ".tsv");
				IDataImporter importer = Tsv (file, "Name\tItem code\tMeasure", "Tea\tT1\tpcs");
				var page = ImportPage<Warehouse.Exchange.SetupAssistant.ItemsImport> (importer, file);
				Assert.True (page.Validate ());
				// each property starts at the column of its name (Code, Barcode, Name, Measure ...)
				var columns = new List<int> ();
				AnswerNext (dialog => {
					columns.AddRange (Enumerable.Range (0, 4).Select (i => Find<ComboBox> (dialog, "cboColumn" + i).Active));
					Find<ComboBox> (dialog, "cboColumn0").Active = 2;
					Find<Button> (dialog, "btnOK").Click ();
				});
				Assert.True (page.CommitChanges (step, assistant));
				Pump (() => step.Status != StepStatus.NotVisited);
				Assert.Equal (new [] { 0, 0, 1, 3 }, columns);
				Assert.Equal (StepStatus.Failed, step.Status);

				// the job behind the hidden text: the rows as mapped, a row that fails its checks left out
				File.AppendAllLines (file, new [] { "\tT2\tkg", "Milk\tT3\tl" });
				var map = new PropertyMap { [typeof (Item).GetProperty ("Name")] = 0, [typeof (Item).GetProperty ("Code")] = 1, [typeof (Item).GetProperty ("MUnit")] = 2 };
				var counts = new List<int> ();
				ExchangeHelper.ImportObjects<Item> (importer, file, map,
					(Item item, long? number, int current, int total, out bool cancel) => {
						counts.Add (total);
						cancel = false;
						if (item.Validate (FormHelper.SilentValidationCallback, new StateHolder ()))
							item.CommitChanges ();
					});
				Assert.Equal (new [] { 3, 3, 3 }, counts);
				Assert.Equal (new [] { "Milk", "Tea" }, BusinessDomain.DataAccessProvider.ExecuteList<string> ("SELECT Name FROM goods ORDER BY Name").ToArray ());
			}
		});

		// Locations import: a missing file keeps the user on the page; no file skips the step; a file is
		// imported by the job, which stops at its hidden progress text
		[Theory, MemberData (nameof (ModulesDatabaseCollection.Providers), MemberType = typeof (ModulesDatabaseCollection))]
		public void TheLocationsImportPageSkipsWithoutAFileAndRefusesAMissingOne (string kind) => Start (kind, () => {
			var step = new StepLocations ();
			Assert.True (step.IsAvailable);
			string file = Path.Combine (Path.GetTempPath (), "setup-locations-" + Guid.NewGuid ().ToString ("N") + ".tsv");
			IDataImporter importer = Tsv (file, "Name\tCode", "Bar\tB1");
			using (var assistant = new Assistant (step)) {
				var page = ImportPage<Warehouse.Exchange.SetupAssistant.LocationsImport> (importer, file + ".missing");
				// the refusal of a missing file stops at its hidden message
				Assert.Contains ("ResourceStrings", Assert.ThrowsAny<Exception> (() => page.Validate ()).ToString ());

				page = ImportPage<Warehouse.Exchange.SetupAssistant.LocationsImport> (importer, string.Empty);
				Assert.True (page.Validate ());
				Assert.True (page.CommitChanges (step, assistant));
				Assert.Equal (StepStatus.Skipped, step.Status);

				// a mapping cancelled imports nothing and keeps the step
				page = ImportPage<Warehouse.Exchange.SetupAssistant.LocationsImport> (importer, file);
				AnswerNext (dialog => dialog.Respond (ResponseType.Cancel));
				Assert.False (page.CommitChanges (step, assistant));
				Assert.Equal (StepStatus.Skipped, step.Status);
			}
		});

		// unlicensed, a file of ten rows is imported whole (a callback that cancels stops the rows
		// there); one of more stops at the licence's limitation, whose message is hidden, and imports nothing
		[Fact]
		public void AnUnlicensedImportTakesTenRowsAndStopsAtTheLimitationPastThem () => Start ("SQLite", () => {
			string file = Path.Combine (Path.GetTempPath (), "setup-limit-" + Guid.NewGuid ().ToString ("N") + ".tsv");
			var map = new PropertyMap { [typeof (Location).GetProperty ("Name")] = 0 };
			var read = new List<string> ();
			IDataImporter importer = Tsv (file, new [] { "Name\tCode" }.Concat (Enumerable.Range (1, 10).Select (i => "Shop " + i + "\tS" + i)).ToArray ());
			ExchangeHelper.ImportObjects<Location> (importer, file, map, (Location location, long? number, int current, int total, out bool cancel) => { read.Add (location.Name); cancel = false; });
			Assert.Equal (Enumerable.Range (1, 10).Select (i => "Shop " + i), read);
			read.Clear ();
			ExchangeHelper.ImportObjects<Location> (importer, file, map, (Location location, long? number, int current, int total, out bool cancel) => { read.Add (location.Name); cancel = true; });
			Assert.Equal (new [] { "Shop 1" }, read);

			read.Clear ();
			File.AppendAllLines (file, new [] { "Shop 11\tS11" });
			Assert.Contains ("LicenseHelper", Assert.ThrowsAny<Exception> (() => ExchangeHelper.ImportObjects<Location> (importer, file, map,
				(Location location, long? number, int current, int total, out bool cancel) => { read.Add (location.Name); cancel = false; })).ToString ());
			Assert.Empty (read);
		});

		static StepBase DatabaseStep ()
		{
			var step = (StepBase) Activator.CreateInstance (warehouse.GetType ("DatabaseSetupStep"), true);
			Widget body = step.Body;
			// the choices show once the search for a server on the Internet is over
			Pump (() => Descendants (body).OfType<RadioButton> ().Count () == 3);
			return step;
		}

		static RadioButton Choice (StepBase step, string text) =>
			Descendants (step.Body).OfType<RadioButton> ().Single (r => Descendants (r).OfType<Label> ().Any (l => l.Text == text));

		// Database choice: the embedded database is chosen at once; MySQL with no server on the
		// Internet asks, in a background job, the password of the configured server and keeps it when it connects
		[Fact]
		public void TheDatabaseChoiceTakesSQLiteOrTheMySqlServerWhosePasswordConnects ()
		{
			string [] server = Environment.GetEnvironmentVariable ("WAREHOUSE_TEST_MYSQL")?.Split (';');
			var config = new InMemoryConfigurationHolder { DbProvider = "none", DbServer = server?[0] ?? "localhost", DbServerPort = uint.Parse (server?[1] ?? "3306"), DbUser = server?[2] ?? "root" };
			BusinessDomain.AppConfiguration = config;
			Warehouse.Component.ComponentHelper.SetUIThread ();
			using (var assistant = new Assistant ()) {
				// Next while the search is still going keeps the step
				var searching = (StepBase) Activator.CreateInstance (warehouse.GetType ("DatabaseSetupStep"), true);
				Assert.NotNull (searching.Body);
				Assert.False (searching.Complete (assistant));

				StepBase step = DatabaseStep ();
				Choice (step, "Embedded SQLite database").Active = true;
				Assert.True (step.Complete (assistant));
				Assert.Equal ((typeof (Data.SQLite.DataProvider).FullName, StepStatus.Complete), (config.DbProvider, step.Status));
				if (server == null)
					return;

				foreach (string password in new [] { server [3] + "-wrong", server [3] }) {
					config.DbProvider = "none";
					step = DatabaseStep ();
					Assert.True (Choice (step, "MySQL database server").Active);
					var shown = new List<string> ();
					AnswerNext (dialog => { shown.Add (dialog.Title); Find<Entry> (dialog, "txtEntry").Text = password; dialog.Respond (ResponseType.Ok); });
					if (password != server [3])
						AnswerNext (dialog => { shown.Add ("refused"); dialog.Respond (ResponseType.Ok); });
					Assert.True (step.Complete (assistant));
					Pump (() => step.Status != StepStatus.NotVisited);
					bool right = password == server [3];
					Assert.Equal (right ? new [] { step.Title } : new [] { step.Title, "refused" }, shown);
					Assert.Equal (right ? (typeof (Data.MySQL.DataProvider).FullName, StepStatus.Finished) : ("none", StepStatus.Failed), (config.DbProvider, step.Status));
				}
				Assert.Equal (server [3], config.DbPassword);
			}
		}

		// Stock-taking reprint: the printer registered for stock takings stops at its hidden
		// restriction name; the protocol it prints holds the count's differences at purchase prices
		[Theory, MemberData (nameof (ModulesDatabaseCollection.Providers), MemberType = typeof (ModulesDatabaseCollection))]
		public void TheStockTakingPrinterStopsAtItsHiddenRestrictionAndItsProtocolValuesTheDifferences (string kind) => Start (kind, () => {
			IOperationPrinter printer = Mono.Addins.AddinManager.GetExtensionObjects<IOperationPrinter> ("/Warehouse/Presentation/OperationPrinter")
				.Single (p => p.SupportedType == OperationType.StockTaking);
			Assert.Contains ("StringResolver", Assert.ThrowsAny<Exception> (() => printer.GetType ().GetMethod ("CanPrintOperation").Invoke (printer, new object [] { null })).ToString ());
			Assert.Contains ("StringResolver", Assert.ThrowsAny<Exception> (() => printer.PrintOperations (new long [0])).ToString ());

			var counted = new StockTakingOperation { LocationId = new Location { Name = "Shop" }.CommitChanges ().Id };
			counted.Details.Add (new StockTakingDetail { ItemId = new Item { Name = "Tea", MUnit = "pcs" }.CommitChanges ().Id, ExpectedQuantity = 5, EnteredQuantity = 3, PriceIn = 2, PriceOut = 7 });
			counted.Commit ();
			var protocol = new StockTakingProtocol (StockTakingOperation.GetById (counted.Id));
			Assert.Equal ((1, -4.0, "Shop"), (protocol.ProtocolDetails.Count, protocol.Total, protocol.Location));
			BusinessDomain.AppConfiguration.StockTakingPrice = PriceType.Sale;
			Assert.Equal (-14, new StockTakingProtocol (StockTakingOperation.GetById (counted.Id)).Total);

			var titles = new List<string> ();
			AnswerNext (dialog => { titles.Add (dialog.Title); dialog.Respond (ResponseType.Cancel); });
			using (var print = (DialogBase) Activator.CreateInstance (warehouse.GetType ("PrintMultipleStockTakingProtocols"), new object [] { new Warehouse.Business.Documents.Document [] { protocol } }))
				print.Run ();
			Assert.Equal (new [] { "Print Stock-taking Protocols" }, titles);
		});

		// Item editor's lots page: its layout's name is hidden; its cells' edits are kept on the lots
		// the item has at each location; the default lot is not renamed, the item's lines at that
		// location move to a new lot
		[Theory, MemberData (nameof (ModulesDatabaseCollection.Providers), MemberType = typeof (ModulesDatabaseCollection))]
		public void TheLotsPageKeepsItsEditsAndGivesTheDefaultLotsLinesALotOfTheirOwn (string kind) => Start (kind, () => {
			Type type = warehouse.GetType ("EditNewItemPage2");
			Assert.Contains ("StringResolver", Assert.Throws<TargetInvocationException> (() => Activator.CreateInstance (type, true)).InnerException.StackTrace);

			DataProvider data = BusinessDomain.DataAccessProvider;
			data.ExecuteNonQuery ("INSERT INTO lots (Name) VALUES ('NA')");
			data.ExecuteNonQuery ("INSERT INTO lots (Name, Location) VALUES ('L5', 'Shelf 1')");
			Item tea = new Item { Name = "Tea", MUnit = "pcs" }.CommitChanges (), milk = new Item { Name = "Milk", MUnit = "l" }.CommitChanges ();
			foreach (var (item, location, lot) in new [] { (tea.Id, 1L, 1L), (tea.Id, 2L, 1L), (milk.Id, 1L, 1L), (tea.Id, 1L, 2L) })
				data.ExecuteNonQuery ("INSERT INTO operations (OperType, Acct, GoodID, ObjectID, LotID, Qtty, Sign) VALUES (1, 1, @item, @location, @lot, 4, 1)",
					new DbParam ("item", item), new DbParam ("location", location), new DbParam ("lot", lot));

			object page = System.Runtime.Serialization.FormatterServices.GetUninitializedObject (type);
			GC.SuppressFinalize (page);
			List<Lot> lots = Lot.GetAvailablePerLocation (tea.Id);
			Assert.Equal (new [] { (1L, 1L), (2L, 1L), (1L, 2L) }, lots.Select (l => (l.ID, l.LocationId)).ToArray ());
			var columns = new ColumnController ();
			foreach (string field in new [] { "colName", "colSerialNumber", "colExpirationDate", "colProductionDate", "colLocation" })
				Set (page, field, columns.Add (new Column (field, "Name", 0.1)));
			Set (page, "changedLots", new List<Lot> ());
			Set (page, "item", tea);
			Set (page, "lotsModel", new BindingListModel<Lot> (lots));
			foreach (var (column, row, text) in new [] { (0, 0, "Spring"), (2, 0, "2030-12-31"), (3, 0, "no date"), (0, 1, "  "), (4, 1, "Shelf 2") })
				Call (page, "EvaluateCellValue", new CellPosition (column, row), text);
			Assert.Equal ((new DateTime (2030, 12, 31), (DateTime?) null, string.Empty), (lots [0].ExpirationDate, lots [0].ProductionDate, lots [1].Name));
			((IEditNewItemPage) page).CommitChanges (tea);

			Assert.Equal (new [] { ("", "Shelf 2", 1L), ("NA", null, 2L), ("Spring", null, 1L) },
				Lot.GetAvailablePerLocation (tea.Id).Select (l => (l.Name, l.Location, l.LocationId)).OrderBy (l => l.Name).ToArray ());
			Assert.Equal ("NA", Assert.Single (Lot.GetAvailablePerLocation (milk.Id)).Name);
		});

		// Shift settings: Tools > Settings holds the page; its checks and the payment types ticked in
		// its chooser are kept in the settings profile and shown again
		[Theory, MemberData (nameof (ModulesDatabaseCollection.Providers), MemberType = typeof (ModulesDatabaseCollection))]
		public void TheShiftPageKeepsItsChecksAndThePaymentTypesTickedInItsChooser (string kind) => Start (kind, () => {
			PaymentType first = new PaymentType { Name = "Cash", BaseType = BasePaymentType.Cash }.CommitChanges ();
			new PaymentType { Name = "Card", BaseType = BasePaymentType.Card }.CommitChanges ();
			var chooser = new List<string> ();
			SettingsPagesTests.ChangeInSettings ("Shift", page => {
				Find<CheckButton> (page, "chbShiftEnable").Active = true;
				AnswerNext (dialog => {
					var tree = Find<TreeView> (dialog, "treeView");
					chooser.Add (dialog.Title);
					chooser.Add (tree.Model.GetValue (tree.Model.GetIterFirst (out TreeIter first) ? first : first, 0) as string);
					GLib.Signal.Emit (tree.Columns [1].Cells [0], "toggled", "0");
					Find<Button> (dialog, "btnOK").Click ();
				});
				Button types = Find<Button> (page, "btnShiftPaymentsTypesEnable");
				types.Click ();
				Assert.Equal ("1", types.Label);
			});
			Assert.Equal (new [] { "Select payments types", first.Name }, chooser);

			using (var page = new AccountingSettingPage ()) {
				Assert.True (Find<CheckButton> (page, "chbShiftEnable").Active);
				Assert.Equal ("1", Find<Button> (page, "btnShiftPaymentsTypesEnable").Label);
			}
		});
	}
}
