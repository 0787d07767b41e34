using System.IO;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Business.Suggestion;
using Warehouse.Data;
using Warehouse.Presentation;
using Xunit;
using Item = Warehouse.Business.Entities.Item;
using static Warehouse.Tests.ChooseEditTests;
using static Warehouse.Tests.RegisteredDialogsTests;

namespace Warehouse.Tests
{
	/// <summary>Offers, for the text "shelf", an entry that skips itself and one that hands on a new item.</summary>
	[Mono.Addins.Extension ("/Warehouse/Business/Suggestion/FindMissingEntity")]
	public class ShelfSuggestion : SuggestionProvider
	{
		public override bool CheckAvailableFor (string text, OperationDetail operationDetail, SuggestionEntityType entityType) => text == "shelf";

		public override SuggestionEntity [] GetSuggestions (string text, Operation operation, OperationDetail operationDetail, OperationType operationType, PriceGroup priceGroup) => new [] {
			new SuggestionEntity { Title = "Hidden", Visible = false },
			new SuggestionEntity { Title = "Skipped", BeforeSuggested = e => true, OnSuggestedArgs = new EntitySuggestedEventArgs (new Item { Name = "Skipped" }) },
			new SuggestionEntity { Title = "Found", LongValue = "Shelf 2m", OnSuggestedArgs = new EntitySuggestedEventArgs (new Item { Name = "Shelf", RetailPrice = 4 }) }
		};
	}

	/// <summary>
	/// The entries the providers at /Warehouse/Business/Suggestion/FindMissingEntity offer where the
	/// sale page finds no item for the text typed (WbpOperationBase.GetSuggestedItem).
	/// </summary>
	[Collection ("ModulesDatabase")]
	public class SuggestionsTests : DatabaseTests
	{
		static SuggestionsTests ()
		{
			Application.Init ();
		}

		[Fact]
		public void AnUnknownBarcodeOnTheSalePageOffersTheProvidersEntriesAndAChosenOneAddsItsItem ()
		{
			BusinessDomain.AppConfiguration = new InMemoryConfigurationHolder ();
			database = PresentationTests.ConnectNewDatabase ("suggestions");
			BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "hub-suggestions-addins"));
			typeof (BusinessDomain).Assembly.GetType ("LimitationNoticePresenter").GetMethod ("Register").Invoke (null, null);
			var page = new WbpSale ();
			Entry item = Find<Entry> (page, "txtItem");
			var details = ((Sale) page.Operation).Details;
			string [] offered = null;
			void Choose (Dialog dialog, int entry)
			{
				ComboBox choice = Descendants (dialog).OfType<ComboBox> ().Single ();
				offered = ((ListStore) choice.Model).Cast<object []> ().Select (row => (string) row [0]).ToArray ();
				choice.Active = entry;
				dialog.Respond (ResponseType.Ok);
			}

			// none available: the page says there is no such item
			string [] warning = null;
			AnswerNext (dialog => { warning = Descendants (dialog).OfType<Label> ().Select (l => l.Text).ToArray (); dialog.Respond (ResponseType.Ok); });
			item.Text = "400638133393";
			item.Activate ();
			Assert.Contains ("There is no item \"400638133393\"!", warning);

			// the Hub's entry, with no replica: its notice is offered, and chosen hands nothing on
			AnswerNext (dialog => Choose (dialog, 0));
			item.Text = "4006381333931";
			item.Activate ();
			Assert.StartsWith ("Sync.PendingData.NoLicense: Install ", Assert.Single (offered));
			Assert.Empty (details);

			// the visible entries by their title and long value; the one that skips itself adds nothing, the other its item
			AnswerNext (dialog => Choose (dialog, 0));
			item.Text = "shelf";
			item.Activate ();
			Assert.Equal (new [] { "Skipped", "Found: Shelf 2m" }, offered);
			Assert.Empty (details);
			AnswerNext (dialog => Choose (dialog, 1));
			item.Activate ();
			Assert.Equal (("Shelf", 4d), (Item.GetById (Assert.Single (details).ItemId).Name, details [0].PriceOut));
			Assert.Equal (string.Empty, item.Text);
		}
	}
}
