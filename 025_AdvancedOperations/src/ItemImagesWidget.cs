/*
 * Shows an item's image thumbnail on the main part of the item edit dialog for non-service items,
 * and links it to the dialog's images page. LoadSettings fetches the thumbnail, builds the button
 * and subscribes to the page's selection and visibility events. Choosing an image on the page
 * rebuilds the button with the new images. Adding an image from the button switches the notebook
 * to the page and passes the image there. The widget follows the page's visibility, and the
 * full-size image is fetched only when it is first viewed or handed over by the page.
 */
using System;
using System.Linq;
using Mono.Addins;
using Warehouse.AdvancedOperations.Editors;
using Warehouse.Business.Entities;
using Warehouse.Presentation.Widgets;

[Extension("/Warehouse/Presentation/EditNewItemMainWidget")]
internal sealed class ItemImagesWidget : EditNewItemMainWidget {
    long _itemId;
    /// <summary>
    /// _fullImage stays null until the picture is first viewed or an image is chosen on the page.
    /// </summary>
    IEntityImage _thumbnail, _fullImage;
    Gtk.Notebook _notebook;
    ItemImagesEditPage _page;

    public ItemImagesWidget() {

    }

    public override bool SupportsGroupType(Warehouse.Data.GroupType type) {
        return type != Warehouse.Data.GroupType.Service;
    }

    public override void LoadSettings(Item item, Gtk.Notebook notebook, System.Collections.Generic.List<Warehouse.Presentation.Widgets.IEditNewItemPage> allPages) {
        _itemId = item.Id;
        // Cleared so a full image held from an earlier item is not shown for this one.
        _fullImage = null;
        _notebook = notebook;
        // This is null when the item has no image, which selects the empty add-image button.
        _thumbnail = ItemImage.Cache.Get(_itemId, 0, true);
        InitializeImageButton();

        // Initial visibility comes from the add-in configuration. Afterwards, ImagesResetted
        // copies the page's visibility.
        Visible = Warehouse.AdvancedOperations.Business.Configuration.Addin.ShowInItemImages;

        _page = allPages.OfType<ItemImagesEditPage>().FirstOrDefault();

        if (_page == null)
            return;

        // Removing each handler before adding it stops duplicate subscriptions when LoadSettings
        // runs again against the same page.
        _page.RemoveImageSelected(ImageSelected);
        _page.AddImageSelected(ImageSelected);
        _page.RemoveVisibilityChanged(ImagesResetted);
        _page.AddVisibilityChanged(ImagesResetted);
    }

    void InitializeImageButton() {
        // The content is rebuilt from scratch on each call: the old child is destroyed before a
        // new box is added.
        Warehouse.Component.GtkExtensions.DestroyChild(this);

        Gtk.VBox vbox = new Gtk.VBox();
        Add(vbox);
        if (_thumbnail != null) {
            var imageButton = new Warehouse.Widgets.ImageButtonWidget(_thumbnail.Data, 0, false);
            imageButton.ImageSelected += ImageButtonImageSelected;
            imageButton.ImageAdded += ImageAdded;
            vbox.PackStart(imageButton);
        } else {
            // The empty button reads and stores the last chosen image folder through the add-in
            // configuration.
            var imageButton = new Warehouse.Widgets.ImageButtonEmptyWidget(0, () => Warehouse.AdvancedOperations.Business.Configuration.Addin.LastChooseItemImageFolder, o => Warehouse.AdvancedOperations.Business.Configuration.Addin.LastChooseItemImageFolder = o);
            imageButton.ImageAdded += ImageAdded;
            vbox.PackStart(imageButton);
        }

        // A 120 by 1 label keeps a minimum width for the box even when no image is shown.
        vbox.PackStart(new Gtk.Label { WidthRequest = 120, HeightRequest = 1 }, false, false, 0);
        vbox.ShowAll();
    }

    void ImageButtonImageSelected(object sender, ImageSelectedArgs e) {
        // Loads the full image from the cache only on the first view and then keeps it.
        if (_fullImage == null)
            _fullImage = ItemImage.Cache.Get(_itemId, 0, false);

        using (var viewImage = new Warehouse.Widgets.Dialogs.ImageViewer(_fullImage.Data, _fullImage.Description))
            viewImage.Run();
    }


    void ImageSelected(object o, ImageSelectedArgs p) {
        // The page supplies both images, so a later view needs no cache lookup.
        _thumbnail = p.Thumbnail;
        _fullImage = p.FullImage;
        InitializeImageButton();
    }

    void ImagesResetted(object o, EventArgs p) {
        // Subscribed only when _page was found, so _page is set whenever this runs.
        Visible = _page.Visible;
    }

    void ImageAdded(object sender, ImageSelectedArgs e) {
        // Without the images page there is nowhere to pass the new image, so it is ignored.
        if (_page == null)
            return;

        _notebook.CurrentPage = _page.Index;
        _page.OnImageAdded(sender, e);
    }
}
