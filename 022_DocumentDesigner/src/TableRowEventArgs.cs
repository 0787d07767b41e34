/*
 * Event data that carries a table row's index and row type. Both values are set once in the
 * constructor and are only read afterward.
 */
using System;
using Warehouse.Component.Documenting;

sealed class TableRowEventArgs:EventArgs
{
	private readonly int rowIndex;
	private readonly TableRowType tableRowType;

	public TableRowEventArgs(int index,TableRowType rowType)
	{
		rowIndex = index;
		tableRowType = rowType;
	}

	public int GetRowIndex()
	{
		return rowIndex;
	}

	public TableRowType GetRowType()
	{
		return tableRowType;
	}
}
