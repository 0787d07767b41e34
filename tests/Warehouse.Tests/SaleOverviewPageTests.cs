using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;
using Xunit;
using Item = Warehouse.Business.Entities.Item;

namespace Warehouse.Tests
{
	/// <summary>025's sales overview page (SaleOverviewPage) as the main menu opens it, and its payment button's editor, over SQLite.</summary>
	[Collection ("ModulesDatabase")]
	public class SaleOverviewPageTests
	{
		static SaleOverviewPageTests ()
		{
			Application.Init ();
		}

		static readonly Type page = typeof (BusinessDomain).Assembly.GetType ("SaleOverviewPage");

		static string Text (Dialog dialog) => string.Join (" ", ((Container) dialog.VBox.Children [0]).AllChildren.OfType<Label> ().Select (l => l.Text));

		// unlicensed: the workstation notice once, the filters from today, the list's load stops at the
		// hidden query of the sales, and Edit refuses
		[Fact]
		public void TheOverviewFiltersFromTodayItsListStopsAtTheHiddenQueryAndEditIsRefusedUnlicensed () => BusinessServicesTests.Run ("SQLite", provider => {
			BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "advanced-operations-addins"));
			BusinessDomain.LoggedUser = new User { Id = 1, Name = "Owner" };
			typeof (BusinessDomain).Assembly.GetType ("LicenseStatusConsumer").GetMethod ("SetFeatureFlag09", BindingFlags.NonPublic | BindingFlags.Static).Invoke (null, new object [] { false });
			string notice = null, refused = null;
			ChooseEditTests.AnswerNext (dialog => { notice = Text (dialog); dialog.Respond (ResponseType.DeleteEvent); });
			var failed = new ConcurrentQueue<Exception> ();
			GLib.UnhandledExceptionHandler caught = args => { failed.Enqueue ((Exception) args.ExceptionObject); args.ExitApplication = false; };
			GLib.ExceptionManager.UnhandledException += caught;
			try {
				using (var overview = (WbpBase) Activator.CreateInstance (page)) {
					Assert.Contains ("turn off the current computer as a workstation", notice);
					Table filters = ChooseEditTests.Find<Table> (overview, "tblFilter");
					Assert.Contains ("Departure date:", filters.Children.OfType<Label> ().Select (l => l.Text));
					Assert.Contains (BusinessDomain.GetFormattedDate (DateTime.Today), filters.Children.OfType<HBox> ().SelectMany (box => box.Children.OfType<Entry> ()).Select (e => e.Text));
					Assert.False (ChooseEditTests.Find<Button> (overview, "btnEdit").Sensitive);

					// the first load starts half a second after the page is made
					DateTime end = DateTime.Now.AddSeconds (20);
					while (failed.IsEmpty && DateTime.Now < end)
						Application.RunIteration (false);
					Assert.Contains ("GetAllSaleDescriptions", Assert.Single (failed).StackTrace);

					ChooseEditTests.AnswerNext (dialog => { refused = Text (dialog); dialog.Respond (ResponseType.DeleteEvent); });
					page.GetMethod ("ButtonEdit_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke (overview, new object [] { null, EventArgs.Empty });
					Assert.Contains ("Editing sales is not available with the current license.", refused);
				}
			} finally {
				GLib.ExceptionManager.UnhandledException -= caught;
				BusinessDomain.LoggedUser = null;
			}
		});

		// Payment: the payment window opens on the saved sale its row names, and the payments entered are saved for it
		[Fact]
		public void ThePaymentOfASavedSaleIsSavedForIt () => BusinessServicesTests.Run ("SQLite", provider => {
			PaymentType cash = new PaymentType { Name = "Cash", BaseType = BasePaymentType.Cash }.CommitChanges ();
			var sale = new Sale { PartnerId = new Partner { Name = "Client" }.CommitChanges ().Id };
			sale.Details.Add (new SaleDetail { ItemId = new Item { Name = "Tea" }.CommitChanges ().Id, ItemName = "Tea", Quantity = 2, PriceOut = 5 });
			sale.Commit ();
			SourceItemId Row (long id) => new SourceItemId (DbTable.Sales) { { DataField.OperationType, OperationType.Sale }, { DataField.OperationId, id } };

			ChooseEditTests.AnswerNext (dialog => { ChooseEditTests.Find<Entry> (dialog, "txtAmount" + cash.Id).Text = "10"; dialog.Respond (ResponseType.Ok); });
			Assert.True (EntityEditor.OpenEntityForEdit (Row (sale.Id)));
			Assert.Equal (new [] { (cash.Id, 10.0, (long) PaymentMode.Paid) }, provider.ExecuteList<EditNewPaymentTests.PaymentRow> ("SELECT Type, Qtty, Mode FROM payments WHERE Acct = @id", new DbParam ("id", sale.Id)).Select (p => (p.Type, p.Qtty, p.Mode)));
			Assert.False (EntityEditor.OpenEntityForEdit (Row (sale.Id + 100)));
		});
	}
}
