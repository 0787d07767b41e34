namespace Warehouse.Presentation
{
	/// <summary>
	/// The menu of the actions a page or visualizer offers on its entities. Trunk: the visualizers
	/// of the build offer none (their <c>ActionsMenu</c> is null), so it holds no member yet.
	/// </summary>
	public class EntityActionsMenu
	{
	}
}
