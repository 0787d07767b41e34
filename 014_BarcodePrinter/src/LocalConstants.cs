/// <summary>The layout of the labels pane (LabelSelectionForm) and its buttons' images, those of the sheets pane's.</summary>
internal static class LocalConstants
{
	public const string TREEVIEW_GLADE = "BarcodePrinter.Glade.Labels.glade";
	public const string ALIGNMENT_NAME = "algRoot";
	public const string DESIGN_IMAGE = "edit-menu-icon.png";
	public const string DELETE_IMAGE = "delete-16px.png";
}
