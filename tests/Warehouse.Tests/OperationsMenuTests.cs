using System;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Presentation;
using Warehouse.Presentation.OS;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// The main window's Operations menu: its items open the operation pages, and each item has a
	/// restriction node of its name that hides it from the users it is restricted for.
	/// </summary>
	public class OperationsMenuTests : UnlicensedTests
	{
		static readonly string [] names = { "mnuOperSales", "mnuOperDeliveries", "mnuOperProduction", "mnuOperTransfer", "mnuEditAdminRevision" };

		static OperationsMenuTests ()
		{
			Application.Init ();
		}

		[Fact]
		public void EachOperationsItemOpensItsPageInTheMainWindow ()
		{
			database = PresentationTests.ConnectNewDatabase ("operations-menu");
			var main = new FrmMain ();
			try {
				MenuItemBase operations = main.MainMenu.FindMenuItem ("mnuOperations", false);
				Assert.Equal (names, operations.SubItems.Select (item => item.Name));

				foreach (MenuItemBase item in operations.SubItems)
					item.Item.Activate ();

				Assert.Equal (new [] { typeof (WbpSale), typeof (WbpPurchase), typeof (WbpProduction), typeof (WbpTransfer), typeof (WbpStockTaking) },
					Enumerable.Range (0, main.WorkBook.PagesCount).Select (i => main.WorkBook.GetPageAt (i).GetType ()));
				Assert.IsType<WbpStockTaking> (main.WorkBook.CurrentPage);
			} finally {
				main.Window.Destroy ();
			}
		}

		// the nodes are registered once however many main windows are made; an operator loses only the item restricted for operators
		[Fact]
		public void AnItemRestrictedForTheLoggedUsersLevelIsHidden ()
		{
			var first = new FrmMain ();
			var main = new FrmMain ();
			RestrictionNode deliveries = BusinessDomain.RestrictionTree.FindNode ("mnuOperDeliveries").RestrictByDefaultFor (UserLevel.Operator);
			try {
				Assert.Equal (names, BusinessDomain.RestrictionTree.FindNode ("mnuOperations").Children.Select (node => node.Name));
				Assert.Equal ("Purchase", deliveries.Text);

				BusinessDomain.LoggedUser = new User { Id = 1, UserLevel = UserLevel.Operator };
				main.RefreshRestrictions ();
				Assert.False (main.MainMenu.FindMenuItem ("mnuOperDeliveries", true).Visible);
				Assert.True (main.MainMenu.FindMenuItem ("mnuOperSales", true).Visible);

				BusinessDomain.LoggedUser = new User { Id = 1, UserLevel = UserLevel.Manager };
				main.RefreshRestrictions ();
				Assert.True (main.MainMenu.FindMenuItem ("mnuOperDeliveries", true).Visible);
			} finally {
				BusinessDomain.LoggedUser = null;
				deliveries.SetRestrictionForAll (UserRestrictionState.Allowed);
				first.Window.Destroy ();
				main.Window.Destroy ();
			}
		}
	}
}
