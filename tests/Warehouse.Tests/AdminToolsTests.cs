using System;
using System.Reflection;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Item = Warehouse.Business.Entities.Item;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// 025's admin tools: the purchase cost and automatic production recalculation dialogs (the
	/// period they ask for and keep), the currency switch setup, the database copy and the item
	/// comparison, and the guest check-in and delete period shortcuts.
	/// </summary>
	[Collection ("ModulesDatabase")]
	public class AdminToolsTests : UnlicensedTests
	{
		static AdminToolsTests ()
		{
			Application.Init ();
		}

		static DialogBase Create (string name, params object [] args)
		{
			return (DialogBase) Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType (name), args);
		}

		static object Call (object owner, string method, params object [] args)
		{
			return owner.GetType ().GetMethod (method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke (owner, args);
		}

		static object Field (object owner, string name)
		{
			return owner.GetType ().GetField (name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue (owner);
		}

		[Fact]
		public void PurchaseCostRecalculationOpensOnThisYearAndKeepsThePeriodConfirmed ()
		{
			database = PresentationTests.ConnectNewDatabase ("recalculate-costs");
			DocumentQueryState.SetByClass ("Warehouse.AdvancedOperations.Dialogs.RecalculatePurchasePrices.filterDateRange", new DataQuery ());
			using (DialogBase dialog = Create ("RecalculatePurchasePricesDialog")) {
				DataFilter period = (DataFilter) Call (dialog, "GetDataFilter");
				Assert.Equal (new DateTime (DateTime.Today.Year, 1, 1), period.Values [0]);
				Assert.Equal (new DateTime (DateTime.Today.Year, 12, 31), period.Values [1]);
				Assert.Empty ((long []) Call (dialog, "GetSelectedLocationIds"));

				var filter = (Warehouse.Presentation.Reporting.ReportFilterBase) Field (dialog, "filterDateRange");
				filter.SetDataFilter (new DataFilter { Values = new object [] { new DateTime (2026, 3, 1), new DateTime (2026, 3, 31) } });
				Call (dialog, "btnOK_Clicked", null, EventArgs.Empty);
			}

			using (DialogBase dialog = Create ("RecalculatePurchasePricesDialog")) {
				DataFilter period = (DataFilter) Call (dialog, "GetDataFilter");
				Assert.Equal (new DateTime (2026, 3, 1), period.Values [0]);
				Assert.Equal (new DateTime (2026, 3, 31), period.Values [1]);
			}
		}

		[Fact]
		public void AutomaticProductionRecalculationOpensOnYesterdayAndClearEmptiesOnlyThePeriod ()
		{
			database = PresentationTests.ConnectNewDatabase ("recalculate-productions");
			DocumentQueryState.SetByClass ("AutomaticProductionsQueryState", new DataQuery ());
			using (DialogBase dialog = Create ("RecalculateAutomaticProductionsDialog")) {
				DataFilter period = (DataFilter) Call (dialog, "GetDataFilter");
				Assert.Equal (DateTime.Today.AddDays (-1), period.Values [0]);
				Assert.Equal (DateTime.Today.AddDays (-1), period.Values [1]);

				((CheckButton) Field (dialog, "chkAnnulOldAutomaticProductions")).Active = true;
				Call (dialog, "btnClear_Clicked", null, EventArgs.Empty);

				period = (DataFilter) Call (dialog, "GetDataFilter");
				Assert.False (period.IsValid);
				Assert.True ((bool) Call (dialog, "IsAnnulOldProductionsChecked"));
			}
		}

		[Fact]
		public void ItemComparisonRefusesToReplaceAnItemByOneMadeFromIt ()
		{
			database = PresentationTests.ConnectNewDatabase ("compare-items");
			// the dialog counts the items' operations on a worker: this thread is the one that shows them
			Warehouse.Component.ComponentHelper.SetUIThread ();
			Item flour = new Item { Name = "Flour" }.CommitChanges ();
			Item bread = new Item { Name = "Bread" }.CommitChanges ();
			var recipe = new ComplexRecipe ();
			recipe.DetailsMat.Add (new ComplexRecipeDetail { ItemId = flour.Id, Quantity = 1 });
			recipe.DetailsProd.Add (new ComplexRecipeDetail { ItemId = bread.Id, Quantity = 1 });
			recipe.CommitChanges ();

			var shown = new System.Collections.Generic.List<string> ();
			EventHandler answer = (sender, e) => {
				shown.Add (sender.GetType ().Name);
				GLib.Idle.Add (() => { ((DialogBase) sender).DialogControl.Respond (ResponseType.Ok); return false; });
			};
			DialogBase.DialogShown += answer;
			try {
				using (Create ("ItemComparisonDialog", bread, flour))
					Assert.Equal (new [] { nameof (MessageError) }, shown.ToArray ());
			} finally {
				DialogBase.DialogShown -= answer;
			}
		}

		/// <summary>The currency switch setup stops at the hidden text of the new currency, the database copy at a hidden name as its type is first used.</summary>
		[Theory]
		[InlineData ("CurrencySwitchSetupDialog", "LoadCurrencyState")]
		[InlineData ("DatabaseCopyDialog", "DatabaseCopyDialog..cctor")]
		public void TheDialogStopsAtItsHiddenString (string dialog, string where)
		{
			database = PresentationTests.ConnectNewDatabase ("hidden-" + dialog);
			Exception error = Record.Exception (() => Create (dialog));
			Assert.Contains ("StringResolver", error.ToString ());
			Assert.Contains (where, error.ToString ());
		}

		[Fact]
		public void GuestCheckInIsCtrlF8AndDeletePeriodCtrlT ()
		{
			KeyShortcuts.LoadCustomShortcuts ();
			string map = System.IO.Path.Combine (folder, "accels");
			AccelMap.Save (map);
			Assert.Contains ("(gtk_accel_path \"<Warehouse>/mnuOperGuestReservationSearch\" \"<Primary>F8\")", System.IO.File.ReadAllText (map));
			Assert.Contains ("(gtk_accel_path \"<Warehouse>/Warehouse.AdvancedOperations:DeletePeriod\" \"<Primary>t\")", System.IO.File.ReadAllText (map));
		}
	}
}
