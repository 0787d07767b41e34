/*
 * An add-in widget on the user edit dialog that shows the user's image as a button and links it to
 * the image editor page. LoadSettings stores the user id, notebook and cached thumbnail, builds
 * the button and subscribes to the editor page when one exists. Selecting the image opens a viewer
 * with the full image, adding one switches to the editor page, and changes made in the editor
 * rebuild the button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Addins;
using Warehouse.AdvancedOperations.Editors;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Presentation.Widgets;
using Warehouse.Widgets;
using Warehouse.Widgets.Dialogs;
using Configuration = Warehouse.AdvancedOperations.Business.Configuration;

[Extension("/Warehouse/Presentation/EditNewUserMainWidget")]
internal sealed class UserImageWidget : EditNewUserMainWidget
{
	private long userId;
	private IEntityImage thumbnail;
	private IEntityImage fullImage;
	private Gtk.Notebook notebook;
	private ImageEditorPage imageEditor;

	public UserImageWidget()
	{
	}

	public override void LoadSettings(User user, Gtk.Notebook userNotebook, List<IEditNewUserPage> pages)
	{
		userId = user.Id;
		notebook = userNotebook;
		thumbnail = UserImage.Cache.Get(userId, 0, true);
		RebuildImageButton();
		Visible = Configuration.Addin.ShowInUserImages;
		// Without an ImageEditorPage the widget still shows the image, but adding an image does
		// nothing and editor visibility is not tracked.
		imageEditor = pages.OfType<ImageEditorPage>().FirstOrDefault();
		if (imageEditor == null) return;
		imageEditor.AddImageSelected(OnEditorImageChanged);
		imageEditor.AddVisibilityChanged(OnEditorVisibilityChanged);
	}

	private void RebuildImageButton()
	{
		// The old child is destroyed before a fresh box is added, so repeated rebuilds never stack
		// buttons.
		this.DestroyChild();
		var box = new Gtk.VBox();
		Add(box);
		if (thumbnail != null)
		{
			var button = new ImageButtonWidget(thumbnail.Data, 0, false);
			button.ImageSelected += OnImageButtonSelected;
			button.ImageAdded += OnImageButtonAdded;
			box.PackStart(button, true, true, 0);
		}
		else
		{
			var button = new ImageButtonEmptyWidget(0, () => Configuration.Addin.LastChooseItemImageFolder, folder => Configuration.Addin.LastChooseItemImageFolder = folder);
			button.ImageAdded += OnImageButtonAdded;
			box.PackStart(button, true, true, 0);
		}
		// A label 120 pixels wide and 1 pixel high keeps a fixed minimum width whether the filled
		// or the empty button is shown.
		box.PackStart(new Gtk.Label {WidthRequest = 120, HeightRequest = 1}, false, false, 0);
		box.ShowAll();
	}

	private void OnImageButtonSelected(object sender, ImageSelectedArgs e)
	{
		// The full image is loaded from the cache on first view and reused afterwards, until the
		// editor supplies a new one.
		if (fullImage == null) fullImage = UserImage.Cache.Get(userId, 0, false);
		using (var viewer = new ImageViewer(fullImage.Data, fullImage.Description)) viewer.Run();
	}

	private void OnEditorImageChanged(object sender, ImageSelectedArgs e)
	{
		thumbnail = e.Thumbnail;
		fullImage = e.FullImage;
		RebuildImageButton();
	}

	private void OnEditorVisibilityChanged(object sender, EventArgs e)
	{
		Visible = imageEditor.Visible;
	}

	private void OnImageButtonAdded(object sender, ImageSelectedArgs e)
	{
		if (imageEditor == null) return;
		notebook.CurrentPage = imageEditor.Index;
		imageEditor.OnImageAdded(sender, e);
	}
}
