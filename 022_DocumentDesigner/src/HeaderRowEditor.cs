using Warehouse.Component.Documenting;

/// <summary>
/// The editor of a table's header row: it has no widget of its own; the row's style, edited on the
/// style page, becomes the table's header style.
/// </summary>
internal sealed class HeaderRowEditor : TableRowStyleBinder
{
	protected override ObjectStyle TargetStyle(Table table) => table?.HeaderStyle;
}
