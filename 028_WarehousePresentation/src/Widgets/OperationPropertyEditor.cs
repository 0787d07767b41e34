using System.Collections.Generic;
using Gtk;
using Mono.Addins;
using Warehouse.Component.ListView;
using Warehouse.Data;

namespace Warehouse.Presentation.Widgets
{
	/// <summary>
	/// A property of an operation that an add-in lets the user edit on an operation page (an
	/// add-in at /Warehouse/Presentation/OperationPropertyEditor): as a name and an editor on the
	/// operation's panel, or as a column of the details grid.
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/Presentation/OperationPropertyEditor")]
	public abstract class OperationPropertyEditor : OperationPropertyEditorBase
	{
		public virtual bool AppliesToOperationPanel
		{
			get { return !AppliesToDetailsGrid; }
		}

		public virtual Widget NameWidget
		{
			get { return null; }
		}

		public virtual Widget EditorWidget
		{
			get { return null; }
		}

		public virtual void Initialize (WbpOperationBase operation, List<Button> buttons)
		{
		}

		public virtual Column GetColumn (GridNavigator navigator)
		{
			return null;
		}

		/// <summary>Places the column itself; false leaves the placing to the page.</summary>
		public virtual bool TryCustomAttachColumn (ColumnController columns, Column column)
		{
			return false;
		}

		public virtual void OnSetReadOnly (Column column)
		{
		}

		public static IEnumerable<OperationPropertyEditor> GetAll ()
		{
			return PresentationDomain.GetAddins<OperationPropertyEditor> ("/Warehouse/Presentation/OperationPropertyEditor");
		}
	}
}
