/// <summary>
/// The Hub's database manager's title and the picture in its title bar; the pictures of the card scan dialog.
/// </summary>
internal static class Resources
{
	public const string ManageDialogTitle = "Manage";
	public const string ManageDialogTitleLogoImage = "ic_warehouse_sync";
	public const string imgIco32_Tag = "Warehouse.32.Tag.png";
	public const string imgIco22_Cancel = "Warehouse.24.Cancel.png";
}
