/*
 * Specializes the generic operation chooser for purchase orders. It loads them through
 * PurchaseOrder.GetAll with the base filter and shows the partner column as Supplier. It also
 * supplies purchase-order titles, icons, help key, edit permission and annul prompts. Preview
 * visibility is kept in the add-in configuration.
 */
using System;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Preview;
using Configuration = Warehouse.AdvancedOperations.Business.Configuration;
using Image = Gtk.Image;

internal sealed class PurchaseOrderChooseDialog : ChooseOperation<PurchaseOrder>
{
    public PurchaseOrderChooseDialog(DocumentChoiceType choiceType) : base(choiceType, OperationType.PurchaseOrder)
    {

    }

    public override string HelpFile
    {
        get
        {
            return "ChoosePurchaseOrders";
        }
    }

    public override string EditPermissionKey
    {
        get
        {
            return "OP_PURCHASEORDER_EDIT";
        }
    }

    /// <summary>
    /// Each DocumentChoiceType value formats into a distinct key, so saved query state is kept
    /// separately for each choice type.
    /// </summary>
    protected override string GetQueryStateKey(DocumentChoiceType value)
    {
        return string.Format("ChoosePurchaseOrder_{0}_Form", value);
    }

    protected override Image GetSmallIcon()
    {
        return FormHelper.LoadLocalImage("purchaseorder16.png");
    }

    protected override Image GetIcon()
    {
        return FormHelper.LoadLocalImage("purchaseorder22.png");
    }

    protected override void InitializeFormStrings()
    {
        base.InitializeFormStrings();

        dlgChoose.Title = Translator.GetString("PurchaseOrdersChoosingTitle");
    }

    protected override void GetEntities()
    {
        // The list is assigned before base.GetEntities runs so the base works on it. Partner is
        // added to the filter properties afterwards.
        entities = PurchaseOrder.GetAll(GetFilter());
        base.GetEntities();
        entities.FilterProperties.Add("Partner");
    }

    protected override void AddPartnerColumn(ColumnController columnController)
    {
        // Relative width 0.2 with a 70 minimum, bound to the Partner property under a Supplier
        // heading.
        columnController.Add(new Column(Translator.GetString("Supplier"), "Partner", 0.2, "Partner")
        { MinWidth = 70 });
    }

    protected override void btnOK_Clicked(object sender, EventArgs e)
    {
        // With nothing selected, OK returns without calling the base handler.
        if (SelectedItem == null)
        {
            return;
        }

        base.btnOK_Clicked(sender, e);
    }

    protected override string GetAnnulTitle()
    {
        return Translator.GetString("AnnulPurchaseOrderTitle");
    }

    protected override string GetAnnulQuestion()
    {
        return Translator.GetString("AnnulPurchaseOrderConfirmation");
    }

    protected override string GetAnnulMultipleTitle()
    {
        return Translator.GetString("AnnulMultiplePurchaseOrderLabel");
    }

    protected override string GetAnnulMultipleQuestion(int count)
    {
        // The number of selected orders fills the placeholder in the translated question.
        return string.Format(Translator.GetString("AnnulMultiplePurchaseOrderQuestion"), count);
    }

    protected override bool GetPreviewVisible()
    {
        // The preview flag is shared through configuration, so toggling it in one instance affects
        // later ones.
        return Configuration.Addin.ShowPurchaseOrderPreview;
    }

    protected override void SetPreviewVisible(bool value)
    {
        Configuration.Addin.ShowPurchaseOrderPreview = value;
    }

    protected override PreviewOperation GetPreviewWidget()
    {
        return new PurchaseOrderPreview();
    }
}
