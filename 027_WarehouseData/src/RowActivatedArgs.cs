namespace Warehouse.Data;

/// <summary>Tells which row of a list view was activated (double-clicked or Enter).</summary>
public class RowActivatedArgs : EventArgs
{
    public int Row { get; }

    public RowActivatedArgs(int row)
    {
        Row = row;
    }
}
