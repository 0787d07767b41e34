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
				// at a database connection the start-up launcher adds the custom end-of-day reports' New... to it, restricted as the logged user is
				BusinessDomain.LoggedInUser = Warehouse.Business.Entities.User.GetById (1);
				var night = new Warehouse.TouchScreen.CustomEndOfDayReport { Name = "Night" };
				night.CommitChanges ();
				warehouse.GetType ("MainMenuExtension").GetMethod ("RebuildReportMenus").Invoke (null, null);
				Assert.NotNull (reports.SubItems.FindMenuItem ("newCustomMeasure", false));
				Assert.NotNull (reports.SubItems.FindMenuItem (Warehouse.TouchScreen.CustomEndOfDayReport.GetRestrictionName (night.Id), false));
				// New... opens the chooser of the custom end-of-day reports
				using (var chooser = (Warehouse.Presentation.Dialogs.DialogBase) Activator.CreateInstance (warehouse.GetType ("CustomEndOfDayReportChooser")))
					Assert.Equal (1, RegisteredDialogsTests.Descendants (chooser.DialogControl).OfType<Warehouse.Component.ListView.ListView> ().Single ().Model.Count);
				// Mobile Sale's kiosk start page loads its layout by a hidden name
				Exception kiosk = Assert.ThrowsAny<Exception> (() => Activator.CreateInstance (warehouse.GetType ("KioskStartPage"), true));
				Assert.Contains ("at KioskStartPage.LocalInitialize", (kiosk.InnerException ?? kiosk).StackTrace);
			} finally {
				BusinessDomain.LoggedInUser = null;
				CustomReportsMenuTests.SetMainForm (null);
				main.Window.Destroy ();
			}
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
