using Gtk;
using Mono.Addins;

namespace Warehouse.Presentation.Widgets
{
	/// <summary>
	/// A widget an add-in shows in the main window's status bar (an add-in at
	/// /Warehouse/Presentation/StatusWidget), placed by its order and refreshed on demand.
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/Presentation/StatusWidget")]
	public interface IStatusWidget
	{
		int Order { get; }

		Widget Widget { get; }

		void Refresh (bool silent);
	}
}
