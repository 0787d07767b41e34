using System.Reflection;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.Presentation.Dialogs;
using Warehouse.Sync.Common.Exchange;
using Xunit;
using Item = Warehouse.Business.Entities.Item;

namespace Warehouse.Tests
{
	/// <summary>
	/// The RS.GE waybill of a document (NewWaybillDialog, opened by the form exporter at
	/// /Warehouse/Component/DocumentExchange, and the
	/// payment dialog's check box at /Warehouse/Presentation/PaymentWidget), on SQLite, under Xvfb.
	/// </summary>
	[Collection ("ModulesDatabase")]
	public class RsGeWaybillDialogTests : IDisposable
	{
		static readonly Assembly warehouse = typeof (BusinessDomain).Assembly;
		readonly string database;

		static RsGeWaybillDialogTests ()
		{
			Application.Init ();
		}

		public RsGeWaybillDialogTests ()
		{
			database = PresentationTests.ConnectNewDatabase ("rsge-waybill");
			BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "warehouse-tests-addins"));
		}

		public void Dispose () => File.Delete (database);

		static T Field<T> (object dialog, string name) =>
			(T) dialog.GetType ().GetField (name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue (dialog);

		static DialogBase Open (Receipt receipt)
		{
			var document = (SharedDocumentDescription) warehouse.GetType ("SharedDocumentExchange2").GetMethod ("DescribeDocument").Invoke (null, new object [] { receipt });
			return (DialogBase) Activator.CreateInstance (warehouse.GetType ("NewWaybillDialog"), document);
		}

		[Fact]
		public void ATransfersWaybillGoesFromOneLocationsAddressToTheOthersAndItsLoadAndSendStopAtTheirProgressWindowsHiddenTitles ()
		{
			Assert.Contains (Mono.Addins.AddinManager.GetExtensionObjects<IDocumentExporter> ("/Warehouse/Component/DocumentExchange"), e => e.GetType ().Name == "FormExchangeProvider");
			Assert.Contains (Mono.Addins.AddinManager.GetExtensionObjects<Warehouse.Presentation.IPaymentWidget> ("/Warehouse/Presentation/PaymentWidget"), w => w.GetType ().Name == "PaymentSendWidget");

			CompanyRecord company = CompanyRecord.Default;
			(company.Name, company.Bulstat, company.Address) = ("Trade Ltd", "204567890", "1 Main St");
			company.CommitChanges ();
			Location store = new Location { Code = "S", Name = "Store" }.CommitChanges ();
			Location shop = new Location { Code = "H", Name = "Shop" }.CommitChanges ();
			new LocationAddressProperty { LocationId = shop.Id, StringValue = "5 Market Sq" }.CommitChanges ();
			Item soap = new Item { Code = "A-1", Name = "Soap" }.CommitChanges ();
			var transfer = new Transfer { LocationId = store.Id, TargetLocationId = shop.Id };
			transfer.Details.Add (new TransferDetail { ItemId = soap.Id, ItemName = "Soap", Quantity = 3 });

			using (DialogBase dialog = Open (new TransferReceipt (transfer))) {
				// one company on both sides; the store has no address of its own, so the company's stands for it
				Assert.Equal (("Trade Ltd", "204567890"), (Field<Entry> (dialog, "txtToCompany").Text, Field<Entry> (dialog, "txtToUIC").Text));
				Assert.Equal (("1 Main St", "5 Market Sq"), (Field<Entry> (dialog, "txtFromAddress").Text, Field<Entry> (dialog, "txtToAddress").Text));
				Assert.Equal (3, Field<ComboBox> (dialog, "cboWaybillStatus").Model.IterNChildren ());
				Assert.False (Field<ComboBoxEntry> (dialog, "cbeMainWaybill").Visible);

				// the load of the waybill and transport types, and the send, stop at their progress windows' hidden titles
				var failed = new List<Exception> ();
				GLib.UnhandledExceptionHandler caught = args => { failed.Add (((Exception) args.ExceptionObject).InnerException ?? (Exception) args.ExceptionObject); args.ExitApplication = false; };
				GLib.ExceptionManager.UnhandledException += caught;
				try {
					while (Application.EventsPending ())
						Application.RunIteration ();
					Field<Button> (dialog, "btnOK").Click ();
				} finally {
					GLib.ExceptionManager.UnhandledException -= caught;
				}
				Assert.Equal (2, failed.Count);
				Assert.All (failed, e => Assert.Contains ("StringResources.GetString", e.StackTrace));
				Assert.Contains ("NewWaybillDialog.HandleBtnOKClicked", failed [1].StackTrace);
			}
		}
	}
}
