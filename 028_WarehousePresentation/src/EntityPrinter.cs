using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;
using Document = Warehouse.Business.Documents.Document;

namespace Warehouse.Presentation
{
	/// <summary>
	/// Prints saved operations through the printer that an add-in registers for their type at
	/// /Warehouse/Presentation/OperationPrinter.
	/// </summary>
	public static class EntityPrinter
	{
		/// <summary>
		/// Prints the operations of this type with these ids; false when no add-in prints the type
		/// or its printer printed nothing.
		/// </summary>
		public static bool PrintOperations (OperationType type, params long [] ids)
		{
			IOperationPrinter printer = PresentationDomain.GetAddins<IOperationPrinter> ("/Warehouse/Presentation/OperationPrinter")
				.FirstOrDefault (p => p.SupportedType == type);
			return printer != null && printer.PrintOperations (ids);
		}

		/// <summary>
		/// Reads each operation, makes its document and shows the documents in the print dialog the
		/// printer makes; a document that fails is reported under <paramref name="errorTitle"/> and
		/// left out. False when no document is left.
		/// </summary>
		public static bool PrintOperations<T> (IEnumerable<long> ids, Func<long, T> getById, Func<T, Document> createDocument, string errorTitle, Func<Document [], DialogBase> createDialog) where T : class
		{
			var documents = new List<Document> ();
			foreach (long id in ids ?? new long [0])
				try {
					T entity = getById (id);
					if (entity != null)
						documents.Add (createDocument (entity));
				} catch (Exception ex) {
					MessageError.ShowDialog (errorTitle, ErrorSeverity.Error, ex);
				}

			if (documents.Count == 0)
				return false;
			using (DialogBase dialog = createDialog (documents.ToArray ()))
				dialog.Run ();
			return true;
		}
	}
}
