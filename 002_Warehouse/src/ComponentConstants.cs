/// <summary>The names of the widgets the server dialogs take from their layouts.</summary>
static class ComponentConstants
{
	/// <summary>The root of the server settings panel's layout (its field tblPanelRoot).</summary>
	public const string ServerEditorPanelWidgetName = "tblPanelRoot";
}
