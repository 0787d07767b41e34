namespace Warehouse.Presentation
{
	/// <summary>Where an entity actions menu is shown.</summary>
	public enum EntityActionsMenuContext
	{
		None,
		Dialog,
		WorkbookPageCrmActivity
	}
}
