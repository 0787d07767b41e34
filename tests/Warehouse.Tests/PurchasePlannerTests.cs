using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Gtk;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.AdvancedOperations.Business.Planning;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Xunit;
using Item = Warehouse.Business.Entities.Item;

namespace Warehouse.Tests
{
	/// <summary>
	/// 025's purchase planner page (PurchasePlannerPage) and 015's InventoryEstimator behind it: the
	/// forecast of stock from the sales history, the promotions and the pending purchase orders, and
	/// the purchase order it drafts from the minimal and nominal quantities.
	/// </summary>
	[Collection ("ModulesDatabase")]
	public class PurchasePlannerTests
	{
		static PurchasePlannerTests ()
		{
			Application.Init ();
		}

		static readonly DateTime today = BusinessDomain.Today;

		static SalesDescription Sold (Item item, int daysAgo, double quantity) =>
			new SalesDescription { ItemId = item.Id, LocationId = 1, Date = today.AddDays (-daysAgo), QuantitySold = quantity };

		// the sales history, the stock and the pending order lines are read by the extender's hidden
		// SQL; the test hands the estimator what those reads give and the rest runs on the database
		static InventoryEstimator Estimator (InventoryEstimatorSettings settings, SalesDescription [] sales, Dictionary<long, double> stock, Dictionary<long, double> pending = null)
		{
			var estimator = new InventoryEstimator (settings);
			void Set (string name, object value) => typeof (InventoryEstimator).GetField (name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue (estimator, value);
			Set ("sales", sales.ToList ());
			Set ("items", new HashSet<long> (sales.Select (s => s.ItemId)));
			Set ("inventoryPast", stock.ToDictionary (s => s.Key, s => new InventoryDescription { ItemId = s.Key, Quantity = s.Value }));
			Set ("pendingDelivery", pending ?? new Dictionary<long, double> ());
			return estimator;
		}

		// Purchase planner: the page builds its filters and the settings' rows, and its first forecast
		// stops at the hidden name of the setting it saves, logged; unlicensed its notice is told once
		[Fact]
		public void ThePlannerShowsItsFiltersAndItsForecastStopsAtTheHiddenSettingName () => BusinessServicesTests.Run ("SQLite", provider => {
			BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "advanced-operations-addins"));
			// the add-in's settings name their stored keys by hidden strings, so the program leaves them out; the test gives the page their defaults
			BusinessDomain.AppConfiguration = new ConfigurationProvider ();
			BusinessDomain.AppConfiguration.Addins [typeof (AdvancedOperations.Business.Configuration)] = new AdvancedOperations.Business.Configuration ();
			Type page = typeof (BusinessDomain).Assembly.GetType ("PurchasePlannerPage");
			typeof (BusinessDomain).Assembly.GetType ("LicenseStatusConsumer").GetMethod ("SetFeatureFlag24", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public).Invoke (null, new object [] { false });
			string notice = null;
			ChooseEditTests.AnswerNext (dialog => { notice = string.Join (" ", ((Container) dialog.VBox.Children [0]).AllChildren.OfType<Label> ().Select (l => l.Text)); dialog.Respond (ResponseType.DeleteEvent); });
			var failed = new ConcurrentQueue<Exception> ();
			GLib.UnhandledExceptionHandler caught = args => { failed.Enqueue ((Exception) args.ExceptionObject); args.ExitApplication = false; };
			GLib.ExceptionManager.UnhandledException += caught;
			try {
				using (var planner = (WbpBase) Activator.CreateInstance (page, true)) {
					Assert.Equal ("Purchase Planner", planner.PageTitle);
					Assert.Contains ("Purchase Planner worksheet will not work", notice);
					Table filters = ChooseEditTests.Find<Table> (planner, "tblFilter");
					var labels = filters.AllChildren.OfType<Widget> ().SelectMany (w => w is Container c ? c.AllChildren.OfType<Widget> ().Prepend (w) : new [] { w }).OfType<Label> ().Select (l => l.Text).ToList ();
					Assert.Contains ("Past days to analyze", labels);
					Assert.Contains ("Expected days to delivery", labels);

					DateTime end = DateTime.Now.AddSeconds (20);
					while (failed.IsEmpty && DateTime.Now < end)
						Application.RunIteration (false);
					Assert.Contains ("set_PurchasePlannerDaysToAnalyze", Assert.Single (failed).StackTrace);

					// the grid a forecast fills: a column a day under its month's header, the order and
					// delivery days marked below, the stock in each cell and red where it runs out
					Item tea = new Item { Name = "Tea" }.CommitChanges ();
					var estimator = Estimator (new InventoryEstimatorSettings { ExpectedDaysToDelivery = 1, ExpectedDaysToNextPurchaseOrder = 1 },
						new [] { Sold (tea, 7, 25) }, new Dictionary<long, double> { { tea.Id, 20 } });
					var data = new BindingListModel<ItemInventoryForecast> (estimator.GetInventoryForecast (), true);
					page.GetField ("_analyzer", BindingFlags.NonPublic | BindingFlags.Instance).SetValue (planner, estimator);
					page.GetField ("_data", BindingFlags.NonPublic | BindingFlags.Instance).SetValue (planner, data);
					page.GetMethod ("InitializeGrid", BindingFlags.NonPublic | BindingFlags.Instance).Invoke (planner, null);
					var grid = (ListView) page.GetField ("_lsv", BindingFlags.NonPublic | BindingFlags.Instance).GetValue (planner);
					grid.Model = data;
					var days = Enumerable.Range (3, grid.ColumnController.Count - 3).Select (i => grid.ColumnController [i]).ToList ();
					Assert.Equal (new object [] { today, today.AddDays (1), today.AddDays (2) }, days.Select (c => c.Tag));
					Assert.Equal ("Date\n" + today.ToString ("MMM yyyy"), days [0].Header1Text);
					Assert.Equal (new [] { "Make Purchase Order", "Delivery", "Delivery" }, days.Select (c => c.FooterText));
					Assert.Equal (Quantity.ToString (-5.0), days [0].ListCell.ObjectToString (new CellPosition (3, 0), null));
					var style = new CellStyleQueryEventArgs (StateType.Normal, new CellPosition (4, 0));
					grid.CellStyleProvider (grid, style);
					Assert.Equal ((Colors.Red, true), (style.Style.Color, style.Style.Bold));

					// unlicensed no purchase order is made
					ChooseEditTests.AnswerNext (dialog => { notice = string.Join (" ", ((Container) dialog.VBox.Children [0]).AllChildren.OfType<Label> ().Select (l => l.Text)); dialog.Respond (ResponseType.DeleteEvent); });
					ChooseEditTests.Find<Button> (planner, "btnMakePurchaseOrder").Click ();
					Assert.Contains ("License has expired.", notice);
				}
			} finally {
				GLib.ExceptionManager.UnhandledException -= caught;
				BusinessDomain.AppConfiguration.Addins.Remove (typeof (AdvancedOperations.Business.Configuration));
			}
		});

