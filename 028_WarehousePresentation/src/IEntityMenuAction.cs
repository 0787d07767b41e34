using System.Collections.Generic;
using Gtk;
using Warehouse.Data;

namespace Warehouse.Presentation
{
	/// <summary>An action on selected entities that an add-in offers in the entity actions menus.</summary>
	[Mono.Addins.TypeExtensionPoint ("/Warehouse/Presentation/EntityMenuAction")]
	public interface IEntityMenuAction
	{
		/// <summary>Where the action stands in the menu: lower first.</summary>
		int Priority { get; }

		string MenuLabel { get; }

		Widget GetMenuImage ();

		bool AvailableForSelection (List<SourceItemId> selectedObjects);

		/// <param name="sourceInfo">Names the place the action was chosen in.</param>
		EntityMenuActionResult Execute (List<SourceItemId> selectedObjects, string sourceInfo);
	}
}
