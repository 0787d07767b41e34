/*
 * Adds a "Transform into..." menu entry for selected invoices and operations of one document type.
 * It opens a dialog to choose the target for those that can be transformed. AvailableForSelection
 * and Execute each resolve a row, through the invoice or operation table, to an Operation whose
 * CheckCanTransform decides whether it counts. Both use the cast -1 as the marker for "no type
 * yet".
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Mono.Addins;

using Gtk;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using static Warehouse.Business.BusinessDomain;
using Warehouse.Business.Documents;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;

[Extension("/Warehouse/Presentation/EntityMenuAction")]
sealed class TransformMenuAction : IEntityMenuAction
{

	public TransformMenuAction()
	{
	}

	#region IEntityMenuAction implementation

	public int Priority { get { return 4; } }
	public string MenuLabel { get { return Translator.GetString("Transform into..."); } }

	public Widget GetMenuImage()
	{
		return FormHelper.LoadLocalImage("arrow.right");
	}

	/// <summary>
	/// Any row from another table, or two resolved rows of different types, disables the entry.
	/// Rows without an id or type, unissued invoices, and rows whose type lookup throws are
	/// skipped.
	/// </summary>
	public bool AvailableForSelection(List<SourceItemId> objectArray)
	{
		OperationType selectedOperationType = (OperationType) (- 1);

		foreach (var entity in objectArray)
		{
			switch (entity.Table)
			{
				case DbTable.Invoice:
					long? invoiceId = entity.GetLongValue(DataField.Id, DataField.Operation_Id);
					if (!invoiceId.HasValue)
						continue;
					OperationType invoiceOperationType;
					try
					{
						invoiceOperationType = InvoiceBase.GetOperationType(entity);
					}
					catch (Exception ex)
					{
						ErrorHandling.LogException(ex);
						continue;
					}
					if (!InvoiceBase.CheckIfDocumentIsIssued(entity, invoiceOperationType))
						continue;
					if (selectedOperationType == (OperationType) (- 1)) selectedOperationType = invoiceOperationType;
					else if (selectedOperationType != invoiceOperationType) return false;
					Operation operation = null;
					if (invoiceOperationType == OperationType.Invoice)
						operation = Warehouse.Business.Documents.Invoice.GetOperation(entity);
					else if (invoiceOperationType == OperationType.CreditNote)
						operation = CreditNote.GetById(invoiceId.Value);
					else if (invoiceOperationType == OperationType.DebitNote)
						operation = DebitNote.GetById(invoiceId.Value);
					// A row that cannot be transformed clears the remembered type, so the result
					// is true only when the last row to reach this point could be transformed.
					// Example: a transformable invoice followed by an untransformable one gives
					// false.
					if (operation?.CheckCanTransform() == true)
						continue;
					selectedOperationType = (OperationType) (- 1);
					continue;

				case DbTable.Operation:
					// The id falls back to the Document field, and -1 counts as no operation.
					long? operationId = entity.GetLongValue(DataField.WorkFlow_OperationId, DataField.Document);
					if (!operationId.HasValue || operationId == - 1)
						continue;
					object operationTypeObject = entity.GetValue(DataField.WorkFlow_OperationTypeId, DataField.DocumentType);
					if (operationTypeObject == null)
						continue;
					OperationType operationType;
					try
					{
						operationType = (OperationType) Enum.ToObject(typeof (OperationType), operationTypeObject);
					}
					catch (Exception ex)
					{
						ErrorHandling.LogException(ex);
						continue;
					}

					if (selectedOperationType == (OperationType) (- 1)) selectedOperationType = operationType;
					else if (selectedOperationType != operationType) return false;
					var operationOperation = Operation.GetById(operationType, operationId.Value);
					if (operationOperation?.CheckCanTransform() == true)
						continue;
					selectedOperationType = (OperationType) (- 1);
					continue;
			}
			return false;
		}

		return selectedOperationType != (OperationType) (- 1);
	}

	/// <summary>
	/// Rows are merged by SourceItemId equality before processing. Unlike AvailableForSelection, a
	/// row of a different type is skipped rather than ending the run.
	/// </summary>
	public EntityMenuActionResult Execute(List<SourceItemId> sourceItems, string actionPointIdentity)
	{
		BusinessDomain.FeedbackProvider.TrackEvent("Document Workspace Actions", "Transform into...", actionPointIdentity);
		var operationArray = new List<Operation>();
		var selectedOperationType = (OperationType) (- 1);
		foreach (var entity in sourceItems.GroupBy(o => o).Select(key => key.Key))
		{
			switch (entity.Table)
			{
				case DbTable.Invoice:
					// The id is taken from Id, or from Operation_Id when Id is absent.
					if (!entity.TryGetValue(DataField.Id, out object invoiceIdObject) && !entity.TryGetValue(DataField.Operation_Id, out invoiceIdObject))
						continue;
					OperationType invoiceOperationType;
					long invoiceId;
					try
					{
						invoiceOperationType = InvoiceBase.GetOperationType(entity);
						invoiceId = Convert.ToInt64(invoiceIdObject);
					}
					catch (Exception ex)
					{
						ErrorHandling.LogException(ex);
						continue;
					}
					if (!InvoiceBase.CheckIfDocumentIsIssued(entity, invoiceOperationType))
						continue;
					// The first row to get this far fixes the type, even if it then proves not
					// transformable.
					if (selectedOperationType == (OperationType) (- 1)) selectedOperationType = invoiceOperationType;
					else if (selectedOperationType != invoiceOperationType) continue;
					Operation operation = null;
					if (invoiceOperationType == OperationType.Invoice)
						operation = Warehouse.Business.Documents.Invoice.GetOperation(entity);
					else if (invoiceOperationType == OperationType.CreditNote)
						operation = CreditNote.GetById(invoiceId);
					else if (invoiceOperationType == OperationType.DebitNote)
						operation = DebitNote.GetById(invoiceId);
					if (operation?.CheckCanTransform() == true)
						operationArray.Add(operation);
					continue;

				case DbTable.Operation:
					if (!entity.TryGetValue(DataField.WorkFlow_OperationId, out object operationIdObject) ||
						!entity.TryGetValue(DataField.WorkFlow_OperationTypeId, out object operationTypeObject) || operationTypeObject == null || operationIdObject == null)
						continue;
					OperationType operationType;
					long operationId;
					try
					{
						operationType = (OperationType) Enum.ToObject(typeof (OperationType), operationTypeObject);
						operationId = Convert.ToInt64(operationIdObject);
					}
					catch (Exception ex)
					{
						ErrorHandling.LogException(ex);
						continue;
					}
					if (selectedOperationType == (OperationType) (- 1)) selectedOperationType = operationType;
					else if (selectedOperationType != operationType) continue;
					var foundOperation = Operation.GetById(operationType, operationId);
					if (foundOperation?.CheckCanTransform() == true)
						operationArray.Add(foundOperation);
					continue;
			}
		}

		// With nothing transformable, the action is cancelled without a dialog. Otherwise the
		// dialog's OK maps to Success, and the dialog is disposed after Run.
		if (operationArray.Count <= 0) return EntityMenuActionResult.Cancelled;
		using (var transformationDialog = new ChooseTargetOperationDialog(operationArray.ToArray()))
			return transformationDialog.Run() == ResponseType.Ok ? EntityMenuActionResult.Success : EntityMenuActionResult.Cancelled;
	}

	#endregion
}
