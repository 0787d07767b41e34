namespace Warehouse.Updates
{
	/// <summary>
	/// The stability of a release; the settings keep the least stable one that is still accepted.
	/// </summary>
	public enum ReleaseTypes
	{
		Alpha,
		Beta,
		Production,
		// A second name for Production: the setting's default "Stable" parses to it.
		Stable = Production
	}
}
