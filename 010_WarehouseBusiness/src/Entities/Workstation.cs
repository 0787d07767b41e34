namespace Warehouse.Business.Entities
{
	/// <summary>
	/// A workstation whose settings a settings page shows. No caller reads a member of it yet:
	/// the settings dialog passes none, and the pages then show the settings this one uses.
	/// </summary>
	public class Workstation
	{
	}
}
