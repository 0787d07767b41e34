using Gtk;
using Mono.Addins;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;
using Item = Warehouse.Business.Entities.Item;

namespace Warehouse.Presentation.Widgets
{
	/// <summary>
	/// A widget the item editor shows beside the fields of its first tab, registered at
	/// /Warehouse/Presentation/EditNewItemAdditionalInfoWidget, for what an add-in keeps beside
	/// the item (such as its add-on unit items): it is given the item and the editor, checks the
	/// item on Save and stores what it keeps once the item is stored.
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/Presentation/EditNewItemAdditionalInfoWidget")]
	public abstract class EditNewItemAdditionalInfoWidget : EventBox
	{
		public abstract bool SupportsGroupType (GroupType groupType);

		public abstract void LoadSettings (Item item, EditNewGoods parent);

		public abstract bool Validate (Item item);

		/// <summary>Stores what the widget keeps for the stored item; false when it refused.</summary>
		public abstract bool CommitChanges (Item item);
	}
}
