/*
 * Location editor page that manages a location's images through the shared entity image widget,
 * storing and loading them via LocationImage for the location last passed to Load. A check button
 * bound to an add-in setting toggles the page's visibility and notifies toggled subscribers.
 * CommitChanges saves through the base widget and records a feedback event only when saving
 * succeeds.
 */
using System;
using System.Linq;
using Mono.Addins;
using Warehouse.AdvancedOperations.Business;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Presentation.Widgets;

[Extension(Path = "/Warehouse/Presentation/EditNewLocationPage")]
sealed class LocationImagesPage : EntityImagesWidget<Location>, IEditNewLocationPage
{
    long locationId;
    readonly Gtk.CheckButton menageSMIImagesCheckButton;
    EventHandler toggled;

    public LocationImagesPage()
    {
        menageSMIImagesCheckButton = new Gtk.CheckButton(Translator.GetString("MenageSMIImages"));
        menageSMIImagesCheckButton.Show();

        // The initial check state and the page's visibility both follow the persisted setting.
        this.menageSMIImagesCheckButton.Active = Warehouse.AdvancedOperations.Business.Configuration.Addin.ShowInLocationImages;
        this.menageSMIImagesCheckButton.Toggled += this.MenageSmiCheckButton_Toggled;
        this.Visible = Warehouse.AdvancedOperations.Business.Configuration.Addin.ShowInLocationImages;
    }

    public void AddToggledHandler(EventHandler handler) => this.toggled += handler;

    public void RemoveToggledHandler(EventHandler handler) => this.toggled -= handler;

    public Gtk.Widget PageLabel => new Gtk.Label(Translator.GetString("SMISmImages"));

    public Gtk.Widget VisibilityWidget => menageSMIImagesCheckButton;

    public int Priority => 1;

    int index;
    public int Index { get => index; set => index = value; }

    void MenageSmiCheckButton_Toggled(object sender, System.EventArgs e)
    {
        // Persists the new state, syncs visibility, then raises toggled with null event args.
        Warehouse.AdvancedOperations.Business.Configuration.Addin.ShowInLocationImages = this.menageSMIImagesCheckButton.Active;
        this.Visible = this.menageSMIImagesCheckButton.Active;

        this.toggled?.Invoke(this, null);
    }

    /// <summary>
    /// Has to run before the image overrides below, which all use the location id stored here.
    /// </summary>
    public void Load(Location entity)
    {
        this.locationId = entity.Id;
        this.SetImages(LocationImage.GetAll(this.locationId, true).Cast<IEntityImage>().ToList());
    }

    protected override IEntityImage GetOrLoadThumbnail(int index, bool isModified) => LocationImage.Cache.Get(this.locationId, index, isModified);

    /// <summary>
    /// New images are tied to the location id stored by Load.
    /// </summary>
    protected override IEntityImage CreateImage() => new LocationImage { LocationId = this.locationId };

    protected override void DeleteImage(long itemId) => LocationImage.Delete(itemId);

    protected override void UpdatePrimaryBaseImage(int newIndex) => LocationImage.Reorder(this.locationId, newIndex);

    public void CommitChanges(Location entity)
    {
        // Feedback is tracked only when Save reports success.
        if (this.Save(entity))
            BusinessDomain.FeedbackProvider.TrackEvent(BusinessDomainAddinConstants.FeedbackEventSmiImages, "MenageSMIImages", BusinessDomainAddinConstants.FeedbackEventEdited);
    }

    /// <summary>
    /// Returns true only when a license consumer exists with Valid status; otherwise it shows a
    /// license error dialog and returns false.
    /// </summary>
    protected override bool HasPendingChanges()
    {
        var licenseConsumer = LicenseStatusConsumer.GetInstance();

        if (licenseConsumer != null && licenseConsumer.Status == LicenseConsumerStatus.Valid)
            return true;

        LicenseManager.ShowErrorDialog(Translator.GetString("ErrorSMIIntegrationNotValid"));

        return false;
    }
}
