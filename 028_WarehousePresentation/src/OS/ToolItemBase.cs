using Warehouse.Business.Entities;

namespace Warehouse.Presentation.OS
{
	/// <summary>One button of the main toolbar, named as the menu item it stands for.</summary>
	public class ToolItemBase
	{
		public ToolItemBase (string name)
		{
			Name = name;
		}

		public string Name { get; }

		public bool Visible { get; set; } = true;

		/// <summary>Restricts the button for every user, as <see cref="MenuItemBase.SetRestrictionForAll"/> does its menu item.</summary>
		public void SetRestrictionForAll (UserRestrictionState state)
		{
			if (state == UserRestrictionState.Restricted)
				Visible = false;
		}
	}
}
