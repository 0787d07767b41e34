/*
 * Shows a partner's image thumbnail on the main part of the partner edit dialog, and links it to
 * the dialog's images page. LoadSettings fetches the thumbnail, builds the button and subscribes
 * to the page's selection and visibility events. Choosing an image on the page rebuilds the button
 * with the new images. Adding an image from the button switches the notebook to the page and
 * passes the image there. The widget follows the page's visibility, and the full-size image is
 * fetched from the cache only when it is first viewed.
 */
using System;
using System.Linq;
using Mono.Addins;
using Warehouse.AdvancedOperations.Editors;
using Warehouse.Business.Entities;
using Warehouse.Presentation.Widgets;

[Extension("/Warehouse/Presentation/EditNewPartnerMainWidget")]
internal sealed class PartnerImagesWidget : EditNewPartnerMainWidget {
    long _partnerId;
    /// <summary>
    /// _fullImage stays null until the picture is first viewed or an image is chosen on the page.
    /// </summary>
    IEntityImage _thumbnail, _fullImage;
    Gtk.Notebook _notebook;
    PartnerImagesPage _page;

    public PartnerImagesWidget() {
       
    }

    public override void LoadSettings(Partner partner, Gtk.Notebook notebook, System.Collections.Generic.List<Warehouse.Presentation.Widgets.IEditNewPartnerPage> allPages) {
        _partnerId = partner.Id;
        _notebook = notebook;
        // This is null when the partner has no image, which selects the empty add-image button.
        _thumbnail = PartnerImage.Cache.Get(_partnerId, 0, true);
        InitializeImageButton();

        // Initial visibility comes from the add-in configuration. Afterwards, ImagesResetted
        // copies the page's visibility.
        Visible = Warehouse.AdvancedOperations.Business.Configuration.Addin.ShowInPartnerImages;

        _page = allPages.OfType<PartnerImagesPage>().FirstOrDefault();

        if (_page == null)
            return;

        // Removing each handler before adding it stops duplicate subscriptions when LoadSettings
        // runs again against the same page.
        _page.RemoveImageSelected(ImageSelected);
        _page.AddImageSelected(ImageSelected);
        _page.RemoveVisibilityChangedHandler(ImagesResetted);
        _page.AddVisibilityChangedHandler(ImagesResetted);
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
            // Reads and stores the same last image folder setting as the item image widget.
            var imageButton = new Warehouse.Widgets.ImageButtonEmptyWidget(0, () => Warehouse.AdvancedOperations.Business.Configuration.Addin.LastChooseItemImageFolder, o => Warehouse.AdvancedOperations.Business.Configuration.Addin.LastChooseItemImageFolder = o);
            imageButton.ImageAdded += ImageAdded;
            vbox.PackStart(imageButton);
        }

        // A 120 by 1 label keeps a minimum width for the box even when no image is shown.
        vbox.PackStart(new Gtk.Label { WidthRequest = 120, HeightRequest = 1 }, false, false, 0);
        vbox.ShowAll();
    }

    void ImageButtonImageSelected(object sender, ImageSelectedArgs e) {
        // Loads the full image from the cache only when none is held yet, and then keeps it.
        if (_fullImage == null)
            _fullImage = PartnerImage.Cache.Get(_partnerId, 0, false);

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
