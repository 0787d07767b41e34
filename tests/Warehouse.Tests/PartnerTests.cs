using System.IO;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component.ListView;
using Warehouse.Presentation.Dialogs;
using Xunit;
using static Warehouse.Tests.ChooseEditTests;

// The tests' own partner page is an add-in of the program's root, found at the editor's path.
[assembly: Mono.Addins.Addin ("Warehouse.Tests", "1.0")]
[assembly: Mono.Addins.AddinDependency ("Warehouse", "1.0")]

namespace Warehouse.Tests
{
    /// <summary>A page of the partner editor that keeps the partner's note.</summary>
    [Mono.Addins.Extension ("/Warehouse/Presentation/EditNewPartnerPage")]
    public class PartnerNotePage : Presentation.Widgets.EditNewPartnerPage
    {
        readonly Entry txtNote = new Entry { Name = "txtNote" };

        public PartnerNotePage ()
        {
            Add (txtNote);
            ShowAll ();
        }

        public override Widget PageLabel => new Label ("Note");

        public override int Priority => 2;

        public override void LoadSettings (Partner item) => txtNote.Text = item.Note;

        public override bool SaveSettings (Partner item)
        {
            item.Note = txtNote.Text;
            item.CommitChanges ();
            return true;
        }
    }

    /// <summary>
    /// The partner editor (EditNewPartner), opened from the partners' list, with the pages
    /// registered at /Warehouse/Presentation/EditNewPartnerPage.
    /// </summary>
    public class PartnerTests : DatabaseTests
    {
        static PartnerTests ()
        {
            Application.Init ();
        }

        public PartnerTests ()
        {
            database = PresentationTests.ConnectNewDatabase ("partner");
            BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "registered-dialogs-addins"));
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

