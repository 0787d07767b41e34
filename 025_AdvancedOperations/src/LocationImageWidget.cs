/*
 * Shows a location's image on the location edit screen as an add-in extension and keeps it in step
 * with the image editor page found among the dialog's pages. LoadSettings reads the thumbnail from
 * LocationImage.Cache, builds the child widgets and subscribes to the editor's selection and
 * visibility changes. Each selection in the editor replaces both images and rebuilds the widget.
 * Clicking a shown thumbnail opens a viewer on the full image. Adding an image switches the
 * notebook to the editor page and passes the request on to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gdk;
using Gtk;
using static Warehouse.AdvancedOperations.Business.Configuration;
using Warehouse.AdvancedOperations.Editors;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Presentation.Widgets;
using Warehouse.Widgets;

[Mono.Addins.Extension("/Warehouse/Presentation/EditNewLocationMainWidget")]
internal sealed class LocationImageWidget : EditNewLocationMainWidget
{
    /// <summary>
    /// Holds the edited location's id, the key for both cache lookups.
    /// </summary>
    private long _userId;
    private IEntityImage _image;
    /// <summary>
    /// Full-size image, loaded on first view unless an editor selection has already supplied it.
    /// </summary>
    private IEntityImage _fullImage;
    private Notebook _notebook;
    private LocationImagesPage _imageEditor;

    public LocationImageWidget()
    {
    }

    public override void LoadSettings(Location location, Notebook notebook, List<IEditNewLocationPage> pages)
    {
        _userId = location.Id;
        _notebook = notebook;
        _image = LocationImage.Cache.Get(_userId, 0, true);

        ReCreateWidget();
        Visible = Addin.ShowInLocationImages;
        // Without an editor page the image is still shown, but adding does nothing and no editor
        // events are wired.
        _imageEditor = pages.OfType<LocationImagesPage>().FirstOrDefault();
        if (_imageEditor is null)
        {
            return;
        }

        // Removing before adding keeps a handler from being attached twice when LoadSettings runs
        // again with the same page.
        _imageEditor.RemoveImageSelected(OnImageEditorSelected);
        _imageEditor.AddImageSelected(OnImageEditorSelected);
        _imageEditor.RemoveToggledHandler(OnImageEditorVisibleValueChanged);
        _imageEditor.AddToggledHandler(OnImageEditorVisibleValueChanged);
    }

    private void ReCreateWidget()
    {
        // Clears the old child so a rebuild replaces the content instead of stacking a second box.
        this.DestroyChild();

        VBox vbx = new();
        Add(vbx);
        if (_image is not null)
        {
            ImageButtonWidget imageButtonWidget = new(_image.Data, 0, false);
            imageButtonWidget.ImageSelected += OnImageAvatarSelected;
            imageButtonWidget.ImageAdded += OnImageAvatarAdded;
            vbx.PackStart(imageButtonWidget, expand: true, fill: true, 0u);
        }
        else
        {
            // With no image, an empty button offers to add one; the two lambdas let it read and
            // store the last folder chosen.
            ImageButtonEmptyWidget imageButtonEmpty = new(0, () => Addin.LastChooseItemImageFolder, delegate (string o)
            {
                Addin.LastChooseItemImageFolder = o;
            });
            imageButtonEmpty.ImageAdded += OnImageAvatarAdded;
            vbx.PackStart(imageButtonEmpty, expand: true, fill: true, 0u);
        }

        // A 120-wide, 1-high label gives the box a minimum width even when the image is small.
        Label w = new()
        {
            WidthRequest = 120,
            HeightRequest = 1
        };
        vbx.PackStart(w, expand: false, fill: false, 0u);
        vbx.ShowAll();
    }

    private void OnImageAvatarSelected(object sender, ImageSelectedArgs e)
    {
        if (_fullImage is null)
        {
            _fullImage = LocationImage.Cache.Get(_userId, 0, false);
        }

        using Warehouse.Widgets.Dialogs.ImageViewer viewer = new(_fullImage.Data, _fullImage.Description);
        viewer.Run();
    }

    private void OnImageEditorSelected(object sender, ImageSelectedArgs e)
    {
        _image = e.Thumbnail;
        _fullImage = e.FullImage;
        ReCreateWidget();
    }

    private void OnImageEditorVisibleValueChanged(object sender, EventArgs e)
    {
        Visible = _imageEditor.Visible;
    }

    private void OnImageAvatarAdded(object sender, ImageSelectedArgs e)
    {
        if (_imageEditor is null)
        {
            return;
        }

        // Switches to the editor tab before forwarding, so the page that handles the new image is
        // the one shown.
        _notebook.CurrentPage = _imageEditor.Index;
        _imageEditor.OnImageAdded(sender, e);
    }
}
