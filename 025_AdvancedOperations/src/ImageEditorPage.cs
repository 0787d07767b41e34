/*
 * A user-edit page that manages a user's images. Load records the user id and fills the image
 * list. The base widget's thumbnail, create, delete and reorder hooks all use that id, so Load
 * must run before them. A checkbox shows or hides the page and stores the choice in the shared
 * Addin.ShowInUserImages setting. CommitChanges saves the images and records a feedback event only
 * when the save succeeds.
 */
using System;
using System.Linq;

using Gtk;

using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using static Warehouse.AdvancedOperations.Business.Configuration;
using Warehouse.Presentation;
using Warehouse.Presentation.Widgets;

[Mono.Addins.Extension("/Warehouse/Presentation/EditNewUserPage")]
internal sealed class ImageEditorPage 
	: EntityImagesWidget<User>, IEditNewUserPage
{
	/// <summary>
	/// Zero until Load runs. Every UserImage call in this class keys on it.
	/// </summary>
	private long userId;

	private readonly CheckButton chkVisibility;
	private EventHandler WidgetEnabledStateChanged;
	private int index;

	public ImageEditorPage()
	{
		chkVisibility = new CheckButton(Translator.GetString("_Show In Proforma Invoices"));
		chkVisibility.Show();

		// The checkbox and the page's visibility both start from the shared setting, so a choice
		// made earlier carries over to new pages.
		chkVisibility.Active = Addin.ShowInUserImages;
		chkVisibility.Toggled += ChkVisibilityOnToggled;

		Visible = Addin.ShowInUserImages;
	}

	public void AddVisibilityChanged(EventHandler o)
	{
		WidgetEnabledStateChanged += o;
	}

	public void RemoveVisibilityChanged(EventHandler o)
	{
		WidgetEnabledStateChanged -= o;
	}

	public Widget PageLabel
	{
		get { return new Label(Translator.GetString("Proforma Invoice Image")); }
	}

	public Widget VisibilityWidget
	{
		get { return chkVisibility; }
	}

	public int Priority
	{
		get { return 1; }
	}

	public int Index
	{
		get { return index; }
		set { index = value; }
	}

	/// <summary>
	/// Writes the choice back to the shared setting before notifying subscribers. The subscribers
	/// get null event arguments.
	/// </summary>
	private void ChkVisibilityOnToggled(object o, EventArgs eventArgs)
	{
		Addin.ShowInUserImages = chkVisibility.Active;
		Visible = chkVisibility.Active;

		WidgetEnabledStateChanged?.Invoke(this, null);
	}

	public void Load(User o)
	{
		userId = o.Id;

		SetImages(
			UserImage.GetAll(userId, true)
				.Cast<IEntityImage>()
				.ToList()
		);
	}

	protected override IEntityImage GetOrLoadThumbnail(int index, bool preview)
	{
		return UserImage.Cache.Get(userId, index, preview);
	}

	protected override IEntityImage CreateImage()
	{
		return new UserImage
		{
			UserId = userId
		};
	}

	protected override void DeleteImage(long id)
	{
		UserImage.Delete(id);
	}

	protected override void UpdatePrimaryBaseImage(int index)
	{
		UserImage.Reorder(userId, index);
	}

	public void CommitChanges(User o)
	{
		// When Save returns false, the method returns early and no tracking event is sent.
		if (!Save(o))
			return;

		BusinessDomain.FeedbackProvider.TrackEvent("user_images", "proforma_invoice_enabled", "user_edit");
	}

	protected override bool HasPendingChanges()
	{
		// Returns true only while the license consumer exists and is active. Otherwise it shows an
		// error dialog and returns false.
		var consumer = LicenseStatusConsumer.GetInstance();

		if (consumer != null && consumer.Status == LicenseConsumerStatus.Active)
			return true;

		LicenseManager.ShowErrorDialog(Translator.GetString("This version of the application doesn't support proforma invoice images management!"));

		return false;
	}
}
