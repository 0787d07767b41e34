/// <summary>
/// The Hub's database manager's title and the picture in its title bar.
/// </summary>
internal static class Resources
{
	public const string ManageDialogTitle = "Manage";
	public const string ManageDialogTitleLogoImage = "ic_warehouse_sync";
}
