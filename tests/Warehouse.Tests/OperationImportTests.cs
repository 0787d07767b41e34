using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Exchange;
using Warehouse.Business.Licensing;
using Warehouse.Presentation;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// An operation page's Import from the outside services' importers at /Warehouse/Business/Exchange
	/// (the shared documents, the RS.GE waybills), over a SQLite database, unlicensed.
	/// </summary>
	[Collection ("ModulesDatabase")]
	public class OperationImportTests
	{
		static OperationImportTests ()
		{
			Application.Init ();
		}

		static string Text (Dialog dialog) => string.Join (" ", All<Widget> (dialog).OfType<Label> ().Select (l => l.Text));

		static IEnumerable<T> All<T> (Widget widget) where T : Widget =>
			(widget is T found ? new [] { found } : new T [0]).Concat ((widget as Container)?.Children.SelectMany (All<T>) ?? new T [0]);

		[Fact]
		public void ImportOffersAFileOrTheAvailableServicesAndCancelledImportsNothing () => BusinessServicesTests.Run ("SQLite", provider => {
			BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "operation-import-addins"));
			BusinessDomain.LoggedUser = new User { Id = 1, Name = "Owner" };
			// the page's licence notice, shown once a run, is taken as shown
			var noticeShown = typeof (BusinessDomain).Assembly.GetType ("LicenseStatusConsumer").GetField ("_featureFlag11", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
			object shown = noticeShown.GetValue (null);
			noticeShown.SetValue (null, true);
			try {
				var page = (WbpOperationBase) System.Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("PurchaseOrderPage"));

				// the RS.GE and file conversion importers ask for the Hub's replica, which stops at its hidden name: they are left out
				var offered = new List<string> ();
				ChooseEditTests.AnswerNext (dialog => {
					All<ComboBox> (dialog).Single ().Model.Foreach ((model, path, iter) => { offered.Add ((string) model.GetValue (iter, 0)); return false; });
					dialog.Respond (ResponseType.Cancel);
				});
				ChooseEditTests.Find<Button> (page, "btnImport").Click ();
				Assert.Equal (new [] { "File", "WarehouseCloud" }, offered);
				Assert.Single (page.Operation.DetailsBase);
				page.Destroy ();
			} finally {
				noticeShown.SetValue (null, shown);
				BusinessDomain.LoggedUser = null;
			}
		});

		// unlicensed, the import is refused before its chooser, its refusal's message stopping at a hidden string
		[Theory]
		[InlineData ("SharedDocumentImporter")]
		[InlineData ("RsGeWaybillImporter2")]
		[InlineData ("MetroMarsInvoiceImporter")]
		public void TheServiceImportIsRefusedUnlicensedBeforeItsChooser (string importerClass) => BusinessServicesTests.Run ("SQLite", provider => {
			BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "operation-import-addins"));
			var importer = BusinessDomain.DataImporters.Single (i => i.GetType ().Name == importerClass);
			Assert.True (importer.SupportsType (typeof (OperationImportDescription)));
			var error = Assert.ThrowsAny<System.Exception> (() => importer.Import (new ImportSettings (new Business.Operations.Purchase ()), out object [] lines));
			Assert.Contains ("ResourceStrings", error.ToString ());
			Assert.DoesNotContain ("Dialog", error.ToString ());
		});
	}
}
