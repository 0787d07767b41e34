using Warehouse.Data;

namespace Warehouse.Presentation.Widgets
{
	/// <summary>
	/// What an editor of an operation's property tells the chooser of the properties a page shows
	/// (ChooseItemsDialog): the desk page's OperationPropertyEditor and the touch screen's
	/// TouchOperationPropertyEditor.
	/// </summary>
	public abstract class OperationPropertyEditorBase
	{
		/// <summary>The key the configuration keeps when the user picks this property.</summary>
		public abstract string Key { get; }

		public abstract string Name { get; }

		public virtual int Order => 0;

		/// <summary>Whether the editor is a column of the lines' grid rather than a widget of the panel.</summary>
		public virtual bool AppliesToDetailsGrid => false;

		/// <summary>Whether the user may make the value required before the operation is saved.</summary>
		public virtual bool CanBeRequired => false;

		public virtual bool CheckAvailableFor (OperationType operationType)
		{
			return true;
		}
	}
}
