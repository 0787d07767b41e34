/// <summary>The names the rate types editor (RateTypeEditor) loads its layout and icon under.</summary>
internal static class RateTypeEditorResources
{
	public const string BookingProfileSettingsDialog = "BookingProfileSettingsDialog.glade";
	public const string IconImage = "Icons.RateTypes16.png";
}

/// <summary>The names of the pictures of the rate types editor's buttons and questions.</summary>
internal static class RateTypeEditorImages
{
	public const string btnOK = "Ok.png";
	public const string btnCancel = "Cancel.png";
	public const string btnDelete = "Delete.png";
}
