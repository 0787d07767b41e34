/*
 * Adds an "Item images" tab to the item edit dialog through a Mono.Addins extension, reusing the
 * generic entity images widget. Load records the item id and fills the widget from
 * ItemImage.GetAll. The thumbnail, create, delete and reorder overrides all use that stored id, so
 * Load must run before them. A check button, exposed as VisibilityWidget, toggles whether the page
 * is shown, persists that choice and notifies subscribers. Editing several items at once and
 * template groups are not supported.
 */
using System;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Data;
using static Warehouse.AdvancedOperations.Business.Configuration;
using Item = Warehouse.Business.Entities.Item;

[Mono.Addins.Extension("/Warehouse/Presentation/EditNewItemPage")]
internal sealed class ItemImagesEditPage : EntityImagesWidget<Item>, Warehouse.Presentation.Widgets.IEditNewItemPage
{
	/// <summary>
	/// Set by Load; it stays 0 until then.
	/// </summary>
	private long itemId;
	private readonly CheckButton checkButton;
	/// <summary>
	/// Multicast delegate built up by AddVisibilityChanged and RemoveVisibilityChanged. Removing a
	/// handler that was never added leaves it unchanged.
	/// </summary>
	private EventHandler visibilityChanged;
	private int index;

	public ItemImagesEditPage()
		: base()
	{
		this.checkButton = new CheckButton(Translator.GetString("Show item images by default"));
		this.checkButton.Show();
		// The button state and the page visibility both start from the same persisted setting, so
		// they stay in step.
		this.checkButton.Active = Addin.ShowInItemImages;
		this.checkButton.Toggled += OnCheckButtonVisibleOnToggled;
		Visible = Addin.ShowInItemImages;
	}

	public void AddVisibilityChanged(EventHandler visibilityChanged)
	{
		this.visibilityChanged = (EventHandler)Delegate.Combine(this.visibilityChanged, visibilityChanged);
	}

	public void RemoveVisibilityChanged(EventHandler visibilityChanged)
	{
		this.visibilityChanged = (EventHandler)Delegate.Remove(this.visibilityChanged, visibilityChanged);
	}

	public Gtk.Widget PageLabel => new Gtk.Label(Translator.GetString("Item images"));

	public Widget VisibilityWidget => checkButton;

	public int Priority => 6;

	public int Index { set => index = value; get => index; }

	public bool HandlesEnterKeyPress => false;

	public bool SupportsMultiple => false;

	private void OnCheckButtonVisibleOnToggled(object sender, EventArgs e)
	{
		Addin.ShowInItemImages = checkButton.Active;
		Visible = checkButton.Active;

		// Subscribers receive this page as sender and null event args.
		visibilityChanged?.Invoke(this, null);
	}

	public bool SupportsGroupType(GroupType groupType)
	{
		// Only Template returns false; every other group type accepts the page.
		switch (groupType)
		{
			case GroupType.Template:
				return false;
		}

		return true;
	}

	public void Load(Item entity)
	{
		itemId = entity.Id;
		SetImages(
			ItemImage.GetAll(itemId, true)
				.Cast<IEntityImage>()
				.ToList());
	}

	public void LoadMultiple(Item[] entities)
	{
		throw new NotSupportedException();
	}

	protected override IEntityImage GetOrLoadThumbnail(int imageNumber, bool cropWhenLoading)
	{
		return ItemImage.Cache.Get(itemId, imageNumber, cropWhenLoading);
	}

	protected override IEntityImage CreateImage()
	{
		return new ItemImage
		{
			ItemId = itemId
		};
	}

	protected override void DeleteImage(long id)
	{
		ItemImage.Delete(id);
	}

	protected override void UpdatePrimaryBaseImage(int imageNumber)
	{
		ItemImage.Reorder(itemId, imageNumber);
	}

	/// <summary>
	/// The feedback event is tracked only when Save returns true.
	/// </summary>
	public void CommitChanges(Item entity)
	{
		if (Save(entity))
		{
			BusinessDomain.FeedbackProvider.TrackEvent(
				"FeedbackCategory",
				"Home | NewItemPage | adding saved with images",
				"New item page -> images used except main image");
		}
	}

	public void CommitMultiple(Item[] entities)
	{
		throw new NotSupportedException();
	}

	/// <summary>
	/// Returns true only for a non-null license status of Limited. In any other case it shows the
	/// error dialog and returns false.
	/// </summary>
	protected override bool HasPendingChanges()
	{
		var edition = LicenseStatusConsumer.GetInstance();
		if (edition != null && edition.Status == LicenseConsumerStatus.Limited)
		{
			return true;
		}

		LicenseManager.ShowErrorDialog(
			Translator.GetString(
				"The maximum number of images is restricted to match number of items. Please purchase the Complete Edition."));
		return false;
	}
}
