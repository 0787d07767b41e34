using System;
using System.Linq;
using System.Reflection;
using Gtk;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Business.Documents;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Xunit;
using Item = Warehouse.Business.Entities.Item;

namespace Warehouse.Tests
{
	/// <summary>
	/// 025's main-menu launcher (AdvancedOperationsMainMenuLauncher at /Warehouse/Presentation/Menu):
	/// its Initialize stops at its first hidden menu name, so its entries' handlers are driven here
	/// in a main window, their choosers and dialogs answered once shown.
	/// </summary>
	[Collection ("ModulesDatabase")]
	public class AdvancedOperationsMainMenuLauncherTests
	{
		static AdvancedOperationsMainMenuLauncherTests ()
		{
			Application.Init ();
		}

		static readonly Type launcherType = typeof (BusinessDomain).Assembly.GetType ("AdvancedOperationsMainMenuLauncher");

		/// <summary>Runs the test with a launcher whose main window is <paramref name="main"/>, as its Initialize keeps it, the add-in's settings at their defaults and the owner logged in.</summary>
		static void InMainWindow (Action<FrmMain, Action<string>> test, string kind = "SQLite") => BusinessServicesTests.Run (kind, provider => {
			BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "advanced-operations-addins"));
			BusinessDomain.AppConfiguration = new ConfigurationProvider ();
			BusinessDomain.AppConfiguration.Addins [typeof (AdvancedOperations.Business.Configuration)] = new AdvancedOperations.Business.Configuration ();
			BusinessDomain.LoggedUser = new User { Id = 1, Name = "Owner", UserLevel = UserLevel.Owner };
			// the licence notices told once a run: the proforma (04), transformation (08) and purchase order (11) ones told again, the invoice dialog's (17) taken as told; left as they were after the test
			var told = new System.Collections.Generic.Dictionary<string, bool> { ["04"] = false, ["08"] = false, ["11"] = false, ["17"] = true };
			foreach (string flag in told.Keys.ToList ())
				told [flag] = SetNoticeFlag (flag, told [flag]);
			var main = new FrmMain ();
			SetMainForm (main);
			object launcher = Activator.CreateInstance (launcherType, true);
			launcherType.GetField ("mainForm", BindingFlags.NonPublic | BindingFlags.Instance).SetValue (launcher, main);
			try {
				test (main, handler => launcherType.GetMethod (handler, BindingFlags.NonPublic | BindingFlags.Instance)
					.Invoke (launcher, new object [] { null, EventArgs.Empty }));
			} finally {
				foreach (var flag in told)
					SetNoticeFlag (flag.Key, flag.Value);
				SetMainForm (null);
				main.Window.Destroy ();
				BusinessDomain.LoggedUser = null;
				BusinessDomain.AppConfiguration.Addins.Remove (typeof (AdvancedOperations.Business.Configuration));
			}
		});

		/// <summary>Sets a licence notice's once-a-run flag; returns what it was.</summary>
		static bool SetNoticeFlag (string flag, bool value)
		{
			Type licence = typeof (BusinessDomain).Assembly.GetType ("LicenseStatusConsumer");
			var was = (bool) licence.GetMethod ("GetFeatureFlag" + flag, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static).Invoke (null, null);
			licence.GetMethod ("SetFeatureFlag" + flag, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static).Invoke (null, new object [] { value });
			return was;
		}

		static void SetMainForm (FrmMain main) =>
			typeof (PresentationDomain).GetProperty ("MainForm").GetSetMethod (true).Invoke (null, new object [] { main });

		static void ClickOk (Dialog dialog) => ChooseEditTests.Find<Button> (dialog, "btnOK").Click ();

		static Sale SavedSale (double price)
		{
			var sale = new Sale { PartnerId = new Partner { Name = "Client" }.CommitChanges ().Id };
			sale.Details.Add (new SaleDetail { ItemId = new Item { Name = "Tea" }.CommitChanges ().Id, ItemName = "Tea", Quantity = 2, PriceOut = price });
			sale.Commit ();
			return sale;
		}

		// the host reads the launcher at its path and logs its stop at the first hidden menu name; the main window goes on without its entries
		[Fact]
		public void TheHostReadsTheLauncherAtTheMenuPathAndItStopsAtItsFirstHiddenName () => InMainWindow ((main, run) => {
			IMenuLauncher launcher = Mono.Addins.AddinManager.GetExtensionObjects<IMenuLauncher> ("/Warehouse/Presentation/Menu").Single (l => l.GetType () == launcherType);
			int items = main.MainMenu.Count;
			Exception stop = Assert.ThrowsAny<Exception> (() => launcher.Initialize (main));
			Assert.Contains ("StringResolver", stop.ToString ());
			Assert.Equal (items, main.MainMenu.Count);
		});

		// New: the waste, open working days, proforma invoice and purchase order entries open their empty pages (unlicensed, the last two after their licence notices)
		[Fact]
		public void TheNewEntriesOpenTheirEmptyPages () => InMainWindow ((main, run) => {
			var notices = new System.Collections.Generic.List<string> ();
			run ("OpenPageOne");
			run ("OpenPageFourteen");
			ChooseEditTests.AnswerNext (dialog => { notices.Add (OperationPageTests.Text (dialog)); dialog.Respond (ResponseType.Cancel); });
			run ("OpenPageSix");
			ChooseEditTests.AnswerNext (dialog => { notices.Add (OperationPageTests.Text (dialog)); dialog.Respond (ResponseType.Cancel); });
			run ("OpenNewPurchase");
			Assert.Equal (new [] { "OperationEditPage", "PageFourteen", "PageSix", "PurchaseOrderPage" }, Enumerable.Range (0, main.WorkBook.PagesCount).Select (i => main.WorkBook.GetPageAt (i).GetType ().Name));
			Assert.Contains ("A functionality restriction was applied", notices [0]);
			Assert.Contains ("your license has expired", notices [1]);
		});

		// Edit: the proforma invoice picked in its chooser opens on its page; a cancelled chooser opens nothing
		[Fact]
		public void TheProformaInvoicePickedInTheChooserOpensOnItsPage () => InMainWindow ((main, run) => {
			var proforma = new ProformaInvoice { PartnerId = new Partner { Name = "Ann" }.CommitChanges ().Id };
			proforma.Details.Add (new ProformaInvoiceDetail { ItemId = new Item { Name = "Tea" }.CommitChanges ().Id, ItemName = "Tea", Quantity = 3, PriceOut = 10 });
			proforma.Commit ();

			ChooseEditTests.AnswerNext (dialog => dialog.Respond (ResponseType.Cancel));
			run ("OpenProformaInvoices");
			Assert.Equal (0, main.WorkBook.PagesCount);

			ChooseEditTests.AnswerNext (ClickOk);
			ChooseEditTests.AnswerNext (notice => notice.Respond (ResponseType.Cancel));
			run ("OpenProformaInvoices");
			var page = (WbpOperationBase) main.WorkBook.CurrentPage;
			Assert.Equal ("PageSix", page.GetType ().Name);
			Assert.Equal (proforma.Id, page.Operation.Id);
			Assert.Equal (3.0, page.Operation.DetailsBase.First ().Quantity);
		});

		// Transform: the sale picked in the source chooser (unlicensed, one document after the upgrade notice) is handed to the target chooser
		[Fact]
		public void TheSalePickedForTransformationIsHandedToTheTargetChooser () => InMainWindow ((main, run) => {
			SavedSale (5);
			// the type the source chooser was last left on; its setting's key is hidden
			typeof (AdvancedOperations.Business.Configuration).GetField ("lastTransformationSourceType", BindingFlags.NonPublic | BindingFlags.Instance)
				.SetValue (BusinessDomain.AppConfiguration.Addins [typeof (AdvancedOperations.Business.Configuration)], OperationType.Sale);
			string target = null;
			ChooseEditTests.AnswerNext (ClickOk);
			ChooseEditTests.AnswerNext (notice => notice.Respond (ResponseType.Ok));
			ChooseEditTests.AnswerNext (dialog => { target = dialog.Title; dialog.Respond (ResponseType.Cancel); });
			run ("ProcessOperations");
			Assert.Equal ("Select the target operation type", target);
		});

		// Reprint: the proforma invoice picked in its chooser goes to the print step, which stops at the print's hidden title
		[Fact]
		public void TheProformaInvoicePickedForReprintStopsAtThePrintsHiddenTitle () => InMainWindow ((main, run) => {
			var proforma = new ProformaInvoice { PartnerId = new Partner { Name = "Ann" }.CommitChanges ().Id };
			proforma.Details.Add (new ProformaInvoiceDetail { ItemId = new Item { Name = "Tea" }.CommitChanges ().Id, ItemName = "Tea", Quantity = 3, PriceOut = 10 });
			proforma.Commit ();
			int listed = 0;
			ChooseEditTests.AnswerNext (dialog => { listed = ChooseEditTests.Find<Warehouse.Component.ListView.ListView> (dialog, "grid").Model.Count; ClickOk (dialog); });
			var stop = Assert.ThrowsAny<Exception> (() => run ("PrintProformaInvoices"));
			Assert.Equal (1, listed);
			Assert.Contains ("StringResolver", stop.InnerException.StackTrace);
			Assert.DoesNotContain ("Chooser", stop.InnerException.StackTrace);
		});

		// Invoicing: the sale picked is invoiced under the number typed in the invoice dialog
		[Fact]
		public void TheSalePickedForInvoicingIsInvoicedUnderTheNumberTyped () => InMainWindow ((main, run) => {
			Sale sale = SavedSale (5);
			ChooseEditTests.AnswerNext (ClickOk);
			ChooseEditTests.AnswerNext (dialog => { ChooseEditTests.Find<Entry> (dialog, "txtNumber").Text = "42"; ClickOk (dialog); });
			run ("ProcessSalesInvoices");
			Invoice invoice = Invoice.GetIssuedForOperation (sale.Id, OperationType.Sale);
			Assert.Equal ((42L, 10.0), (invoice.Number, invoice.Total));
		});

		// a sale with a negative total is refused with its message and the chooser opens again; closing it invoices nothing
		[Fact]
		public void ASaleWithANegativeTotalIsRefusedAndTheChooserOpensAgain () => InMainWindow ((main, run) => {
			Sale sale = SavedSale (-5);
			string refusal = null;
			int choosers = 0;
			ChooseEditTests.AnswerNext (dialog => { choosers++; ClickOk (dialog); });
			ChooseEditTests.AnswerNext (dialog => { refusal = string.Join (" ", RegisteredDialogsTests.Descendants (dialog).OfType<Label> ().Select (l => l.Text)); dialog.Respond (ResponseType.Ok); });
			ChooseEditTests.AnswerNext (dialog => { choosers++; dialog.Respond (ResponseType.Cancel); });
			run ("ProcessSalesInvoices");
			Assert.Contains ("You cannot invoice an operation with negative total!", refusal);
			Assert.Equal (2, choosers);
			Assert.Null (Invoice.GetIssuedForOperation (sale.Id, OperationType.Sale));
		});

		// Admin tools: delete period refuses a user who is not the owner, and unlicensed the owner too; the item comparison is refused unlicensed
		[Fact]
		public void TheOwnersToolsRefuseOthersAndAreRefusedUnlicensed () => InMainWindow ((main, run) => {
			var messages = new System.Collections.Generic.List<string> ();
			Action<Dialog> read = dialog => { messages.Add (string.Join (" ", RegisteredDialogsTests.Descendants (dialog).OfType<Label> ().Select (l => l.Text))); dialog.Respond (ResponseType.Ok); };
			BusinessDomain.LoggedUser = new User { Id = 2, Name = "Clerk", UserLevel = UserLevel.Operator };
			ChooseEditTests.AnswerNext (read);
			run ("OpenOwnerPanel");
			Assert.Contains ("You do not have permission to use this function", messages [0]);

			BusinessDomain.LoggedUser = new User { Id = 1, Name = "Owner", UserLevel = UserLevel.Owner };
			ChooseEditTests.AnswerNext (read);
			run ("OpenOwnerPanel");
			ChooseEditTests.AnswerNext (read);
			run ("CompareSelectedItems");
			Assert.Equal (3, messages.Count);
			Assert.All (messages.Skip (1), text => Assert.DoesNotContain ("permission", text));
			Assert.Equal (0, main.WorkBook.PagesCount);
		});

		// Reports: a report entry's menu item asks for its report's filters; the wastes report then stops at 015's statement (written for another schema's tables),
		// the booked guests' summary (a booking report) at a hidden string (015's resource strings), so no page opens
		[Theory]
		[InlineData (typeof (AdvancedOperations.Business.Reporting.ReportWastes), "DataAccessExtender.ReportWastes")]
		[InlineData (typeof (AdvancedOperations.Business.Reporting.ReportBookedGuestsSummary), "ReportBookedGuestsSummary.ExecuteReport")]
		public void AReportEntryAsksForItsFiltersAndStopsAtTheReportsStatement (Type report, string stopsAt) => InMainWindow ((main, run) => {
			var entry = new ReportEntryNode ("mnuRep" + report.Name, report);
			PresentationDomain.ReportsTree.Children.Add (entry);
			string filters = null;
			try {
				RegisteredDialogsTests.WhenShown ("dlgReportFilter", dialog => { filters = dialog.Title; ClickOk (dialog); });
				var stop = Assert.ThrowsAny<Exception> (() => launcherType.GetMethod ("OpenReport", BindingFlags.NonPublic | BindingFlags.Instance).Invoke (Activator.CreateInstance (launcherType, true),
					new object [] { PresentationDomain.OSIntegration.CreateMenuItem (entry.Name, null), EventArgs.Empty }));
				Assert.NotNull (filters);
				Assert.Contains (stopsAt, stop.InnerException.StackTrace);
				Assert.Equal (0, main.WorkBook.PagesCount);
			} finally {
				PresentationDomain.ReportsTree.Children.Remove (entry);
			}
		});
	}
}
