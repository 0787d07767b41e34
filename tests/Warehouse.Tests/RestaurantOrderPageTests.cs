using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Reporting;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// 020's touch-screen order page (RestaurantOrderPage) and its list dialogs as the program opens
	/// them, then the filters, saved queries and order rules they rest on.
	/// </summary>
	[Collection ("ModulesDatabase")]
	public class RestaurantOrderPageTests
	{
		static readonly Assembly warehouse = typeof (BusinessDomain).Assembly;

		static RestaurantOrderPageTests ()
		{
			Gtk.Application.Init ();
		}

		/// <summary>Makes the page or dialog with its constructor's defaults; what stops it.</summary>
		static Exception Make (string type)
		{
			ConstructorInfo constructor = warehouse.GetType (type).GetConstructors ().Single ();
			object [] defaults = constructor.GetParameters ().Select (p => p.DefaultValue).ToArray ();
			return Assert.Throws<TargetInvocationException> (() => constructor.Invoke (defaults)).InnerException;
		}

		// the start page registered at /Warehouse/Presentation/WorkBook opens the order page: its layout loads, and it stops at the hidden name of its order list
		[Fact]
		public void TheStartPageOpensTheOrderPageWhichStopsAtItsHiddenListName () => BusinessServicesTests.Run ("SQLite", provider => {
			BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "order-page-addins"));
			StartupPage start = AddinManager.GetExtensionObjects<StartupPage> ("/Warehouse/Presentation/WorkBook", false).Single (p => p.ClassName == "RestaurantOrderPage");
			Exception error = Make (start.ClassName);
			Assert.Contains ("RestaurantOrderPage.CreateWidgets", error.StackTrace);
			Assert.Contains ("StringDecoder.Decode", error.StackTrace);
		});

		// the unpaid orders, the sales and the reservations lists the page opens stop at the hidden label of their preview button
		[Theory]
		[InlineData ("RestaurantOrderChooser")]
		[InlineData ("SaleChooseEditDialog")]
		[InlineData ("ChooseReservationDialog")]
		public void TheListDialogsStopAtTheirPreviewButtonsHiddenLabel (string dialog) => BusinessServicesTests.Run ("SQLite", provider => {
			Exception error = Make (dialog);
			Assert.Contains ("OperationChooseDialog`1[T].InitializeForm", error.StackTrace);
			Assert.Contains ("StringDecoder.Decode", error.StackTrace);
		});

		// the lists' date filter: cleared, it covers today; a range set in it is what it filters by
		[Fact]
		public void TheListsDateFilterCoversTodayWhenClearedAndKeepsTheRangeSet () => BusinessServicesTests.Run ("SQLite", provider => {
			var panel = (ReportFilterBase) Activator.CreateInstance (warehouse.GetType ("DateRangeFilterPanel"), true, true, DataFilterLabel.CreatedAt, new DbField [] { DataField.FinishedAt });
			panel.ClearFilter ();
			DataFilter today = panel.GetDataFilter ();
			Assert.True (today.IsValid);
			// the boxes keep hours and minutes
			Assert.Equal (new object [] { DateTime.Today, DateTime.Today.AddDays (1).AddMinutes (-1) }, today.Values);

			var from = new DateTime (2026, 3, 2, 9, 30, 0);
			var to = new DateTime (2026, 3, 4, 18, 0, 0);
			panel.SetDataFilter (new DataFilter (DataFilterLogic.IntervalBetween, DataField.FinishedAt) { Values = new object [] { from, to } });
			Assert.Equal (new object [] { from, to }, panel.GetDataFilter ().Values);
		});

		// the lists' user filter lets every user through on its first entry; a saved query, kept under the list's key, gives the filters back their values
		[Fact]
		public void TheUserFilterChoosesAUserAndASavedQueryIsGivenBackToTheFilters () => BusinessServicesTests.Run ("SQLite", provider => {
			var users = new [] { new KeyValuePair<long, string> (-1, "All"), new KeyValuePair<long, string> (1, "Owner"), new KeyValuePair<long, string> (7, "Waiter") };
			var filter = new ReportFilterChoose<long> (true, true, users, DataFilterLabel.CreatedBy, DataField.UserId) { InvalidValue = -1 };
			Assert.False (filter.GetDataFilter ().IsValid);

			var saved = new DataQuery ();
			saved.Filters.Add (new DataFilter (DataFilterLogic.Equal, DataField.UserId) { Values = new object [] { 7L } });
			ReportQueryState.SetByClass ("Unpaid order list", saved);
			Assert.True (ReportQueryState.TryGetByClass ("Unpaid order list", out DataQuery query));
			Assert.False (ReportQueryState.TryGetByClass ("Selling", out _));
			FormHelper.SetDataFilters (new ReportFilterBase [] { filter }, query.Filters);
			DataFilter chosen = filter.GetDataFilter ();
			Assert.True (chosen.IsValid);
			Assert.Equal (new object [] { 7L }, chosen.Values);
		});

		// a detail button's secondary text given on its own, with no style of its own, is measured beside its label
		[Fact]
		public void ADetailButtonsSecondaryTextWidensItBesideItsLabel ()
		{
			Type type = warehouse.GetType ("MarkupLabelButton");
			object button = Activator.CreateInstance (type, new Widgets.CustomDraw.EmptyLayout (null, false), "Qty");
			using (var surface = new Cairo.ImageSurface (Cairo.Format.ARGB32, 200, 50))
			using (var context = new Cairo.Context (surface))
			using (Pango.Layout layout = Pango.CairoHelper.CreateLayout (context)) {
				var dc = new Widgets.CustomDraw.CustomDrawContext (context, layout);
				int Width () => ((Business.Geometry.SizeI) type.GetMethod ("GetMinimalSize").Invoke (button, new object [] { dc, null })).Width;
				int alone = Width ();
				type.GetMethod ("SetSecondaryText").Invoke (button, new object [] { "12.5" });
				Assert.True (Width () > alone);
			}
		}

		// a waiter locked to a partner opens the partner search: the row of that partner is selected
		[Fact]
		public void ThePartnerSearchSelectsTheRowOfTheWaitersLockedPartner ()
		{
			Type pageType = warehouse.GetType ("RestaurantOrderPage");
			object page = FormatterServices.GetUninitializedObject (pageType);
			var partners = new [] { new Partner { Id = 3, Name = "Bar" }, new Partner { Id = 7, Name = "Terrace" } };
			var list = new Component.ListView.ListView { Model = new Data.Model.LazyListModel<Partner> (partners) };
			const BindingFlags field = BindingFlags.Instance | BindingFlags.NonPublic;
			pageType.GetField ("customersList", field).SetValue (page, list);
			pageType.GetField ("selectedCustomer", field).SetValue (page, Activator.CreateInstance (warehouse.GetType ("OrderRow"), partners [1]));
			User before = BusinessDomain.LoggedInUser;
			BusinessDomain.LoggedInUser = new User { Id = 2, LockedPartnerId = 7 };
			try {
				pageType.GetMethod ("SelectRow", field).Invoke (page, new object [] { 0 });
			} finally {
				BusinessDomain.LoggedInUser = before;
			}
			Assert.Equal (new [] { 1 }, list.Selection.ToArray ());
		}

		// a quantity typed before a star is taken from the search text; lines of one item, price, discount and note are one line when the order is finished
		[Fact]
		public void TheSearchTakesAQuantityBeforeAStarAndLikeLinesAreCombined ()
		{
			string search = "3*cola";
			Assert.Equal (3, Item.GetSearchQuantity (ref search));
			Assert.Equal ("cola", search);
			string plain = "cola*";
			Assert.Equal (0, Item.GetSearchQuantity (ref plain));
			Assert.Equal ("cola*", plain);

			var sale = new Sale ();
			sale.Details.Add (new SaleDetail { ItemId = 1, Quantity = 1, PriceOut = 2 });
			sale.Details.Add (new SaleDetail { ItemId = 2, Quantity = 1, PriceOut = 5 });
			sale.Details.Add (new SaleDetail { ItemId = 1, Quantity = 2, PriceOut = 2 });
			sale.Details.Add (new SaleDetail { ItemId = 1, Quantity = 1, PriceOut = 2, Note = "no ice" });
			var combined = sale.GetCombinedDetails ();
			Assert.Equal (new [] { 3d, 1d, 1d }, combined.Select (d => d.Quantity));
			Assert.Equal (1, sale.Details [0].Quantity);
		}
	}
}
