/// <summary>
/// The icon names of the layout's buttons: a number names the picture of the button's item at
/// that position (TouchScreenEntityButton), so the item's first picture is "0".
/// </summary>
internal static class ImageLoader
{
	public const string IssueImageIconName = "0";
}
