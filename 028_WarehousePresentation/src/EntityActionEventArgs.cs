using System;

namespace Warehouse.Presentation
{
	/// <summary>An entity menu action that ran, and what it did.</summary>
	public class EntityActionEventArgs : EventArgs
	{
		public IEntityMenuAction Action { get; }
		public EntityMenuActionResult Result { get; }

		public EntityActionEventArgs (IEntityMenuAction action, EntityMenuActionResult result)
		{
			Action = action;
			Result = result;
		}
	}
}
