using System.Collections.Generic;
using Gtk;
using Mono.Addins;
using Warehouse.Business.Operations;
using Warehouse.Data;

namespace Warehouse.Presentation.Widgets
{
	/// <summary>
	/// An editor of one of an operation's values on the touch screen's operation panel, registered
	/// at /Warehouse/Presentation/TouchOperationPropertyEditor; the panel shows those the user
	/// chose, by Order, and asks those the user made required before the operation is saved.
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/Presentation/TouchOperationPropertyEditor")]
	public abstract class TouchOperationPropertyEditor : OperationPropertyEditorBase
	{
		public abstract Widget EditorWidget { get; }

		/// <summary>Binds the editor to the operation shown.</summary>
		public abstract void Initialize (Operation operation);

		/// <summary>Whether the operation holds the required value, after asking the user for it where it does not.</summary>
		public virtual bool ValidateRequiredProperty (Operation operation)
		{
			return true;
		}

		public static IEnumerable<TouchOperationPropertyEditor> GetAll ()
		{
			return PresentationDomain.GetAddins<TouchOperationPropertyEditor> ("/Warehouse/Presentation/TouchOperationPropertyEditor");
		}
	}
}
