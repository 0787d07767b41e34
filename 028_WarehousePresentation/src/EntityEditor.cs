using System.Linq;
using Warehouse.Data;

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
	}
}
