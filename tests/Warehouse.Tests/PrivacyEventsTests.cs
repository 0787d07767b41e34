using System.Collections.Generic;
using System.IO;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// The core dialogs' static events that the Hub's privacy log (003's SyncSettingsHandler) listens to.
    /// </summary>
    public class PrivacyEventsTests : DatabaseTests
    {
        static PrivacyEventsTests ()
        {
            Application.Init ();
        }

        public PrivacyEventsTests ()
        {
            database = PresentationTests.ConnectNewDatabase ("privacy-events");
            BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "registered-dialogs-addins"));
        }

        [Fact]
        public void ThePartnerEditorTellsWhenItShowsASavedPartnerOnly ()
        {
            Partner partner = new Partner { Name = "Acme Ltd", Email = "office@acme.test" }.CommitChanges ();
            var shown = new List<string> ();
            System.EventHandler<EntityActionEventArgs<Partner>> handler = (sender, e) => shown.Add (e.Entity.Name);
            EditNewPartner.Displayed += handler;
            try {
                using (new EditNewPartner (null, null, Data.GroupType.All, true)) { }
                using (new EditNewPartner (partner, null, Data.GroupType.All, true)) { }
            } finally {
                EditNewPartner.Displayed -= handler;
            }
            Assert.Equal (new [] { "Acme Ltd" }, shown);
        }
    }

    /// <summary>The operation chooser's export, which the Hub's privacy log hears of (ChooseOperation.Exported).</summary>
    [Collection ("ModulesDatabase")]
    public class OperationExportEventsTests
    {
        static OperationExportEventsTests ()
        {
            Application.Init ();
        }

        static void SaveProforma (long partnerId)
        {
            var proforma = new AdvancedOperations.Business.Operations.ProformaInvoice { PartnerId = partnerId };
            proforma.Details.Add (new AdvancedOperations.Business.Operations.ProformaInvoiceDetail { ItemId = 1, Quantity = 1, PriceOut = 10 });
            proforma.Commit ();
        }

        [Fact]
        public void ExportingPickedOperationsTellsEachOfTheirPartnersOnce () => BusinessServicesTests.Run ("SQLite", provider => {
            BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "advanced-operations-addins"));
            BusinessDomain.AppConfiguration = new ConfigurationProvider ();
            BusinessDomain.AppConfiguration.Addins [typeof (AdvancedOperations.Business.Configuration)] = new AdvancedOperations.Business.Configuration ();
            long ann = new Partner { Name = "Ann" }.CommitChanges ().Id;
            SaveProforma (ann);
            SaveProforma (ann);
            SaveProforma (new Partner { Name = "Bob" }.CommitChanges ().Id);

            var told = new List<string> ();
            System.EventHandler<EntityActionEventArgs<Partner>> handler = (sender, e) => told.Add (e.Entity?.Name);
            var chooser = (ChooseOperation<AdvancedOperations.Business.Operations.ProformaInvoice>) System.Activator.CreateInstance (
                typeof (BusinessDomain).Assembly.GetType ("ProformaInvoiceChooser"), DocumentChoiceType.Edit);
            ChooseOperation.Exported += handler;
            try {
                Dialog dialog = chooser.DialogControl;
                dialog.Show ();
                while (Application.EventsPending ())
                    Application.RunIteration ();
                var grid = ChooseEditTests.Find<Component.ListView.ListView> (dialog, "grid");
                for (int row = 0; row < grid.Model.Count; row++)
                    grid.Selection.Select (row);
                ChooseEditTests.Find<Button> (dialog, "btnExport").Click ();
            } finally {
                ChooseOperation.Exported -= handler;
                chooser.Dispose ();
                BusinessDomain.AppConfiguration.Addins.Remove (typeof (AdvancedOperations.Business.Configuration));
            }
            told.Sort ();
            Assert.Equal (new [] { "Ann", "Bob" }, told);
        });
    }
}
