/*
 * Shows numeric cells right-aligned, optionally with a fixed number of decimals, and parses edited
 * text back to float. Focus sets the editing flag and re-renders the entry text, and committing or
 * cancelling clears the flag. Sorting compares the parsed values.
 */
using System;
using Gtk;

namespace Warehouse.Component
{
	public class DataGridColumnFloat: DataGridColumn
	{
		private int fractionLength = 2;
		
		public int FractionLength
		{
			get { return fractionLength; }
			set { fractionLength = value; }
		}
		
		private bool frozenFractionLength = false;
		
		public bool FreezeFractionLength
		{
			get { return frozenFractionLength; }
			set { frozenFractionLength = value; }
		}
		
		private bool unfreezeFractionLengthOnEdit = true;
		
		public bool UnfreezeFractionLengthOnEdit
		{
			get { return unfreezeFractionLengthOnEdit; }
			set { unfreezeFractionLengthOnEdit = value; }
		}
		
		
		private bool nowEditing = false;
		
		public DataGridColumnFloat(int sourceColumn, string name): base (sourceColumn, name)
		{
			HorizontalAlign = 1.0f;
		}
		
		public DataGridColumnFloat(string sourceName, string name): base (sourceName, name)
		{
			HorizontalAlign = 1.0f;
		}
		
		public override string CellToString(object cellValue)
		{
			try
			{
				float val = float.Parse(cellValue.ToString());

				// With fractionLength 2, the value 3.14159 shows as 3.14 when frozen and not being
				// edited. Otherwise it shows as the default float text 3.14159. The N format also
				// inserts the current culture's group separators.
				if(frozenFractionLength)
				{
					if(unfreezeFractionLengthOnEdit && nowEditing)
					{
						return val.ToString();
					} else {
						return val.ToString("N"+fractionLength.ToString());
					}
				} else {
					return val.ToString();
				}
			}
			catch
			{
				// A null value or unparsable text shows as 0.
				return 0.ToString();
			}
		}
		
		public override object CellToObject (string cellValue)
		{
			try
			{
				// Empty or null text returns the int 0, while a parse failure returns the float
				// 0f.
				if (cellValue == null || cellValue.Length==0) return 0;
				
				return float.Parse(cellValue);
			}
			catch
			{
				return 0f;
			}
		}
		
		public override int Compare(string valA, string valB)
		{
			float a;
			
			// If either string fails to parse, the pair compares equal.
			if (!float.TryParse(valA, out a)) return 0;

			float b;
			
			if (!float.TryParse(valB, out b)) return 0;
			
			if (a < b) return -1;
			else if (a > b) return 1;
			else return 0;
		}
		
		internal override void OnCellFocusReceived (object sender, CellFocusReceivedArgs args)
		{
			this.nowEditing = true;
			
			if (args.TreeChildren[0] is Gtk.Entry)
			{
				Gtk.Entry editEntry = (Gtk.Entry)args.TreeChildren[0];
				// The text is re-parsed by CellToString; since nowEditing is already true, fixed
				// decimals are dropped when UnfreezeFractionLengthOnEdit is set.
				editEntry.Text = CellToString(editEntry.Text);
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
