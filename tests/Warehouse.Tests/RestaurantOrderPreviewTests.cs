using System;
using System.Linq;
using System.Reflection;
using Gtk;
using Item = Warehouse.Business.Entities.Item;
using Label = Gtk.Label;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Presentation.Preview;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// 020's previews at /Warehouse/Presentation/PreviewOperation (RestaurantOrderPreview, ReservationPreview), which its
	/// order and reservation choosers show beside their lists; the choosers stop at their preview button's hidden label.
	/// </summary>
	[Collection ("ModulesDatabase")]
	public class RestaurantOrderPreviewTests
	{
		static readonly Assembly warehouse = typeof (BusinessDomain).Assembly;

		static RestaurantOrderPreviewTests ()
		{
			Application.Init ();
		}

		static PreviewOperation Preview (string type) =>
			Mono.Addins.AddinManager.GetExtensionObjects<PreviewOperation> ("/Warehouse/Presentation/PreviewOperation").Single (p => p.GetType () == warehouse.GetType (type));

		// a saved restaurant order and a reservation with a pre-order each show their lines and their customer
		[Fact]
		public void TheOrderAndReservationPreviewsShowTheirLinesAndCustomer () => BusinessServicesTests.Run ("SQLite", provider => {
			BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "restaurant-previews-addins"));
			Partner guest = new Partner { Name = "Table guest" }.CommitChanges ();
			Item soup = new Item { Name = "Soup", RetailPrice = 4 }.CommitChanges ();
			var order = new RestaurantOrder { PartnerId = guest.Id, LocationId = 1, UserId = 1 };
			order.AddNewDetail ().ItemEvaluate (soup);
			order.Details [0].Quantity = 2;
			order.Commit ();
			var reservation = new Reservation { PartnerId = guest.Id, LocationId = 1, UserId = 1, Date = DateTime.Today, Arrival = DateTime.Today.AddHours (19), Persons = 2 };
			reservation.AddNewDetail ().ItemEvaluate (soup);
			reservation.Details [0].Quantity = 3;
			reservation.Commit ();

			foreach ((string type, object operation, double quantity) in new [] { ("RestaurantOrderPreview", (object) RestaurantOrder.GetById (order.Id), 2.0), ("ReservationPreview", Reservation.GetById (reservation.Id), 3.0) }) {
				PreviewOperation preview = Preview (type);
				preview.LoadOperation (operation);
				var grid = DocumentPreviewTests.All<Warehouse.Component.ListView.ListView> (preview).Single ();
				OperationDetail line = grid.Model.Cast<OperationDetail> ().Single ();
				Assert.Equal (("Soup", quantity), (line.ItemName, line.Quantity));
				Assert.Contains ("Table guest", DocumentPreviewTests.All<Label> (preview).Select (l => l.Text));
				preview.Destroy ();
			}
		});
	}
}
