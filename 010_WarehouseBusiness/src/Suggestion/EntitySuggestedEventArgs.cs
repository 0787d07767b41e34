using System;

namespace Warehouse.Business.Suggestion
{
	/// <summary>The entity (an item, partner or company record) a suggestion hands on when it is chosen.</summary>
	public class EntitySuggestedEventArgs : EventArgs
	{
		public object Entity { get; }

		public EntitySuggestedEventArgs (object entity)
		{
			Entity = entity;
		}
	}
}
