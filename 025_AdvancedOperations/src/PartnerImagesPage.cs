/*
 * Adds a partner-images tab to the partner edit dialog, reusing the generic entity image widget
 * for partner images. Load records the partner id that image creation, thumbnail lookup and
 * reordering then use, so it must run before them; CommitChanges saves and reports success. A
 * check button, stored in the add-in configuration, shows or hides the page and notifies the
 * registered visibility handlers.
 */
using System;
using System.Linq;
using Gtk;
using Warehouse.Component;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Presentation.Widgets;
using Warehouse.Presentation;
using Mono.Addins;

[Extension("/Warehouse/Presentation/EditNewPartnerPage")]
internal sealed class PartnerImagesPage : EntityImagesWidget<Partner>, IEditNewPartnerPage
{
    long ownerId;
    readonly CheckButton showImages;
    EventHandler showImagesClick;
    #region IEditNewPartnerPage Members

    public void AddVisibilityChangedHandler(EventHandler onCheckClicked)
    {
        // Retries the combine until no other thread has changed showImagesClick between the read
        // and the swap, so a handler added at the same time is not lost.
        var imgCh = showImagesClick;
        EventHandler nop;
        do {
            nop = imgCh;
            var newPageDataLoaded = (EventHandler)Delegate.Combine(nop, onCheckClicked);
            imgCh = System.Threading.Interlocked.CompareExchange(ref showImagesClick, newPageDataLoaded, nop);
        } while (imgCh != nop);
    }

    public void RemoveVisibilityChangedHandler(EventHandler onCheckClicked)
    {

        // Same retry loop as the add method, removing the handler instead.
        var imgCh = showImagesClick;
        EventHandler nop;
        do {
            nop = imgCh;
            var newPageDataLoaded = (EventHandler)Delegate.Remove(nop, onCheckClicked);
            imgCh = System.Threading.Interlocked.CompareExchange(ref showImagesClick, newPageDataLoaded, nop);
        } while (imgCh != nop);
    }


    public PartnerImagesPage ()
    {
		showImages = new CheckButton(Translator.GetString("partnerImages"))
		{ Visible = true, Active=Warehouse.AdvancedOperations.Business.Configuration.Addin.ShowInPartnerImages };
		// Each toggle saves the setting, shows or hides this page, then raises the handlers with
		// null event args.
		showImages.Toggled += delegate
		{
			Warehouse.AdvancedOperations.Business.Configuration.Addin.ShowInPartnerImages = showImages.Active;
			Visible = showImages.Active;
			if (showImagesClick!=null)
				showImagesClick(this, null);
		};
		Visible = Warehouse.AdvancedOperations.Business.Configuration.Addin.ShowInPartnerImages;
	}

	public Gtk.Widget PageLabel {
		get {
			return new Label(Translator.GetString("ownerPhoto"));
		}
	}

	public Gtk.Widget VisibilityWidget {
		get {
			return showImages;
		}
	}

	public int Priority {
		get {
			return 1;
		}
	}

	public int Index { get; set; }

	public void Load (Warehouse.Business.Entities.Partner p)
	{
		ownerId = p.Id;
		// The list is cast to the widget's IEntityImage type before it is handed on.
		SetImages (PartnerImage.GetAll (ownerId, true).Cast<IEntityImage> ().ToList ());
	}

	protected override IEntityImage CreateImage()
	{
		return new PartnerImage { PartnerId = ownerId };
	}

	protected override IEntityImage GetOrLoadThumbnail(int index, bool getFullImage)
	{
		// Thumbnails come from the shared cache, keyed by owner id and index.
		return PartnerImage.Cache.Get(ownerId, index, getFullImage);
	}

	protected override void DeleteImage(long imgId)
	{
		PartnerImage.Delete(imgId);
	}

	protected override void UpdatePrimaryBaseImage(int index)
	{
		PartnerImage.Reorder(ownerId, index);
	}

	public void CommitChanges (Warehouse.Business.Entities.Partner p)
	{
		// The feedback event is tracked only when Save reports success.
		if (Save (p))
			Warehouse.Business.BusinessDomain.FeedbackProvider.TrackEvent("Save data", "Partner photo", "Added");
	}

	protected override bool HasPendingChanges()
	{
		// Returns true only for an authorised license; any other status, or no instance, shows the
		// error dialog and returns false.
		var license = LicenseStatusConsumer.GetInstance ();
		if (license != null && license.Status == LicenseConsumerStatus.Authorised)
			return true;
		LicenseManager.ShowErrorDialog (Translator.GetString("Insert image available only for Obratec Pro or Obratec Liste users"));
		return false;
	}

	#endregion
}