        // The partner's photos page keeps its changes until Save: two pictures added, the second made
        // primary, stored with the partner as its first picture, and its thumbnail shown beside the fields.
        [Fact]
        public void ThePhotoMadePrimaryOnTheImagesPageIsStoredFirstAndShownBesideTheFields ()
        {
            Partner partner = new Partner { Name = "Member" }.CommitChanges ();
            PartnerImage.Cache.ClearRequest ();
            string wide = Path.Combine (Path.GetTempPath (), "partner-wide.png"), tall = Path.Combine (Path.GetTempPath (), "partner-tall.png");
            new Gdk.Pixbuf (Gdk.Colorspace.Rgb, false, 8, 300, 100).Save (wide, "png");
            new Gdk.Pixbuf (Gdk.Colorspace.Rgb, false, 8, 100, 300).Save (tall, "png");
            ItemEditorPagesTests.AddAdvancedOperationsConfiguration ();
            try {
                using (var editor = new EditNewPartner (partner, null, Data.GroupType.All, true)) {
                    var page = (Presentation.Widgets.IEditNewPartnerPage) RegisteredDialogsTests.Descendants (Find<Notebook> (editor.DialogControl, "nbkMain")).Single (w => w.GetType ().Name == "PartnerImagesPage");
                    System.Reflection.MethodInfo add = page.GetType ().GetMethod ("OnImageAdded", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                    add.Invoke (page, new object [] { null, new AdvancedOperations.Editors.ImageSelectedArgs (wide, 0) });
                    add.Invoke (page, new object [] { null, new AdvancedOperations.Editors.ImageSelectedArgs (tall, 1) });
                    // the second picture is shown (as a click on its side slot does), then made primary
                    page.GetType ().GetMethod ("SetSelectedIndex").Invoke (page, new object [] { 1 });
                    Find<Button> ((Widget) page, "btnMakePrimary").Click ();
                    page.CommitChanges (partner);
                    Assert.Contains (RegisteredDialogsTests.Descendants (editor.DialogControl), w => w.GetType ().Name == "PartnerImagesWidget");
                }
            } finally {
                BusinessDomain.AppConfiguration.Addins.Remove (typeof (AdvancedOperations.Business.Configuration));
            }
            Assert.Equal (new [] { (100, 300), (300, 100) }, PartnerImage.GetAll (partner.Id, false).Select (i => {
                Gdk.Pixbuf picture = Component.CairoExtensions.LoadGtkImage (i.Data).Pixbuf;
                return (picture.Width, picture.Height);
            }).ToArray ());
        }

        [Fact]
        public void ThePagesAtThePathShowAsTabsAndTheLastOperationsPageStopsAtItsHiddenLayoutRoot ()
        {
            Partner partner = new Partner { Name = "Acme Ltd" }.CommitChanges ();
            int logged = File.Exists (ErrorHandling.ErrLogFileName) ? File.ReadAllText (ErrorHandling.ErrLogFileName).Length : 0;
            using (var editor = new EditNewPartner (partner, null, Data.GroupType.All, true)) {
                // The last operations page's layout root is a hidden string, read before its layout:
                // the editor logs the failure and shows the other pages.
                Notebook pages = Find<Notebook> (editor.DialogControl, "nbkMain");
                Assert.Equal (2, pages.NPages);
                Assert.Equal ("Note", ((Label) pages.GetTabLabel (pages.GetNthPage (1))).Text);
                Find<Entry> (editor.DialogControl, "txtNote").Text = "Pays by card";
                Find<Button> (editor.DialogControl, "btnOK").Click ();
            }
            Assert.Equal ("Pays by card", Partner.GetById (partner.Id).Note);
            string log = File.ReadAllText (ErrorHandling.ErrLogFileName).Substring ((int) logged);
            Assert.Contains ("at StringResolver.ResolveString", log);
            Assert.Contains ("PartnerLastOperationsPage..ctor", log);
        }

        [Theory, MemberData (nameof (ModulesDatabaseCollection.Providers), MemberType = typeof (ModulesDatabaseCollection))]
        public void TheLastOperationsOfAPartnerAreItsNewestOfTheAskedKinds (string kind)
        {
            Data.DataProvider provider = ModulesDatabaseCollection.Connect (kind);
            if (provider == null)
                return;
            try {
                void Add (Data.OperationType type, long number, long partner, int day, double price) =>
                    provider.ExecuteNonQuery ("INSERT INTO operations (OperType, Acct, GoodID, PartnerID, Qtty, PriceOut, Date) VALUES (@type, @acct, 1, @partner, 2, @price, @day)",
                        new Data.DbParam ("type", (int) type), new Data.DbParam ("acct", number), new Data.DbParam ("partner", partner),
                        new Data.DbParam ("price", price), new Data.DbParam ("day", new System.DateTime (2026, 12, day)));
                Add (Data.OperationType.Sale, 1, 5, 1, 10);
                Add (Data.OperationType.Sale, 1, 5, 1, 5);
                Add (Data.OperationType.Sale, 2, 6, 2, 10);
                Add (Data.OperationType.Purchase, 3, 5, 3, 10);
                Add (Data.OperationType.Invoice, 4, 5, 4, 7);
                Add (Data.OperationType.Sale, 5, 5, 5, 1);
                var query = Business.ReportProvider.CreateDataQuery (new Data.DataFilter (Document.Fields.PartnerId) {
                    Logic = Data.DataFilterLogic.Equals, Values = new object [] { 5L }, IsValid = true });

                Data.DataQueryResult result = provider.ReportOperationsSummary (query, 2, new [] { Data.OperationType.Sale, Data.OperationType.Invoice });

                int number = System.Array.FindIndex (result.Columns, c => c.Name == "OperationNumber");
                int total = System.Array.FindIndex (result.Columns, c => c.Name == "OperationDetailTotalOut");
                Assert.Equal (new [] { 5L, 4L }, result.Result.Select (row => System.Convert.ToInt64 (row [number])).ToArray ());
                Assert.Equal (14, System.Convert.ToDouble (result.Result [1] [total]));
                Assert.Equal (30, System.Convert.ToDouble (provider.ReportOperationsSummary (query, 10, new [] { Data.OperationType.Sale }).Result.Last () [total]));
            } finally {
                ModulesDatabaseCollection.Drop (provider);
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
