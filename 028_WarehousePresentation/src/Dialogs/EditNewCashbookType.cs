/*
 * Modal dialog, loaded from a UI file, that creates or edits a cashbook type: its name, base
 * turnover type and Transfer option. Given null, InitializeEntries makes a new CashbookType;
 * otherwise the fields start from the given one. OK rejects a blank name, copies the fields back
 * through GetCashbookType, commits and responds Ok, while Cancel responds without saving.
 */
using System;
using GLib;
using Gtk;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Presentation.Widgets;

namespace Warehouse.Presentation.Dialogs
{
	public class EditNewCashbookType : DialogBase
	{
		CashbookType editedType;

	    /// <summary>
	    /// Bound from the UI file loaded in InitializeForm.
	    /// </summary>
	    [Builder.Object] protected Dialog dlgEditNewCashbookType;
		[Builder.Object] protected Button btnOK;
		[Builder.Object] protected Button btnCancel;
		[Builder.Object] protected Label lblName;
		[Builder.Object] protected Label lblType;
		[Builder.Object] protected Entry txtName;
		[Builder.Object] protected ComboBox cboType;
	    [Builder.Object] protected CheckButton chkTransfer;
		
		public override Dialog DialogControl {
			get { return dlgEditNewCashbookType; }
		}
		
		public override string HelpFile {
			get { 
				return "ChooseEditCashbookType.html";
			}
		}
		
		public EditNewCashbookType (CashbookType editedType)
		{
			this.editedType = editedType;
			Initialize ();
		}
		
		protected override void InitializeForm() 
		{ 
			// Must come first, since everything after it uses the bound widgets.
			FormHelper.LoadGlade(this, "Dialogs.EditNewCashbookType.ui", "dlgEditNewCashbookType");
			btnOK.SetChildImage (FormHelper.LoadImage("Ok.png", 24, 24));
			btnCancel.SetChildImage (FormHelper.LoadImage("Cancel.png", 24, 24));

			base.InitializeForm ();
			InitializeFormStrings ();
			// Runs after the strings are set; it is virtual, so a subclass can change how the
			// fields are filled.
			InitializeEntries ();

			dlgEditNewCashbookType.Shown += new EventHandler (dlgEditNewGroup_Shown);
		}
		
		protected override void InitializeFormStrings() 
		{
			dlgEditNewCashbookType.Title = editedType != null ? Translator.GetString("Edit Cashbook Type") : Translator.GetString("New Cashbook Type");
			lblName.SetText(Translator.GetString("Name:"));
			lblType.SetText(Translator.GetString("Type:"));
		    chkTransfer.Label = Translator.GetString("Transfer");

			btnOK.SetChildLabelText(Translator.GetString("Save"));
			btnCancel.SetChildLabelText(Translator.GetString("Cancel"));
		}
		
		protected virtual void InitializeEntries () 
		{
			// A new type gets an empty name field; an edited one shows its current name.
			if (editedType == null)
				editedType = new CashbookType ();
			else 
			{
				txtName.Text = editedType.Name;
			}

		    if (editedType.TypeOption.HasFlag(CashbookTypeOption.Transfer))
		        chkTransfer.Active = true;
            else
                chkTransfer.Active = false;

			// Preselects the entry whose key equals the type's BaseType as an integer.
			cboType.Load (CashbookType.GetAllBaseTypePairs(), "Key", "Value", (int)editedType.BaseType);
		}
		
		protected void dlgEditNewGroup_Shown(object sender, EventArgs e)
		{
			txtName.GrabFocus ();
		}

		/// <summary>
		/// Writes the fields into the same editedType object and returns it. TypeOption is reset to
		/// Normal and only Transfer is added back, so the checkbox alone decides the options.
		/// </summary>
		public CashbookType GetCashbookType ()
		{
			editedType.Name = txtName.Text;
			editedType.BaseType = (TurnoverType)cboType.GetSelectedValue ();
		    editedType.TypeOption = CashbookTypeOption.Normal;
		    if (chkTransfer.Active)
		        editedType.TypeOption |= CashbookTypeOption.Transfer;
            return editedType;
		}

		private bool Validate ()
		{
			// A name of only spaces is rejected, but GetCashbookType stores the text as typed,
			// untrimmed.
			if (txtName.Text.Trim().Length == 0) 
			{
				MessageError.ShowDialog (Translator.GetString("Cashbook type name cannot be empty!"), ErrorSeverity.Warning, null, MessageButtons.OK);
				return false;
			}

			return true;
		}

		protected void btnOK_Clicked (object o, EventArgs args)
		{
			if (!Validate ())
				return;

			// The type is committed before the dialog responds, so the caller gets Ok only after
			// the save has run.
			GetCashbookType ().CommitChanges ();
			dlgEditNewCashbookType.Respond (ResponseType.Ok);
		}

		protected void btnCancel_Clicked (object o, EventArgs args)
		{
			dlgEditNewCashbookType.Respond (ResponseType.Cancel);
		}
	}
}
