/// <summary>
/// The names of the Hub's dialog layouts among the part's resources.
/// </summary>
internal static class GladeNames
{
	public const string WelcomeDialog = "Warehouse.Sync.WelcomeDialog.glade";
	public const string SyncUserEditAddDialog = "Warehouse.Sync.SyncUserEditAddDialog.glade";
}
