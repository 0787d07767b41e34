using System;

namespace Warehouse.Component.ListView
{
    /// <summary>A column moved to the place of another by dragging its header.</summary>
    public class ColumnReorderEventArgs : EventArgs
    {
        public Column SourceColumn { get; }

        public Column TargetColumn { get; }

        public ColumnReorderEventArgs (Column sourceColumn, Column targetColumn)
        {
            SourceColumn = sourceColumn;
            TargetColumn = targetColumn;
        }
    }
}
