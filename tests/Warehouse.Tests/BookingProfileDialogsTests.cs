using System;
using System.Linq;
using Gtk;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component.ListView;
using Warehouse.Data.Model;
using Warehouse.Presentation.Dialogs;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// 025's dialogs of a booking profile: the rate plan chooser over the profile's rates, and the
	/// meal items dialog (its item fields are named by a hidden string).
	/// </summary>
	[Collection ("ModulesDatabase")]
	public class BookingProfileDialogsTests : DatabaseTests
	{
		static BookingProfileDialogsTests ()
		{
			Application.Init ();
		}

		[Fact]
		public void TheRateChooserListsTheProfilesRatesWithTheirBaseRateAndAnswersWithThePickedOnes ()
		{
			database = PresentationTests.ConnectNewDatabase ("rate-type-chooser");
			var rates = new BindingListModel<RateTypeSettings> (new [] {
				new RateTypeSettings { Name = "Standard", BaseRate = 80 },
				new RateTypeSettings { Name = "Weekend", BaseRate = 95.5 }
			}.ToList (), true);
			using (var chooser = (Choose<RateTypeSettings>) Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("RateTypeChooser"), rates)) {
				var grid = ChooseEditTests.Find<ListView> (chooser.DialogControl, "grid");
				Assert.Same (rates, grid.Model);
				Cell price = grid.ColumnController [1].ListCell;
				Assert.Equal (Currency.ToString (95.5), price.ObjectToString (new CellPosition (1, 1), price.GetValue (1)));

				grid.Selection.Select (1);
				Assert.Equal (new [] { "Weekend" }, chooser.SelectedItems.Select (r => r.Name));
			}
		}

		[Fact]
		public void TheMealItemsDialogLoadsItsLayoutAndStopsAtTheItemFieldsHiddenName ()
		{
			database = PresentationTests.ConnectNewDatabase ("meal-settings");
			Exception error = Record.Exception (() => Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("MealSettingsDialog"), new BookingProfile ()));
			Assert.Contains ("StringResolver", error.ToString ());
			Assert.Contains ("MealSettingsDialog.InitializeForm", error.ToString ());
		}
	}
}
