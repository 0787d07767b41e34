/*
 * A dialog, built on InvoiceDialogBase, that previews or builds an invoice from sales, purchases
 * or an existing invoice. Each constructor passes the base the invoice, its source operations and
 * a preview flag, then runs InitializeDialog. The overrides choose the title, the help page and
 * whether sales may be added, based on the preview sub-dialog, the operations present and the
 * document type. Finalizing depends on license status, and a one-time risk warning appears when
 * the form initializes.
 */
using System.Collections.Generic;
using System.Linq;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;

internal sealed class InvoiceDialog : InvoiceDialogBase
{
    public InvoiceDialog(params Sale[] sales)
        : base(new Invoice(sales), sales, false)
    {
        InitializeDialog();
    }

    public InvoiceDialog(InvoiceBase invoice, IEnumerable<Operation> invoiceOperations = null)
        : base(invoice, invoiceOperations, false)
    {
        InitializeDialog();
    }

    public InvoiceDialog(params Purchase[] purchases)
        : base(new Invoice(purchases), purchases, false)
    {
        InitializeDialog();
    }

    public InvoiceDialog(Invoice invoice)
        : base(invoice, null, false)
    {
        InitializeDialog();
    }

    public InvoiceDialog(Invoice invoice, bool preview)
        : base(invoice, null, preview)
    {
        InitializeDialog();
    }

    public override string HelpFile
    {
        get { return InvoicePreviewDialog == null ? "Add_Operation_At_Cost_dialog.htm" : "Preview_Invoice_dialog.htm"; }
    }

    protected override bool MainStartImpl
    {
        get { return InvoicePreviewDialog != null; }
    }

    protected override bool HasOperations
    {
        // Preview-only mode counts as having operations even when the operation list is empty.
        get { return operations.Count > 0 || previewOnly; }
    }

    protected override bool CanAddSales
    {
        // Sales cannot be added once any purchase is attached or once the document itself is a
        // purchase.
        get { return !operations.OfType<Purchase>().Any() && document.OperationType != OperationType.Purchase; }
    }

    protected override bool HasSales
    {
        get { return operations.OfType<Sale>().Any(); }
    }

    protected override void InitializeForm()
    {
        base.InitializeForm();
        InitializeCustom();
    }

    protected override Gtk.Image LoadTitleImage()
    {
        return FormHelper.LoadLocalImage("Images.preview_operation.png");
    }

    protected override void UpdateTitle()
    {
        // Preview-only takes priority. With operations, the add-at-cost title is used only when
        // there is no preview sub-dialog and no sale, sales order or booking; otherwise the
        // invoice-preview title is used. With no operations, the new-operation title is used.
        if (previewOnly) DialogControl.Title = Translator.GetString("preview_operation.dialog.title");
        else if (HasOperations) DialogControl.Title = InvoicePreviewDialog == null && (operations == null || !operations.Any(operation => operation is Sale || operation is SalesOrder || operation.OperationType == OperationType.Booking)) ? Translator.GetString("add_operation_at_cost.dialog.title") : Translator.GetString("preview_invoice.dialog.title");
        else DialogControl.Title = Translator.GetString("new_operation.dialog.title");
    }

    protected override string GetDialogName()
    {
        return Translator.GetString("preview_operation.main_tool_tip");
    }

    private static void InitializeCustom()
    {
        // Skips the warning when feature flag 17 is already set or the license is in Test status;
        // otherwise it shows the risk message and sets flag 17, so the next check returns early.
        if (LicenseStatusConsumer.GetFeatureFlag17() || LicenseStatusConsumer.GetInstance()?.Status == LicenseConsumerStatus.Test) return;
        LicenseManager.ShowErrorDialog(Translator.GetString("invoice_adding_risk_message"));
        LicenseStatusConsumer.SetFeatureFlag17(true);
    }

    protected override bool ConfirmFinalize(FinalizeAction action)
    {
        var license = LicenseStatusConsumer.GetInstance();
        // Print-twice finalization is refused unless a license exists with Test status; other
        // actions pass through to tracking and the base check.
        if (license == null || license.Status != LicenseConsumerStatus.Test)
        {
            if (action == FinalizeAction.PrintTwice)
            {
                LicenseManager.ShowErrorDialog(Translator.GetString("pos_payment.pro_feature.message"));
                return false;
            }
        }

        // Feedback tracking separates a print-twice finalize from an ordinary one, except in
        // preview-only mode, where the plain event is sent.
        if (previewOnly) BusinessDomain.FeedbackProvider.TrackEvent("preview_operation_dialog", "preview_operation.main_button", null);
        else BusinessDomain.FeedbackProvider.TrackEvent("preview_operation_dialog",
            action == FinalizeAction.PrintTwice ? "preview_operation.main_button.with_print_twice_option" : "preview_operation.main_button", null);
        return base.ConfirmFinalize(action);
    }
}
