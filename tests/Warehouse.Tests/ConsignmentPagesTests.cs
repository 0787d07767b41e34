using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using Gtk;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>025's consignment pages (ConsignmentReturnPage, ConsignmentSalePage) over a SQLite database, unlicensed.</summary>
	[Collection ("ModulesDatabase")]
	public class ConsignmentPagesTests
	{
		static ConsignmentPagesTests ()
		{
			Application.Init ();
		}

		static readonly FieldInfo noticeShown = typeof (BusinessDomain).Assembly.GetType ("LicenseStatusConsumer").GetField ("_featureFlag01", BindingFlags.NonPublic | BindingFlags.Static);

		static string Text (Widget widget) => widget is Label label ? label.Text : string.Join (" ", (widget as Container)?.Children.Select (Text) ?? new string [0]);

		// the lines come from the consignment loaded; a quantity beyond what remains consigned is refused; unlicensed nothing is saved
		[Fact]
		public void TheReturnPageTakesTheConsignmentsLinesAndRefusesMoreThanRemainsConsigned () => BusinessServicesTests.Run ("SQLite", provider => {
			BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "advanced-operations-addins"));
			BusinessDomain.LoggedUser = new User { Id = 1, Name = "Owner" };
			long itemId = new Business.Entities.Item { Code = "C1", Name = "Chairs", RetailPrice = 2 }.CommitChanges ().Id;
			var consignment = new Consignment { PartnerId = new Partner { Name = "Consignee" }.CommitChanges ().Id, LocationId = new Location { Name = "Shop" }.CommitChanges ().Id };
			consignment.Details.Add (new ConsignmentDetail { ItemId = itemId, ItemName = "Chairs", Quantity = 5, RemainingQuantity = 3, PriceOut = 2 });
			var notices = new List<string> ();
			object shown = noticeShown.GetValue (null);
			noticeShown.SetValue (null, false);
			try {
				ChooseEditTests.AnswerNext (dialog => { notices.Add (Text (dialog)); dialog.Respond (ResponseType.Ok); });
				var page = (WbpOperationBase) System.Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("ConsignmentReturnPage"));
				Assert.Contains ("Please activate your license", Assert.Single (notices));
				page.LoadOperation (consignment);
				var line = (ConsignmentReturnDetail) page.Operation.DetailsBase.First ();
				Assert.Equal ((itemId, 3.0, 0.0), (line.ItemId, line.RemainingConsignedQuantity, line.Quantity));

				var grid = ChooseEditTests.Find<ListView> (page, "grid");
				// the item, what remains consigned, then the quantity returned
				const int quantity = 2;
				ChooseEditTests.AnswerNext (dialog => { notices.Add (Text (dialog)); dialog.Respond (ResponseType.Ok); });
				page.EditGridCell (0, quantity);
				Assert.False (grid.EndCellEdit ("4"));
				Assert.Contains ("cannot be larger than remaining consigned quantity", notices [1]);
				Assert.True (grid.EndCellEdit ("2"));
				Assert.Equal (2.0, line.Quantity);

				ChooseEditTests.AnswerNext (dialog => { notices.Add (Text (dialog)); dialog.Respond (ResponseType.Ok); });
				ChooseEditTests.Find<Button> (page, "btnSave").Click ();
				Assert.Contains ("Please activate your license", notices [2]);
				Assert.Equal (0L, provider.ExecuteScalar<long> ("SELECT COUNT(*) FROM operations WHERE OperType = @type", new DbParam ("type", OperationType.ConsignmentReturn)));
				page.Destroy ();
			} finally {
				noticeShown.SetValue (null, shown);
				BusinessDomain.LoggedUser = null;
			}
		});

		// the sale page's texts are the add-in's string resources, which are not shipped: opening it stops there
		[Fact]
		public void TheSalePageStopsAtItsStringResources () => BusinessServicesTests.Run ("SQLite", provider => {
			BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "advanced-operations-addins"));
			BusinessDomain.LoggedUser = new User { Id = 1, Name = "Owner" };
			try {
				var error = Assert.Throws<TargetInvocationException> (() => System.Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("ConsignmentSalePage")));
				Assert.IsType<MissingManifestResourceException> (error.InnerException);
				Assert.Contains ("InitializeQuantityColumn", error.InnerException.StackTrace);
			} finally {
				BusinessDomain.LoggedUser = null;
			}
		});
	

		// the editor of consignment returns (OperationEditorProvider4) opens a saved one on the return page, which reads the consignment it returns to: a return that is not there opens nothing, one whose consignment is not there is refused
		[Fact]
		public void TheReturnEditorOpensNoReturnWithoutItsConsignment () => BusinessServicesTests.Run ("SQLite", provider => {
			BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "advanced-operations-addins"));
			BusinessDomain.LoggedUser = new User { Id = 1, Name = "Owner" };
			object shown = noticeShown.GetValue (null);
			noticeShown.SetValue (null, true);
			try {
				var saved = new ConsignmentReturn { PartnerId = new Partner { Name = "Consignee" }.CommitChanges ().Id, LocationId = Location.DefaultId };
				saved.Details.Add (new ConsignmentReturnDetail { ItemId = 1, Quantity = 1, PriceOut = 2, ReferenceDocumentId = 7 });
				saved.Commit ();
				IOperationEditor editor = Mono.Addins.AddinManager.GetExtensionObjects<IOperationEditor> ("/Warehouse/Presentation/OperationEditor").Single (e => e.SupportedType == OperationType.ConsignmentReturn);
				Assert.Null (editor.GetEditorPage (saved.Id + 100));
				// the consignment the line returns to is not there, so the return is not opened
				var error = Assert.Throws<System.ArgumentException> (() => editor.GetEditorPage (saved.Id));
				Assert.Contains ("is not a valid consignment", error.Message);
			} finally {
				noticeShown.SetValue (null, shown);
				BusinessDomain.LoggedUser = null;
			}
		});
	}
}
