/*
 * Lets the user edit a register cash button's label and its withdrawal and deposit directions in a
 * Glade-built dialog. The constructor stores the starting values before calling Initialize, and
 * InitializeForm copies those values into the widgets. DoSave validates the input and writes it
 * back to the same fields. The caller reads the fields through GetButtonText and GetDirection
 * after an Ok response.
 */
using System;
using Glade;
using Gtk;
using Warehouse.Presentation.Dialogs;
using Warehouse.Component;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Presentation;

///<summary>
///Dialog for editing the name and direction of a register cash button.
///</summary>
internal sealed class RegisterCashEditDialog : DialogBase, ITouchFriendlyCustomizable
{
	[Widget]
	Dialog dlgEditNewRegisterCash;
	[Widget]
	Button btnOK;
	[Widget]
	Button btnCancel;
	[Widget]
	Label lblButton;
	[Widget]
	Entry txtButton;
	[Widget]
	Label lblActions;
	[Widget]
	CheckButton chkWithdrawal;
	[Widget]
	CheckButton chkDeposit;

	string buttonText;
	RegisterCashDirection cashDirection;

	public RegisterCashEditDialog(string name, RegisterCashDirection direction)
	{
		buttonText = name;
		cashDirection = direction;
		// The fields are assigned first because InitializeForm copies them into the widgets.
		Initialize();
	}
	
	public override Dialog DialogControl
	{
		get { return this.dlgEditNewRegisterCash; }
	}

	public override string HelpFile
	{
		get { return StringDecoder.Decode(-56700603); }
	}
	
	public string GetButtonText()
	{
		return buttonText;
	}
	
	public RegisterCashDirection GetDirection()
	{
		return cashDirection;
	}
	
	protected override void InitializeForm()
	{
		// This load fills the [Widget] fields, so every widget access below depends on it.
		ComponentHelper.LoadLocalGlade(this, StringDecoder.Decode(-56700506), StringDecoder.Decode(-56700448));

		dlgEditNewRegisterCash.Icon = FormHelper.LoadImage(StringDecoder.Decode(-56712812)).Pixbuf;
		btnOK.SetChildImage(FormHelper.LoadImage(StringDecoder.Decode(-56712989)));
		btnCancel.SetChildImage(FormHelper.LoadImage(StringDecoder.Decode(-56712970)));

		base.InitializeForm();
		InitializeFormStrings();

		txtButton.Text = buttonText;
		// Each flag is tested on its own. Withdrawal|Deposit checks both boxes, and Deposit alone
		// checks only the deposit box.
		chkWithdrawal.Active = (cashDirection & RegisterCashDirection.Withdrawal) == RegisterCashDirection.Withdrawal; 
		chkDeposit.Active = (cashDirection & RegisterCashDirection.Deposit) == RegisterCashDirection.Deposit; 

		// Allow the buttons to save or to just close the dialog.	
		dlgEditNewRegisterCash.Shown += WindowShownHandler;
		btnOK.Clicked += DoSave;
		// Cancel leaves the fields untouched, so the getters still return the constructor's
		// values.
		btnCancel.Clicked += (_, __) => dlgEditNewRegisterCash.Respond(ResponseType.Cancel);
	}
	
	protected override void InitializeFormStrings()
	{
		base.InitializeFormStrings();
		dlgEditNewRegisterCash.Title = Translator.GetString(StringDecoder.Decode(-56700477));
		lblButton.SetText(Translator.GetString(StringDecoder.Decode(-56700333)));
		lblActions.SetText(Translator.GetString(StringDecoder.Decode(-56700322)));
		chkWithdrawal.Label = Translator.GetString(StringDecoder.Decode(-56700457));
		chkDeposit.Label = Translator.GetString(StringDecoder.Decode(-56699351));
		btnOK.SetChildLabelText(Translator.GetString(StringDecoder.Decode(-56712955)), false);
		btnCancel.SetChildLabelText(Translator.GetString(StringDecoder.Decode(-56712948)), false);
	}
	private void DoSave(object sender, EventArgs args)
	{
		// Validate first - don't let the user save without providing a button name.
		if (string.IsNullOrWhiteSpace(txtButton.Text))
		{
			// Whitespace-only names are rejected, and focus returns to the name entry so it can be
			// corrected.
			MessageError.ShowDialog(Translator.GetString(StringDecoder.Decode(-56699962)), ErrorSeverity.Warning, null, MessageButtons.OK);
			txtButton.GrabFocus();
			return;
		}
		
		RegisterCashDirection direction = 0;
		// A hidden checkbox adds nothing even when it is checked. For example, a hidden but active
		// deposit box is left out of the result.
		if(chkWithdrawal.Visible && chkWithdrawal.Active)
			direction |= RegisterCashDirection.Withdrawal;
		
		if(chkDeposit.Visible && chkDeposit.Active)
			direction |= RegisterCashDirection.Deposit;
		
		// At least one visible, checked direction is required.
		if(direction == 0)
		{
			MessageError.ShowDialog(Translator.GetString(StringDecoder.Decode(-56700878)), ErrorSeverity.Warning, null, MessageButtons.OK);
			return;
		}
		
		// Store the direction for the caller.
		cashDirection = direction;
		
		// Store the name for the caller.
        buttonText = txtButton.Text;
		
		// The fields are overwritten only after both checks pass, so a rejected attempt keeps the
		// earlier values. The name is stored as typed, with no trimming.
		dlgEditNewRegisterCash.Respond(ResponseType.Ok);
	}

	/// <summary>
	/// Only the OK and Cancel buttons are enlarged for touch use.
	/// </summary>
	public void MakeForTouchFriendly()
	{
		FormHelper.MakeButtonBigger(btnOK);
		FormHelper.MakeButtonBigger(btnCancel);
	}
	
	/// <summary>
	/// Registered in InitializeForm, so the name entry gets focus each time the dialog is shown.
	/// </summary>
	private void WindowShownHandler(object sender, EventArgs e)
	{
		// Give focus to the name on load.
		txtButton.GrabFocus();
	}
}
