using System.Linq;
using Gtk;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;

namespace Warehouse.Presentation
{
	/// <summary>
	/// Opens a saved operation in the page that the add-in registered for its type at
	/// /Warehouse/Presentation/OperationEditor gives, in the main window.
	/// </summary>
	public static class EntityEditor
	{
		/// <summary>
		/// False when no add-in edits the type, it does not let this operation be edited or it gives
		/// no page for it.
		/// </summary>
		public static bool EditOperation (OperationType type, long id)
		{
			IOperationEditor editor = PresentationDomain.GetAddins<IOperationEditor> ("/Warehouse/Presentation/OperationEditor")
				.FirstOrDefault (e => e.SupportedType == type);
			WbpOperationBase page = editor != null && editor.CanEditOperation (id) ? editor.GetEditorPage (id) : null;
			if (page == null)
				return false;

			PresentationDomain.MainForm.AddNewPage (page);
			return true;
		}

		/// <summary>
		/// Opens the entity the id names for editing: a saved operation (its type and number) in the
		/// payment window, whose payments are saved for it. False when it names no saved operation
		/// or the window is cancelled.
		/// </summary>
		public static bool OpenEntityForEdit (SourceItemId id)
		{
			long? number = id.GetLongValue (DataField.OperationId, DataField.OperationNumber);
			object type = id.GetValue (DataField.OperationType);
			Operation operation = number != null && type != null ? Operation.GetById ((OperationType) System.Convert.ToInt32 (type), number.Value) : null;
			if (operation == null)
				return false;

			using (var window = new EditNewPayment (operation)) {
				if (window.Run () != ResponseType.Ok)
					return false;
				PaymentSettings settings = window.GetSettings ();
				foreach (Payment payment in settings.Payments)
					payment.CommitChanges ();
				settings.OnAfterOperationSaved (operation);
			}
			return true;
		}
}
}
