using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Widgets;
using Xunit;
using Item = Warehouse.Business.Entities.Item;
using static Warehouse.Tests.ChooseEditTests;
using static Warehouse.Tests.RegisteredDialogsTests;

namespace Warehouse.Tests
{
    /// <summary>
    /// The item editor's add-in pages (/Warehouse/Presentation/EditNewItemPage) and the item
    /// property editors (/Warehouse/Presentation/ItemPropertyEditor) that 025 registers.
    /// </summary>
    public class ItemEditorPagesTests : DatabaseTests
    {
        static ItemEditorPagesTests ()
        {
            Application.Init ();
        }

        public ItemEditorPagesTests ()
        {
            BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "registered-dialogs-addins"));
            // each test makes a database of its own, whose first item has the id of the last one's
            ItemImage.Cache.ClearRequest ();
            ItemProperty.Cache.ClearRequest (true);
        }

        // 015's configuration, which the pages read, in settings of the kind the program holds (the
        // program itself never loads it: its settings are stored under hidden key names).
        internal static void AddAdvancedOperationsConfiguration ()
        {
            if (!(BusinessDomain.AppConfiguration is ConfigurationProvider))
                BusinessDomain.AppConfiguration = new ConfigurationProvider ();
            BusinessDomain.AppConfiguration.Addins [typeof (AdvancedOperations.Business.Configuration)] = new AdvancedOperations.Business.Configuration ();
        }

        // Answers each dialog shown with OK, noting its type.
        static System.EventHandler AnswerOk (List<string> shown) => (sender, e) => {
            shown.Add (sender.GetType ().Name);
            GLib.Idle.Add (() => { ((DialogBase) sender).DialogControl.Respond (ResponseType.Ok); return false; });
        };

        [Fact]
        public void TheWeightEditorOfTheRegistryRefusesAWrongToleranceAndStoresTheWeightTyped ()
        {
            database = PresentationTests.ConnectNewDatabase ("itempages");
            Item item = new Item { Name = "Cheese", MUnit = "kg" }.CommitChanges ();
            List<ItemPropertyEditor> editors = ItemPropertyEditor.GetAll ();
            ItemPropertyEditor editor = Assert.Single (editors, e => e.GetType ().Name == "WeightPropertyEditor");
            Assert.Contains (editors, e => e.GetType ().Name == "ComboPropertyEditor");

            ItemProperty property = editor.GetPropertyInstance ();
            Assert.IsType<ItemWeightProperty> (property);
            property.ItemId = item.Id;
            editor.Load (property);
            Entry [] entries = Descendants (editor.EditorWidget).OfType<Entry> ().ToArray ();
            entries [0].Text = "2*3";
            entries [1].Text = "150";
            var shown = new List<string> ();
            System.EventHandler answer = AnswerOk (shown);
            DialogBase.DialogShown += answer;
            try {
                Assert.False (editor.Validate (property));
                Assert.Equal (new [] { nameof (MessageError) }, shown.ToArray ());
            } finally {
                DialogBase.DialogShown -= answer;
            }

            entries [1].Text = "5";
            Assert.True (editor.Validate (property));
            editor.Save (property);
            property.CommitChanges ();
            var stored = Assert.IsType<ItemWeightProperty> (Assert.Single (ItemProperty.GetAll (item.Id)));
            Assert.Equal ((6d, 5), (stored.Weight, stored.Tolerance));
        }

        [Fact]
        public void TheItemEditorGoesOnWithoutAPageThatFailsAndStillSavesTheItem ()
        {
            database = PresentationTests.ConnectNewDatabase ("itempages");
            new Proekt { Code = "P1", Name = "Shop" }.CommitChanges ();
            File.Delete (ErrorHandling.ErrLogFileName);
            using (var dialog = new EditNewGoods (null)) {
                // The last operations page names its layout by a hidden string: it is logged and left out.
                Assert.Equal (5, Find<Notebook> (dialog.DialogControl, "nbkMain").NPages);
                // So do the locations' prices and quantities page and the partners' codes page.
                Assert.All (new [] { "ItemLastOperationsPage", "EditNewItemPage..ctor", "NewItemPartnerPage..ctor" }, page => Assert.Contains (page, File.ReadAllText (ErrorHandling.ErrLogFileName)));
                Find<Entry> (dialog.DialogControl, "txtName").Text = "Tea";
                Find<Entry> (dialog.DialogControl, "txtProekt").Text = "P1";
                Find<ComboBoxEntry> (dialog.DialogControl, "cboMesUnit").Entry.Text = "kg";
                var responses = new List<ResponseType> ();
                dialog.DialogControl.Response += (o, args) => responses.Add (args.ResponseId);
                Find<Button> (dialog.DialogControl, "btnOK").Click ();
                Assert.Equal (new [] { ResponseType.Ok }, responses.ToArray ());
                dialog.GetGoods ().CommitChanges ();
            }
            Assert.NotNull (Item.GetByName ("Tea"));
        }

        // The properties the item editor's pages add are stored with the item, read back as their own
        // types, and those the pages took off are deleted.
        [Fact]
        public void TheLocationAndPartnerPropertiesAreStoredWithTheItemAndTheRemovedOnesDeleted ()
        {
            database = PresentationTests.ConnectNewDatabase ("itempages");
            Partner supplier = new Partner { Name = "Supplier" }.CommitChanges ();
            Item item = new Item { Name = "Tea", MUnit = "kg" }.CommitChanges ();
            item.Properties.Add (new ItemPartnerCodeProperty { Partner = supplier, Code = "T-1", Price = 2.5 });
            item.Properties.Add (new ItemLocationMinimalQuantityProperty { LocationId = 1, NumberValue = 4 });
            item.CommitChanges ();

            List<ItemProperty> stored = ItemProperty.GetAll (item.Id);
            var code = Assert.IsType<ItemPartnerCodeProperty> (stored [0]);
            Assert.Equal ((supplier.Id, "T-1", 2.5, "Supplier", false), (code.PartnerId.Value, code.Code, code.Price.Value, code.PartnerName, code.IsDirty));
            Assert.Equal (4d, ItemLocationMinimalQuantityProperty.GetLocationLookup (stored) [1].NumberValue);

            Item read = Item.GetById (item.Id);
            read.PropertyIdsToRemove.Add (code.Id);
            read.CommitChanges ();
            Assert.IsType<ItemLocationMinimalQuantityProperty> (Assert.Single (ItemProperty.GetAll (item.Id)));
        }

        // The add-on properties page stores the item type flags on the item: clearing one passes, a newly
        // set one asks for the licence, which refuses unlicensed. (A property's editor stops at the combo
        // editor's hidden type id, and the page is then left out.)
        [Fact]
        public void TheAddonPropertiesPageClearsAnItemTypeFlagAndRefusesANewOneUnlicensed ()
        {
            database = PresentationTests.ConnectNewDatabase ("itempages");
            Item item = new Item { Name = "Cheese", MUnit = "kg", IsVariablePrice = true }.CommitChanges ();
            AddAdvancedOperationsConfiguration ();
            var shown = new List<string> ();
            System.EventHandler answer = AnswerOk (shown);
            DialogBase.DialogShown += answer;
            try {
                using (var dialog = new EditNewGoods (Item.GetById (item.Id))) {
                    var page = (IEditNewItemPage) Descendants (Find<Notebook> (dialog.DialogControl, "nbkMain")).Single (w => w.GetType ().Name == "AddonPropertiesPage");
                    CheckButton variablePrice = Find<CheckButton> ((Widget) page, "chkVariablePrice"), nonInventory = Find<CheckButton> ((Widget) page, "chkNonInventory");
                    Assert.True (variablePrice.Active);
                    nonInventory.Active = true;
                    Assert.False (page.Validate ());
                    Assert.Equal (new [] { nameof (MessageError) }, shown.ToArray ());
                    nonInventory.Active = variablePrice.Active = false;
                    Assert.True (page.Validate ());
                    page.CommitChanges (item);
                }
            } finally {
                DialogBase.DialogShown -= answer;
                BusinessDomain.AppConfiguration.Addins.Remove (typeof (AdvancedOperations.Business.Configuration));
            }
            item.CommitChanges ();
            Assert.Equal ((false, false), (Item.GetById (item.Id).IsVariablePrice, Item.GetById (item.Id).IsNonInventory));
        }

        // The item's image selector (/Warehouse/Presentation/ImageSelector, asked by FormHelper.SelectImage)
        // stores a picture file given as the item's next image once the user agrees, and answers its position.
        [Fact]
        public void TheImageSelectorStoresAPictureFileAsTheItemsImageAndAnswersItsPosition ()
        {
            database = PresentationTests.ConnectNewDatabase ("itempages");
            Item item = new Item { Name = "Tea", MUnit = "kg" }.CommitChanges ();
            string file = Path.Combine (Path.GetTempPath (), "item-selected.png");
            new Gdk.Pixbuf (Gdk.Colorspace.Rgb, false, 8, 200, 200).Save (file, "png");
            AddAdvancedOperationsConfiguration ();
            var shown = new List<string> ();
            System.EventHandler answer = (sender, e) => {
                shown.Add (sender.GetType ().Name);
                var dialog = (DialogBase) sender;
                GLib.Idle.Add (() => {
                    if (dialog is Message)
                        dialog.DialogControl.Respond (ResponseType.Yes);
                    else
                        Find<Button> (dialog.DialogControl, "btnOK").Click ();
                    return false;
                });
            };
            DialogBase.DialogShown += answer;
            try {
                Assert.Equal ("0", Presentation.FormHelper.SelectImage (Data.DbTable.Item, item.Id, file));
                Assert.Equal (new [] { nameof (Message), "ItemImageSelector" }, shown.ToArray ());
                // a table no selector handles keeps its picture
                Assert.Equal (file, Presentation.FormHelper.SelectImage (Data.DbTable.CashAccountImages, item.Id, file));
            } finally {
                DialogBase.DialogShown -= answer;
                BusinessDomain.AppConfiguration.Addins.Remove (typeof (AdvancedOperations.Business.Configuration));
            }
            Assert.Equal ((200, 100), (ItemImage.Cache.Get (item.Id).Data.LoadGtkImage ().Pixbuf.Width, ItemImage.Cache.Get (item.Id, 0, true).Data.LoadGtkImage ().Pixbuf.Width));
        }

        // Behind the editor's licence check, which refuses the images page's changes unlicensed, the
        // page stores the picture added in its first slot as the item's image and thumbnail.
        [Fact]
        public void AnImageAddedOnTheImagesPageIsStoredWithTheItemAndShownBesideItsFields ()
        {
            database = PresentationTests.ConnectNewDatabase ("itempages");
            Item item = new Item { Name = "Tea", MUnit = "kg" }.CommitChanges ();
            string file = Path.Combine (Path.GetTempPath (), "item-picture.png");
            new Gdk.Pixbuf (Gdk.Colorspace.Rgb, false, 8, 300, 150).Save (file, "png");
            AddAdvancedOperationsConfiguration ();
            var shown = new List<string> ();
            System.EventHandler answer = AnswerOk (shown);
            DialogBase.DialogShown += answer;
            try {
                using (var dialog = new EditNewGoods (item)) {
                    var page = (IEditNewItemPage) Descendants (Find<Notebook> (dialog.DialogControl, "nbkMain")).Single (w => w.GetType ().Name == "ItemImagesEditPage");
                    Widget main = Descendants (dialog.DialogControl).Single (w => w.GetType ().Name == "ItemImagesWidget");
                    page.GetType ().GetMethod ("OnImageAdded", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                        .Invoke (page, new object [] { null, new AdvancedOperations.Editors.ImageSelectedArgs (file, 0) });
                    // the main widget now shows the thumbnail the page made
                    Assert.Contains (Descendants (main), w => w is Warehouse.Widgets.ImageButtonWidget);

                    Assert.False (page.Validate ());
                    Assert.Equal (new [] { nameof (MessageError) }, shown.ToArray ());
                    page.CommitChanges (item);
                }
            } finally {
                DialogBase.DialogShown -= answer;
                BusinessDomain.AppConfiguration.Addins.Remove (typeof (AdvancedOperations.Business.Configuration));
            }

            ItemImage thumbnail = ItemImage.Cache.Get (item.Id, 0, true), full = ItemImage.Cache.Get (item.Id, 0);
            Assert.Equal ((100, 50), (thumbnail.Data.LoadGtkImage ().Pixbuf.Width, thumbnail.Data.LoadGtkImage ().Pixbuf.Height));
            Assert.Equal ((false, 300, "png"), (full.IsThumbnail, full.Data.LoadGtkImage ().Pixbuf.Width, full.Format));
        }
    }
}
