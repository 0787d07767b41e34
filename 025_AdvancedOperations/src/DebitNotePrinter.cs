using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Mono.Addins;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Presentation;

/// <summary>
/// Registered as an add-in extension at the operation-printer path.
/// </summary>
[Extension("/Warehouse/Presentation/OperationPrinter")]
internal sealed class DebitNotePrinter : IOperationPrinter
{
	public OperationType SupportedType
	{
		get { return OperationType.DebitNote; }
	}

	/// <summary>
	/// An item with neither type field keeps the DebitNote default, so only the access right
	/// decides for it.
	/// </summary>
	public bool CanPrintOperation(SourceItemId item)
	{
		OperationType operationType = OperationType.DebitNote;
		object value;
		if (item.TryGetValue(DataField.OperationType, out value) || item.TryGetValue(DataField.DocumentOperationType, out value))
		{
			operationType = (OperationType)Enum.ToObject(typeof(OperationType), value);
		}

		// Both checks use the same restriction key, so PrintOperations applies the same right.
		return operationType == OperationType.DebitNote && BusinessDomain.RestrictionTree.HasAccess(StringResolver.ResolveString(-1291005895));
	}

	public bool PrintOperations(IEnumerable<long> ids)
	{
		if (!BusinessDomain.RestrictionTree.HasAccess(StringResolver.ResolveString(-1291005895)))
		{
			return false;
		}

		// Each id is looked up as an issued document, and ids with no document are dropped.
		DebitNoteDocument[] documents = ids
			.Select<long, DebitNoteDocument>(DebitNoteDocument.GetIssuedByNumber)
			.Where(document => document != null)
			.ToArray();

		bool printed;
		// One document opens the single-note dialog, and several open the multi-note dialog. The
		// method returns true only when the dialog ends with Ok, and false when no document was
		// found.
		if (documents.Length == 1)
		{
			using (DebitNoteDialog dialog = new DebitNoteDialog(documents[0]))
			{
				printed = dialog.Run() == ResponseType.Ok;
			}
		}
		else if (documents.Length > 1)
		{
			using (PrintMultipleDebitNotes dialog = new PrintMultipleDebitNotes(documents))
			{
				printed = dialog.Run() == ResponseType.Ok;
			}
		}
		else
		{
			return false;
		}

		return printed;
	}
}
