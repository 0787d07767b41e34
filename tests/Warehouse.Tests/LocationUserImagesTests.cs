using System.IO;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Presentation.Dialogs;
using Xunit;
using static Warehouse.Tests.ChooseEditTests;

namespace Warehouse.Tests
{
    /// <summary>
    /// The location and user editors (EditNewLocation, EditNewUser), opened from the lists of the
    /// Edit menu, with 025's image pages (/Warehouse/Presentation/EditNewLocationPage,
    /// EditNewUserPage) and the thumbnails beside their fields (EditNewLocationMainWidget,
    /// EditNewUserMainWidget).
    /// </summary>
    public class LocationUserImagesTests : DatabaseTests
    {
        static LocationUserImagesTests ()
        {
            Application.Init ();
        }

        public LocationUserImagesTests ()
        {
            database = PresentationTests.ConnectNewDatabase ("locationuser");
            BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "registered-dialogs-addins"));
        }

        static void Fill (Dialog dialog, string code, string name)
        {
            Find<Entry> (dialog, "txtCode").Text = code;
            Find<Entry> (dialog, "txtName").Text = name;
            Find<Button> (dialog, "btnOK").Click ();
        }

        static string Picture (string name, int width, int height)
        {
            string file = Path.Combine (Path.GetTempPath (), name);
            new Gdk.Pixbuf (Gdk.Colorspace.Rgb, false, 8, width, height).Save (file, "png");
            return file;
        }

        static void AddPicture (Widget page, string file, int index) =>
            page.GetType ().GetMethod ("OnImageAdded", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke (page, new object [] { null, new AdvancedOperations.Editors.ImageSelectedArgs (file, index) });

        static Widget Page (DialogBase editor, string type) =>
            RegisteredDialogsTests.Descendants (Find<Notebook> (editor.DialogControl, "nbkMain")).Single (w => w.GetType ().Name == type);

        [Fact]
        public void TheLocationsAndUsersListsMakeAndEditThemInTheirEditors ()
        {
            using (var list = new ChooseEditPOS (false, string.Empty)) {
                Assert.True (Find<Button> (list.DialogControl, "btnNew").Sensitive);
                AnswerNext (d => Fill (d, "S2", " Store 2 "));
                Find<Button> (list.DialogControl, "btnNew").Click ();
                Assert.Equal ("S2", Location.GetByName ("Store 2").Code);
                Assert.Equal (new [] { "Store 2" }, list.SelectedEntitiesText);
                AnswerNext (d => Fill (d, "S2", "Shop"));
                Find<Button> (list.DialogControl, "btnEdit").Click ();
                Assert.Equal ("Shop", Location.GetByCode ("S2").Name);
            }
            using (var list = new ChooseEditUser (false, string.Empty)) {
                AnswerNext (d => Fill (d, "U7", "Maria"));
                Find<Button> (list.DialogControl, "btnNew").Click ();
                Assert.Equal ("U7", User.GetByName ("Maria").Code);
            }
        }

        [Fact]
        public void AnEmptyNameIsRefusedAndNothingIsStored ()
        {
            int locations = Location.GetAll ().Count;
            using (var editor = new EditNewLocation (null)) {
                AnswerNext (d => d.Respond (ResponseType.Ok));
                Find<Button> (editor.DialogControl, "btnOK").Click ();
            }
            Assert.Equal (locations, Location.GetAll ().Count);
        }

        // Two pictures added on the location's images page, the second made primary: stored with
        // the location as its first picture, and its thumbnail shown beside the fields.
        [Fact]
        public void ThePictureMadePrimaryOnTheLocationImagesPageIsStoredFirst ()
        {
            Location location = new Location { Code = "S3", Name = "Store 3" }.CommitChanges ();
            LocationImage.Cache.ClearRequest ();
            ItemEditorPagesTests.AddAdvancedOperationsConfiguration ();
            try {
                using (var editor = new EditNewLocation (location)) {
                    Widget page = Page (editor, "LocationImagesPage");
                    AddPicture (page, Picture ("location-wide.png", 300, 100), 0);
                    AddPicture (page, Picture ("location-tall.png", 100, 300), 1);
                    page.GetType ().GetMethod ("SetSelectedIndex").Invoke (page, new object [] { 1 });
                    Find<Button> (page, "btnMakePrimary").Click ();
                    ((Presentation.Widgets.IEditNewLocationPage) page).CommitChanges (location);
                    Assert.Contains (RegisteredDialogsTests.Descendants (editor.DialogControl), w => w.GetType ().Name == "LocationImageWidget");
                }
            } finally {
                BusinessDomain.AppConfiguration.Addins.Remove (typeof (AdvancedOperations.Business.Configuration));
            }
            Assert.Equal (new [] { (100, 300), (300, 100) }, LocationImage.GetAll (location.Id, false).Select (i => {
                Gdk.Pixbuf picture = Component.CairoExtensions.LoadGtkImage (i.Data).Pixbuf;
                return (picture.Width, picture.Height);
            }).ToArray ());
        }

        // A picture added on the user's images page is shown by the thumbnail beside the fields
        // at once, and stored with the user.
        [Fact]
        public void TheUserImagesPageStoresItsPictureAndTheWidgetShowsIt ()
        {
            User user = new User { Code = "U8", Name = "Ivan" }.CommitChanges ();
            UserImage.Cache.ClearRequest ();
            ItemEditorPagesTests.AddAdvancedOperationsConfiguration ();
            try {
                using (var editor = new EditNewUser (user)) {
                    Widget widget = RegisteredDialogsTests.Descendants (editor.DialogControl).Single (w => w.GetType ().Name == "UserImageWidget");
                    Assert.DoesNotContain (RegisteredDialogsTests.Descendants (widget), w => w.GetType ().Name == "ImageButtonWidget");
                    Widget page = Page (editor, "ImageEditorPage");
                    AddPicture (page, Picture ("user-photo.png", 120, 160), 0);
                    Assert.Contains (RegisteredDialogsTests.Descendants (widget), w => w.GetType ().Name == "ImageButtonWidget");
                    ((Presentation.Widgets.IEditNewUserPage) page).CommitChanges (user);
                }
            } finally {
                BusinessDomain.AppConfiguration.Addins.Remove (typeof (AdvancedOperations.Business.Configuration));
            }
            Assert.Single (UserImage.GetAll (user.Id, false));
        }

        // Unlicensed, the images page refuses its new picture, so the editor keeps the location
        // unchanged (the failing licence notice is logged).
        [Fact]
        public void UnlicensedTheEditorRefusesALocationWithANewPicture ()
        {
            Location location = new Location { Code = "S4", Name = "Store 4" }.CommitChanges ();
            ItemEditorPagesTests.AddAdvancedOperationsConfiguration ();
            try {
                using (var editor = new EditNewLocation (location)) {
                    AddPicture (Page (editor, "LocationImagesPage"), Picture ("location-new.png", 50, 50), 0);
                    Find<Entry> (editor.DialogControl, "txtName").Text = "Renamed";
                    AnswerNext (d => d.Respond (ResponseType.Cancel));
                    Find<Button> (editor.DialogControl, "btnOK").Click ();
                }
            } finally {
                BusinessDomain.AppConfiguration.Addins.Remove (typeof (AdvancedOperations.Business.Configuration));
            }
            Assert.Equal ("Store 4", Location.GetById (location.Id).Name);
            Assert.Empty (LocationImage.GetAll (location.Id, false));
        }
    }
}
