using System;
using System.Collections.Generic;
using Warehouse.Business.Operations;
using Warehouse.Business.Documents;
using Warehouse.Data;
using Warehouse.Business.Entities;
using Warehouse.AdvancedOperations.Business.Operations;
using System.Linq;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.Business;

namespace Warehouse.AdvancedOperations
{
	/// <summary>
	/// Helper class for Related Documents folder checks available relation directions
	/// </summary>
	public static partial class RelatedDocumentsHelper
	{
		/// <summary>
		/// Determines available related document directions for a given operation
		/// </summary>
		/// <param name="operationType">The operation type</param>
		/// <param name="operationNumber">The operation number</param>
		/// <returns>The available transformation directions, or null if no relations exist</returns>
		public static TransformationDirection? GetRelatedDocumentsDirection(OperationType operationType, long operationNumber)
		{
			// The result is materialised once because it is counted and then scanned twice below.
			List<OperationWrapper> relatedOperations = GetRelatedDocuments(operationType, operationNumber).ToList();

			// No related operations at all gives null rather than a direction.
			if (relatedOperations.Count == 0)
			{
				return null;
			}

			bool hasSources = relatedOperations.Any(o => o.TransformationDirection == TransformationDirection.Source);
			bool hasChildren = relatedOperations.Any(o => o.TransformationDirection == TransformationDirection.Child);

			// Both kinds present wins over either one alone, so this check must stay first.
			if (hasSources && hasChildren)
			{
				return TransformationDirection.Both;
			}
			if (hasSources)
			{
				return TransformationDirection.Source;
			}
			if (hasChildren)
			{
				return TransformationDirection.Child;
			}

			// Reached when related operations exist but none is marked Source or Child, so such
			// relations alone still show no arrow.
			return null;
		}

		/// <summary>
		/// The operations related to the operation by transformations, in the order they were made:
		/// those it was made from (Source) and those made from it (Child), each with its date. An
		/// operation no longer in the database is left out.
		/// </summary>
		public static IEnumerable<OperationWrapper> GetRelatedDocuments(OperationType operationType, long operationNumber)
		{
			foreach (Transformation transformation in Transformation.GetAll(operationType, operationNumber, TransformationDirection.Both))
			{
				bool source = transformation.ToOperationType == operationType && transformation.ToOperationId == operationNumber;
				var related = new OperationWrapper
				{
					Id = source ? transformation.FromOperationId : transformation.ToOperationId,
					OperationType = source ? transformation.FromOperationType : transformation.ToOperationType,
					TransformationDirection = source ? TransformationDirection.Source : TransformationDirection.Child
				};
				DateTime? date = BusinessDomain.DataAccessProvider.ExecuteScalar<DateTime?>("SELECT MIN(Date) FROM operations WHERE OperType = @type AND Acct = @id",
					new DbParam("type", (int)related.OperationType), new DbParam("id", related.Id));
				if (date == null)
					continue;
				related.Date = date.Value;
				yield return related;
			}
		}

		/// <summary>
		/// Gets the arrow representation for a transformation direction
		/// </summary>
		/// <param name="direction">The transformation direction</param>
		/// <returns>The arrow symbol as a string</returns>
		public static string GetArrowString(TransformationDirection direction)
		{
			// Any direction other than Source, Child or Both yields an empty string, so callers
			// can append the result without checking.
			switch (direction)
			{
				case TransformationDirection.Source:
					return "<--";
				case TransformationDirection.Child:
					return "-->";
				case TransformationDirection.Both:
					return "<->";
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// Only invoices, debit notes and credit notes map to an invoice object; every other
		/// document type returns null, which callers must handle.
		/// </summary>
		private static InvoiceBase ConvertToInvoiceBase(DocumentDescription doc, OperationType operationType, long operationNumber)
		{
			switch (doc.Type)
			{
				case DocumentType.Invoice:
					return new Invoice { NumberString = doc.Number, Date = doc.Date, OperationType = operationType, OperationNumber = operationNumber };
				case DocumentType.DebitNote:
					return new DebitNoteDocument { NumberString = doc.Number, Date = doc.Date, OperationType = operationType, OperationNumber = operationNumber };
				case DocumentType.CreditNote:
					return new CreditNoteDocument { NumberString = doc.Number, Date = doc.Date, OperationType = operationType, OperationNumber = operationNumber };
				default:
					return null;
			}
		}
	}
}
