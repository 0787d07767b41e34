/*
 * Event data that carries one bar chart item to the handlers.
 */
using System;
using Warehouse.Dashboard.Controls.BarChart;

sealed class ItemArgs : EventArgs
{
	BarChartItem item;

	public ItemArgs(BarChartItem item)
	{
		this.item = item;
	}

	public BarChartItem GetItem()
	{
		return item;
	}
}
