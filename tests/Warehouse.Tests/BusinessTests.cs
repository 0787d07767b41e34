using System.Collections.Generic;
using System.IO;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Exchange;
using Warehouse.Business.Localization;
using Warehouse.Business.MOTranslator;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Xunit;

namespace Warehouse.Tests
{
	public class BusinessTests : IDisposable
	{
		private readonly string folder = Path.Combine (Path.GetTempPath (), "business-tests-" + Guid.NewGuid ().ToString ("N"));
		private readonly string oldUserFolder = StoragePaths.UserAppDataFolder;
		private readonly string oldConfigFile = StoragePaths.ConfigFile;

		public static IEnumerable<object []> Providers => new [] { new object [] { "SQLite" }, new object [] { "MySQL" } };

		public BusinessTests ()
		{
			Directory.CreateDirectory (folder);
			StoragePaths.UserAppDataFolder = folder;
			StoragePaths.ConfigFile = "business-tests.config";
			ConfigurationProvider.CustomDefaults.Clear ();
			BusinessDomain.InitAppConfiguration ();
		}

		public void Dispose ()
		{
			BusinessDomain.OnChangingDatabase ();
			if (BusinessDomain.DataAccessProvider?.Database is string database)
				BusinessDomain.DataAccessProvider.DropDatabase (database);
			BusinessDomain.Deinitialize ();
			StoragePaths.UserAppDataFolder = oldUserFolder;
			StoragePaths.ConfigFile = oldConfigFile;
			if (Directory.Exists (folder))
				Directory.Delete (folder, true);
		}

		/// <summary>
		/// Points the configuration at a new database of the kind and connects it as the program
		/// does; false when no MySQL server is given for the tests.
		/// </summary>
		internal static bool ConnectNewDatabase (string kind)
		{
			ConfigurationHolder config = BusinessDomain.AppConfiguration;
			string name = "warehouse_test_" + Guid.NewGuid ().ToString ("N").Substring (0, 12);
			if (kind == "SQLite") {
				config.DbProvider = typeof (Warehouse.Data.SQLite.DataProvider).FullName;
				config.DbDatabase = Path.Combine (Path.GetTempPath (), name + ".db3");
			} else {
				string [] server = Environment.GetEnvironmentVariable ("WAREHOUSE_TEST_MYSQL")?.Split (';');
				if (server == null)
					return false;
				config.DbProvider = typeof (Warehouse.Data.MySQL.DataProvider).FullName;
				config.DbServer = server [0];
				config.DbServerPort = uint.Parse (server [1]);
				config.DbUser = server [2];
				config.DbPassword = server [3];
				config.DbDatabase = name;
			}

			Assert.Equal (DatabaseConnectResult.DatabaseNotFound, BusinessDomain.InitDataAccessProvider ());
			BusinessDomain.DataAccessProvider.CreateDatabase (config.DbDatabase);
			BusinessDomain.OnDatabaseCreated ();
			Assert.Equal (DatabaseConnectResult.Connected, BusinessDomain.InitDataAccessProvider ());
			return BusinessDomain.OnDatabaseConnected ();
		}

		[Fact]
		public void ConfigurationHasDefaultsAndKeepsSavedSettings ()
		{
			ConfigurationHolder config = BusinessDomain.AppConfiguration;
			Assert.Equal ("Warehouse.Data.SQLite.DataProvider", config.DbProvider);
			Assert.Equal (3306u, config.DbServerPort);
			Assert.Equal (2, config.CurrencyPrecision);

			config.DbServer = "db.example";
			config.SaveSetting (() => config.DbServer);
			ConfigurationProvider.CustomDefaults ["DbUser"] = "cashier";
			BusinessDomain.InitAppConfiguration ();

			Assert.Equal ("db.example", BusinessDomain.AppConfiguration.DbServer);
			Assert.Equal ("cashier", BusinessDomain.AppConfiguration.DbUser);
			Assert.True (File.Exists (Path.Combine (folder, "business-tests.config")));
		}

		[Theory, MemberData (nameof (Providers))]
		public void DatabaseSettingsAreKeptInTheDatabase (string kind)
		{
			if (!ConnectNewDatabase (kind))
				return;
			ConfigurationHolder config = BusinessDomain.AppConfiguration;
			config.VATIncluded = true;
			config.SaveSetting (() => config.VATIncluded);
			config.SaveSetting (() => config.VATIncluded);
			config.VATIncluded = false;
			config.ReloadDatabaseSetting (() => config.VATIncluded);

			Assert.True (config.VATIncluded);
			Assert.False (File.Exists (ConfigurationProvider.ConfigFilePath));
		}

