using System;

namespace Warehouse.Component.ListView
{
    /// <summary>
    /// Lets a handler turn the value of a cell into text (Text) or text into a value (Obj).
    /// </summary>
    public class TextRequestEventArgs : EventArgs
    {
        public CellPosition Cell { get; }
        public object Obj { get; set; }
        public string Text { get; set; }

        public TextRequestEventArgs (CellPosition cell, object obj, string text)
        {
            Cell = cell;
            Obj = obj;
            Text = text;
        }
    }
}
