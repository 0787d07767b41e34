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
	public abstract class TouchOperationPropertyEditor
	{
		/// <summary>The name the user's choice of the editor is kept under.</summary>
		public abstract string Key { get; }

		public abstract string Name { get; }

		public virtual int Order => 0;

		/// <summary>Whether the editor is a column of the lines' grid rather than a widget of the panel.</summary>
		public virtual bool AppliesToDetailsGrid => false;

		/// <summary>Whether the user may make the value required before the operation is saved.</summary>
		public virtual bool CanBeRequired => false;

		public abstract Widget EditorWidget { get; }

		public virtual bool CheckAvailableFor (OperationType operationType)
		{
			return true;
		}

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
