/*
 * Supplies the editor page for consignment sales to the host's operation editor. Access is checked
 * against the restriction tree first, then the last document number tells whether the sale was
 * already invoiced. An invoiced sale opens read-only, and only after the user confirms in a
 * message; otherwise the page opens editable, and a sale that no longer exists yields null.
 */
using Mono.Addins;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;

[Extension ("/Warehouse/Presentation/OperationEditor")]
sealed class OperationEditorProvider5 : IOperationEditor
{
	public OperationEditorProvider5 ()
	{
	}

	#region IOperationEditor implementation

	public OperationType SupportedType {
		get {
			return OperationType.ConsignmentSale;
		}
	}

	public bool CanEditOperation (long operationId)
	{
		// The operation id is not used; the answer depends only on the current user's access to
		// one restriction key.
		return BusinessDomain.RestrictionTree.HasAccess (StringResolver.ResolveString (-1290964177));
	}

	public WbpOperationBase GetEditorPage (object operationId)
	{
		// Repeated here because the host may ask for the page without calling CanEditOperation
		// first.
		if (!BusinessDomain.RestrictionTree.HasAccess (StringResolver.ResolveString (-1290964177)))
			return null;

		// The boxed value must be a long; any other type throws an InvalidCastException.
		long id = (long)operationId;
		long docNumber = InvoiceBase.GetLastDocumentNumber (id, OperationType.ConsignmentSale);

		// Verificar que la venta no haya sido facturada
		bool viewReadOnly = false;
		// A number above zero means an invoice already exists for this sale, for example docNumber
		// 12 sends the user to the message below.
		if (docNumber > 0)
		{
			FormHelper.ShowMessageHasInvoice (
				Sale<ConsignmentSaleDetail>.GetById (id),
				InvoiceBase.GetFormattedDocumentNumber (docNumber),
				StringResolver.ResolveString (-1290952827),
				ref viewReadOnly);
			// The message sets viewReadOnly through ref; if the user does not choose read-only
			// viewing, no page is opened.
			if (!viewReadOnly)
				return null;
		}
		try {
			// docNumber 0 or below gives an editable page; a positive number gives the same page
			// switched to read-only.
			return (docNumber <= 0) ? new ConsignmentSalePage (id) : new ConsignmentSalePage (id).SetReadOnly (true);
		} catch (OperationNotFoundException) {
			return null;
		}
	}

	#endregion

}
