using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// 020's kiosk settings (SettingsDialog2 with a KioskProfilePage a profile, the sale screen's
	/// card message and the welcome screen's settings) on their profile KioskSettings, with the
	/// texts in other languages that FormHelper.LocalizeEntry keeps.
	/// </summary>
	public class KioskSettingsDialogsTests : UnlicensedTests
	{
		static readonly Assembly warehouse = typeof (BusinessDomain).Assembly;

		static KioskSettingsDialogsTests ()
		{
			Application.Init ();
		}

		static object NewProfile () => Activator.CreateInstance (warehouse.GetType ("KioskSettings"), true);

		static object Get (object target, string property) => target.GetType ().GetProperty (property).GetValue (target);

		// the message typed and its German text, entered through the Translations item of the text's context menu, are kept in the profile on Save
		[Fact]
		public void TheSaleScreenCardMessageIsSavedWithItsTextInAnotherLanguage ()
		{
			database = PresentationTests.ConnectNewDatabase ("kiosk-card-message");
			string package = "kiosk" + Guid.NewGuid ().ToString ("N");
			string shipped = Path.Combine (StoragePaths.LocaleFolder, "de", "LC_MESSAGES");
			Directory.CreateDirectory (shipped);
			File.WriteAllText (Path.Combine (shipped, package + ".mo"), string.Empty);
			BusinessDomain.AppConfiguration.LocalePackageFileName = package;
			object profile = NewProfile ();
			try {
				using (var dialog = (DialogBase) Activator.CreateInstance (warehouse.GetType ("SaleScreenCardMessageDialog"), profile)) {
					TextView message = RegisteredDialogsTests.Descendants (dialog.DialogControl).OfType<TextView> ().Single ();
					message.Buffer.Text = "Your card, please";
					var menu = new Menu ();
					GLib.Signal.Emit (message, "populate-popup", menu);
					MenuItem translations = menu.Children.OfType<MenuItem> ().Single (item => ((Label) item.Child).Text == "Translations...");
					GLib.Timeout.Add (100, () => {
						Dialog shown = Window.ListToplevels ().OfType<Dialog> ().FirstOrDefault (d => d.Visible && d.Title == "Translations");
						if (shown == null)
							return true;
						RegisteredDialogsTests.Descendants (shown).OfType<Entry> ().Single ().Text = "Ihre Karte, bitte";
						shown.Respond (ResponseType.Ok);
						return false;
					});
					translations.Activate ();
					RegisteredDialogsTests.Descendants (dialog.DialogControl).OfType<Button> ().Single (b => b.Name == "btnOK").Click ();
				}
				Assert.Equal ("Your card, please", Get (profile, "CustomSaleScreenCardMessage"));
				Assert.Equal ("Ihre Karte, bitte", LocalizationSet.FromJson ((string) Get (profile, "CustomSaleScreenCardLocalizationString")).GetText ("CustomSaleScreenCardMessage", "de"));
			} finally {
				File.Delete (Path.Combine (shipped, package + ".mo"));
			}
		}

		// a colour picked for the welcome screen makes its background custom; Cancel leaves the profile as it was, OK keeps the message
		[Fact]
		public void TheWelcomeScreenSettingsChangeTheProfileOnlyOnOk ()
		{
			database = PresentationTests.ConnectNewDatabase ("kiosk-welcome-settings");
			Type configType = warehouse.GetType ("KioskConfiguration");
			BusinessDomain.AppConfiguration.Addins [configType] = (IConfigurationAddin) Activator.CreateInstance (configType, true);
			object profile = NewProfile ();
			profile.GetType ().GetProperty ("Name").SetValue (profile, "Entrance");
			Type dialogType = warehouse.GetType ("Warehouse.TouchScreen.WelcomeScreenSettingsDialog");
			object light = Enum.ToObject (warehouse.GetType ("Warehouse.TouchScreen.Kiosk.ScreenMode"), 0);
			try {
				using (var dialog = (DialogBase) Activator.CreateInstance (dialogType, profile, light)) {
					RegisteredDialogsTests.WhenShown ("GtkColorSelectionDialog", chooser => chooser.Respond (ResponseType.Ok));
					RegisteredDialogsTests.Descendants (dialog.DialogControl).OfType<Button> ().Single (b => b.Name == "btnBackgroundColor").Click ();
					RegisteredDialogsTests.Descendants (dialog.DialogControl).OfType<Button> ().Single (b => b.Name == "btnCancel").Click ();
				}
				Assert.Equal (Warehouse.Widgets.CustomizableImageState.Default, Get (profile, "BackgroundColor"));
				Assert.Single (CustomConfig.Get ("Kiosk image selection", "Entrance", "Background image"));

				using (var dialog = (DialogBase) Activator.CreateInstance (dialogType, profile, light)) {
					RegisteredDialogsTests.WhenShown ("GtkColorSelectionDialog", chooser => chooser.Respond (ResponseType.Ok));
					RegisteredDialogsTests.Descendants (dialog.DialogControl).OfType<Button> ().Single (b => b.Name == "btnBackgroundColor").Click ();
					RegisteredDialogsTests.Descendants (dialog.DialogControl).OfType<TextView> ().Single ().Buffer.Text = "Welcome!";
					RegisteredDialogsTests.Descendants (dialog.DialogControl).OfType<Button> ().Single (b => b.Name == "btnOK").Click ();
				}
				Assert.Equal (Warehouse.Widgets.CustomizableImageState.Custom, Get (profile, "BackgroundColor"));
				Assert.Equal ("Welcome!", Get (profile, "CustomWelcomeMessage"));
			} finally {
				BusinessDomain.AppConfiguration.Addins.Remove (configType);
			}
		}

		// with no profile stored, the kiosk settings show one tab, an unsaved profile named Default, on its profile page
		[Fact]
		public void TheKioskSettingsShowTheDefaultProfileWhenNoneIsStored ()
		{
			database = PresentationTests.ConnectNewDatabase ("kiosk-settings");
			Type configType = warehouse.GetType ("KioskConfiguration");
			BusinessDomain.AppConfiguration.Addins [configType] = (IConfigurationAddin) Activator.CreateInstance (configType, true);
			try {
				using (var dialog = (DialogBase) Activator.CreateInstance (warehouse.GetType ("SettingsDialog2"), true)) {
					Notebook tabs = RegisteredDialogsTests.Descendants (dialog.DialogControl).OfType<Notebook> ().Single ();
					Widget page = tabs.GetNthPage (0);
					Assert.Equal ("KioskProfilePage", page.GetType ().Name);
					Assert.Equal ("Default", RegisteredDialogsTests.Descendants (page).OfType<Entry> ().Single (e => e.Name == "txtProfileName").Text);
				}
			} finally {
				BusinessDomain.AppConfiguration.Addins.Remove (configType);
			}
		}
	}
}
