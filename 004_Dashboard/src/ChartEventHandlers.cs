/// <summary>
/// Delegates for chart events, each carrying its own argument type.
/// </summary>
internal delegate void ItemEventHandler(object sender, ChartContext.SelectionArgs e);

internal delegate void ChartItemEventHandler(object sender, ItemArgs e);

internal delegate void ItemChangeEventHandler(object sender, BarChartItemEventArgs e);

internal delegate void ArgsEventHandler(object sender, ChartContext.ChangeArgs e);
