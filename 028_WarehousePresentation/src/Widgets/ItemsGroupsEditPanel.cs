using Gtk;

namespace Warehouse.Presentation.Widgets
{
	public class ItemsGroupsEditPanel : ScrolledWindow
	{
		public ItemsGroupsEditPanel (bool sortTreeGroups)
		{
		}
		public void SelectGroupId (long id) { }
		public int GetSelectedGroupId () { return 0; }
	}
}
