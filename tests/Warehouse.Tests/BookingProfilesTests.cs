using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Gtk;
using Warehouse.AdvancedOperations.Bookings;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// 025's booking profiles dialog (a page for each profile, the last tab adds one) and the booking
	/// layout settings page of Tools > Settings (its layout is named by a hidden string).
	/// </summary>
	[Collection ("ModulesDatabase")]
	public class BookingProfilesTests : DatabaseTests
	{
		static BookingProfilesTests ()
		{
			Application.Init ();
		}

		static Type Type (string name) => typeof (BusinessDomain).Assembly.GetType (name);

		static DialogBase OpenProfilesDialog ()
		{
			Type dialog = Type ("BookingProfilesDialog");
			return (DialogBase) Activator.CreateInstance (dialog, Enum.ToObject (dialog.GetNestedType ("DialogStartMode"), 0));
		}

		static Widget [] Pages (Notebook notebook) => notebook.Children.Take (notebook.NPages - 1).ToArray ();

		[Fact]
		public void AProfileMadeInTheDialogIsStoredAndBecomesTheActiveOne ()
		{
			database = PresentationTests.ConnectNewDatabase ("booking-profiles");
			BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "registered-dialogs-addins"));
			string name = "Conference rooms " + Guid.NewGuid ().ToString ("N");
			using (DialogBase dialog = OpenProfilesDialog ()) {
				var notebook = ChooseEditTests.Find<Notebook> (dialog.DialogControl, "nbMain");
				int before = Pages (notebook).Length;
				Assert.Equal (Math.Max (1, BookingProfile.GetAll ().Count ()), before);

				// The last tab adds a page for a new profile, which is selected.
				notebook.Page = notebook.NPages - 1;
				Assert.Equal (before + 1, Pages (notebook).Length);
				Assert.Equal (before, notebook.Page);
				Widget added = Pages (notebook) [before];
				ChooseEditTests.Find<Entry> (added, "txtProfileName").Text = name;
				ChooseEditTests.Find<ComboBox> (added, "cboBillingInterval").SetSelection (BillingInterval.Hourly);
				ChooseEditTests.Find<Entry> (added, "txtDefaultArrivalTime").Text = "9:30";
				ChooseEditTests.Find<CheckButton> (added, "chkEnableNumberOfAdults").Active = true;
				ChooseEditTests.Find<Button> (dialog.DialogControl, "btnOK").Click ();
			}

			BookingProfile stored = BookingProfile.GetAll ().Single (p => p.Name == name);
			Assert.Equal (BillingInterval.Hourly, stored.BillingInterval);
			Assert.True (stored.EnableArrivalAndDepartureTimes);
			Assert.Equal (BusinessDomain.GetFormattedTime (new TimeSpan (9, 30, 0)), stored.DefaultArrivalTime);
			Assert.True (stored.EnableNumberOfAdults);
			Assert.Equal (stored.Id, BookingConfiguration.Addin.BookingProfileId);

			// Opened again, the stored profiles are the pages and the active one is selected.
			using (DialogBase dialog = OpenProfilesDialog ()) {
				var notebook = ChooseEditTests.Find<Notebook> (dialog.DialogControl, "nbMain");
				Assert.Equal (BookingProfile.GetAll ().Count (), Pages (notebook).Length);
				Assert.Equal (name, ChooseEditTests.Find<Entry> (notebook.CurrentPageWidget, "txtProfileName").Text);
			}
		}

		[Fact]
		public void TheLayoutSettingsPageStopsAtItsHiddenLayoutNameAndItsSaveStoresTheChosenPlanProfile ()
		{
			database = PresentationTests.ConnectNewDatabase ("booking-layout-settings");
			BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "registered-dialogs-addins"));
			Type pageType = Type ("BookingLayoutSettingsPage");
			Exception error = Record.Exception (() => Activator.CreateInstance (pageType, true));
			Assert.Contains ("StringResolver", error.ToString ());

			// The page's own save, on combos as its layout would give them.
			new BookingPlanEntity ().CommitChanges ();
			BookingPlanEntity.CreateProfile ("Terrace");
			Assert.Contains ("Terrace", BookingPlanEntity.GetAllProfiles ());
			var page = (SettingsPage) FormatterServices.GetUninitializedObject (pageType);
			void Set (string field, Widget widget) => pageType.GetField (field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue (page, widget);
			var style = new ComboBox ();
			style.Load (BookingPlanEntity.GetAllProfiles (), null, null, "Terrace");
			var snap = new ComboBox ();
			snap.Load (new [] { 5, 15 }, null, null, 15);
			var refresh = new ComboBox ();
			refresh.Load (new [] { 2, 30 }, null, null, 30);
			Set ("cboLayoutStyle", style);
			Set ("cboLocationMoveSnap", snap);
			Set ("cboLocationRefresh", refresh);
			Set ("chkCombineDetailsWhenPrintingConfirmation", new CheckButton { Active = true });
			Set ("chkCombineDetailsWhenPrintingBill", new CheckButton ());
			Assert.True (page.SaveSettings (BusinessDomain.AppConfiguration));

			var config = (BookingConfiguration) new InMemoryConfigurationHolder ().Addins [typeof (BookingConfiguration)];
			Assert.Equal ("Terrace", config.BookingPlanLayoutProfile);
			Assert.Equal (15, config.LocationsMovementSnap);
			Assert.Equal (30, config.LocationsStatusRefresh);
			Assert.True (config.CombineDetailsWhenPrintingConfirmation);
			Assert.False (config.CombineDetailsWhenPrintingBill);
			Assert.Equal ("Terrace", BookingPlanEntity.StaticEntity.DatabaseProfile);

			BookingPlanEntity.DeleteProfile ("Terrace");
			Assert.DoesNotContain ("Terrace", BookingPlanEntity.GetAllProfiles ());
			BookingPlanEntity.StaticEntity.DatabaseProfile = string.Empty;
		}
	}
}
