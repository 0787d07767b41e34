using Mono.Addins;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;

/// <summary>
///     Provides methods for editing sales order operations.
/// </summary>
[Extension("/Warehouse/Presentation/OperationEditor")]
internal sealed class SalesOrderEditorProvider
    : IOperationEditor
{
    /// <summary>
    ///     The type of operations supported.
    /// </summary>
    public OperationType SupportedType => OperationType.SalesOrder;

    /// <summary>
    ///     Determines whether an operation with the given id can be edited.
    /// </summary>
    /// <param name="id">The id of the operation.</param>
    /// <returns>
    ///     true if the operation can be edited, otherwise false.
    /// </returns>
    public bool CanEditOperation(long id)
    {
        // Only the access right is checked; the id is not used here, and invoiced orders are
        // handled later in GetEditorPage.
        return BusinessDomain.RestrictionTree.HasAccess(StringResolver.ResolveString(-1290944950));
    }

    /// <summary>
    ///     Gets the page for editing the operation.
    /// </summary>
    /// <param name="operationId">The id of the operation.</param>
    public WbpOperationBase GetEditorPage(object operationId)
    {
        if (!BusinessDomain.RestrictionTree.HasAccess(StringResolver.ResolveString(-1290944950)))
        {
            return null;
        }

        // Throws if operationId is not a boxed long.
        long id = (long)operationId;

        SalesOrder order = SalesOrder.GetById(id);

        if (order == null)
        {
            return null;
        }

        System.Collections.Generic.List<Warehouse.Business.Documents.DocumentDescription> documents = order.GetAllChildDocuments(true);

        // An order with no child documents opens for normal editing; a null return means no page
        // is shown.
        if (documents.Count == 0)
        {
            try
            {
                return new SalesOrderPage(id);
            }
            catch (OperationNotFoundException)
            {
                return null;
            }
        }

        bool reopenInWindow = false;
        // With child documents the user is told of the first one and decides through
        // reopenInWindow whether to view the order.
        FormHelper.ShowMessageHasInvoice(
            order,
            documents[0].Number,
            null,
            ref reopenInWindow,
            false,
            default(DocumentChoiceType),
            FormHelper.LoadLocalImage(StringResolver.ResolveString(-1290944587)).Pixbuf);

        if (!reopenInWindow)
        {
            return null;
        }

        try
        {
            // An order that already has documents is only ever opened read-only.
            return new SalesOrderPage(id).SetReadOnly(true);
        }
        catch (OperationNotFoundException)
        {
            return null;
        }
    }
}
