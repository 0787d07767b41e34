/*
 * Carries two BarChartItem values, an old and a new one, fixed at construction and read back
 * unchanged through the two getters.
 */
using System;
using Warehouse.Dashboard.Controls.BarChart;

sealed class BarChartItemEventArgs : EventArgs
{
    private BarChartItem oldItem;
    private BarChartItem newItem;

    public BarChartItemEventArgs(BarChartItem oldValue, BarChartItem newValue)
    {
        oldItem = oldValue;
        newItem = newValue;
    }

    public BarChartItem GetOldItem()
    {
        return oldItem;
    }

    public BarChartItem GetNewItem()
    {
        return newItem;
    }
}
