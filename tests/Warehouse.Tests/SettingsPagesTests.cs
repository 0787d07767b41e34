using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// The settings pages of 018 (updates), 017 (accounting) and 014 (barcode printer) as tabs of
    /// the Settings dialog opened from the main window's Tools menu.
    /// </summary>
    public class SettingsPagesTests
    {
        static SettingsPagesTests ()
        {
            Application.Init ();
        }

        internal static object Addin (ConfigurationHolder config, string name) =>
            config.Addins.Values.Single (addin => addin.GetType ().Name == name);

        internal static object Get (object addin, string property) => addin.GetType ().GetProperty (property).GetValue (addin);

        /// <summary>
        /// Opens Tools > Settings... of a new main window, shows the tab titled
        /// <paramref name="tab"/>, hands its page to <paramref name="change"/> and clicks OK.
        /// </summary>
        internal static void ChangeInSettings (string tab, System.Action<Widget> change)
        {
            BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "settings-pages-addins"));
            FrmMain main = new FrmMain ();
            bool shown = false;
            GLib.Timeout.Add (100, () => {
                Dialog dialog = Window.ListToplevels ().OfType<Dialog> ().FirstOrDefault (d => d.Visible && d.Name == "dlgSettings");
                if (dialog == null)
                    return true;
                Notebook pages = ChooseEditTests.Find<Notebook> (dialog, "nbkMain");
                Widget page = pages.Children.Single (p => pages.GetTabLabelText (p) == tab);
                pages.CurrentPage = pages.PageNum (page);
                shown = true;
                change (page);
                ChooseEditTests.Find<Button> (dialog, "btnOK").Click ();
                return false;
            });
            main.MainMenu.FindMenuItem ("mnuToolsSetup", true).Item.Activate ();
            main.Window.Destroy ();
            Assert.True (shown, tab + " is no tab of the Settings dialog");
        }

        [Fact]
        public void TheUpdatesPageShowsTheStoredStabilityAndStoresTheChoices ()
        {
            string oldConfigFile = StoragePaths.ConfigFile;
            StoragePaths.ConfigFile = Path.Combine (Path.GetTempPath (), "settings-pages-" + System.Guid.NewGuid ().ToString ("N") + ".config");
            var config = new ConfigurationProvider ();
            BusinessDomain.AppConfiguration = config;
            string shownStability = null;
            ChangeInSettings ("Updates", page => {
                ComboBox stability = ChooseEditTests.Find<ComboBox> (page, "cboMinimumStability");
                shownStability = stability.GetSelectedText ();
                stability.Active = 1;
                ChooseEditTests.Find<RadioButton> (page, "rbnManually").Active = true;
            });

            // The default "Stable" is Production, and the combo shows it.
            Assert.Equal ("Production ", shownStability);
            // They are kept in the configuration file: a new start reads them back.
            object updates = Addin (new ConfigurationProvider (), "UpdateConfigAddin");
            File.Delete (StoragePaths.ConfigFile);
            StoragePaths.ConfigFile = oldConfigFile;
            Assert.Equal ("Beta", Get (updates, "MinReleaseStability").ToString ());
            Assert.Equal ("Manually", Get (updates, "CheckForUpdates").ToString ());
        }
    
        [Fact]
        public void TheAccountingPageStoresTheProgramTagAndAccountsInTheDatabase ()
        {
            BusinessDomain.AppConfiguration = new InMemoryConfigurationHolder ();
            PresentationTests.ConnectNewDatabase ("settings-pages-accounting");
            BusinessDomain.DataAccessProvider.ExecuteNonQuery ("INSERT INTO itemstags (Name) VALUES (@name)", new Data.DbParam ("name", "Resale"));
            bool accountsShown = true;
            ChangeInSettings ("Settings &Accounting", page => {
                accountsShown = ChooseEditTests.Find<Frame> (page, "frmAccountNumbers").Visible;
                ChooseEditTests.Find<ComboBox> (page, "cboPurchaseAccountTag").Active = 1;
                ChooseEditTests.Find<Entry> (page, "txtReceivablesAccount").Text = "411";
                ChooseEditTests.Find<Entry> (page, "txtDefaultPurchaseAccount").Text = "60a";
            });

            // No program is chosen yet: "None" is, and it uses no account numbers.
            Assert.False (accountsShown);
            object accounting = Addin (BusinessDomain.AppConfiguration, "AccountingConfiguration");
            Assert.Equal ("None", Get (accounting, "AccountingProgram"));
            Assert.Equal (1L, Get (accounting, "AccountingPurchaseTagId"));
            Assert.Equal ("411", BusinessDomain.DataAccessProvider.GetConfigurationByKey ("AccountingReceivablesAccount"));
            // A number that does not parse keeps the stored one.
            Assert.Equal (304, Get (accounting, "AccountingDefaultPurchaseAccount"));
        }
    }
}
