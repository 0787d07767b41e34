using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>025's promotion page over a SQLite database, unlicensed.</summary>
	[Collection ("ModulesDatabase")]
	public class PromotionPageTests
	{
		static PromotionPageTests ()
		{
			Application.Init ();
		}

		// the promotion typed on the page (its period, an item at its promoted price) is refused by its own save unlicensed
		[Fact]
		public void ThePromotionTypedOnThePageIsRefusedByItsSaveUnlicensed () => BusinessServicesTests.Run ("SQLite", provider => {
			BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "advanced-operations-addins"));
			BusinessDomain.LoggedUser = new User { Id = 1, Name = "Owner" };
			new Location { Name = "Shop" }.CommitChanges ();
			new Business.Entities.Item { Code = "A1", Name = "Apples", RetailPrice = 2, Cost = 1 }.CommitChanges ();
			var notices = new List<string> ();
			System.Action<Dialog> answer = dialog => { notices.Add (OperationPageTests.Text (dialog)); dialog.Respond (ResponseType.Ok); };
			try {
				ChooseEditTests.AnswerNext (answer);
				var page = (WbpOperationBase) System.Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("PromotionPage"));
				ChooseEditTests.Find<Entry> (page, "txtStartDate").Text = BusinessDomain.GetFormattedDate (BusinessDomain.Today.AddDays (1));
				ChooseEditTests.Find<Entry> (page, "txtEndDate").Text = BusinessDomain.GetFormattedDate (BusinessDomain.Today.AddDays (4));
				var grid = ChooseEditTests.Find<ListView> (page, "grid");
				int price = grid.ColumnController.Single (c => c.HeaderText == Translator.GetString ("PriceHistory")).Index;
				page.EditGridCell (0, 0);
				grid.EndCellEdit ("A1");
				page.EditGridCell (0, price);
				grid.EndCellEdit ("1.5");
				var promotion = (Promotion) page.Operation;
				Assert.Equal ((BusinessDomain.Today.AddDays (1), BusinessDomain.Today.AddDays (4)), (promotion.Start, promotion.End));
				Assert.Equal (("Apples", 1.5), (promotion.Details [0].ItemName, promotion.Details [0].PriceOut));

				ChooseEditTests.AnswerNext (answer);
				ChooseEditTests.Find<Button> (page, "btnSave").Click ();
				Assert.Contains ("511-PlusSaveReport", notices.Last ());
				Assert.Equal (0L, provider.ExecuteScalar<long> ("SELECT COUNT(*) FROM operations WHERE OperType = @type", new DbParam ("type", OperationType.Promotion)));
				page.Destroy ();
			} finally {
				BusinessDomain.LoggedUser = null;
			}
		});

		// a promotion saved runs from its start: another with its item at the location is refused, and the search by its number finds it with its period
		[Fact]
		public void APromotionSavedRefusesItsItemToAnotherAndIsFoundByItsNumber () => BusinessServicesTests.Run ("SQLite", provider => {
			BusinessDomain.LoggedUser = new User { Id = 1, Name = "Owner" };
			var apples = new Business.Entities.Item { Code = "A1", Name = "Apples", RetailPrice = 2, Cost = 1 }.CommitChanges ();
			try {
				Promotion NewPromotion () {
					var promotion = new Promotion { Start = BusinessDomain.Today, End = BusinessDomain.Today.AddDays (3) };
					promotion.AddNewDetail ().ItemId = apples.Id;
					promotion.Details [0].PriceOut = 1.5;
					return promotion;
				}
				var first = NewPromotion ();
				first.Commit ();
				var refused = Assert.Throws<ItemAlreadyInPromotionException> (() => NewPromotion ().Commit ());
				Assert.Equal ((apples.Id, first.Id), (refused.ItemId, refused.PromotionId));

				var found = Assert.Single (((Warehouse.Presentation.Search.SearchProviderBase) System.Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("PromotionSearchProvider2"))).Search (first.Id.ToString (), 10));
				Assert.Contains (first.FormattedOperationNumber, found.Text);
				Assert.Contains (BusinessDomain.GetFormattedDate (BusinessDomain.Today.AddDays (3)), found.GetDescription ());
			} finally {
				BusinessDomain.LoggedUser = null;
			}
		});
	}
}
