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
}
