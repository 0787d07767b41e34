using Gtk;
using Mono.Addins;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Item = Warehouse.Business.Entities.Item;

namespace Warehouse.Presentation.Widgets
{
	/// <summary>
	/// A page of the item editor, registered at /Warehouse/Presentation/EditNewItemPage: its tab
	/// label, the check box that shows or hides it (or null), its place among the pages, the group
	/// types it applies to, and how it loads, checks and stores one item or several at once.
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/Presentation/EditNewItemPage")]
	public interface IEditNewItemPage
	{
		Widget PageLabel { get; }
		Widget VisibilityWidget { get; }
		int Priority { get; }
		/// <summary>The page's tab number in the editor; set by the editor.</summary>
		int Index { get; set; }
		bool HandlesEnterKeyPress { get; }
		bool SupportsMultiple { get; }
		bool SupportsGroupType (GroupType groupType);
		void Load (Item item);
		void LoadMultiple (Item [] items);
		bool Validate ();
		void CommitChanges (Item item);
		void CommitMultiple (Item [] items);
	}
}
