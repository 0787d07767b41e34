using System;
using Warehouse.Business.Entities;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>The item the item editor (EditNewGoods) opened, accepted or cancelled.</summary>
	public class EditItemArgs : EventArgs
	{
		public Item Item { get; }

		public EditItemArgs (Item item)
		{
			Item = item;
		}
	}
}
