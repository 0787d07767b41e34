/*
 * Supplies the edit page for Waste operations, but only to users who hold the consignment-return
 * operations access key.
 */
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Presentation;
using static Warehouse.AdvancedOperations.Business.Configuration;
using Warehouse.Data;
using Warehouse.Business.Operations;

[Mono.Addins.Extension("/Warehouse/Presentation/OperationEditor")]
class OperationEditorProvider3 : IOperationEditor
{
    public OperationType SupportedType => OperationType.Waste;

    public bool CanEditOperation(long id)
    {
        return BusinessDomain.RestrictionTree.HasAccess(Warehouse.Business.AccessKeys.OperationsConsignmentReturn);
    }

    public WbpOperationBase GetEditorPage(object id)
    {
        if(!BusinessDomain.RestrictionTree.HasAccess(Warehouse.Business.AccessKeys.OperationsConsignmentReturn))
            return null;
        try
        {
            return new OperationEditPage((long)id);
        }
        catch(OperationNotFoundException)
        {
            return null;
        }
    }
}
