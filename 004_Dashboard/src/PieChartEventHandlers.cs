/// <summary>
/// Delegates for the pie chart's events, each carrying its own argument type.
/// </summary>
internal delegate void ItemEventHandler(object sender, ChartContext.SelectionArgs e);

internal delegate void ArgsEventHandler(object sender, ChartContext.ChangeArgs e);
