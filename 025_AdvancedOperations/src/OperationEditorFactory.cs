/*
 * Editor factory for adjustment-decrease operations that builds a PageSix for a header id, guarded
 * by the same restriction key that CanEditOperation checks.
 */
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;
[Mono.Addins.Extension("/Warehouse/Presentation/OperationEditor")]
internal sealed class OperationEditorFactory : IOperationEditor
{
	public OperationType SupportedType
	{
		get { return OperationType.AdjustmentDecrease; }
	}

	public bool CanEditOperation(long operationId)
	{
		return BusinessDomain.RestrictionTree.HasAccess(StringResolver.ResolveString(-1290949338));
	}

	public WbpOperationBase GetEditorPage(object operationHeaderId)
	{
		if (!BusinessDomain.RestrictionTree.HasAccess(StringResolver.ResolveString(-1290949338)))
			return null;

		try
		{
			// The header id is unboxed to long, so it must be a boxed long. An operation that
			// cannot be found yields null instead of an exception.
			return new PageSix((long)operationHeaderId);
		}
		catch (OperationNotFoundException)
		{
			return null;
		}
	}
}
