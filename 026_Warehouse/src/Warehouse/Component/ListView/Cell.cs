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
            boundObject = GetValue (row);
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

        /// <summary>
        /// A mouse press on a cell of this column; the column's ButtonPressEvent handlers see it.
        /// </summary>
        protected internal virtual void OnButtonPressEvent (CellButtonPressEventArgs args)
        {
            parentColumn?.OnButtonPress (args);
            parentColumn?.ParentListView?.OnCellButtonPress (args);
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
