/*
 * Dialog for choosing one of an item's stored images, registered as the image selector for items.
 * SelectImage takes the current picture value, which is either a stored image position or a file
 * path. A file can first be saved to the database as the item's next image. The dialog result is
 * then mapped back: Reject gives an empty string, any other non-Ok result keeps the original
 * value, and Ok returns the selected position if an image exists there.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Widgets;
using Item = Warehouse.Business.Entities.Item;

[Mono.Addins.Extension("/Warehouse/Presentation/ImageSelector")]
internal sealed class ItemImageSelector : EditNew, IImageSelector
{
    private readonly ItemImagesEditPage imagesPage;
    private Item item;

    #region Constructors

    public ItemImageSelector()
    {
        imagesPage = new ItemImagesEditPage();
        algContents.Add(imagesPage);
        dlgEditNew.WidthRequest = 450;
        dlgEditNew.HeightRequest = 200;

        var button = new PictureButton(Translator.GetString("Local image"), "image.blank_image.png");
        button.Clicked += OnButtonImageClicked;
        button.Show();
        hboButtons.PackEnd(button, false, true, 0);
        btnOK.SetChildLabelText(Translator.GetString("Choose"));
    }

    protected override void InitializeForm()
    {
        base.InitializeForm();
        dlgEditNew.Icon = FormHelper.LoadImage("category.png").Pixbuf;
    }

    /// <summary>
    /// The Local image button saves page edits and closes the dialog with Reject, which SelectImage
    /// turns into an empty result.
    /// </summary>
    private void OnButtonImageClicked(object sender, EventArgs e)
    {
        imagesPage.CommitChanges(item);
        dlgEditNew.Respond(ResponseType.Reject);
    }

    protected override void btnOK_Clicked(object o, EventArgs e)
    {
        // Edits on the images page are committed before the base OK handling runs.
        imagesPage.CommitChanges(item);
        base.btnOK_Clicked(o, e);
    }

    #endregion

    #region IImageSelector Members

    public DbTable SupportedType
    {
        get { return DbTable.Item; }
    }

    public string SelectImage(long itemId, string picture)
    {
        item = Item.Cache.GetById(itemId);

        // An unknown item id returns an empty string without showing the dialog.
        if (item == null)
            return string.Empty;

        int position;
        bool updateCache = false;
        // A numeric value is read as an image position so it can be preselected; for example "2"
        // selects position 2.
        if (int.TryParse(picture, NumberStyles.Any, CultureInfo.InvariantCulture, out position))
            updateCache = true; // from database
        else if (File.Exists(picture)) //not db, from file
        {
            if (Message.ShowQuestionDialog(
                    Translator.GetString("Save image to database"),
                    string.Format(Translator.GetString("Do you want to save image {0} in database for item {1}?"), picture, item.Name),
                    "image.blank_image.png",
                    "dialog.question.ok.png") == ResponseType.Yes)
            {
                ItemImage last = ItemImage.GetAll(itemId).LastOrDefault();

                // save to database
                if (last == null || last.Position < 4) // we already have 5
                {
                    Gtk.Image image;
                    try
                    {
                        image = CairoExtensions.LoadGtkImage(picture);
                    }
                    catch (Exception ex)
                    {
                        MessageError.ShowDialog(string.Format(Translator.GetString("Can't load image {0}."), picture), ErrorSeverity.Warning, ex);
                        // A file that cannot be loaded is reported, and the original value is
                        // returned without opening the dialog.
                        return picture;
                    }

                    position = last == null ? 0 : last.Position + 1;
                    updateCache = true;

                    image.SaveForItem(itemId, position, picture);
                }
            }
        }

        dlgEditNew.Title = string.Format(Translator.GetString("Image of item {0}"), item.Name);

        imagesPage.Load(item);

        // A selection is set only for a parsed or newly saved position; otherwise no index is set
        // here.
        if (updateCache)
            imagesPage.SetSelectedIndex(position);

        ResponseType dialogResult = Run();

        if (dialogResult == ResponseType.Reject)
            return string.Empty;

        if (dialogResult != ResponseType.Ok)
            return picture;

        // picture is changed
        position = imagesPage.GetSelectedIndex();

        // check if it is image picture
        if (ItemImage.Cache.Get(item.Id, position) != null)
            return position.ToString(CultureInfo.InvariantCulture);

        // Also returned when no cached image exists at the selected position.
        return string.Empty; // nothing
    }

    #endregion
}
