using Gtk;
using Warehouse.Component.Documenting;
using Warehouse.DocumentDesigner;

/// <summary>
/// The editor of a table's header row: it has no widget of its own; the row's style, edited on the
/// style page, becomes the table's header style.
/// </summary>
internal sealed class HeaderRowEditor : ComponentBinding<TableRow>
{
	public override Widget GetWidget()
	{
		return null;
	}

	public override void Rebuild()
	{
		GetComponent().Style.PropertyChanged -= OnRowStyleChanged;
		GetComponent().Style.PropertyChanged += OnRowStyleChanged;
	}

	private void OnRowStyleChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		TableRow row = GetComponent();
		((Warehouse.Component.Documenting.Table) row?.Parent)?.HeaderStyle.LoadFromString(row.Style.ToString());
	}
}
