/// <summary>
/// Names of the hotel screens' images, loaded with FormHelper.LoadLocalImage (a missing one shows as a blank placeholder).
/// </summary>
internal static class ImagesAe
{
	public const string Rates11 = "AdvancedOperations.Presentation.Resources.Images.Icons.Rates11.png";
	public const string Generic = "AdvancedOperations.Presentation.Resources.Images.Icons.Generic.png";
	public const string Room11 = "AdvancedOperations.Presentation.Resources.Images.Icons.Room11.png";
	public const string Booked = "AdvancedOperations.Presentation.Resources.Images.Icons.Booked.png";
}
