/*
 * Opens consignment operations for editing, but only for users with consignment access. If no
 * invoice has been recorded for the consignment, a normal editable page is built. Otherwise the
 * user is warned about the invoice, and the cancel flag set by that warning decides between a
 * read-only page and no page at all.
 */
using static Warehouse.AdvancedOperations.Business.Configuration;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.AdvancedOperations.Resources;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;

[Mono.Addins.Extension("/Warehouse/Presentation/OperationEditor")]
internal sealed class ConsignmentOperationEditor : IOperationEditor
{

    #region Constructors

    public ConsignmentOperationEditor()
    {
    }

    #endregion

    #region IOperationEditor Members

    public OperationType SupportedType
    {
        get { return OperationType.Consignment; }
    }

    public bool CanEditOperation(long id)
    {
        return BusinessDomain.RestrictionTree.HasAccess(Warehouse.AdvancedOperations.Resources.Strings.Consignment);
    }

    public WbpOperationBase GetEditorPage(object o)
    {
        if (!BusinessDomain.RestrictionTree.HasAccess(Warehouse.AdvancedOperations.Resources.Strings.Consignment))
            return null;

        // The argument must be a boxed long operation id; any other type makes this cast throw.
        var id = (long) o;

        var invoiceId = DataProviderExtender.GetLastConsignmentInvoiceNumber(id);

        // Zero or a negative number means no invoice number was found for this consignment, so
        // editing is unrestricted.
        if (invoiceId <= 0)
        {
            try
            {
                return new ConsignmentPage(id);
            }
            catch (OperationNotFoundException)
            {
                return null;
            }
        }

        var op = Consignment.GetById(id);
        bool cancel = false;
        // The message helper sets the cancel flag by ref. Only when it comes back true is a page
        // returned, and that page is read-only.
        FormHelper.ShowMessageHasInvoice(op, InvoiceBase.GetFormattedDocumentNumber(invoiceId), "Delivery note", ref cancel, false);
        if (cancel)
        {
            try
            {
                return new ConsignmentPage(id).SetReadOnly(true);
            }
            catch (OperationNotFoundException)
            {
                return null;
            }
        }

        // Reached when the cancel flag stays false, so no editor page is opened.
        return null;
    }

    #endregion
}
