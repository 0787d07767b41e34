using System;
using System.Collections;
using System.Reflection;
using Gtk;

namespace Warehouse.Component.ListView
{
    /// <summary>
    /// Draws and edits the value that a column shows: the property named PropertyName of the
    /// row's object in the ListView's model (or the object itself when the name is empty).
    /// </summary>
    public abstract class Cell
    {
        protected string propertyName;
        protected Column parentColumn;
        protected object boundObject;
        protected bool restartEdit;
        /// <summary>Orders the cell's values when its column sorts the list.</summary>
        protected IComparer comparer;

        protected Cell (string propertyName)
        {
            this.propertyName = propertyName ?? string.Empty;
        }

        public virtual string PropertyName
        {
            get { return propertyName; }
            set { propertyName = value ?? string.Empty; }
        }

        public bool IsEditable { get; set; }

        /// <summary>How the cell's text is aligned, and the text of a header or footer it stands for.</summary>
        public Pango.Alignment Alignment { get; set; } = Pango.Alignment.Left;

        /// <summary>How many columns a footer cell's text spans, from its own on.</summary>
        public int ColumnSpan { get; set; } = 1;

        /// <summary>A line is drawn at the right edge of the cell.</summary>
        public bool DrawColumnSeparators { get; set; }

        /// <summary>
        /// A cell drawn as a link: the pointer over it is a hand, and OnLinkButtonEnter and
        /// OnLinkButtonLeave tell when it comes and goes.
        /// </summary>
        public bool IsLinkButton { get; set; }

        /// <summary>A mouse press on a cell of this column, before the column's handlers see it.</summary>
        public event EventHandler<CellButtonEventArgs> ButtonPressEvent;

        /// <summary>
        /// Styles the text of this cell's column; asked before the ListView's own provider.
        /// </summary>
        public CellStyleProvider CellStyleProvider { get; set; }

        public Column ParentColumn
        {
            get { return parentColumn; }
            internal set { parentColumn = value; }
        }

        /// <summary>
        /// The value of the bound property in the row's object, or the object itself.
        /// </summary>
        public virtual object GetValue (int row)
        {
            object item = ParentColumn?.ParentListView?.GetRowObject (row);
            if (item == null || propertyName.Length == 0)
                return item;
            PropertyInfo property = item.GetType ().GetProperty (propertyName);
            return property != null ? property.GetValue (item, null) : item.GetType ().GetField (propertyName)?.GetValue (item);
        }

        /// <summary>
        /// Writes the value into the bound property of the row's object.
        /// </summary>
        public virtual void SetValue (int row, object value)
        {
            object item = ParentColumn?.ParentListView?.GetRowObject (row);
            if (item == null || propertyName.Length == 0)
                return;
            PropertyInfo property = item.GetType ().GetProperty (propertyName);
            if (property != null && property.CanWrite)
                property.SetValue (item, ConvertTo (value, property.PropertyType), null);
        }

        private static object ConvertTo (object value, Type type)
        {
            if (value == null || type.IsInstanceOfType (value))
                return value;
            Type target = Nullable.GetUnderlyingType (type) ?? type;
            return Convert.ChangeType (value, target);
        }

        public void BindCell (int row)
        {
            BindListItem (row);
        }

        /// <summary>
        /// Takes the value the cell shows in <paramref name="row"/> as its bound object; a cell
        /// that can't show the row throws CellNotValidException.
        /// </summary>
        public virtual void BindListItem (int row)
        {
            boundObject = GetValue (row);
        }

        /// <summary>
        /// Styles the cell's text: its own provider decides, else the ListView's.
        /// </summary>
        public virtual void GetCellStyle (object sender, CellStyleQueryEventArgs args)
        {
            (CellStyleProvider ?? parentColumn?.ParentListView?.CellStyleProvider)?.Invoke (sender, args);
        }

        public virtual string ObjectToString (CellPosition position, object value)
        {
            return value?.ToString () ?? string.Empty;
        }

        public virtual string ObjectToEditString (CellPosition position, object value)
        {
            return ObjectToString (position, value);
        }

        public virtual object ParseObject (string text)
        {
            return text;
        }

        /// <summary>
        /// The value in the cell's editor, or null when it is not edited (a cell without an editor has none).
        /// </summary>
        public virtual object EditValue
        {
            get { return null; }
            set { }
        }

        /// <summary>
        /// Draws the cell in context.Area.
        /// </summary>
        public abstract void Render (CellContext context, StateType state, CellPosition position);

        /// <summary>What the ListView asks the cell to draw: a cell with Background draws its own background first.</summary>
        public virtual ListCellRenderMode SupportedRenderModes => ListCellRenderMode.Content;

        /// <summary>Draws the cell's background before its content, with the cell's top left corner at 0, 0 (context.Area tells its size).</summary>
        public virtual void RenderBackground (CellContext context, StateType state, CellPosition position)
        {
        }

        /// <summary>Draws over the cell's content (a cell with Foreground in its render modes).</summary>
        public virtual void RenderForeground (CellContext context, StateType state, CellPosition position)
        {
        }

        /// <summary>
        /// Puts an editor over the cell. False when the cell can't be edited.
        /// </summary>
        public virtual bool BeginCellEdit (CellEventArgs args)
        {
            if (!IsEditable)
                return false;
            restartEdit = true;
            return true;
        }

        public virtual void ReleaseEditor ()
        {
        }

        internal void RaiseButtonPressEvent (CellButtonPressEventArgs args) => OnButtonPressEvent (args);

        /// <summary>
        /// A mouse press on a cell of this column; the cell's and the column's ButtonPressEvent
        /// handlers see it.
        /// </summary>
        protected virtual void OnButtonPressEvent (CellButtonEventArgs args)
        {
            ButtonPressEvent?.Invoke (this, args);
            if (!(args is CellButtonPressEventArgs press))
                return;
            parentColumn?.OnButtonPress (press);
            parentColumn?.ParentListView?.OnCellButtonPress (press);
        }

        internal void RaiseLinkButtonEnter (CellPosition cell) => OnLinkButtonEnter (cell);

        internal void RaiseLinkButtonLeave (CellPosition cell) => OnLinkButtonLeave (cell);

        /// <summary>The pointer came over the link cell at <paramref name="cell"/>.</summary>
        protected virtual void OnLinkButtonEnter (CellPosition cell)
        {
        }

        /// <summary>The pointer left the link cell at <paramref name="cell"/>.</summary>
        protected virtual void OnLinkButtonLeave (CellPosition cell)
        {
        }

        /// <summary>
        /// A key pressed on a cell of this column, or in its editor; the column's KeyPressEvent
        /// handlers see it.
        /// </summary>
        protected internal virtual void OnKeyPressEvent (CellKeyPressEventArgs args)
        {
            parentColumn?.OnKeyPress (args);
            parentColumn?.ParentListView?.OnCellKeyPress (args);
        }

        /// <summary>
        /// Ends the edit of the ListView with <paramref name="newValue"/>; false when it refuses.
        /// </summary>
        public virtual bool EndCellEdit (object newValue)
        {
            return parentColumn?.ParentListView?.EndCellEdit (newValue) ?? false;
        }

        public virtual void CancelCellEdit ()
        {
            parentColumn?.ParentListView?.CancelCellEdit ();
        }
    }
}
