using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// The licensing add-in (008) as the program joins it, with no licence installed: its menu
	/// item, the licences dialog, the login screen's settings page and its login warning.
	/// </summary>
	public class LicensingDialogsTests : UnlicensedTests
	{
		static LicensingDialogsTests ()
		{
			Application.Init ();
		}

		[Fact]
		public void TheLicensesItemJoinsTheMainMenuAndItsDialogStopsAtTheHiddenSampleText ()
		{
			FrmMain main = new FrmMain ();
			IMenuLauncher launcher = Mono.Addins.AddinManager.GetExtensionObjects<IMenuLauncher> ("/Warehouse/Presentation/Menu").Single (l => l.GetType ().Name == "LicensingMainMenuLauncher");

			launcher.Initialize (main);

			Assert.NotNull (main.MainMenu.FindMenuItem ("Licenses", true));
			// The dialog measures its rows with a hidden string, which no resource holds.
			Type dialog = typeof (BusinessDomain).Assembly.GetType ("LicensingInfoDialog");
			var error = Assert.ThrowsAny<Exception> (() => Activator.CreateInstance (dialog, true));
			Assert.Contains ("ResourceStrings", error.InnerException.StackTrace);
			main.Window.Destroy ();
		}

		[Fact]
		public void TheLoginScreenPageOfTheSettingsKeepsTheExpiryWarningAndNoLicenceGivesNoWarning ()
		{
			string oldConfigFile = StoragePaths.ConfigFile;
			StoragePaths.ConfigFile = Path.Combine (folder, "licensing.config");
			BusinessDomain.AppConfiguration = new ConfigurationProvider ();
			database = PresentationTests.ConnectNewDatabase ("licensing-login");
			IUserLoginMessageProvider provider = Assert.Single (Mono.Addins.AddinManager.GetExtensionObjects<IUserLoginMessageProvider> ("/Warehouse/Presentation/Dialogs/UserLoginMessageProvider"));
			FrmMain main = new FrmMain ();
			List<string> tabs = null;
			RegisteredDialogsTests.WhenShown ("dlgSettings", dialog => {
				Notebook pages = RegisteredDialogsTests.Descendants (dialog).OfType<Notebook> ().Single (n => n.Name == "nbkMain");
				tabs = pages.Children.Select (page => pages.GetTabLabelText (page)).ToList ();
				CheckButton warning = RegisteredDialogsTests.Descendants (dialog).OfType<CheckButton> ().Single (c => c.Label == "Show a warning when a license is going to expire");
				Assert.True (warning.Active);
				warning.Active = false;
				RegisteredDialogsTests.Descendants (dialog).OfType<Button> ().Single (b => b.Name == "btnOK").Click ();
			});

			main.MainMenu.FindMenuItem ("mnuToolsSetup", true).Item.Activate ();
			main.Window.Destroy ();
			StoragePaths.ConfigFile = oldConfigFile;

			Assert.Contains ("Login screen", tabs);
			Assert.Equal ("False", BusinessDomain.DataAccessProvider.GetConfigurationByKey ("LoginScreenShowLicenseExpirationWarning"));
			object licensing = SettingsPagesTests.Addin (BusinessDomain.AppConfiguration, "LicenseConfiguration");
			licensing.GetType ().GetProperty ("LoginScreenShowLicenseExpirationWarning").SetValue (licensing, true);
			Assert.False (provider.TryGetMessage (out string message, out ErrorSeverity _));
			Assert.Null (message);
		}
	}
}
