/*
 * Dialog for choosing sales orders, built on ChooseOperation. It supplies the sales-order icons,
 * strings, help page, permission key, preview widget and data query. The OK and Annul buttons
 * first go through CheckMessageInvoice, which can stop the action, or switch to read-only viewing
 * when a selected order already has child documents. The read-only result is copied into the
 * inherited field before the base handler runs.
 */
using System;
using System.Linq;
using static Warehouse.AdvancedOperations.Business.Configuration;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Preview;

sealed class SalesOrderChooser : ChooseOperation<SalesOrder>
{
    public SalesOrderChooser(DocumentChoiceType choiceType) : base(true, choiceType, OperationType.SalesOrder, true)
    {
    }

    public override string HelpFile => "/fop/chooseoperation.html";
    public override string EditPermissionKey => "WarehouseAdvOperAccessSalesOrder";

    protected override string GetQueryStateKey(DocumentChoiceType choiceType)
    {
        // The choice type is part of the key, so each mode keeps its own saved query state. Select
        // mode, for example, uses "ChooseOperation.SalesOrder.Process.Type_Select.State".
        return $"ChooseOperation.SalesOrder.Process.Type_{choiceType}.State";
    }

    protected override Gtk.Image GetSmallIcon()
    {
        return FormHelper.LoadLocalImage("Warehouse.AdvancedOperations.Icons.salesorder_16.png");
    }

    protected override Gtk.Image GetIcon()
    {
        return FormHelper.LoadLocalImage("Warehouse.AdvancedOperations.Icons.back_salesorder_32.png");
    }

    protected override void InitializeFormStrings()
    {
        base.InitializeFormStrings();

        dlgChoose.Title = Translator.GetString(Warehouse.Presentation.Properties.Resources.OperationOutlaySalesOrder);
    }

    protected override void GetEntities()
    {
        DataQuery dq = GetFilter();
        // In AnnulMultiple mode only orders not yet annulled are listed (OperationIsAnnulled
        // equals 0).
        if (choiceType == DocumentChoiceType.AnnulMultiple)
        {
            dq.Filters.Add(new DataFilter(DataFilterLogic.Equals, DataField.OperationIsAnnulled) { Values = new object[] { 0 } });
        }
        entities = SalesOrder.GetAll(dq);
        base.GetEntities();
        // PartnerName is added to the filter properties only after base.GetEntities has run on the
        // freshly loaded entities.
        entities.FilterProperties.Add(nameof(Operation.PartnerName));
    }

    protected override string GetAnnulTitle()
    {
        return Translator.GetString(Warehouse.Presentation.Properties.Resources.AnnulSalesOrderTitle);
    }

    protected override string GetAnnulQuestion()
    {
        return Translator.GetString(Warehouse.Presentation.Properties.Resources.AnnulSalesOrderMessage);
    }

    protected override string GetAnnulMultipleTitle()
    {
        return Translator.GetString(Warehouse.Presentation.Properties.Resources.AnnulSalesOrdersTitle);
    }

    protected override string GetAnnulMultipleQuestion(int count)
    {
        return string.Format(Translator.GetString(Warehouse.Presentation.Properties.Resources.AnnulSalesOrdersMessage), count);
    }

    protected override bool GetPreviewVisible()
    {
        return Addin.ShowSalesOrderPreview;
    }

    protected override void SetPreviewVisible(bool value)
    {
        Addin.ShowSalesOrderPreview = value;
    }

    protected override PreviewOperation GetPreviewWidget()
    {
        return new SalesOrderPreview();
    }

    protected override void AddPartnerColumn(ColumnController controller)
    {
        controller.Add(new Column(Translator.GetString(Translator.Supplier), nameof(Operation.PartnerName), 0.2, nameof(Operation.PartnerName)) { MinWidth = 70 });
    }

    protected override void btnOK_Clicked(object sender, EventArgs e)
    {
        if (SelectedItem == null)
        {
            return;
        }
        // The action stops only when the check fails and no read-only view was granted. A failed
        // check that sets readOnlyView still proceeds, in read-only mode.
        if (!CheckMessageInvoice(false, out bool readOnlyView) && !readOnlyView)
        {
            return;
        }
        this.readOnlyView = readOnlyView;

        base.btnOK_Clicked(sender, e);
    }

    protected override void btnAnnul_Clicked(object sender, EventArgs e)
    {
        if (!CheckMessageInvoice(true, out bool readOnlyView) && !readOnlyView)
        {
            return;
        }
        this.readOnlyView = readOnlyView;

        base.btnAnnul_Clicked(sender, e);
    }

    /// <summary>
    /// Opening an order in Select or Update mode skips all checks. For multiple annulment, all
    /// selected orders must share one main partner: orders whose partners map to main partner ids 4
    /// and 7 give a warning and false. After that, the first selected order with any child document
    /// shows the has-invoice message with that child's number, which may set readOnlyView through
    /// ref, and the method returns false.
    /// </summary>
    private bool CheckMessageInvoice(bool annul, out bool readOnlyView)
    {
        readOnlyView = false;

        if (!annul && (choiceType == DocumentChoiceType.Select || choiceType == DocumentChoiceType.Update))
        {
            return true;
        }

        if (choiceType == DocumentChoiceType.AnnulMultiple)
        {
            if (SelectedItems.Select(x => Partner.GetMainPartnerId(x.PartnerId)).Distinct().Count() > 1)
            {
                MessageError.ShowDialog(Translator.GetString(Warehouse.Presentation.Properties.Resources.AnnulOperationPartner), ErrorSeverity.Warning, null, MessageButtons.Cancel);
                grid.GrabFocus();
                return false;
            }
        }

        foreach (SalesOrder operation in SelectedItems)
        {
            var list = operation.GetAllChildDocuments(true);
            if (list.Count != 0)
            {
                // Only the first order with children is reported, and the loop ends at once.
                FormHelper.ShowMessageHasInvoice(operation, list[0].Number, null, ref readOnlyView, annul, choiceType, GetSmallIcon().Pixbuf);
                return false;
            }
        }
        return true;
    }
}
