namespace Warehouse.Business.Entities
{
	/// <summary>
	/// A workstation (a computer the program runs on) whose settings a settings page shows: the
	/// settings dialog passes none, and the pages then show the settings this one uses.
	/// </summary>
	public partial class Workstation
	{
	}
}