		[Fact]
		public void AHandlerOfDatabaseConnectedRefusesTheDatabase ()
		{
			EventHandler<DatabaseConnectedArgs> refuse = (sender, args) => args.Cancelled = true;
			BusinessDomain.DatabaseConnected += refuse;
			try {
				Assert.False (ConnectNewDatabase ("SQLite"));
			} finally {
				BusinessDomain.DatabaseConnected -= refuse;
			}
			Assert.True (BusinessDomain.OnDatabaseConnected ());
		}

		[Fact]
		public void AFailingHandlerOfTheConnectionIsLoggedAndTheOthersGoOn ()
		{
			bool reached = false;
			EventHandler fail = (sender, args) => throw new KeyNotFoundException ();
			EventHandler reach = (sender, args) => reached = true;
			BusinessDomain.WorkstationInitialized += fail;
			BusinessDomain.WorkstationInitialized += reach;
			try {
				Assert.True (ConnectNewDatabase ("SQLite"));
			} finally {
				BusinessDomain.WorkstationInitialized -= fail;
				BusinessDomain.WorkstationInitialized -= reach;
			}
			Assert.True (reached);
		}

		[Theory, MemberData (nameof (Providers))]
		public void ANewDatabaseHasAnOwnerToLogInWith (string kind)
		{
			if (!ConnectNewDatabase (kind))
				return;
			User owner = Assert.Single (User.GetAll ());

			Assert.Equal (UserLevel.Owner, owner.UserLevel);
			Assert.True (owner.CheckPassword (string.Empty));
			Assert.Equal (User.DefaultId, owner.Id);
			Assert.Equal (Location.DefaultId, Location.GetDefaultId ());
			Assert.Equal (Partner.DefaultId, Partner.GetDefaultId ());
			Assert.NotNull (BusinessDomain.CurrentCompany);
			Assert.Equal (1, Currency.Default.ExchangeRate);
			Assert.Equal (BasePaymentType.Cash, PaymentType.GetById (new Payment ().TypeId).BaseType);
			Assert.False (BusinessDomain.TryConnect (BusinessDomain.AppConfiguration.DbProvider, BusinessDomain.AppConfiguration.DbServer,
				BusinessDomain.AppConfiguration.DbServerPort, BusinessDomain.AppConfiguration.DbUser, BusinessDomain.AppConfiguration.DbPassword, "no_such_database"));
		}

		[Theory, MemberData (nameof (Providers))]
		public void EntitiesAreSavedAndLoaded (string kind)
		{
			if (!ConnectNewDatabase (kind))
				return;
			var item = new Item { Code = "A1", BarCode = "3800001", BarCode3 = "3800003", Name = "Coffee", MUnit = "pcs", Cost = 0.5, RetailPrice = 1.2,
				WholesalePrice = 1.1, PriceGroup1 = 1.0, PriceGroup8 = 0.9 }.CommitChanges ();
			var partner = new Partner { Name = "O'Hara Ltd", City = "Sofia", PriceGroup = PriceGroup.WholesalePrice }.CommitChanges ();
			item.RetailPrice = 1.5;
			item.CommitChanges ();
			Item.Cache.Clear ();

			Item loaded = Item.Cache.GetById (item.Id);
			Assert.Equal (("A1", "Coffee", "pcs", 0.5, 1.5), (loaded.Code, loaded.Name, loaded.MUnit, loaded.Cost, loaded.RetailPrice));
			Assert.Equal (item.Id, Item.GetByBarCode ("3800001").Id);
			Assert.Equal ("3800003", loaded.BarCode3);
			Assert.Equal ((1.5, 1.1, 1.0, 0.9), (loaded.GetPriceGroupPrice (PriceGroup.RetailPrice), loaded.GetPriceGroupPrice (PriceGroup.WholesalePrice),
				loaded.GetPriceGroupPrice (PriceGroup.PriceGroup1), loaded.GetPriceGroupPrice (PriceGroup.PriceGroup8)));
			Assert.Equal (PriceGroup.WholesalePrice, Partner.GetByName ("O'Hara Ltd").PriceGroup);
			Assert.Equal (2, Partner.GetAll ().Count);
			new Kassa { Code = "K1", Name = "Till 1", Fiscal = 1 }.CommitChanges ();
			Assert.Equal (("Till 1", (byte) 1), (Kassa.GetByCode ("K1").Name, Kassa.GetByCode ("K1").Fiscal));
			Assert.Equal (PriceGroup.WholesalePrice, new Sale { PartnerId = partner.Id }.GetPriceGroup ());
			Assert.Equal (PriceGroup.PriceGroup1, Operation.GetPriceGroup (PriceGroup.RetailPrice, PriceGroup.PriceGroup1));
		}

