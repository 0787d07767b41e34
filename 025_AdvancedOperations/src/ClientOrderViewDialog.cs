/*
 * Lets the user edit two free-text messages, a custom welcome message and a custom logged-out user
 * message, in a Glade-built dialog. The constructor stores the incoming texts and starts
 * initialization, and InitializeForm loads the widgets, wires the buttons and key handlers, then
 * copies the stored texts into the text views. Pressing OK copies the edited buffers back into the
 * fields and responds Ok, so callers read the new texts through GetWelcomeMessage and
 * GetLoggedOutMessage. After Cancel the getters return the constructor values unchanged.
 */
using Gtk;
using Glade;
using System;
using System.Text;

using Warehouse.Presentation.Dialogs;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Business.Entities;

sealed class ClientOrderViewDialog :DialogBase
{
	#pragma warning disable 649
	/// <summary>
	/// The [Widget] fields are assigned by name from the Glade file when it is loaded, which is why
	/// warning 649 (field never assigned) is silenced around them.
	/// </summary>
	[Widget] Dialog dlgClientOrderViewSettings;   
	[Widget] Button btnOK;   
	[Widget] Button btnCancel;  
	
	[Widget] Label lblCustomWelcomeMessage;
	[Widget] TextView txvCustomWelcomeMessage;

	[Widget] Label lblCustomLoggedOutMessage;
	[Widget] TextView txvCustomLoggedOutMessage;
	#pragma warning restore 649

	/// <summary>
	/// Hold the constructor values until OK replaces them with the edited text; they may be null if
	/// the caller passed null and OK was never pressed.
	/// </summary>
	string customWelcomeMessage;
	string customLoggedOutMessage;

	public ClientOrderViewDialog(string customWelcomeMessage, string customLoggedOutMessage)
	{
		this.customWelcomeMessage = customWelcomeMessage;
		this.customLoggedOutMessage = customLoggedOutMessage;

		this.Initialize();
	}

	private void HandleKeyPressEvent(object o, KeyPressEventArgs args)
	{
		// Plain Enter inserts a newline itself and sets RetVal to true, marking the key as handled
		// so it goes no further. Shift+Enter is not matched and keeps its default handling.
		if ((args.Event.Key == Gdk.Key.Return || args.Event.Key == Gdk.Key.KP_Enter) && (args.Event.State & Gdk.ModifierType.ShiftMask) == 0)
		{
			(o as TextView)?.Buffer.InsertAtCursor("\n");
			args.RetVal = true;
		}
	}

	public override Dialog DialogControl
	{
		get { return dlgClientOrderViewSettings; }
	}

	/// <summary>
	/// Returns false to switch off the base class's saving of dialog settings for this dialog.
	/// </summary>
	protected override bool SaveDialogSettings => false;

	public string GetWelcomeMessage()
	{
		return customWelcomeMessage;
	}

	public string GetLoggedOutMessage()
	{
		return customLoggedOutMessage;
	}

	protected override void InitializeForm()
	{
		// The widget fields are only usable after this load, so every step below that touches them
		// must follow it.
		ComponentHelper.LoadLocalGlade (this, "ClientOrderViewSettings.glade", "dlgClientOrderViewSettings");
		dlgClientOrderViewSettings.Icon = FormHelper.LoadImage ("Warehouse.Images.jae6.png").Pixbuf;

		ComponentHelper.DisableTouchFriendly(dlgClientOrderViewSettings);

		btnOK.SetChildImage (FormHelper.LoadImage ("Warehouse.Images.jahh.png"));
		btnCancel.SetChildImage (FormHelper.LoadImage ("Warehouse.Images.jahy.png"));

		base.InitializeForm();

		btnOK.Clicked += Ok;
		// Cancel answers with DeleteEvent, the same response as closing the window, and leaves the
		// stored messages untouched.
		btnCancel.Clicked += (o, p) => dlgClientOrderViewSettings.Respond(ResponseType.DeleteEvent);
		txvCustomWelcomeMessage.KeyPressEvent += HandleKeyPressEvent;
		txvCustomLoggedOutMessage.KeyPressEvent += HandleKeyPressEvent;

		InitializeFormStrings();
		FillData();
	}

	protected override void InitializeFormStrings()
	{
		base.InitializeFormStrings();
		dlgClientOrderViewSettings.Title = Translator.GetString("Client order view configuration");
		lblCustomWelcomeMessage.SetText(Translator.GetString("Custom welcome message:"));
		lblCustomLoggedOutMessage.SetText(Translator.GetString("Custom logged out user message:"));
		btnOK.SetChildLabelText(Translator.GetString("Ok"));
		btnCancel.SetChildLabelText(Translator.GetString("Cancel"));
	}

	void FillData()
	{
		// A null message is shown as an empty text view rather than being passed to the buffer.
		txvCustomWelcomeMessage.Buffer.Text = customWelcomeMessage??string.Empty;
		txvCustomLoggedOutMessage.Buffer.Text = customLoggedOutMessage??string.Empty;
	}

	void Ok(object o, EventArgs args)
	{
		// The buffer text replaces the stored value, so an emptied text view yields an empty
		// string, not null.
		customWelcomeMessage = txvCustomWelcomeMessage.Buffer.Text;
		customLoggedOutMessage = txvCustomLoggedOutMessage.Buffer.Text;

		dlgClientOrderViewSettings.Respond(ResponseType.Ok);
	}
}
