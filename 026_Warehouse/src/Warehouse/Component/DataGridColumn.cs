using System;
using Gtk;
using Warehouse.Data.DataBinding;

namespace Warehouse.Component
{
	/// <summary>
	/// One column of a DataGrid: a text cell showing the store column SourceColumn, which holds
	/// the source value as CellToString made it. Edits come back through Edited; the grid turns
	/// the text into a source value with CellToObject. Sorting compares the texts with Compare.
	/// </summary>
	public class DataGridColumn : ICloneable
	{
		private readonly CellRendererText cell = new CellRendererText ();
		private bool editEnabled = true;

		public DataGridColumn (int sourceColumn, string name)
		{
			SourceColumn = sourceColumn;
			SourceColumnName = name;
			CreateTreeViewColumn (name);
		}

		public DataGridColumn (string sourceName, string name)
		{
			SourceColumn = -1;
			SourceColumnName = sourceName;
			CreateTreeViewColumn (name);
		}

		public event EditedHandler Edited;

		public int SourceColumn { get; private set; }

		public string SourceColumnName { get; private set; }

		public TreeViewColumn TreeViewColumn { get; set; }

		public string HeaderText => TreeViewColumn?.Title;

		public float HorizontalAlign
		{
			get { return cell.Xalign; }
			set { cell.Xalign = value; }
		}

		public bool EditEnabled
		{
			get { return editEnabled; }
			set
			{
				editEnabled = value;
				cell.Editable = value;
			}
		}

		private void CreateTreeViewColumn (string title)
		{
			TreeViewColumn = new TreeViewColumn { Title = title, Resizable = true };
			TreeViewColumn.PackStart (cell, true);
			cell.Editable = editEnabled;
			cell.Edited += (o, args) => OnEdited (o, args);
			cell.EditingCanceled += (o, args) => OnEditingCanceled (o, args);
			if (SourceColumn >= 0)
				BindStoreColumn ();
		}

		private void BindStoreColumn ()
		{
			TreeViewColumn.AddAttribute (cell, "text", SourceColumn);
			TreeViewColumn.SortColumnId = SourceColumn;
		}

		/// <summary>Finds the source column of a column that was given by its source name.</summary>
		public void Bind (BindManager manager)
		{
			if (SourceColumn >= 0) {
				SourceColumnName = manager.Columns [SourceColumn].Name;
				return;
			}
			BindColumn column = manager.Columns [SourceColumnName]
				?? throw new ArgumentException (String.Format ("There is no source column named {0}", SourceColumnName));
			SourceColumn = column.Index;
			BindStoreColumn ();
		}

		public virtual string CellToString (object cellValue)
		{
			return cellValue == null ? string.Empty : cellValue.ToString ();
		}

		public virtual object CellToObject (string cellValue)
		{
			return cellValue;
		}

		public virtual int Compare (string valA, string valB)
		{
			return string.Compare (valA, valB, StringComparison.CurrentCulture);
		}

		public int SortFunc (TreeModel model, TreeIter a, TreeIter b)
		{
			return Compare ((string) model.GetValue (a, SourceColumn), (string) model.GetValue (b, SourceColumn));
		}

		internal virtual void OnCellFocusReceived (object sender, CellFocusReceivedArgs args)
		{
		}

		internal virtual void OnKeyPressed (object sender, KeyPressEventArgs args)
		{
		}

		protected virtual void OnEdited (object o, EditedArgs args)
		{
			Edited?.Invoke (o, args);
		}

		protected virtual void OnEditingCanceled (object sender, EventArgs e)
		{
		}

		public object Clone ()
		{
			return MemberwiseClone ();
		}
	}
}
