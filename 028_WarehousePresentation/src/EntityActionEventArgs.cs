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

namespace Warehouse.Presentation
{
	/// <summary>An action about to be done to an entity, or just done: a handler may hand back
	/// another entity and mark the action handled.</summary>
	public class EntityActionEventArgs<T> : EventArgs
	{
		public T Entity { get; set; }
		public bool Handled { get; set; }

		public EntityActionEventArgs (T entity)
		{
			Entity = entity;
		}
	}
}