		// a forecast that fails clears its in-progress flag, so Refresh runs the next one (which
		// stops at the same hidden setting name) instead of only asking for a rerun
		[Fact]
		public void AFailedForecastLetsRefreshRunTheNextOne () => BusinessServicesTests.Run ("SQLite", provider => {
			BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "advanced-operations-addins"));
			BusinessDomain.AppConfiguration = new ConfigurationProvider ();
			BusinessDomain.AppConfiguration.Addins [typeof (AdvancedOperations.Business.Configuration)] = new AdvancedOperations.Business.Configuration ();
			Type page = typeof (BusinessDomain).Assembly.GetType ("PurchasePlannerPage");
			typeof (BusinessDomain).Assembly.GetType ("LicenseStatusConsumer").GetMethod ("SetFeatureFlag24", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public).Invoke (null, new object [] { false });
			ChooseEditTests.AnswerNext (dialog => dialog.Respond (ResponseType.DeleteEvent));
			var failed = new ConcurrentQueue<Exception> ();
			GLib.UnhandledExceptionHandler caught = args => { failed.Enqueue ((Exception) args.ExceptionObject); args.ExitApplication = false; };
			GLib.ExceptionManager.UnhandledException += caught;
			void WaitForFailures (int count)
			{
				DateTime end = DateTime.Now.AddSeconds (20);
				while (failed.Count < count && DateTime.Now < end)
					Application.RunIteration (false);
			}
			try {
				using (var planner = (WbpBase) Activator.CreateInstance (page, true)) {
					WaitForFailures (1);
					Assert.Single (failed);
					while (Application.EventsPending ())
						Application.RunIteration (false);
					ChooseEditTests.Find<Button> (planner, "btnRefresh").Click ();
					WaitForFailures (2);
					Assert.Equal (2, failed.Count);
				}
			} finally {
				GLib.ExceptionManager.UnhandledException -= caught;
				BusinessDomain.AppConfiguration.Addins.Remove (typeof (AdvancedOperations.Business.Configuration));
			}
		});

		// the forecast: each day's sales are the average of the same weekdays sold before, leaving out
		// the days of the item's promotion unless it sold only then; pending orders come in on the first day
		[Fact]
		public void TheForecastAveragesTheSameWeekdaysOutsideThePromotionAndAddsThePendingOrders () => BusinessServicesTests.Run ("SQLite", provider => {
			Item tea = new Item { Name = "Tea", RetailPrice = 2 }.CommitChanges ();
			var promotion = new Promotion { Start = today.AddDays (-15), End = today.AddDays (-13) };
			promotion.Details.Add (new PromotionDetail { ItemId = tea.Id, Quantity = 1, PriceOut = 1 });
			promotion.Commit ();

			// salt sold only in its promotion and has no stock: the whole history counts, from none
			Item salt = new Item { Name = "Salt" }.CommitChanges ();
			promotion = new Promotion { Start = today.AddDays (-8), End = today.AddDays (-6) };
			promotion.Details.Add (new PromotionDetail { ItemId = salt.Id, Quantity = 1, PriceOut = 1 });
			promotion.Commit ();

			var estimator = Estimator (new InventoryEstimatorSettings { PastDaysToAnalyze = 30, ExpectedDaysToDelivery = 1, ExpectedDaysToNextPurchaseOrder = 1, TreatPurchaseOrdersAsPurchased = true },
				new [] { Sold (tea, 7, 4), Sold (tea, 14, 6), Sold (tea, 6, 3), Sold (salt, 7, 2) }, new Dictionary<long, double> { { tea.Id, 20 } }, new Dictionary<long, double> { { tea.Id, 10 } });
			List<ItemInventoryForecast> forecasts = estimator.GetInventoryForecast ();
			Assert.Equal (new [] { -2.0, -2, -2 }, forecasts.Single (f => f.ItemId == salt.Id).Inventory.OrderBy (d => d.Key).Select (d => d.Value));
			ItemInventoryForecast forecast = forecasts.Single (f => f.ItemId == tea.Id);

			Assert.Equal ("Tea", forecast.ItemName);
			Assert.Equal (PromotionStatus.Ended, forecast.PromotionStatus);
			Assert.Equal (10, forecast.UnfinishedOrdersQuantity);
			Assert.Equal (new [] { 26.0, 23, 23 }, forecast.Inventory.OrderBy (d => d.Key).Select (d => d.Value));
			Assert.Equal (new [] { 4.0, 3, 0 }, forecast.CalculatedSoldQuantity.OrderBy (d => d.Key).Select (d => d.Value));
			Assert.Equal (8, forecast.CalculatedSoldAmount [today]);
			Assert.Equal ((today, today.AddDays (2), today.AddDays (2)), (estimator.ExtrapolatedInventoryStartDate, estimator.ExtrapolatedInventoryEndDate, estimator.NextDeliveryDate));
		});

		// the drafted order tops each item up to the higher of its minimal and nominal quantity at
		// the location (the location's own before the item's) for the stock forecast at the next delivery
		[Fact]
		public void TheDraftedOrderTopsUpToTheLocationsNominalQuantityAndLeavesOutItemsWithEnough () => BusinessServicesTests.Run ("SQLite", provider => {
			BusinessDomain.LoggedUser = new User { Id = 1, Name = "Owner" };
			try {
				long store = new Location { Name = "Store 2" }.CommitChanges ().Id;
				Item tea = new Item { Name = "Tea", MinimalQuantity = 10, NominalQuantity = 15 }.CommitChanges ();
				Item salt = new Item { Name = "Salt", MinimalQuantity = 5, NominalQuantity = 8 }.CommitChanges ();
				new ItemLocationNominalQuantityProperty { ItemId = tea.Id, LocationId = store, NumberValue = 40 }.CommitChanges ();

				var estimator = Estimator (new InventoryEstimatorSettings { LocationIds = new [] { store }, ExpectedDaysToDelivery = 2, ExpectedDaysToNextPurchaseOrder = 0 },
					Enumerable.Range (1, 7).Select (d => Sold (tea, d, 2)).Append (Sold (salt, 1, 1)).ToArray (), new Dictionary<long, double> { { tea.Id, 10 }, { salt.Id, 20 } });
				PurchaseOrder order = estimator.CalculatePurchaseOrderItems ();

				Assert.Equal (store, order.LocationId);
				// 10 in stock, 2 sold a day for the three days to the delivery: 4 left, 36 to order
				var line = Assert.Single (order.Details);
				Assert.Equal ((tea.Id, 36.0), (line.ItemId, line.Quantity));
			} finally {
				BusinessDomain.LoggedUser = null;
			}
		});

		// price rules dated by a Date condition mark their items (here a tag's) as in promotion for
		// those days; a rule that only sets prices marks none
		[Fact]
		public void DatedPriceRulesLeaveTheirDaysOutOfTheAverageAndHoldOnTheirDatesAndLocation () => BusinessServicesTests.Run ("SQLite", provider => {
			Item tea = new Item { Name = "Tea" }.CommitChanges ();
			provider.ExecuteNonQuery ("INSERT INTO itemstags (Name) VALUES ('Hot')");
			long tag = provider.GetLastAutoId ();
			provider.ExecuteNonQuery ("INSERT INTO itemstags_items (ItemID, TagID) VALUES (@item, @tag)", new DbParam ("item", tea.Id), new DbParam ("tag", tag));
			void Rule (PriceRule.ActionType action)
			{
				provider.ExecuteNonQuery ("INSERT INTO pricerules (Name) VALUES ('Rule')");
				var id = new DbParam ("id", provider.GetLastAutoId ());
				provider.ExecuteNonQuery ("INSERT INTO pricerule_actions (RuleID, Type, Value) VALUES (@id, @type, 10)", id, new DbParam ("type", (int) action));
				provider.ExecuteNonQuery ("INSERT INTO pricerule_conditions (RuleID, Type, Value1, Value2) VALUES (@id, @type, @from, @to)", id,
					new DbParam ("type", (int) PriceRule.ConditionType.Date), new DbParam ("from", today.AddDays (-8).ToOADate ()), new DbParam ("to", today.AddDays (-6).ToOADate ()));
				provider.ExecuteNonQuery ("INSERT INTO pricerule_conditions (RuleID, Type, Value1) VALUES (@id, @type, @tag)", id,
					new DbParam ("type", (int) PriceRule.ConditionType.ItemTagEquals), new DbParam ("tag", tag));
			}
			InventoryEstimator Estimate () => Estimator (new InventoryEstimatorSettings { ExpectedDaysToDelivery = 0 },
				new [] { Sold (tea, 7, 9), Sold (tea, 14, 3) }, new Dictionary<long, double> { { tea.Id, 20 } });

			Rule (PriceRule.ActionType.Price);
			Assert.Equal (6, Estimate ().GetInventoryForecast () [0].CalculatedSoldQuantity [today]);
			Rule (PriceRule.ActionType.Discount);
			Assert.Equal (3, Estimate ().GetInventoryForecast () [0].CalculatedSoldQuantity [today]);

			// the conditions themselves: the operation's date within the range, at the location
			var sale = new Sale { Date = today.AddDays (-7), LocationId = 2 };
			var dated = new PriceRuleCondition { Type = PriceRule.ConditionType.Date, Value1 = today.AddDays (-8).ToOADate (), Value2 = today.AddDays (-6).ToOADate () };
			var located = new PriceRuleCondition { Type = PriceRule.ConditionType.Location, Value1 = 2 };
			Assert.True (dated.Check (sale) && located.Check (sale));
			sale.Date = today;
			sale.LocationId = 1;
			Assert.False (dated.Check (sale) || located.Check (sale));
		});

		// the promotions whose period meets the days asked for, one for each item line, told as not
		// started, running or ended against today
		[Theory, MemberData (nameof (ModulesDatabaseCollection.Providers), MemberType = typeof (ModulesDatabaseCollection))]
		public void ThePromotionsMeetingThePeriodAreDescribedPerItemWithTheirStatus (string kind) => BusinessServicesTests.Run (kind, provider => {
			Item tea = new Item { Name = "Tea" }.CommitChanges (), salt = new Item { Name = "Salt" }.CommitChanges ();
			void Save (int from, int to, params Item [] items)
			{
				var promotion = new Promotion { Start = today.AddDays (from), End = today.AddDays (to) };
				foreach (Item item in items)
					promotion.Details.Add (new PromotionDetail { ItemId = item.Id, Quantity = 1, PriceOut = 1 });
				promotion.Commit ();
			}
			Save (-30, -20, tea);
			Save (-5, -2, salt);
			Save (-1, 1, tea);
			Save (3, 5, salt, tea);

			var found = PromotionDescription.GetAllActive (null, today.AddDays (-10), today.AddDays (3))
				.Select (p => (p.ItemId, p.PromotionStatus, p.Start)).OrderBy (p => p.Start).ThenBy (p => p.ItemId).ToList ();
			Assert.Equal (new [] { (salt.Id, PromotionStatus.Ended, today.AddDays (-5)), (tea.Id, PromotionStatus.Running, today.AddDays (-1)),
				(tea.Id, PromotionStatus.NotStarted, today.AddDays (3)), (salt.Id, PromotionStatus.NotStarted, today.AddDays (3)) }.OrderBy (p => p.Item3).ThenBy (p => p.Item1), found);
		});
	}
}
