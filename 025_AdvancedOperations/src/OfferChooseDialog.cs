/*
 * Specializes the generic operation chooser for offers. It loads offers through Offer.GetAll with
 * the dialog's filter, adds a partner column and makes the same partner property filterable. It
 * also supplies offer-specific strings, icons, a help file, a permission key and a preview widget.
 * Preview visibility is read from and written to the add-in configuration rather than kept in the
 * dialog. OK does nothing while no row is selected.
 */
using System;
using Warehouse.Business;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Preview;
using Warehouse.AdvancedOperations.Business.Operations;

internal sealed class OfferChooseDialog : ChooseOperation<Offer>
{
    public OfferChooseDialog(DocumentChoiceType choiceType)
        : base(choiceType, OperationType.Offer)
    {
    }

    public override string HelpFile
    {
        get { return StringResolver.ResolveString(-1290948918); }
    }

    public override string EditPermissionKey
    {
        get { return StringResolver.ResolveString(-1290948911); }
    }

    /// <summary>
    /// The choice type is formatted into a resolved pattern, so the saved query state key varies
    /// with the choice type.
    /// </summary>
    protected override string GetQueryStateKey(DocumentChoiceType choiceType)
    {
        return string.Format(StringResolver.ResolveString(-1290949063), choiceType);
    }

    protected override Gtk.Image GetSmallIcon()
    {
        return FormHelper.LoadLocalImage(StringResolver.ResolveString(-1290949113));
    }

    protected override Gtk.Image GetIcon()
    {
        return FormHelper.LoadLocalImage(StringResolver.ResolveString(-1290949044));
    }

    protected override void InitializeFormStrings()
    {
        base.InitializeFormStrings();
        // Runs after the base initialization so this title replaces whatever the base set.
        dlgChoose.Title = Translator.GetString(StringResolver.ResolveString(-1290948679));
    }

    protected override void GetEntities()
    {
        // entities must be assigned before base.GetEntities runs, so the base works on the offer
        // list built with the current filter.
        entities = Offer.GetAll(GetFilter());
        base.GetEntities();
        ((IFilterable)entities).FilterProperties.Add(StringResolver.ResolveString(-1290956436));
    }

    protected override void AddPartnerColumn(ColumnController columnController)
    {
        // That resolved key is passed both as the bound property and as the third argument;
        // MinWidth keeps the column at least 70 wide regardless of the 0.2 value.
        columnController.Add(new Column(Translator.GetString(StringResolver.ResolveString(-1290956418)), StringResolver.ResolveString(-1290956436), 0.2, StringResolver.ResolveString(-1290956436)) { MinWidth = 70 });
    }

    protected override void btnOK_Clicked(object sender, EventArgs e)
    {
        // Without a selection this returns before the base handler runs, so no empty choice is
        // passed on.
        if (SelectedItem == null)
            return;

        base.btnOK_Clicked(sender, e);
    }

    protected override string GetAnnulTitle()
    {
        return Translator.GetString(StringResolver.ResolveString(-1290948705));
    }

    protected override string GetAnnulQuestion()
    {
        return Translator.GetString(StringResolver.ResolveString(-1290948631));
    }

    protected override string GetAnnulMultipleTitle()
    {
        return Translator.GetString(StringResolver.ResolveString(-1290948646));
    }

    protected override string GetAnnulMultipleQuestion(int count)
    {
        // The count fills the translated pattern, for example 3 when three offers are marked for
        // annulment.
        return string.Format(Translator.GetString(StringResolver.ResolveString(-1290948827)), count);
    }

    protected override bool GetPreviewVisible()
    {
        // The getter and setter share one configuration flag, so toggling the preview here changes
        // what the next chooser opens with.
        return Warehouse.AdvancedOperations.Business.Configuration.Addin.ShowOfferPreview;
    }

    protected override void SetPreviewVisible(bool visible)
    {
        Warehouse.AdvancedOperations.Business.Configuration.Addin.ShowOfferPreview = visible;
    }

    protected override PreviewOperation GetPreviewWidget()
    {
        return new OfferPreview();
    }
}
