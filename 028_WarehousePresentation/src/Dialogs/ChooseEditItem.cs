namespace Warehouse.Presentation.Dialogs
{
	/// <summary>The items list (ChooseEditGoods) under the name the add-ins' choosers derive from.</summary>
	public class ChooseEditItem : ChooseEditGoods
	{
		public ChooseEditItem (bool pickMode) : base (pickMode, string.Empty)
		{
		}
	}
}
