using System;
using System.IO;
using System.Linq;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// The kitchen display (020's KitchenDisplayPage) as its start page opens it, then the polling
	/// it rests on: the restaurant orders and their values saved since the last look; and its tickets'
	/// split into the display's columns.
	/// </summary>
	[Collection ("ModulesDatabase")]
	public class KitchenDisplayPageTests
	{
		static KitchenDisplayPageTests ()
		{
			Gtk.Application.Init ();
		}

		// the start page registered at /Warehouse/Presentation/WorkBook opens the kitchen display, whose layout is named by a hidden string
		[Fact]
		public void TheStartPageOpensTheKitchenDisplayWhichStopsAtItsHiddenLayoutName () => BusinessServicesTests.Run ("SQLite", provider => {
			BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "kitchen-display-addins"));
			StartupPage start = AddinManager.GetExtensionObjects<StartupPage> ("/Warehouse/Presentation/WorkBook", false).Single (p => p.ClassName == "KitchenDisplayPage");
			Type page = typeof (BusinessDomain).Assembly.GetType (start.ClassName);
			var error = Assert.Throws<System.Reflection.TargetInvocationException> (() => Activator.CreateInstance (page));
			Assert.Contains ("KitchenDisplayPage.Initialize", error.InnerException.StackTrace);
			Assert.Contains ("StringDecoder.Decode", error.InnerException.StackTrace);
		});

		// a poll sees an order saved, or a value of a line saved, after the one before; nothing new is no change
		[Theory, MemberData (nameof (ModulesDatabaseCollection.Providers), MemberType = typeof (ModulesDatabaseCollection))]
		public void APollSeesTheOrdersAndValuesSavedSinceTheLastOne (string kind) => BusinessServicesTests.Run (kind, provider => {
			OperationType [] orders = { OperationType.RestaurantOrder };
			ObjectsContainer<DateTime, long> empty = Operation.GetLastUpdate (orders, new long [0], null);
			Assert.Equal (0, empty.Value2);

			var order = new RestaurantOrder ();
			RestaurantOrderDetail line = order.AddNewDetail ();
			line.ItemEvaluate (new Item { Name = "Soup", RetailPrice = 4 }.CommitChanges ());
			line.Quantity = 1;
			order.Commit ();
			ObjectsContainer<DateTime, long> first = Operation.GetLastUpdate (orders, new long [0], null);
			Assert.True (Operation.CheckChangeOccurred (first, empty));
			Assert.Equal (1, first.Value2);
			Assert.False (Operation.CheckChangeOccurred (Operation.GetLastUpdate (orders, new long [0], null), first));
			// the orders a page is told of are counted even when they are not newer
			Assert.Equal (1, Operation.GetLastUpdate (orders, new [] { order.Id }, DateTime.MaxValue).Value2);

			string [] keys = { "KitchenStatus" };
			ObjectsContainer<DateTime, long> before = OperationProperty.GetLastUpdate (orders, new long [0], null, keys);
			OperationProperty status = new OperationProperty { OperationType = OperationType.RestaurantOrder, OperationNumber = order.Id, Key = "KitchenStatus", StringValue = "Preparing" }.CommitChanges ();
			ObjectsContainer<DateTime, long> after = OperationProperty.GetLastUpdate (orders, new long [0], before.Value1, keys);
			Assert.True (Operation.CheckChangeOccurred (after, before));
			Assert.Equal (1L, after.Value2);
			Assert.True ((OperationProperty.GetById (status.Id).Timestamp - after.Value1).Duration () < TimeSpan.FromSeconds (1));

		});

		// a ticket split for a column too low for one row shows no rows, and all of them again once its split is undone; a column lower than its header splits it the same way
		[Fact]
		public void AnUndoneSplitShowsEveryRowOfTheTicketAgain () => BusinessServicesTests.Run ("SQLite", provider => {
			var order = new RestaurantOrder ();
			foreach (string name in new [] { "Soup", "Bread" }) {
				RestaurantOrderDetail line = order.AddNewDetail ();
				line.ItemEvaluate (new Item { Name = name, RetailPrice = 4 }.CommitChanges ());
				line.Quantity = 1;
			}
			order.Commit ();
			Type type = typeof (BusinessDomain).Assembly.GetType ("Warehouse.TouchScreen.OrderTicket");
			object ticket = type.GetMethod ("Create").Invoke (null, new [] { order, Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("OrderDisplaySettings")), null });
			System.Collections.IList Lines () => (System.Collections.IList) type.GetMethod ("GetLines").Invoke (ticket, null);
			foreach (int height in new [] { 80, 30 }) {
				Assert.Empty ((Array) type.GetMethod ("Split").Invoke (ticket, new object [] { height, 68, 30 }));
				Assert.Empty (Lines ());
				type.GetMethod ("Collapse").Invoke (ticket, null);
				Assert.Equal (2, Lines ().Count);
			}
		});
	}
}
