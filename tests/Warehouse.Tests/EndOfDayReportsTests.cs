using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Business.Reporting;
using Warehouse.Data;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// 020's end-of-day reports (EndOfDayReports on ReportPrinter): the actions other parts register
	/// for them, and the rows of the business day at the till's location that a manager's report prints.
	/// </summary>
	[Collection ("ModulesDatabase")]
	public class EndOfDayReportsTests
	{
		static readonly Type reports = typeof (BusinessDomain).Assembly.GetType ("EndOfDayReports");

		// the end-of-day reports read the actions that 019 registers at /Warehouse/EndOfDayReport/Custom
		[Fact]
		public void TheEndOfDayReportsReadTheActionsRegisteredForThem ()
		{
			BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "end-of-day-addins"));
			var actions = (System.Collections.IEnumerable) reports.GetMethod ("GetCustomActions").Invoke (null, null);
			Assert.Contains ("SettleProcessorsAction", actions.Cast<object> ().Select (a => a.GetType ().Name));
		}

		// a manager's sales-by-item report prints the items sold today at the till's location, and neither another day's nor another location's
		[Theory, MemberData (nameof (ModulesDatabaseCollection.Providers), MemberType = typeof (ModulesDatabaseCollection))]
		public void AManagersReportPrintsTheItemsSoldTodayAtTheTillsLocation (string kind) => BusinessServicesTests.Run (kind, provider => {
			Item tea = new Item { Name = "Tea", RetailPrice = 5 }.CommitChanges ();
			Location bar = new Location { Name = "Bar" }.CommitChanges ();
			Location terrace = new Location { Name = "Terrace" }.CommitChanges ();
			foreach ((Location location, DateTime date, double quantity) in new [] { (bar, BusinessDomain.Today, 2.0), (bar, BusinessDomain.Today.AddDays (-1), 3.0), (terrace, BusinessDomain.Today, 4.0) }) {
				var sale = new Sale { LocationId = location.Id, Date = date };
				sale.Details.Add (new SaleDetail { ItemId = tea.Id, ItemName = "Tea", Quantity = quantity, PriceOut = 5 });
				sale.Commit ();
			}

			object report = Activator.CreateInstance (reports, new object [] { true, "Day", new int [0] });
			var query = (DataQuery) reports.BaseType.GetMethod ("GetDataQuery", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke (report, new object [] { DataField.TsSaleUserId, DataField.ClosePaymentType, bar.Id, false });
			var lines = ReceiptReport.GetReportLines (provider.ReportSalesByItems (query), DataField.MenuItemId, DataField.QuantityOfRetailItems, DataField.SalesAmount);
			Assert.Equal (new [] { ("Tea 2", "10") }, lines.Select (l => (l.Key, l.Value)).ToArray ());
		});
	
		// the button's editor shows the reports it prints checked, and OK gives the reports checked then, in the printer's order
		[Fact]
		public void TheReportButtonsEditorGivesTheReportsCheckedInIt () => BusinessServicesTests.Run ("SQLite", provider => {
			Gtk.Application.Init ();
			BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "end-of-day-addins"));
			Type dialogType = typeof (BusinessDomain).Assembly.GetType ("EndOfDayReportDialog");
			Type types = typeof (BusinessDomain).Assembly.GetType ("ReportTypes");
			int Report (string name) => (int) Enum.Parse (types, name);
			bool [] shown = null;
			EventHandler onShown = (sender, args) => GLib.Idle.Add (() => {
				Gtk.Dialog dialog = ((Warehouse.Presentation.Dialogs.DialogBase) sender).DialogControl;
				shown = new [] { "chkPrintSalesByItem", "chkPrintZReport", "chkPrintAllSales" }.Select (name => ChooseEditTests.Find<Gtk.CheckButton> (dialog, name).Active).ToArray ();
				ChooseEditTests.Find<Gtk.CheckButton> (dialog, "chkPrintDiscounts").Active = true;
				ChooseEditTests.Find<Gtk.Entry> (dialog, "txtButton").Text = "Evening";
				ChooseEditTests.Find<Gtk.Button> (dialog, "btnOK").Click ();
				return false;
			});
			Warehouse.Presentation.Dialogs.DialogBase.DialogShown += onShown;
			try {
				var editor = (Warehouse.Presentation.Dialogs.DialogBase) Activator.CreateInstance (dialogType, new object [] { true, "Day", new [] { Report ("ZReport"), Report ("PrintSalesByItem") } });
				using (editor) {
					Assert.Equal (Gtk.ResponseType.Ok, editor.Run ());
					Assert.Equal ("Evening", dialogType.GetMethod ("GetButtonText").Invoke (editor, null));
					Assert.Equal (new [] { Report ("PrintSalesByItem"), Report ("PrintDiscounts"), Report ("ZReport") }, (int []) dialogType.GetMethod ("GetSelectedActions").Invoke (editor, null));
				}
			} finally {
				Warehouse.Presentation.Dialogs.DialogBase.DialogShown -= onShown;
			}
			Assert.Equal (new [] { true, true, false }, shown);
		});

		// a report is printed on the customer order printer: its title, then a line for each row
		[Fact]
		public void AReportIsPrintedOnTheCustomerOrderPrinter () => BusinessServicesTests.Run ("SQLite", provider => {
			BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "end-of-day-addins"));
			Item tea = new Item { Name = "Tea", RetailPrice = 5 }.CommitChanges ();
			Location bar = new Location { Name = "Bar" }.CommitChanges ();
			var sale = new Sale { LocationId = bar.Id, Date = BusinessDomain.Today };
			sale.Details.Add (new SaleDetail { ItemId = tea.Id, ItemName = "Tea", Quantity = 2, PriceOut = 5 });
			sale.Commit ();
			using (var printer = new Warehouse.Stubs.FakeKitchenPrinter ()) {
				DeviceManagerTests.AddDevice ("EscPosKitchenPrinter", Business.Devices.DevicePurpose.CustomerOrderPrinter, printer.PortSetting);
				try {
					object report = Activator.CreateInstance (reports, new object [] { true, "Day", new int [0] });
					var item = Enum.Parse (typeof (BusinessDomain).Assembly.GetType ("ReportTypes"), "PrintSalesByItem");
					string caption = null;
					double done = 0;
					Assert.True ((bool) reports.BaseType.GetMethod ("TryPrintReport", BindingFlags.NonPublic | BindingFlags.Instance)
						.Invoke (report, new object [] { item, new Action<string> (text => caption = text), bar.Id, new Action<double> (part => done = part) }));
					for (int i = 0; i < 100 && printer.Tickets.Length == 0; i++)
						System.Threading.Thread.Sleep (20);
					string [] lines = Assert.Single (printer.Tickets).Select (line => System.Text.RegularExpressions.Regex.Replace (line.Trim (), " +", " ")).Where (line => line.Length > 0).ToArray ();
					Assert.Equal (new [] { "Prodaja po artiklih", "Tea 2 10" }, lines);
					Assert.NotNull (caption);
					Assert.Equal (1, done);
				} finally {
					BusinessDomain.DeviceManager.DisconnectDevices ();
				}
			}
		});
}
}
