/// <summary>
/// The categories the kiosk keeps its stored settings under (CustomConfig.Category), with a
/// kiosk profile's name as their profile: the welcome screen's images and colour, and the scales'.
/// </summary>
static class ConfigurationSetting
{
	public const string Kiosk = "Kiosk image selection";
	public const string Scales = "Scales";
}
