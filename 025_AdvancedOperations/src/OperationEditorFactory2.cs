/*
 * Registers through Mono.Addins as the editor for Booking operations and gates both the edit check
 * and page creation on the "AD_WarrantyCard_Create" permission.
 */
using Mono.Addins;

using Warehouse.Presentation;

using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Data;

[Extension("/Warehouse/Presentation/OperationEditor")]
internal sealed class OperationEditorFactory2 : IOperationEditor
{
	public OperationEditorFactory2()
	{
	}

	public OperationType SupportedType
	{
		get { return OperationType.Booking; }
	}

	public bool CanEditOperation(long id)
	{
		return BusinessDomain.RestrictionTree.HasAccess("AD_WarrantyCard_Create");
	}

	/// <summary>
	/// The id must be a boxed long, or the cast throws. It returns null both without permission and
	/// when the booking page reports that the operation is not found.
	/// </summary>
	public WbpOperationBase GetEditorPage(object id)
	{
		if (!BusinessDomain.RestrictionTree.HasAccess("AD_WarrantyCard_Create"))
		{
			return null;
		}

		try
		{
			return new BookingOperationPage((long)id);
		}
		catch (OperationNotFoundException)
		{
			return null;
		}
	}
}
