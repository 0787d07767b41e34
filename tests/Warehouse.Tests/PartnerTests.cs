using System.IO;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component.ListView;
using Warehouse.Presentation.Dialogs;
using Xunit;
using static Warehouse.Tests.ChooseEditTests;

namespace Warehouse.Tests
{
    /// <summary>
    /// The partner editor (EditNewPartner), opened from the partners' list, with the pages
    /// registered at /Warehouse/Presentation/EditNewPartnerPage.
    /// </summary>
    public class PartnerTests : System.IDisposable
    {
        readonly string database;

        static PartnerTests ()
        {
            Application.Init ();
        }

        public PartnerTests ()
        {
            database = PresentationTests.ConnectNewDatabase ("partner");
            BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "joins-addins"));
        }

        public void Dispose ()
        {
            BusinessDomain.Deinitialize ();
            File.Delete (database);
        }

        static void Fill (Dialog dialog, string name, string taxNumber)
        {
            Find<Entry> (dialog, "txtName").Text = name;
            Find<Entry> (dialog, "txtTaxNumber").Text = taxNumber;
            Find<Button> (dialog, "btnOK").Click ();
        }

        [Fact]
        public void ThePartnersListMakesAndEditsPartnersInTheEditor ()
        {
            using (var list = new ChooseEditPartner (true, string.Empty)) {
                ListView grid = Find<ListView> (list.DialogControl, "grid");
                AnswerNext (d => Fill (d, " Acme Ltd ", "BG123"));
                Find<Button> (list.DialogControl, "btnNew").Click ();
                Partner made = Partner.GetByName ("Acme Ltd");
                Assert.Equal ("BG123", made.TaxNumber);
                Assert.Equal (new [] { "Acme Ltd" }, list.SelectedEntitiesText);

                AnswerNext (d => {
                    Assert.Equal ("Acme Ltd", Find<Entry> (d, "txtName").Text);
                    Fill (d, "Acme Trading", "BG123");
                });
                Find<Button> (list.DialogControl, "btnEdit").Click ();
                Assert.Equal ("Acme Trading", Partner.GetById (made.Id).Name);
                Assert.Contains ("Acme Trading", grid.Model.Cast<Partner> ().Select (p => p.Name));
            }
        }

        [Fact]
        public void AnEmptyNameIsRefusedAndNothingIsStored ()
        {
            int before = Partner.GetAll ().Count;
            using (var editor = new EditNewPartner (null, null, Data.GroupType.All, true)) {
                var responses = new System.Collections.Generic.List<ResponseType> ();
                editor.DialogControl.Response += (o, args) => responses.Add (args.ResponseId);
                AnswerNext (d => d.Respond (ResponseType.Ok));
                Find<Entry> (editor.DialogControl, "txtCode").Text = "C1";
                Find<Button> (editor.DialogControl, "btnOK").Click ();
                Assert.Empty (responses);
                Assert.Equal (before, Partner.GetAll ().Count);
            }
        }
    }
}
