using System;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;

namespace Warehouse.Presentation.Forms
{
	/// <summary>
	/// Makes or edits one line of other expenses: its text and its amount. OK answers only for an
	/// amount that is a number; GetOtherExpensesDetail gives the line of one unit at that amount.
	/// </summary>
	public class EditNewOtherExpense : EditNew
	{
		readonly OtherExpensesDetail detail;
		Entry txtNote;
		Entry txtPrice;

		/// <param name="detail">The line to edit, or null for a new one.</param>
		public EditNewOtherExpense (OtherExpensesDetail detail)
		{
			this.detail = detail;
			dlgEditNew.Title = detail == null ? Translator.GetString ("New expense") : Translator.GetString ("Edit expense");
			txtNote.Text = detail?.Note ?? string.Empty;
			txtPrice.Text = detail == null ? string.Empty : Number.ToEditString (detail.PriceIn);
		}

		protected override void InitializeForm ()
		{
			base.InitializeForm ();
			txtNote = new Entry { Name = "txtNote" };
			txtPrice = new Entry { Name = "txtPrice", ActivatesDefault = true };
			var tblFields = new Table (2, 2, false) { ColumnSpacing = 6, RowSpacing = 4 };
			tblFields.Attach (new Label (Translator.GetString ("Note:")) { Xalign = 0 }, 0, 1, 0, 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
			tblFields.Attach (txtNote, 1, 2, 0, 1);
			tblFields.Attach (new Label (Translator.GetString ("Amount:")) { Xalign = 0 }, 0, 1, 1, 2, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
			tblFields.Attach (txtPrice, 1, 2, 1, 2);
			algContents.Add (tblFields);
			tblFields.ShowAll ();
		}

		protected override void btnOK_Clicked (object o, EventArgs args)
		{
			if (!Number.IsValidExpression (txtPrice.Text)) {
				txtPrice.SelectRegion (0, txtPrice.Text.Length);
				txtPrice.GrabFocus ();
				return;
			}
			base.btnOK_Clicked (o, args);
		}

		public OtherExpensesDetail GetOtherExpensesDetail ()
		{
			double price = Number.ParseExpression (txtPrice.Text);
			return new OtherExpensesDetail { Note = txtNote.Text.Trim (), Quantity = detail?.Quantity ?? 1, PriceIn = price, OriginalPriceIn = price };
		}
	}
}
