/*
 * Shows DateTime cells in the view format, and in the edit format while a cell is being edited.
 * Focus sets the editing flag and rewrites the entry's text from the view format into the edit
 * format. Committing or cancelling the edit clears the flag again. Sorting parses both strings
 * with the view format.
 */
using System;
using Gtk;
using Warehouse.Business;

namespace Warehouse.Component
{
	public class DataGridColumnDate: DataGridColumn
	{
		private string viewModeFormat = string.Empty;
		
		public string ViewModeFormat
		{
			get { return viewModeFormat; }
			set { viewModeFormat = value; }
		}

		private string editModeFormat = string.Empty;
		
		public string EditModeFormat
		{
			get { return editModeFormat; }
			set { editModeFormat = value; }
		}
		
		/// <summary>
		/// Set from focus until commit or cancel, and decides which format CellToString applies.
		/// </summary>
		private bool nowEditing;
		
		public DataGridColumnDate(int sourceColumn, string name) : base(sourceColumn, name)
		{
			nowEditing = false;
		}
		
		public DataGridColumnDate(string sourceName, string name) : base(sourceName, name)
		{
			nowEditing = false;
		}
	
		public override string CellToString(object cellValue)
		{
			try
			{
				DateTime d = (DateTime) cellValue;
				
				return BusinessDomain.GetFormattedDate(d, nowEditing ? editModeFormat : viewModeFormat);
			}
			catch
			{
				// Any exception, such as unboxing a null or non-DateTime value, yields this
				// placeholder instead of propagating.
				return "??/??/????";
			}
		}
		
		public override object CellToObject (string cellValue)
		{
			try
			{
				return BusinessDomain.GetDateValue(cellValue, editModeFormat);
			}
			catch
			{
				return new DateTime(2000, 1, 1);
			}
		}
		
		public override int Compare(string valA, string valB)
		{
			DateTime dateA = BusinessDomain.GetDateValue(valA, viewModeFormat);
			// A value that comes back as DateTime.MinValue makes the pair compare equal.
			if (dateA == DateTime.MinValue) return 0;
			
			DateTime dateB = BusinessDomain.GetDateValue(valB, viewModeFormat);
			if (dateB == DateTime.MinValue) return 0;
			
			if (dateA < dateB) return -1;
			else if (dateA > dateB) return 1;
			else return 0;
		}
		
		internal override void OnCellFocusReceived (object sender, CellFocusReceivedArgs args)
		{
			this.nowEditing = true;
			
			if (args.TreeChildren[0] is Gtk.Entry)
			{
				Gtk.Entry editEntry = (Gtk.Entry)args.TreeChildren[0];
				// The flag is set above first, so the date parsed with the view format is
				// re-rendered in the edit format.
				editEntry.Text = CellToString(BusinessDomain.GetDateValue(editEntry.Text, viewModeFormat));
			}
			
			base.OnCellFocusReceived(sender, args);
		}
		
		protected override void OnEdited(object o, EditedArgs args)
		{
			nowEditing = false;
			
			base.OnEdited(o, args);
		}
		
		protected override void OnEditingCanceled(object sender, EventArgs e)
		{
			nowEditing = false;
			base.OnEditingCanceled(sender, e);
		}
	}
}