		[Theory, MemberData (nameof (Providers))]
		public void OperationsAreSavedAndLoadedWithTheirDetailsAndPayments (string kind)
		{
			if (!ConnectNewDatabase (kind))
				return;
			new VATGroup { Name = "20%", VatValue = 20 }.CommitChanges ();
			var coffee = new Item { Name = "Coffee", Cost = 0.5, RetailPrice = 1.25, VatGroupId = 2 }.CommitChanges ();
			var tea = new Item { Name = "Tea", Cost = 0.2, RetailPrice = 0.8 }.CommitChanges ();
			var purchase = new Purchase { Date = new DateTime (2026, 3, 1) };
			purchase.AddNewDetail ().ItemEvaluate (coffee);
			purchase.Details [0].Quantity = 10;
			purchase.Commit ();
			var sale = new Sale { Date = new DateTime (2026, 3, 2), Note = "table 4" };
			sale.AddNewDetail ().ItemEvaluate (coffee);
			sale.AddNewDetail ().ItemEvaluate (tea);
			sale.Details [0].Quantity = 3;
			sale.Details [1].Quantity = 2;
			sale.Commit ();
			new Payment (sale, PaymentMode.Paid) { Quantity = sale.TotalPlusVAT }.CommitChanges ();

			Sale loaded = Sale.GetById (sale.Id);
			Assert.NotEqual (purchase.Id, sale.Id);
			Assert.Equal (new DateTime (2026, 3, 2), loaded.Date);
			Assert.Equal (new [] { coffee.Id, tea.Id }, loaded.Details.Select (d => d.ItemId));
			Assert.Equal ((5.35, 0.75, 6.1), (loaded.Total, loaded.VAT, loaded.TotalPlusVAT));
			Assert.Equal (5, Purchase.GetById (purchase.Id).Total);
			Assert.Null (Purchase.GetById (sale.Id));
			Assert.Equal (6.1, Assert.Single (Payment.GetForOperation (loaded, PaymentMode.Paid)).Quantity);
			Assert.Equal (7, Item.GetAvailability (coffee.Id, Location.DefaultId));
			Assert.Equal (1.5, coffee.GetPriceWithVAT (coffee.RetailPrice, PriceType.Sale));
			Assert.Equal (-2, Item.GetAvailability (tea.Id, Location.DefaultId, 1));

			loaded.Details.RemoveAt (1);
			loaded.Commit ();
			Assert.Single (Sale.GetById (sale.Id).Details);
		}

		[Fact]
		public void TheRegisteredPartnerExporterWritesThePartnersWithTheirBankAndType ()
		{
			Assert.True (ConnectNewDatabase ("SQLite"));
			var partner = new Partner { Code = "P1", Name = "Ivanov", Fax = "555", BankName = "First", BankCode = "FB1", BankAccount = "40702", BusinessType = 2 }.CommitChanges ();
			Partner.Cache.Clear ();
			Assert.Equal (("555", "First", "FB1", "40702", 2), (Partner.GetById (partner.Id).Fax, Partner.GetById (partner.Id).BankName,
				Partner.GetById (partner.Id).BankCode, Partner.GetById (partner.Id).BankAccount, Partner.GetById (partner.Id).BusinessType));
			BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "warehouse-tests-addins"));
			IDataExporter exporter = Mono.Addins.AddinManager.GetExtensionObjects<IDataExchanger> ("/Warehouse/Business/Exchange")
				.OfType<PartnerExporter> ().Single ();

			string file = Path.Combine (folder, "partners.txt");
			exporter.Export (new ExportSettings { FileName = file }, new DataExchangeSet ("Partners", new System.Data.DataTable (), false));

