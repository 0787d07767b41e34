/// <summary>
/// Texts and image names of the order page's item grid, passed to Translator.GetString and
/// FormHelper.LoadImage; a class of the add-in's resources that no part held.
/// </summary>
internal static class Messages
{
	public const string ItemNotFound2 = "The item is not on the grid: {0}";
	public const string ItemNotFound3 = "More than 15 items are not on the grid: {0}";
	public const string OperationItemWizPageMissingItems = "There are no items to place.";
	public const string ItemButtonDisplayAll = "ItemButtonDisplayAll.png";
	public const string ItemButtonDisplayOne = "ItemButtonDisplayOne.png";
}
