using System;
using System.Linq;
using System.Reflection;
using Gtk;
using Warehouse.Business;
using Warehouse.Presentation;
using Warehouse.Presentation.OS;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// 020's main-menu launcher (MainMenuExtension at /Warehouse/Presentation/Menu) as the host
	/// makes it with the main window, and the kiosk it opens: the start page, the controller and
	/// its order screen (RestaurantOrderLayout).
	/// </summary>
	public class TouchScreenMenuTests : UnlicensedTests
	{
		static readonly Assembly warehouse = typeof (BusinessDomain).Assembly;

		static TouchScreenMenuTests ()
		{
			Application.Init ();
		}

		// the launcher puts Touch Screen Sale, Mobile Sale and Price Checker in the menu, in that order, and then stops at its restriction names' hidden strings
		[Fact]
		public void TheLauncherAddsTheTouchSaleMobileSaleAndPriceCheckerItems ()
		{
			database = PresentationTests.ConnectNewDatabase ("touch-screen-menu");
			var main = new FrmMain ();
			CustomReportsMenuTests.SetMainForm (main);
			try {
				IMenuLauncher launcher = Mono.Addins.AddinManager.GetExtensionObjects<IMenuLauncher> ("/Warehouse/Presentation/Menu").Single (l => l.GetType ().Name == "MainMenuExtension");

				Exception stop = Assert.ThrowsAny<Exception> (() => launcher.Initialize (main));

				Assert.Contains ("at TouchScreenConfiguration.AddRestrictionNodes", stop.StackTrace);
				var names = main.MainMenu.Select (item => item.Name).ToList ();
				int sale = names.IndexOf ("NewTouchScreenSale");
				Assert.True (sale >= 0);
				Assert.Equal (sale + 1, names.IndexOf ("NewMobileSale"));
				Assert.Equal (sale + 2, names.IndexOf ("PriceChecker"));
				Assert.Equal (names.IndexOf ("mnuOperations") + 1, sale);
				// its reports stand in the Reports menu: the sales by business date and guests ask for their filters, then read the touch screen's settings, whose names are hidden
				MenuItemBase reports = main.MainMenu.FindMenuItem ("mnuReports", true);
				RegisteredDialogsTests.WhenShown ("dlgReportFilter", dialog => RegisteredDialogsTests.Descendants (dialog).OfType<Button> ().Single (b => b.Name == "btnOK").Click ());
				Exception report = Assert.ThrowsAny<Exception> (() => PresentationDomain.CreateReport (reports.SubItems.FindMenuItem ("OpenCashDrawer", false)));
				Assert.Contains ("at BusinessDateSalesByPersonsReport.ExecuteReport", report.StackTrace);
				Assert.Contains ("at TouchScreenConfig.get_Addin", report.StackTrace);
				var night = new Warehouse.TouchScreen.CustomEndOfDayReport { Name = "Night" };
				night.CommitChanges ();
				// the custom end-of-day reports' chooser (New... of the Reports menu) lists a stored one
				using (var chooser = (Warehouse.Presentation.Dialogs.DialogBase) Activator.CreateInstance (warehouse.GetType ("CustomEndOfDayReportChooser")))
					Assert.Equal (1, RegisteredDialogsTests.Descendants (chooser.DialogControl).OfType<Warehouse.Component.ListView.ListView> ().Single ().Model.Count);
				// Mobile Sale's kiosk start page loads its layout by a hidden name
				Exception kiosk = Assert.ThrowsAny<Exception> (() => Activator.CreateInstance (warehouse.GetType ("KioskStartPage"), true));
				Assert.Contains ("at KioskStartPage.LocalInitialize", (kiosk.InnerException ?? kiosk).StackTrace);
			} finally {
				PresentationDomain.ReportsTree.FindNode (node => node.Name == "mnuReports").Children.RemoveAll (node => node.Name == "OpenCashDrawer" || node.Name == "OpenDisplayReceipt");
				CustomReportsMenuTests.SetMainForm (null);
				main.Window.Destroy ();
			}
		}

		// the custom end-of-day reports stand in the Reports menu and its restriction node before New..., once however often they are rebuilt; running one stops at the layout entities' hidden storage name; the menu's node is then restricted for operators, so they lose the whole Reports menu
		[Fact]
		public void TheCustomEndOfDayReportsAreRebuiltOnceInTheReportsMenu ()
		{
			database = PresentationTests.ConnectNewDatabase ("end-of-day-menus");
			var main = new FrmMain ();
			CustomReportsMenuTests.SetMainForm (main);
			Type extension = warehouse.GetType ("MainMenuExtension");
			RestrictionNode node = BusinessDomain.RestrictionTree.FindNode ("mnuReports");
			BusinessDomain.LoggedUser = new Warehouse.Business.Entities.User { Id = 1 };
			try {
				Assert.ThrowsAny<Exception> (() => Mono.Addins.AddinManager.GetExtensionObjects<IMenuLauncher> ("/Warehouse/Presentation/Menu").Single (l => l.GetType () == extension).Initialize (main));
				Warehouse.TouchScreen.CustomEndOfDayReport.Flush ();
				var night = new Warehouse.TouchScreen.CustomEndOfDayReport { Name = "Night" };
				night.CommitChanges ();
				string name = Warehouse.TouchScreen.CustomEndOfDayReport.GetRestrictionName (night.Id);
				extension.GetMethod ("RebuildReportMenus").Invoke (null, null);
				extension.GetMethod ("RebuildReportMenus").Invoke (null, null);

				MenuItemBase reports = main.MainMenu.FindMenuItem ("mnuReports", true);
				string [] stored = Warehouse.TouchScreen.CustomEndOfDayReport.GetAll ().OrderBy (r => r.Name).Select (r => Warehouse.TouchScreen.CustomEndOfDayReport.GetRestrictionName (r.Id)).ToArray ();
				Assert.Contains (name, stored);
				Assert.Equal (new [] { "mnuRepLast", "OpenDisplayReceipt", "OpenCashDrawer", "" }.Concat (stored).Concat (new [] { "", "newCustomMeasure" }), reports.SubItems.Select (item => item.Name));
				var names = node.Children.Select (child => child.Name).ToList ();
				Assert.Equal (new [] { "OpenCashDrawer" }.Concat (stored).Concat (new [] { "newCustomMeasure" }), names.Skip (names.Count - stored.Length - 2));
				Assert.Contains ("mnuRepSales", names);
				Assert.Equal ("Night...", node.FindNode (name).Text);

				var run = Assert.ThrowsAny<Exception> (() => extension.GetMethod ("ExecuteMeasureActivated", BindingFlags.NonPublic | BindingFlags.Static).Invoke (null, new object [] { reports.SubItems.FindMenuItem (name, false), EventArgs.Empty }));
				Assert.Contains ("at Warehouse.TouchScreen.CustomEndOfDayReport.Execute", run.InnerException.StackTrace);
				Assert.Contains ("at Warehouse.TouchScreen.Entity.get_DatabaseCategory", run.InnerException.StackTrace);

				BusinessDomain.LoggedUser = new Warehouse.Business.Entities.User { Id = 1, UserLevel = UserLevel.Operator };
				main.RefreshRestrictions ();
				Assert.False (reports.Visible);
				Assert.True (main.MainMenu.FindMenuItem ("mnuTools", false).Visible);
			} finally {
				BusinessDomain.LoggedUser = null;
				node.Children.RemoveAll (child => child.Name.StartsWith (Warehouse.TouchScreen.CustomEndOfDayReport.RESTRICTION_NAME_PREFIX) || child.Name == "newCustomMeasure");
				node.SetRestrictionForAll (Warehouse.Business.Entities.UserRestrictionState.Allowed);
				PresentationDomain.ReportsTree.FindNode (n => n.Name == "mnuReports").Children.RemoveAll (n => n.Name == "OpenCashDrawer" || n.Name == "OpenDisplayReceipt");
				CustomReportsMenuTests.SetMainForm (null);
				main.Window.Destroy ();
			}
		}

		// ten of 020's twelve key shortcuts enter the accelerator map at the start with their default keys; the two report ones name their menu by hidden strings and are left out
		[Fact]
		public void TheTouchScreensShortcutsEnterTheAcceleratorMapButTheReportOnes ()
		{
			Warehouse.Component.KeyShortcuts.LoadCustomShortcuts ();

			var entries = new System.Collections.Generic.Dictionary<string, (uint, Gdk.ModifierType)> ();
			AccelMap.ForeachUnfiltered (IntPtr.Zero, (data, path, key, mods, changed) => entries [path] = (key, mods));
			Assert.Equal (((uint) Gdk.Key.F2, (Gdk.ModifierType) 0), entries ["<Warehouse>/RestaurantOrder/Add"]);
			Assert.Equal ((uint) Gdk.Key.Delete, entries ["<Warehouse>/Sales/DataFromParser"].Item1);
			Assert.Equal ((uint) Gdk.Key.F9, entries ["<Warehouse>/Global-touchScreen"].Item1);
			Assert.DoesNotContain (entries.Keys, path => path.EndsWith ("/paymentsByCard"));
		}

		// the kiosk's Start opens its window on a session, which starts at a hidden name; the order screen given a session stops at its watermark's hidden text
		[Fact]
		public void TheKioskAndItsOrderScreenStopAtTheirHiddenNames ()
		{
			database = PresentationTests.ConnectNewDatabase ("kiosk-controller");
			Type controller = warehouse.GetType ("KioskController");
			Type configType = warehouse.GetType ("KioskConfiguration");
			BusinessDomain.AppConfiguration.Addins [configType] = (IConfigurationAddin) Activator.CreateInstance (configType, true);
			try {
				var start = Assert.ThrowsAny<Exception> (() => controller.GetMethod ("Start").Invoke (null, null));
				Assert.Contains ("at OrderSession..ctor", start.InnerException.ToString ());
				Assert.Null (controller.GetField ("instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue (null));
			} finally {
				BusinessDomain.AppConfiguration.Addins.Remove (configType);
			}

			object settings = Activator.CreateInstance (warehouse.GetType ("KioskSettings"), true);
			object session = System.Runtime.Serialization.FormatterServices.GetUninitializedObject (warehouse.GetType ("OrderSession"));
			var order = Assert.ThrowsAny<Exception> (() => Activator.CreateInstance (warehouse.GetType ("RestaurantOrderLayout"), settings, session));
			Assert.Contains ("at RestaurantOrderLayout..ctor", order.InnerException.StackTrace);
			Assert.Contains ("StringDecoder.Decode", order.InnerException.StackTrace);
		}
	}
}