			Assert.Contains (File.ReadAllLines (file), line => line.StartsWith ($"{partner.Id};P1;Ivanov;") && line.Contains (";555;") && line.Contains (";First;FB1;40702;0;2;"));
		}

		[Fact]
		public void TheRegisteredGoodsExporterWritesTheWholesaleAndRetailPrices ()
		{
			Assert.True (ConnectNewDatabase ("SQLite"));
			var item = new Item { Code = "C1", Name = "Coffee", MUnit = "pcs", WholesalePrice = 1.5, RetailPrice = 2 }.CommitChanges ();
			BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "warehouse-tests-addins"));
			IDataExporter exporter = Mono.Addins.AddinManager.GetExtensionObjects<IDataExchanger> ("/Warehouse/Business/Exchange")
				.OfType<GoodsExporter> ().Single ();

			string file = Path.Combine (folder, "goods.txt");
			exporter.Export (new ExportSettings { FileName = file }, new DataExchangeSet ("Goods", new System.Data.DataTable (), false));

			Assert.Equal ($"{item.Id};C1;Coffee;pcs;{1.5};2;1;{item.Guid}", Assert.Single (File.ReadAllLines (file)));
		}

		[Theory, InlineData (".txt"), InlineData (".xml")]
		public void TheGoodsImporterKeepsTheParentOfTheGroupsItAdds (string ext)
		{
			Assert.True (ConnectNewDatabase ("SQLite"));
			string file = Path.Combine (folder, "goods" + ext);
			File.WriteAllText (file, ext == ".xml" ? "<head/>" : string.Empty);
			File.WriteAllText (Path.Combine (folder, "groupgoods" + ext), ext == ".xml"
				? "<head><blok ID=\"20\"><Name>Drinks</Name><Guid>g-20</Guid><ParentGuid/></blok><blok ID=\"21\"><Name>Hot</Name><Guid>g-21</Guid><ParentGuid>g-20</ParentGuid></blok></head>"
				: "20;Drinks;g-20;\n21;Hot;g-21;g-20\n");

			new GoodsImporter ().Import (file, out string [][] rows);

			Assert.Equal ("Hot", Assert.Single (ItemsGroup.GetByGuid ("g-20").Children).Name);
			Assert.DoesNotContain (ItemsGroup.GetAll (), g => g.Name == "Hot" && g.ParentCode == string.Empty);
		}

		[Theory, InlineData (".txt"), InlineData (".xml")]
		public void TheGoodsImporterReadsTheFilesTheGoodsExporterWrites (string ext)
		{
			Assert.True (ConnectNewDatabase ("SQLite"));
			var drinks = new ItemsGroup { Code = "D", Name = "Drinks" }.CommitChanges ();
			var hot = new ItemsGroup { Code = "H", Name = "Hot", Parent = drinks }.CommitChanges ();
			var item = new Item { Code = "C1", Name = "Coffee", MUnit = "pcs", RetailPrice = 2, GroupId = hot.Id }.CommitChanges ();
			string file = Path.Combine (folder, "goods" + ext);
			new GoodsExporter ().Export (file, true, null, null, null);

			new GoodsImporter ().Import (file, out string [][] rows);

			Assert.Equal (new [] { item.Id.ToString (), "Coffee", "", "C1", "pcs", "", "0", "2", hot.Id.ToString (), item.Guid }, Assert.Single (rows));
			Assert.Equal (new [] { "Drinks", "Hot" }, new [] { ItemsGroup.GetByGuid (drinks.Guid).Name, Assert.Single (ItemsGroup.GetByGuid (drinks.Guid).Children).Name });
		}

		[Theory, MemberData (nameof (Providers))]
		public void WasteAndStockTakingMoveTheStockAndOrdersDoNot (string kind)
		{
			if (!ConnectNewDatabase (kind))
				return;
			var coffee = new Item { Name = "Coffee", Cost = 0.5, RetailPrice = 1.25 }.CommitChanges ();
			var purchase = new Purchase ();
			purchase.AddNewDetail ().ItemEvaluate (coffee);
			purchase.Details [0].Quantity = 10;
			purchase.Commit ();
			var waste = new Waste ();
			waste.AddNewDetail ().ItemEvaluate (coffee);
			waste.Details [0].Quantity = 2;
			waste.Details [0].SetUsePriceIn (true);
			waste.Commit ();
			Assert.Equal ((8.0, 1.0), (Item.GetAvailability (coffee.Id, Location.DefaultId), waste.Total));
			var count = new StockTakingOperation ();
			StockTakingDetail line = count.AddNewDetail ();
			line.ItemEvaluate (coffee);
			line.ExpectedQuantity = 8;
			line.EnteredQuantity = 5;
			count.Commit ();

			StockTakingDetail loaded = Assert.Single (StockTakingOperation.GetById (count.Id).Details);
			Assert.Equal ((5.0, 8.0), (loaded.EnteredQuantity, loaded.ExpectedQuantity));
			Assert.Equal (5, Item.GetAvailability (coffee.Id, Location.DefaultId));
			Assert.Equal (2, Assert.Single (Waste.GetById (waste.Id).Details).Quantity);
			var order = new RestaurantOrder ();
			order.AddNewDetail ().ItemEvaluate (coffee);
			order.Details [0].Quantity = 4;
			order.Commit ();
			Assert.Equal ((4.0, 5.0), (Assert.Single (RestaurantOrder.GetById (order.Id).Details).Quantity, Item.GetAvailability (coffee.Id, Location.DefaultId)));
		}

		[Theory, MemberData (nameof (Providers))]
		public void ApprovingAWasteBooksItOnItsOwnAndVoidsTheDraft (string kind)
		{
			if (!ConnectNewDatabase (kind))
				return;
			var coffee = new Item { Name = "Coffee", Cost = 0.5, RetailPrice = 1.25 }.CommitChanges ();
			var draft = new Waste ();
			draft.AddNewDetail ().ItemEvaluate (coffee);
			draft.Details [0].Quantity = 3;
			draft.Commit ();
			DataProvider provider = BusinessDomain.DataAccessProvider;
			provider.ExecuteNonQuery ("INSERT INTO approval_definitions (Name, TargetType, Threshold) VALUES ('Waste', 'Waste', 0)");
			provider.ExecuteNonQuery ("INSERT INTO approval_steps (DefinitionID, Sequence, Name, MinAccessLevel) VALUES (1, 10, 'Manager', 0)");
			var request = new Warehouse.Business.Approvals.ApprovalService ().Request ("Waste", draft.Id, "Coffee", 1.5, User.DefaultId);

			var decision = Warehouse.Business.Approvals.ApprovalDecisions.Approve (request.Id, User.DefaultId, null);

			Assert.True (decision.Success, decision.Error);
			Assert.Equal (0, Waste.GetById (draft.Id).Details [0].Quantity);
			Assert.Equal (-3, Item.GetAvailability (coffee.Id, Location.DefaultId));
			Assert.Equal (2, provider.ExecuteScalar<long> ("SELECT COUNT(DISTINCT Acct) FROM operations WHERE OperType = @type", new DbParam ("type", OperationType.Waste)));
		}

		[Theory, MemberData (nameof (Providers))]
		public void AChosenLotGoesOnALineOnlyWhileTheLocationHoldsEnoughOfIt (string kind)
		{
			if (!ConnectNewDatabase (kind))
				return;
			var coffee = new Item { Name = "Coffee", Cost = 0.5 }.CommitChanges ();
			BusinessDomain.DataAccessProvider.ExecuteNonQuery ("INSERT INTO lots (Name, PriceIn) VALUES ('B-7', 0.5)");
			long lotId = BusinessDomain.DataAccessProvider.GetLastAutoId ();
			var purchase = new Purchase ();
			purchase.AddNewDetail ().ItemEvaluate (coffee);
			purchase.Details [0].Quantity = 3;
			purchase.Details [0].LotId = lotId;
			purchase.Commit ();
			var sale = new Sale ();
			SaleDetail line = sale.AddNewDetail ();
			line.ItemEvaluate (coffee);
			line.Quantity = 5;

			Assert.False (Warehouse.Business.ChosenLot.TryAssign (line, Location.DefaultId, lotId));
			Assert.Equal (1, line.LotId);
			line.Quantity = 2;
			Assert.True (Warehouse.Business.ChosenLot.TryAssign (line, Location.DefaultId, lotId));
			Assert.Equal ((lotId, "B-7"), (line.LotId, line.Lot));
		}

		[Fact]
		public void TheAddinHostHasWarehouseAsRootWithTheBusinessExtensionPoints ()
		{
			BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "warehouse-tests-addins"));

			Assert.True (Mono.Addins.AddinManager.IsInitialized);
			Mono.Addins.Addin root = Assert.Single (Mono.Addins.AddinManager.Registry.GetAddinRoots (), a => a.LocalId == "Warehouse");
			var paths = root.Description.ExtensionPoints.Cast<Mono.Addins.Description.ExtensionPoint> ().Select (p => p.Path).ToList ();
			foreach (string path in new [] { "Exchange", "DBUpdaterAddin", "PaymentProcessorAddon", "SearchCatalogItemAddin", "SellExtenderAddin", "BottleOpeningExtenderAddin", "Devices/CollectOperationData" })
				Assert.Contains ("/Warehouse/Business/" + path, paths);
		}

		[Fact]
		public void TheRegisteredSalesExporterWritesTheSalesAndTheirDetails ()
		{
			Assert.True (ConnectNewDatabase ("SQLite"));
			var item = new Item { Name = "Tea", RetailPrice = 0.8 }.CommitChanges ();
			var sale = new Sale { Date = new DateTime (2026, 3, 2) };
			sale.AddNewDetail ().ItemEvaluate (item);
			sale.Details [0].Quantity = 2;
			sale.Commit ();
			BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "warehouse-tests-addins"));
			IDataExporter exporter = Mono.Addins.AddinManager.GetExtensionObjects<IDataExchanger> ("/Warehouse/Business/Exchange")
				.OfType<SalesExporter> ().Single ();
			var table = new System.Data.DataTable ();
			table.Columns.Add ("Id", typeof (int));
			table.Rows.Add ((int) sale.Id);

			string file = Path.Combine (folder, "sales.txt");
			exporter.Export (new ExportSettings { FileName = file }, new DataExchangeSet ("Sales", table, false));

			Assert.Equal ($"{sale.Id};2;{Partner.DefaultId};{Location.DefaultId};02-03-2026", Assert.Single (File.ReadAllLines (file)));
			Assert.Equal ($"{sale.Id};2;{item.Id};2;{0.8};0", Assert.Single (File.ReadAllLines (Path.Combine (folder, "detsales.txt"))));
		}

		[Theory, MemberData (nameof (Providers))]
		public void GuestSettingsAreKeptForEachSalonInTheCustomConfiguration (string kind)
		{
			if (!ConnectNewDatabase (kind))
				return;
			var settings = Warehouse.Business.Restaurant.Guest.GuestSettingsStore.Load (12);
			settings.Enabled = true;
			settings.RefreshSeconds = 1000;
			Warehouse.Business.Restaurant.Guest.GuestSettingsStore.Save (12, settings);
			Warehouse.Business.Restaurant.Guest.GuestSettingsStore.Save (12, settings);

			var loaded = Warehouse.Business.Restaurant.Guest.GuestSettingsStore.Load (12);
			Assert.True (loaded.Enabled);
			Assert.Equal (60, loaded.RefreshSeconds);
			Assert.False (Warehouse.Business.Restaurant.Guest.GuestSettingsStore.Load (13).Enabled);
			Assert.Single (CustomConfig.Get ("restaurant"));
		}

		[Fact]
		public void LayoutRectanglesAreCutAndSplitWithinTheirLimits ()
		{
			var panel = new Warehouse.Business.Geometry.RectangleD (0, 0, 100, 50);
			var top = panel.CutFromTop (10);
			var bottom = panel.CutFromBottom (5);

			Assert.Equal ((0d, 10d), (top.Y, top.Height));
			Assert.Equal ((45d, 5d), (bottom.Y, bottom.Height));
			Assert.Equal ((10d, 35d), (panel.Y, panel.Height));
			var columns = panel.SplitHorizontally (3, 5, i => i == 0 ? 40 : 0, i => i == 2 ? 10 : double.MaxValue);
			Assert.Equal (new [] { 60d, 20d, 10d }, columns.Select (c => c.Width));
			Assert.Equal (new [] { 0d, 65d, 90d }, columns.Select (c => c.X));
			Gdk.Rectangle allocation = columns [1];
			Assert.Equal (new Gdk.Rectangle (65, 10, 20, 35), allocation);
		}

		[Theory, MemberData (nameof (Providers))]
		public void ThePointOfSaleImporterStoresTheGroupsAndMatchesTheRowsByGuid (string kind)
		{
			if (!ConnectNewDatabase (kind))
				return;
			Location shop = Location.GetById (Location.DefaultId);
			Directory.CreateDirectory (folder);
			File.WriteAllLines (Path.Combine (folder, "grouppos.txt"), new [] { "5;Shops;g-shops;", "6;City;g-city;g-shops" });
			File.WriteAllLines (Path.Combine (folder, "pos.txt"), new [] { $"9;S1;Shop;g-city;0;{shop.Guid}", "10;S2;Kiosk;g-none;0;new-guid" });
			BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "warehouse-tests-addins"));
			IDataImporter importer = Mono.Addins.AddinManager.GetExtensionObjects<IDataExchanger> ("/Warehouse/Business/Exchange")
				.OfType<PointOfSaleImporter> ().Single ();

			importer.ImportWithPropertyMap (new ImportSettings { FileName = Path.Combine (folder, "pos.txt") }, out string [] [] rows);

			LocationsGroup city = LocationsGroup.GetByGuid ("g-city");
			Assert.Equal ((6L, "City", "Shops"), (city.Id, city.Name, LocationsGroup.GetByGuid ("g-shops").Name));
			Assert.Equal (new [] { shop.Id.ToString (), "6" }, new [] { rows [0] [0], rows [0] [3] });
			Assert.Equal (new [] { "10", "0" }, new [] { rows [1] [0], rows [1] [3] });
			Assert.Equal (7, new LocationsGroup { Name = "Next" }.CommitChanges ().Id);
		}

		[Theory, MemberData (nameof (Providers))]
		public void ShiftSettingsKeepTheCashbookRoutesInTheDatabase (string kind)
		{
			if (!ConnectNewDatabase (kind))
				return;
			ShiftSettingsGlobalDB.SetCashbookRegister (2, 7);
			ShiftSettingsGlobalDB.SetCashbookRegister (3, 8);
			ShiftSettingsGlobalDB.SetCashbookRegister (2, 0);

			ShiftSettingsGlobalDB loaded = ShiftSettingsGlobalDB.CurrentProfile (forceReload: true);
			Assert.Equal (new Dictionary<long, long> { { 3, 8 } }, loaded.PaymentsTypeCashBookEntity);
			Assert.Single (CustomConfig.Get (ShiftSettingsGlobalDB.DEFAULT_CATEGORY_NAME));
		}

		[Fact]
		public void DatesAndTimesAreReadBackAsTheyAreShown ()
		{
			var moment = new DateTime (2026, 3, 2, 15, 5, 0);

			Assert.Equal (moment.Date, BusinessDomain.GetDateValue (BusinessDomain.GetFormattedDate (moment)));
			Assert.Equal (moment.TimeOfDay, BusinessDomain.GetTimeValue (BusinessDomain.GetFormattedTime (moment)));
			Assert.Equal (moment, BusinessDomain.GetDateTimeValue (BusinessDomain.GetFormattedDateTime (moment)));
			Assert.Equal (DateTime.MinValue, BusinessDomain.GetDateValue ("not a date"));
			Assert.Equal (TimeSpan.Zero, BusinessDomain.GetTimeValue (string.Empty));
			BusinessDomain.AppConfiguration.Mode24Hours = false;
			Assert.Equal (moment.TimeOfDay, BusinessDomain.GetTimeValue (BusinessDomain.GetFormattedTime (moment.TimeOfDay)));
		}

		/// <summary>
		/// Takes one e-mail on a loopback port as an SMTP server would, and gives back the lines
		/// the client sent.
		/// </summary>
		private static System.Threading.Tasks.Task<string> ReceiveOneEmail (out int port)
		{
			var listener = new System.Net.Sockets.TcpListener (System.Net.IPAddress.Loopback, 0);
			listener.Start ();
			port = ((System.Net.IPEndPoint) listener.LocalEndpoint).Port;
			return System.Threading.Tasks.Task.Run (() => {
				using (var client = listener.AcceptTcpClient ())
				using (var reader = new StreamReader (client.GetStream ()))
				using (var writer = new StreamWriter (client.GetStream ()) { AutoFlush = true, NewLine = "\r\n" }) {
					var received = new System.Text.StringBuilder ();
					writer.WriteLine ("220 localhost");
					bool data = false;
					for (string line; (line = reader.ReadLine ()) != null;) {
						received.AppendLine (line);
						if (data) {
							if (line == ".") {
								data = false;
								writer.WriteLine ("250 queued");
							}
						} else if (line.StartsWith ("DATA")) {
							data = true;
							writer.WriteLine ("354 go on");
						} else if (line.StartsWith ("QUIT")) {
							writer.WriteLine ("221 bye");
							break;
						} else
							writer.WriteLine ("250 ok");
					}
					listener.Stop ();
					return received.ToString ();
				}
			});
		}

		[Fact]
		public void EmailIsSentThroughTheConfiguredSmtpServer ()
		{
			ConfigurationHolder config = BusinessDomain.AppConfiguration;
			Assert.Equal (EmailResult.NoSmtpServer, EmailServer.SendEmail ("guest@example.com", "Hi", "Body", out _));
			var received = ReceiveOneEmail (out int port);
			config.SmtpServer = "127.0.0.1";
			config.SmtpPort = port;
			config.EmailSender = "shop@example.com";

			Assert.Equal (EmailResult.Success, EmailServer.SendEmail ("guest@example.com", "Your card expires", "Body", out string error));
			string dialogue = received.Result;
			Assert.Contains ("RCPT TO:<guest@example.com>", dialogue);
			Assert.Contains ("Subject: Your card expires", dialogue);
			Assert.Equal (EmailResult.InvalidAddress, EmailServer.SendEmail ("not an address", "Hi", "Body", out error));
		}

		[Fact]
		public void TranslatorReadsTheCompiledCatalogOfTheLanguage ()
		{
			MoWriter.Write (Path.Combine (StoragePaths.UserLocaleFolder, "bg", "LC_MESSAGES", "warehouse.mo"), new [] {
				new PoEntry { MsgId = "Save", MsgStr = "Запиши" },
				new PoEntry { MsgId = "Open", MsgStr = "Отвори", Context = "menu" }
			});
			var provider = new MOTranslationProvider ();
			provider.Init ("warehouse", null, new System.Globalization.CultureInfo ("bg-BG"));

			Assert.Equal ("Запиши", provider.GetString ("Save"));
			Assert.Equal ("Отвори", provider.GetString ("Open", "menu"));
			Assert.Equal ("Open", provider.GetString ("Open"));
		}

		[Fact]
		public void ErrorsAreLoggedInTheUserDataFolder ()
		{
			ErrorHandling.LogException (new InvalidOperationException ("broken"), "while testing", ErrorSeverity.Warning);

			Assert.StartsWith (folder, ErrorHandling.ErrLogFileName);
			string log = File.ReadAllText (ErrorHandling.ErrLogFileName);
			Assert.Contains ("while testing", log);
			Assert.Contains ("broken", log);
		}

		[Fact]
		public void WorkflowOfTheDatabaseOrTheLockedOne ()
		{
			Assert.Contains (WorkflowManagerBase.AllWorkflowManagers, m => m.LocalizationCode == "bg");
			Assert.IsType<WorkflowManagerBulgariaSUPTO> (WorkflowManagerBase.Create ("bg"));
			Assert.IsType<WorkflowManagerBase> (WorkflowManagerBase.Create ("xx"));
			WorkflowManagerBase.LockedWorkflowManagerType = typeof (WorkflowManagerBulgariaSUPTO);
			try {
				Assert.IsType<WorkflowManagerBulgariaSUPTO> (WorkflowManagerBase.Create (string.Empty));
			} finally {
				WorkflowManagerBase.LockedWorkflowManagerType = null;
			}
		}

		[Fact]
		public void DateTimeFilterGoesIntoTheQueryAndBack ()
		{
			var filter = new Warehouse.Business.Reporting.FilterFindDateTime (false, true, DataFilterLabel.DocumentDate, DataField.RetailDocumentDate);
			DataFilter now = filter.GetDataFilter ();
			Assert.True (now.IsValid);
			Assert.Equal (DateTime.Today, ((DateTime) now.Values [0]).Date);
			Assert.False (filter.ValidateFilter ("no date", false));

			var saved = new DataFilter (DataFilterLogic.LessThan, DataField.RetailDocumentDate) { Values = new object [] { new DateTime (2026, 3, 4, 10, 30, 0) } };
			var loaded = new Warehouse.Business.Reporting.FilterFindDateTime (false, true, DataFilterLabel.DocumentDate, DataField.RetailDocumentDate);
			loaded.SetDataFilter (saved);
			Assert.Equal (new DateTime (2026, 3, 4, 10, 30, 0), loaded.GetDataFilter ().Values [0]);
			Assert.True (loaded.GetDataFilter ().IsValid);
		}
	}
}
