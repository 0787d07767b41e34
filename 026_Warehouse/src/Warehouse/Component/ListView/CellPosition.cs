namespace Warehouse.Component.ListView
{
    /// <summary>
    /// A cell of a ListView: its row in the model and the index of its column. A position with a
    /// negative row or column stands for no cell.
    /// </summary>
    public struct CellPosition
    {
        public static readonly CellPosition Empty = new CellPosition (-1, -1);

        public int Column;
        public int Row;

        public CellPosition (int column, int row)
        {
            Column = column;
            Row = row;
        }

        public bool IsValid => Column >= 0 && Row >= 0;

        public static bool operator == (CellPosition a, CellPosition b) => a.Column == b.Column && a.Row == b.Row;

        public static bool operator != (CellPosition a, CellPosition b) => !(a == b);

        public override bool Equals (object obj) => obj is CellPosition other && this == other;

        public override int GetHashCode () => (Column * 397) ^ Row;

        public override string ToString () => $"{Column},{Row}";
    }
}
