/*
 * Specializes the generic operation chooser for purchase returns. It loads them with the dialog's
 * filter, adds a partner column and makes that property filterable. It also supplies
 * return-specific strings, icons, a permission key and a preview widget. It passes two extra true
 * flags to the base constructor and leaves the base OK handling unchanged, so the selection check
 * lives in the base. Preview visibility is stored in the add-in configuration.
 */
using Warehouse.Business;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Preview;
using Warehouse.AdvancedOperations.Business.Operations;

internal sealed class PurchaseReturnChooseDialog : ChooseOperation<PurchaseReturn>
{
    public PurchaseReturnChooseDialog(DocumentChoiceType choiceType)
        : base(true, choiceType, OperationType.PurchaseReturn, true)
    {
    }

    public override string EditPermissionKey
    {
        get { return StringResolver.ResolveString(-1290946851); }
    }

    protected override string GetQueryStateKey(DocumentChoiceType choiceType)
    {
        // Formatting the choice type into the resolved pattern makes the stored query state key
        // depend on the choice type.
        return string.Format(StringResolver.ResolveString(-1290947011), choiceType);
    }

    protected override Gtk.Image GetSmallIcon()
    {
        return FormHelper.LoadLocalImage(StringResolver.ResolveString(-1290947044));
    }

    protected override Gtk.Image GetIcon()
    {
        return FormHelper.LoadLocalImage(StringResolver.ResolveString(-1290947006));
    }

    protected override void InitializeFormStrings()
    {
        base.InitializeFormStrings();
        // Set after the base call so the base initialization cannot overwrite this title.
        dlgChoose.Title = Translator.GetString(StringResolver.ResolveString(-1290946688));
    }

    protected override void GetEntities()
    {
        // The list is assigned first because base.GetEntities works on whatever entities holds at
        // that point.
        entities = PurchaseReturn.GetAll(GetFilter());
        base.GetEntities();
        ((IFilterable)entities).FilterProperties.Add(StringResolver.ResolveString(-1290956436));
    }

    protected override void AddPartnerColumn(ColumnController columnController)
    {
        // The resolved key serves as both the bound property and the third constructor argument;
        // MinWidth is fixed at 70.
        columnController.Add(new Column(Translator.GetString(StringResolver.ResolveString(-1290956418)), StringResolver.ResolveString(-1290956436), 0.2, StringResolver.ResolveString(-1290956436)) { MinWidth = 70 });
    }

    protected override string GetAnnulTitle()
    {
        return Translator.GetString(StringResolver.ResolveString(-1290946567));
    }

    protected override string GetAnnulQuestion()
    {
        return Translator.GetString(StringResolver.ResolveString(-1290946595));
    }

    protected override string GetAnnulMultipleTitle()
    {
        return Translator.GetString(StringResolver.ResolveString(-1290946816));
    }

    protected override string GetAnnulMultipleQuestion(int count)
    {
        // The count is substituted into the translated pattern, so selecting 5 returns yields a
        // question mentioning 5.
        return string.Format(Translator.GetString(StringResolver.ResolveString(-1290946715)), count);
    }

    protected override bool GetPreviewVisible()
    {
        // The getter and setter share one configuration flag, so a toggle in one chooser carries
        // over to the next one opened.
        return Warehouse.AdvancedOperations.Business.Configuration.Addin.ShowReturnsPurchasePreview;
    }

    protected override void SetPreviewVisible(bool visible)
    {
        Warehouse.AdvancedOperations.Business.Configuration.Addin.ShowReturnsPurchasePreview = visible;
    }

    protected override PreviewOperation GetPreviewWidget()
    {
        return new PurchaseReturnPreview();
    }
}
