/*
 * Opens warranty card operations in a WarrantyCardPage. Access is gated by the user's debit note
 * right, checked both when asked whether editing is possible and again when building the page. An
 * id that matches no operation yields no page rather than an exception.
 */
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;

[Mono.Addins.Extension("/Warehouse/Presentation/OperationEditor")]
internal sealed class DefaultOperationEditor : IOperationEditor
{

    #region Constructors

    public DefaultOperationEditor()
    {
    }

    #endregion

    #region IOperationEditor Members

    public OperationType SupportedType
    {
        get { return OperationType.WarrantyCard; }
    }

    public bool CanEditOperation(long id)
    {
        return BusinessDomain.RestrictionTree.HasAccess(Warehouse.AdvancedOperations.Resources.Strings.DebitNote);
    }

    public WbpOperationBase GetEditorPage(object o)
    {
        if (!BusinessDomain.RestrictionTree.HasAccess(Warehouse.AdvancedOperations.Resources.Strings.DebitNote))
            return null;

        try
        {
            // The argument must be a boxed long id.
            return new WarrantyCardPage((long)o);
        }
        catch (OperationNotFoundException)
        {
            return null;
        }

    }

    #endregion
}
