using System.Collections.Generic;
using Gtk;
using Mono.Addins;
using Warehouse.Data;
using Item = Warehouse.Business.Entities.Item;

namespace Warehouse.Presentation.Widgets
{
	/// <summary>
	/// A widget the item editor shows beside the fields of its first tab, registered at
	/// /Warehouse/Presentation/EditNewItemMainWidget; it is given the item, the editor's tabs and
	/// its add-in pages.
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/Presentation/EditNewItemMainWidget")]
	public abstract class EditNewItemMainWidget : EventBox
	{
		public virtual bool SupportsGroupType (GroupType groupType)
		{
			return true;
		}

		public abstract void LoadSettings (Item item, Notebook notebook, List<IEditNewItemPage> pages);
	}
}
