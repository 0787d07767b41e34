using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Component;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// 025's booking screens: the status choosers, the date picker of the booking plan, the monitors'
	/// price change printer.
	/// </summary>
	[Collection ("ModulesDatabase")]
	public class BookingScreensTests
	{
		static BookingScreensTests ()
		{
			Application.Init ();
		}

		static Type Type (string name) => typeof (BusinessDomain).Assembly.GetType (name);

		static void Pump ()
		{
			while (Application.EventsPending ())
				Application.RunIteration ();
		}

		// the status choosers of a booking's line (every state listed, the line's own picked once the dialog runs) and of a room on the booking sheet (its statuses)
		[Theory]
		[InlineData ("BookingStatusChooseDialog", BookingStatus.CheckedIn)]
		[InlineData ("BookingStatusDialog", BookingStatus.CheckedIn)]
		[InlineData ("BookingStatusChooser", 1)]
		public void TheStatusChooserListsTheStatesAndPicksTheLinesOwn (string chooser, object status) => BusinessServicesTests.Run ("SQLite", provider => {
			using (var dialog = (Choose<KeyValuePair<int, string>>) Activator.CreateInstance (Type (chooser), status)) {
				var grid = ChooseEditTests.Find<ListView> (dialog.DialogControl, "grid");
				Assert.Equal (status is int ? LocationBookingStatusProperty.GetAllBase ().Length : Enum.GetValues (typeof (BookingStatus)).Cast<BookingStatus> ().Distinct ().Count (), grid.Model.Count);
				dialog.DialogControl.Show ();
				Pump ();
				Assert.Equal (Convert.ToInt32 (status), dialog.SelectedItem.Key);
			}
		});

		// the booking plan's date picker: its captions are hidden, so it stops as it is made; its time is rounded up to the next ten minutes, and a time picked in its combos is the one it hands on
		[Fact]
		public void TheDatePickerStopsAtItsHiddenCaptionAndRoundsTheTimeUpToTenMinutes () => BusinessServicesTests.Run ("SQLite", provider => {
			Type pickerType = Type ("BookingDateTimePicker");
			Exception error = Record.Exception (() => Activator.CreateInstance (pickerType));
			Assert.Contains ("StringResolver", error.ToString ());

			object picker = FormatterServices.GetUninitializedObject (pickerType);
			void Set (string field, object value) => pickerType.GetField (field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue (picker, value);
			var hours = Enumerable.Range (0, 24).Select (h => new KeyValuePair<int, string> (h, h.ToString ())).ToList ();
			var minutes = Enumerable.Range (0, 6).Select (m => new KeyValuePair<int, string> (m * 10, (m * 10).ToString ())).ToList ();
			var hourCombo = new ComboBox ();
			hourCombo.Load (hours, "Key", "Value", true);
			var minuteCombo = new ComboBox ();
			minuteCombo.Load (minutes, "Key", "Value", true);
			Set ("dateLabel", new Label ());
			Set ("hours", hours);
			Set ("minutes", minutes);
			Set ("hourCombo", hourCombo);
			Set ("minuteCombo", minuteCombo);
			DateTime Selected (DateTime date)
			{
				pickerType.GetMethod ("SetSelectedDate").Invoke (picker, new object [] { date });
				return (DateTime) pickerType.GetMethod ("GetSelectedDate").Invoke (picker, null);
			}

			Assert.Equal (new DateTime (2026, 3, 1, 14, 40, 0), Selected (new DateTime (2026, 3, 1, 14, 37, 0)));
			// past the last step the hour (and here the day) rolls over
			Assert.Equal (new DateTime (2026, 3, 2, 0, 0, 0), Selected (new DateTime (2026, 3, 1, 23, 55, 0)));
			Assert.Equal (0, hourCombo.Active);

			// a time picked in its combos is the time it hands on
			Selected (new DateTime (2026, 3, 1, 14, 40, 0));
			hourCombo.Active = 9;
			minuteCombo.Active = 3;
			pickerType.GetMethod ("OnTimeChanged", BindingFlags.NonPublic | BindingFlags.Instance).Invoke (picker, new object [] { minuteCombo, EventArgs.Empty });
			Assert.Equal (new DateTime (2026, 3, 1, 9, 30, 0), pickerType.GetMethod ("GetSelectedDate").Invoke (picker, null));
		});

		// the monitors' price change printer: a saved price change is printed on its protocol in its print dialog
		[Fact]
		public void APriceChangeIsPrintedOnItsProtocol () => BusinessServicesTests.Run ("SQLite", provider => {
			BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "advanced-operations-addins"));
			BusinessDomain.AppConfiguration.Addins [typeof (AdvancedOperations.Business.Configuration)] = new AdvancedOperations.Business.Configuration ();
			BusinessDomain.LoggedUser = new User { Id = 1, Name = "Owner" };
			var change = new PriceChange { PriceGroup = PriceGroup.PriceGroup1 };
			change.Details.Add (new PriceChangeDetail { ItemId = 1, Quantity = 1, PriceOut = 6 });
			change.Commit ();
			var titles = new List<string> ();
			try {
				ChooseEditTests.AnswerNext (dialog => { titles.Add (dialog.Title); dialog.Respond (ResponseType.Cancel); });
				Assert.True (EntityPrinter.PrintOperations (OperationType.PriceChange, change.Id));
				Assert.Equal ("Price Change Protocols", Assert.Single (titles));
			} finally {
				BusinessDomain.LoggedUser = null;
				BusinessDomain.AppConfiguration.Addins.Remove (typeof (AdvancedOperations.Business.Configuration));
			}
		});

		// the Z report entry of the entity menus: offered for saved operations of one type that keeps the cashier turnover; with no fiscal printer it does nothing
		[Fact]
		public void TheZReportIsOfferedForSavedOperationsOfATypeKeepingTheCashierTurnover () => BusinessServicesTests.Run ("SQLite", provider => {
			BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "advanced-operations-addins"));
			IEntityMenuAction action = Assert.Single (EntityActionsMenu.CustomActions, a => a.GetType ().Name == "OperationMenuAction");
			SourceItemId Operation (OperationType type, long number) => new SourceItemId (DbTable.Operations) { [(DbField) DataField.OperationType] = (int) type, [(DbField) DataField.OperationNumber] = number };
			Assert.False (action.AvailableForSelection (new List<SourceItemId> { Operation (OperationType.Sale, 4) }));

			new OperationProperty { OperationType = OperationType.Sale, OperationNumber = 0, Key = "CashierTurnover", Status = OperationProperty.StatusType.Active }.CommitChanges ();
			Assert.True (action.AvailableForSelection (new List<SourceItemId> { Operation (OperationType.Sale, 4), Operation (OperationType.Sale, 5) }));
			// an unsaved one, or one of another type, takes it away
			Assert.False (action.AvailableForSelection (new List<SourceItemId> { Operation (OperationType.Sale, 4), Operation (OperationType.Sale, -1) }));
			Assert.False (action.AvailableForSelection (new List<SourceItemId> { Operation (OperationType.Sale, 4), Operation (OperationType.Purchase, 5) }));
			Assert.Equal (EntityMenuActionResult.NotPerformed, action.Execute (new List<SourceItemId> { Operation (OperationType.Sale, 4) }, "test"));
		});
	}
}
