using System.Collections.Generic;
using System.Linq;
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
	/// <summary>The operation pages (WbpOperationBase of an operation type) through 025's offer page, over a SQLite database, unlicensed.</summary>
	[Collection ("ModulesDatabase")]
	public class OperationPageTests
	{
		static OperationPageTests ()
		{
			Application.Init ();
		}

		static string Text (Dialog dialog) => string.Join (" ", All<Label> (dialog).Select (l => l.Text));

		static IEnumerable<T> All<T> (Widget widget) where T : Widget =>
			(widget is T found ? new [] { found } : new T [0]).Concat ((widget as Container)?.Children.SelectMany (All<T>) ?? new T [0]);

		[Fact]
		public void TheOfferPageTakesTheItemsTypedAsItsLinesAndRefusesToSaveThemUnlicensed () => BusinessServicesTests.Run ("SQLite", provider => {
			BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "advanced-operations-addins"));
			BusinessDomain.LoggedUser = new User { Id = 1, Name = "Owner" };
			new Partner { Name = "Client" }.CommitChanges ();
			new Location { Name = "Shop" }.CommitChanges ();
			new Business.Entities.Item { Code = "A1", Name = "Apples", RetailPrice = 2 }.CommitChanges ();
			var notices = new List<string> ();
			try {
				// unlicensed, opening the page tells that offers are not in this edition
				ChooseEditTests.AnswerNext (dialog => { notices.Add (Text (dialog)); dialog.Respond (ResponseType.Cancel); });
				var page = (WbpOperationBase) System.Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("OfferOperationPage"));
				Assert.Contains ("Offers are not available in this edition", Assert.Single (notices));
				Assert.Equal ("Create a new offer", page.PageTitle);

				// the item typed by its code takes the first line, at its price, and a new line follows
				var grid = ChooseEditTests.Find<ListView> (page, "grid");
				page.EditGridCell (0, 0);
				grid.EndCellEdit ("A1");
				page.EditGridCell (0, 1);
				grid.EndCellEdit ("3");
				var offer = (Offer) page.Operation;
				Assert.Equal (2, offer.Details.Count);
				Assert.Equal (("Apples", 3.0, 6.0), (offer.Details [0].ItemName, offer.Details [0].Quantity, offer.Details [0].Total));

				// saving asks for the limited edition's licence, so nothing is saved
				ChooseEditTests.AnswerNext (dialog => { notices.Add (Text (dialog)); dialog.Respond (ResponseType.Cancel); });
				ChooseEditTests.Find<Button> (page, "btnSave").Click ();
				Assert.Contains ("will not be saved", notices [1]);
				Assert.Equal (0L, provider.ExecuteScalar<long> ("SELECT COUNT(*) FROM operations WHERE OperType = @type", new DbParam ("type", OperationType.Offer)));
				page.Destroy ();
			} finally {
				BusinessDomain.LoggedUser = null;
			}
		});
	}
}
