using System;
using System.IO;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Visualization;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// The editing dialogs of Warehouse.Presentation (items, translations, invoices, the POS
    /// terminal records), built from their layouts and driven through their own handlers.
    /// </summary>
    public class DialogsTests : IDisposable
    {
        string database;
        string folder;

        static DialogsTests ()
        {
            Application.Init ();
        }

        /// <summary>Connects a new SQLite database, as the program does at its first start.</summary>
        void ConnectNewDatabase ()
        {
            if (BusinessDomain.AppConfiguration == null)
                BusinessDomain.InitAppConfiguration ();
            ConfigurationHolder config = BusinessDomain.AppConfiguration;
            config.DbProvider = typeof (Data.SQLite.DataProvider).FullName;
            config.DbDatabase = database = Path.Combine (Path.GetTempPath (), "dialogs-" + Guid.NewGuid ().ToString ("N") + ".db3");
            BusinessDomain.InitDataAccessProvider ();
            BusinessDomain.DataAccessProvider.CreateDatabase (database);
            BusinessDomain.OnDatabaseCreated ();
            Assert.Equal (DatabaseConnectResult.Connected, BusinessDomain.InitDataAccessProvider ());
        }

        public void Dispose ()
        {
            if (folder != null)
                Directory.Delete (folder, true);
            if (database == null)
                return;
            BusinessDomain.Deinitialize ();
            File.Delete (database);
        }

        static T Find<T> (Widget widget, string name) where T : Widget
        {
            if (widget is T found && widget.Name == name)
                return found;
            return (widget as Container)?.Children.Select (child => Find<T> (child, name)).FirstOrDefault (w => w != null);
        }

        [Fact]
        public void TranslationsEditorSavesAnEnteredTranslationToTheUsersCatalog ()
        {
            ConnectNewDatabase ();
            folder = Path.Combine (Path.GetTempPath (), "dialogs-" + Guid.NewGuid ().ToString ("N"));
            string package = "dialogs" + Guid.NewGuid ().ToString ("N");
            string shipped = Path.Combine (StoragePaths.LocaleFolder, "de", "LC_MESSAGES");
            Directory.CreateDirectory (shipped);
            StoragePaths.UserAppDataFolder = folder;
            BusinessDomain.AppConfiguration.LocalePackageFileName = package;
            BusinessDomain.AppConfiguration.Localization = "de";
            BusinessDomain.AppConfiguration.UseSystemLocalization = false;
            File.WriteAllText (Path.Combine (shipped, package + ".po"), "msgid \"Save\"\nmsgstr \"Speichern\"\n\nmsgid \"Open\"\nmsgstr \"\"\n");
            File.WriteAllText (Path.Combine (shipped, package + ".mo"), string.Empty);
            try {
                using (var dialog = new EditTranslations ()) {
                    ListView grid = Find<ListView> (dialog.DialogControl, "gridTranslations");
                    Assert.Equal (2, grid.Model.Count);
                    // The status filter shows only what is left to translate.
                    ComboBox status = Find<ComboBox> (dialog.DialogControl, "cboStatus");
                    status.Active = 1;
                    Assert.Equal (1, grid.Model.Count);
                    grid.Selection.Select (0);
                    Find<TextView> (dialog.DialogControl, "txtTranslation").Buffer.Text = "Öffnen";
                    Find<Button> (dialog.DialogControl, "btnSave").Click ();
                }
                string saved = File.ReadAllText (Path.Combine (folder, "locale", "de", "LC_MESSAGES", package + ".po"));
                Assert.Contains ("msgid \"Open\"\nmsgstr \"Öffnen\"", saved);
                Assert.DoesNotContain ("Speichern", saved);
            } finally {
                File.Delete (Path.Combine (shipped, package + ".po"));
                File.Delete (Path.Combine (shipped, package + ".mo"));
                StoragePaths.UserAppDataFolder = null;
            }
        }

        [Fact]
        public void NamedReportFormPrintsAReportUnderItsOwnNameAndKeepsAFormRegisteredBefore ()
        {
            NamedReportForm.Register ("Sales chart");
            var report = new Report { ReportName = "Sales by month", ReportDate = "01.12.2026" };
            Form form = ComponentHelper.LoadForm (NamedFormReport.From (report, "Sales chart"));
            Assert.Equal ("Sales chart", form.FormName);
            var texts = form.Children.OfType<Component.Documenting.VBox> ().SelectMany (box => box.Children.OfType<Component.Documenting.TextBox> ())
                .Select (box => box.BindableFields [box.SourceField]).ToArray ();
            Assert.Equal (new object [] { "Sales by month", "01.12.2026" }, texts);

            CustomFormProvider provider = ComponentHelper.AddonForms ["Sales chart"];
            NamedReportForm.Register ("Sales chart");
            Assert.Same (provider, ComponentHelper.AddonForms ["Sales chart"]);
        }
    }
}
