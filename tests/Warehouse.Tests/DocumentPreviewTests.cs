using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Presentation.Preview;
using Warehouse.Sync.Common.Exchange;
using Warehouse.Sync.Common.RsGe;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// The previews beside the choosers of RS.GE waybills and of shared documents (PreviewOperation),
	/// on a document whose lines it holds, under Xvfb; the choosers themselves stop at their hidden strings.
	/// </summary>
	[Collection ("ModulesDatabase")]
	public class DocumentPreviewTests
	{
		static readonly Assembly warehouse = typeof (BusinessDomain).Assembly;

		static DocumentPreviewTests ()
		{
			Application.Init ();
		}

		internal static IEnumerable<T> All<T> (Widget widget) where T : Widget =>
			(widget is T found ? new [] { found } : new T [0]).Concat ((widget as Container)?.Children.SelectMany (All<T>) ?? new T [0]);

		/// <summary>Loads the document into the preview once its first (empty) load is done, and runs the main loop until its lines are shown.</summary>
		static IList Show (PreviewOperation preview, object document)
		{
			Settle (preview);
			preview.LoadOperation (document);
			Settle (preview);
			return All<ListView> (preview).Single ().Model;
		}

		/// <summary>Runs the main loop while the preview shows that it is loading (its first child).</summary>
		static void Settle (PreviewOperation preview)
		{
			for (System.DateTime until = System.DateTime.Now.AddSeconds (10); preview.Children [0].Visible && System.DateTime.Now < until;)
				Application.RunIteration (false);
		}

		static string [] Labels (PreviewOperation preview) => All<Label> (preview).Select (l => l.Text).ToArray ();

		[Fact]
		public void AReceivedWaybillsPreviewShowsItsSellerStartAddressAndLinesPricedByTheirTotals () => BusinessServicesTests.Run ("SQLite", provider => {
			var preview = (PreviewOperation) System.Activator.CreateInstance (warehouse.GetType ("WaybillPreviewOperation"));
			var waybill = new RsGeWaybillDescription { Id = 7, SellerName = "Tbilisi Foods", StartAddress = "5 Rustaveli Ave", Details = new [] {
				new RsGeWaybillDetailDescription { ItemName = "Apples", ItemUnit = "kg", Quantity = 4, Total = 30, Price = 8 },
				new RsGeWaybillDetailDescription { ItemName = "Pears", ItemUnit = "kg", Quantity = 0, Total = 0, Price = 3 } } };
			var lines = Show (preview, waybill).Cast<OperationDetail> ().ToArray ();
			Assert.Equal (new [] { ("Apples", 4.0, 7.5), ("Pears", 0.0, 3.0) }, lines.Select (l => (l.ItemName, l.Quantity, l.PriceIn)));
			Assert.Contains ("Tbilisi Foods", Labels (preview));
			Assert.Contains ("5 Rustaveli Ave", Labels (preview));
			preview.Destroy ();
		});

		[Fact]
		public void ASharedDocumentsPreviewShowsItsSupplierAndLinesAtThePriceWithVatWhereVatIsIncluded () => BusinessServicesTests.Run ("SQLite", provider => {
			var preview = (PreviewOperation) System.Activator.CreateInstance (warehouse.GetType ("SharedDocumentPreview"), true);
			var document = new SharedDocumentDescription { SupplierName = "Main Store", Details = new List<SharedDocumentDetailDescription> {
				new SharedDocumentDetailDescription { ItemName = "Bread", MUnit = "pcs", Quantity = 2, PriceWithTax = 1.2, PriceWithoutTax = 1 } } };
			bool vatIncluded = BusinessDomain.AppConfiguration.VATIncluded;
			BusinessDomain.AppConfiguration.VATIncluded = true;
			try {
				OperationDetail line = Show (preview, document).Cast<OperationDetail> ().Single ();
				Assert.Equal (("Bread", 2.0, 1.2), (line.ItemName, line.Quantity, line.PriceOut));
				Assert.Contains ("Main Store", Labels (preview));
			} finally {
				BusinessDomain.AppConfiguration.VATIncluded = vatIncluded;
				preview.Destroy ();
			}
		});

		[Theory]
		[InlineData ("RsGeWaybillChooseDialog")]
		[InlineData ("SharedDocumentsDialog")]
		[InlineData ("MetroMarsInvoiceDialog")]
		public void TheChooserStopsAtItsHiddenStrings (string chooser)
		{
			var error = Assert.Throws<TargetInvocationException> (() => System.Activator.CreateInstance (warehouse.GetType (chooser), new Purchase ()));
			Assert.Contains ("StringResources", error.InnerException.StackTrace);
		}
	}
}
