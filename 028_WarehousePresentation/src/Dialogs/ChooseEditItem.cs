namespace Warehouse.Presentation.Dialogs
{
	/// <summary>The items list (ChooseEditGoods) under the name the add-ins' choosers derive from.</summary>
	public class ChooseEditItem : ChooseEditGoods
	{
		public ChooseEditItem (bool pickMode) : base (pickMode, string.Empty)
		{
		}

		/// <summary>The items to pick from, filtered by <paramref name="filter"/>, with the item given selected.</summary>
		public ChooseEditItem (string filter, long? selectedItemId) : base (true, filter)
		{
			selectedId = selectedItemId;
			ReinitializeGrid (true, null);
		}
	}
}
