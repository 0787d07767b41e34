using System.Linq;
using Gtk;
using Warehouse.Business;
using Settings = Warehouse.Presentation.Dialogs.Settings;
using Xunit;
using AdvancedOperationsConfiguration = Warehouse.AdvancedOperations.Business.Configuration;

namespace Warehouse.Tests
{
    /// <summary>
    /// 025's default warranty period row (WarrantyPeriodSettingsWidget at
    /// /Warehouse/Presentation/SettingsOperationsWidget) on the settings dialog's Operations page.
    /// </summary>
    public class WarrantyPeriodSettingsTests : UnlicensedTests
    {
        // without 015's configuration (its keys are hidden) the row is left out; with it, the row shows the stored period and stops at its hidden key on OK
        [Fact]
        public void TheOperationsPageShowsTheDefaultWarrantyPeriodAndStopsAtItsHiddenKey ()
        {
            database = PresentationTests.ConnectNewDatabase ("warranty-period-settings");
            BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "advanced-operations-addins"));
            ConfigurationHolder previous = BusinessDomain.AppConfiguration;
            BusinessDomain.AppConfiguration = new ConfigurationProvider (); // the rows are handed the program's provider
            Application.Init ();
            try {
                BusinessDomain.AppConfiguration.Addins.Remove (typeof (AdvancedOperationsConfiguration));
                using (var settings = new Settings ())
                    Assert.Null (ChooseEditTests.Find<VBox> (settings.DialogControl, "vbxOperations"));

                var configuration = new AdvancedOperationsConfiguration ();
                typeof (AdvancedOperationsConfiguration).GetField ("defaultWarrantyPeriod", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue (configuration, "12");
                BusinessDomain.AppConfiguration.Addins [typeof (AdvancedOperationsConfiguration)] = configuration;
                using (var settings = new Settings ()) {
                    Entry period = ((Container) ((Container) ChooseEditTests.Find<VBox> (settings.DialogControl, "vbxOperations").Children.Single ()).Children.Single ()).Children.OfType<Entry> ().Single ();
                    Assert.Equal ("12", period.Text);
                    period.Text = " 24 ";
                    bool answered = false;
                    settings.DialogControl.Response += (o, args) => answered = true;
                    ChooseEditTests.Find<Button> (settings.DialogControl, "btnOK").Click ();
                    // the setting's storage key is hidden: the row's failure is logged and the dialog closes
                    Assert.True (answered);
                }
                Assert.Equal ("12", configuration.DefaultWarrantyPeriod);
            } finally {
                BusinessDomain.AppConfiguration = previous;
            }
        }
    }
}
