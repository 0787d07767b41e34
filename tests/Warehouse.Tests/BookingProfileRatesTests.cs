using System;
using System.IO;
using System.Linq;
using Gtk;
using Warehouse.AdvancedOperations.Business;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;
using Xunit;
using Item = Warehouse.Business.Entities.Item;

namespace Warehouse.Tests
{
	/// <summary>
	/// 025's booking profile page: its room types (location types and their seats), its rate
	/// adjustments (price rules by room type and rate), opened by the page's own buttons, and its
	/// packages (the list stops at its hidden icon name; the package editor and its choosers).
	/// </summary>
	[Collection ("ModulesDatabase")]
	public class BookingProfileRatesTests : DatabaseTests
	{
		static BookingProfileRatesTests ()
		{
			Application.Init ();
		}

		static LocationsTag Tag (string code, string name)
		{
			var tag = new LocationsTag { Code = code, Name = name };
			tag.CommitChanges ();
			return tag;
		}

		/// <summary>The current profile with a double room type (3 seats) and a rate sold as an item.</summary>
		static BookingProfile CurrentProfile (LocationsTag roomType, long rateItem)
		{
			BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "registered-dialogs-addins"));
			var profile = new BookingProfile { Name = "Rooms " + Guid.NewGuid ().ToString ("N") };
			profile.LocationTypesSettings = new [] { new LocationTypeSettings { TagId = roomType.Id, MaxAdults = 3 } }.ToList ();
			profile.RateTypesSettings = new [] { new RateTypeSettings { Name = "Standard", ItemId = rateItem } }.ToList ();
			profile.CommitChanges ();
			BookingConfiguration.Addin.BookingProfileId = profile.Id;
			return profile;
		}

		static void ClickPageButton (BookingProfile profile, string button)
		{
			var page = (Widget) Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("BookingProfilePage"), profile);
			ChooseEditTests.Find<Button> (page, button).Click ();
		}

		[Fact]
		public void TheRoomTypesButtonKeepsTheChosenTypesWithTheirSeatsAndANewTypeGetsOne ()
		{
			database = PresentationTests.ConnectNewDatabase ("booking-room-types");
			LocationsTag doubleRoom = Tag ("D", "Double"), suite = Tag ("S", "Suite");
			BookingProfile profile = CurrentProfile (doubleRoom, 1);

			ChooseEditTests.AnswerNext (d => {
				ChooseEditTests.Find<Button> (d, "btnSelectLocationTypeTags").Click ();
				Assert.Equal (2, ChooseEditTests.Find<ListView> (d, "grid").Model.Count);
				ChooseEditTests.Find<Button> (d, "btnOK").Click ();
			});
			// The tags chooser starts with the profile's type selected; the suite is added.
			ChooseEditTests.AnswerNext (d => {
				ListView tags = ChooseEditTests.Find<ListView> (d, "grid");
				Assert.Equal (new [] { 0 }, tags.Selection.ToArray ());
				tags.Selection.Select (1);
				ChooseEditTests.Find<Button> (d, "btnOK").Click ();
			});
			ClickPageButton (profile, "btnLocationTypes");

			profile.CommitChanges ();
			BookingProfile kept = BookingProfile.GetAll ().Single (p => p.Id == profile.Id);
			Assert.Equal (new [] { (doubleRoom.Id, 3), (suite.Id, 1) }, kept.LocationTypesSettings.Select (s => (s.TagId, s.MaxAdults)));
			Assert.Equal (new [] { "Double", "Suite" }, kept.GetAllLocationTypes ().Select (t => t.Name));
		}

		[Fact]
		public void TheRateAdjustmentsButtonMakesARuleForTheChosenRoomTypeAndRateAndListsItForThemOnly ()
		{
			database = PresentationTests.ConnectNewDatabase ("booking-rate-adjustments");
			LocationsTag doubleRoom = Tag ("D", "Double");
			BookingProfile profile = CurrentProfile (doubleRoom, 7);
			new PriceRule { Name = "Happy hour" }.AddCondition (PriceRule.ConditionType.Location, 1).CommitChanges ();

			ChooseEditTests.AnswerNext (d => {
				ListView grid = ChooseEditTests.Find<ListView> (d, "grid");
				Assert.Equal (new [] { "Happy hour" }, grid.Model.Cast<PriceRule> ().Select (r => r.Name));
				Table filter = ChooseEditTests.Find<Table> (d, "tblFilter");
				ComboBox [] combos = filter.Children.OfType<ComboBox> ().OrderBy (c => ((Table.TableChild) filter [c]).LeftAttach).ToArray ();
				// Choosing the room type and the rate lists only their rules: none yet.
				combos [0].SetSelection (doubleRoom.Id);
				combos [1].SetSelection (7L);
				Assert.Equal (0, grid.Model.Count);

				ChooseEditTests.AnswerNext (m => {
					ChooseEditTests.Find<Entry> (m, "txtEntry").Text = "Double at standard";
					m.Respond (ResponseType.Ok);
				});
				ChooseEditTests.Find<Button> (d, "btnNew").Click ();
				Assert.Equal (new [] { "Double at standard" }, grid.Model.Cast<PriceRule> ().Select (r => r.Name));

				// Clearing the filter lists every rule again.
				ChooseEditTests.Find<Button> (d, "btnClear").Click ();
				Assert.Equal (2, grid.Model.Count);
				d.Respond (ResponseType.Cancel);
			});
			ClickPageButton (profile, "btnRateAdjustments");

			PriceRule rule = PriceRule.GetAll ().Single (r => r.Name == "Double at standard");
			Assert.Equal (new [] { (PriceRuleCondition.ConditionType.LocationTypeEqual, (double) doubleRoom.Id), (PriceRuleCondition.ConditionType.RateTypeEqual, 7d) },
				rule.Conditions.Select (c => (c.Type, c.Value1)));
		}

		[Fact]
		public void TheRateTypesButtonKeepsARoomTypesRateAsARuleThatPricesItsBookingsAndRefusesARateWithoutItem ()
		{
			database = PresentationTests.ConnectNewDatabase ("booking-rate-types");
			Item standard = new Item { Code = "ST", Name = "Standard night", RetailPrice = 70 }.CommitChanges ();
			LocationsTag doubleRoom = Tag ("D", "Double");
			BookingProfile profile = CurrentProfile (doubleRoom, standard.Id);

			ChooseEditTests.AnswerNext (d => {
				ListView grid = ChooseEditTests.Find<ListView> (d, "Types");
				Cell rate = grid.ColumnController [2].ListCell;
				Assert.Equal (Currency.ToString (70, PriceType.Sale), rate.ObjectToString (new CellPosition (2, 0), rate.GetValue (0)));
				grid.BeginCellEdit (new CellEventArgs (2, 0));
				((CellText) rate).Entry.Text = "90";
				ChooseEditTests.Find<Button> (d, "btnOK").Click ();
			});
			ClickPageButton (profile, "btnRateTypes");

			Assert.Equal (90, BookingDetail.GetBaseRateAdjustment (doubleRoom.Id, standard.Id));
			Assert.Null (BookingDetail.GetBaseRateAdjustment (Tag ("S", "Suite").Id, standard.Id));
			Assert.Equal (new [] { ("Standard", standard.Id) }, profile.RateTypesSettings.Select (r => (r.Name, r.ItemId)));

			// Opened again it shows the rule's rate; a rate left without a name is refused.
			ChooseEditTests.AnswerNext (d => {
				ListView grid = ChooseEditTests.Find<ListView> (d, "Types");
				Assert.Equal (Currency.ToString (90, PriceType.Sale), grid.ColumnController [2].ListCell.ObjectToString (new CellPosition (2, 0), grid.ColumnController [2].ListCell.GetValue (0)));
				grid.BeginCellEdit (new CellEventArgs (0, 0));
				((CellText) grid.ColumnController [0].ListCell).Entry.Text = string.Empty;
				string refused = null;
				ChooseEditTests.AnswerNext (m => { refused = m.Title; m.Respond (ResponseType.Ok); });
				ChooseEditTests.Find<Button> (d, "btnOK").Click ();
				Assert.NotNull (refused);
				d.Respond (ResponseType.Cancel);
			});
			ClickPageButton (profile, "btnRateTypes");
			Assert.Equal ("Standard", Assert.Single (profile.RateTypesSettings).Name);

			// The hotel setup's rates dialog, which makes such rules too, stops as it is made, at its rates' hidden default names.
			Assert.Contains ("StringResolver", Record.Exception (() => Make ("RateTypesDialog")).ToString ());
		}

		static object Make (string type, params object [] args) => Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType (type), args);

		[Fact]
		public void APackageKeepsTheItemTypedInItsGridForTheChosenRateTypeAndTheListStopsAtItsHiddenIcon ()
		{
			database = PresentationTests.ConnectNewDatabase ("booking-packages");
			Item breakfast = new Item { Code = "BF", Name = "Breakfast", RetailPrice = 12 }.CommitChanges ();
			BookingProfile profile = CurrentProfile (Tag ("D", "Double"), 7);
			Exception error = Record.Exception (() => Make ("PackageSettingsChooser", profile));
			Assert.Contains ("StringResolver", error.ToString ());

			var editor = (DialogBase) Make ("PackageEditDialog", new PackageSettings (), profile);
			Dialog dialog = editor.DialogControl;
			var responses = new System.Collections.Generic.List<ResponseType> ();
			dialog.Response += (o, args) => responses.Add (args.ResponseId);
			ChooseEditTests.Find<RadioButton> (dialog, "rbnApplyToRateType").Active = true;
			ChooseEditTests.Find<ComboBox> (dialog, "cboApplyToRateType").SetSelection (7L);
			ChooseEditTests.Find<RadioButton> (dialog, "rbnSubtractFromRate").Active = true;

			// Without a name the package is refused and the editor stays open.
			ChooseEditTests.AnswerNext (d => d.Respond (ResponseType.Ok));
			ChooseEditTests.Find<Button> (dialog, "btnOK").Click ();
			Assert.Empty (responses);

			ChooseEditTests.Find<Entry> (dialog, "txtName").Text = "Bed and breakfast";
			ListView grid = ChooseEditTests.Find<ListView> (dialog, "List");
			grid.BeginCellEdit (new CellEventArgs (0, 0));
			((CellText) grid.ColumnController [0].ListCell).Entry.Text = "BF";
			ChooseEditTests.Find<Button> (dialog, "btnOK").Click ();
			Assert.Equal (ResponseType.Ok, Assert.Single (responses));

			var package = (PackageSettings) editor.GetType ().GetMethod ("GetSettings").Invoke (editor, null);
			Assert.Equal ("Bed and breakfast", package.Name);
			Assert.Equal (7, package.RateItemId);
			Assert.True (package.SubtractFromRate);
			PackageItemSettings item = Assert.Single (package.Items);
			Assert.Equal ((breakfast.Id, 1d, 12d), (item.ItemId, item.Quantity, item.Price));
			editor.Dispose ();
		}

		[Fact]
		public void TheChargedDaysChooserCombinesTheTickedDaysAndRefusesNone ()
		{
			database = PresentationTests.ConnectNewDatabase ("booking-folio-days");
			using (var chooser = (ChooseCheckBoxesBase) Make ("FolioItemApplicationChooser", BookingFolioItemApplication.FirstDayOfStay | BookingFolioItemApplication.LastDayOfStay)) {
				Assert.Equal (new long [] { 2, 4 }, chooser.SelectedValues);
				CheckButton [] boxes = RegisteredDialogsTests.Descendants (chooser.DialogControl).OfType<CheckButton> ().ToArray ();
				Assert.Equal (new [] { false, true, true }, boxes.Select (b => b.Active));

				foreach (CheckButton box in boxes)
					box.Active = false;
				ChooseEditTests.AnswerNext (d => d.Respond (ResponseType.Ok));
				ChooseEditTests.Find<Button> (chooser.DialogControl, "btnOK").Click ();
				Assert.Equal (new long [] { 2, 4 }, chooser.SelectedValues);

				boxes [0].Active = true;
				boxes [2].Active = true;
				ChooseEditTests.Find<Button> (chooser.DialogControl, "btnOK").Click ();
				Assert.Equal (BookingFolioItemApplication.ActiveDay | BookingFolioItemApplication.LastDayOfStay,
					chooser.GetType ().GetMethod ("GetSelectedApplications").Invoke (chooser, null));
			}
		}

		[Fact]
		public void TheMultiplierChooserListsTheMultipliersWithThePackageItemsOneSelected ()
		{
			database = PresentationTests.ConnectNewDatabase ("booking-multipliers");
			using (var chooser = (Choose<System.Collections.Generic.KeyValuePair<int, string>>) Make ("QuantityMultiplierChooser", QuantityMultiplier.PerAdult)) {
				Assert.Equal (3, ChooseEditTests.Find<ListView> (chooser.DialogControl, "grid").Model.Count);
				while (Application.EventsPending ())
					Application.RunIteration ();
				Assert.Equal ((int) QuantityMultiplier.PerAdult, chooser.SelectedItem.Key);
			}
		}

		[Theory, MemberData (nameof (ModulesDatabaseCollection.Providers), MemberType = typeof (ModulesDatabaseCollection))]
		public void ARuleStoredAgainKeepsOnlyItsNewConditionsAndActionsAndItsDeletionTakesThemAlong (string kind)
		{
			DataProvider provider = ModulesDatabaseCollection.Connect (kind);
			if (provider == null)
				return;
			try {
				var rule = new PriceRule { Name = "Suite rate" };
				rule.Conditions.Add (new PriceRuleCondition (PriceRuleCondition.ConditionType.LocationTypeEqual, new object [] { 4L }, false));
				rule.AddAction (PriceRule.ActionType.Price, 120).CommitChanges ();
				rule.Conditions.Clear ();
				rule.Conditions.Add (new PriceRuleCondition (PriceRuleCondition.ConditionType.RateTypeEqual, new object [] { 9L }, false));
				rule.CommitChanges ();

				PriceRule stored = Assert.Single (PriceRule.GetAll ());
				Assert.Equal (PriceRuleCondition.ConditionType.RateTypeEqual, Assert.Single (stored.Conditions).Type);
				Assert.Equal (9, stored.Conditions [0].Value1);
				Assert.Equal (120, Assert.Single (stored.Actions).Value);

				PriceRule.Delete (stored.Id);
				Assert.Empty (PriceRule.GetAll ());
				Assert.Equal (0L, provider.ExecuteScalar<long> ("SELECT COUNT(*) FROM pricerule_conditions"));
				Assert.Equal (0L, provider.ExecuteScalar<long> ("SELECT COUNT(*) FROM pricerule_actions"));
			} finally {
				ModulesDatabaseCollection.Drop (provider);
			}
		}
	}
}
