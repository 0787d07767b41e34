/// <summary>
/// Declares two event handler signatures for chart items: one carries ItemArgs, the other
/// BarChartItemEventArgs.
/// </summary>
internal delegate void ChartItemEventHandler(object sender, ItemArgs e);

internal delegate void ItemChangeEventHandler(object sender, BarChartItemEventArgs e);
