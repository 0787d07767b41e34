/*
 * Shows a fullscreen dialog used both for login and for shift substitution. The password or card
 * code comes from the layout's pinpad or from the keyboard, which the window's key handler sends
 * into the layout. The OK path, the card reader and the barcode scanner all check the user, then
 * call RegisterLoginAction before answering Ok. Closing unhooks the card reader and scanner that
 * initialization hooked.
 */
using System;
using System.Collections.Generic;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Action = System.EventHandler;

internal sealed class UserLoginDialog: UserLoginBase
{
	readonly LoginAction loginAction;
	readonly bool returnKeyPressed;
	
	List<User> users;
	Dialog window;
	UserLoginLayout lc;

	public UserLoginDialog (LoginAction loginAction, bool returnKeyPressed)
	{
		this.loginAction = loginAction;
		this.returnKeyPressed = returnKeyPressed;
		Initialize ();
	}
	
	#region UserLoginBase implementation

	public override Dialog DialogControl {
		get {
			return window;
		}
	}

	public override string HelpFile {
		get {
			return null;
		}
	}

	protected override bool SaveDialogSettings {
		get {
			return false;
		}
	}

	protected override void InitializeForm()
	{
		window = new Dialog();
		Gdk.Pixbuf[] l = new Gdk.Pixbuf[3];
		l[0] = FormHelper.LoadImage("AppIcons.Dialogs.jpg").Pixbuf;
		l[1] = FormHelper.LoadImage("AppIcons.Dialogs-24.jpg").Pixbuf;
		l[2] = FormHelper.LoadImage("AppIcons.Dialogs-48.jpg").Pixbuf;			
		window.IconList = l;
		window.WindowPosition = Gtk.WindowPosition.Center;
		window.ActionArea.Hide();
		
		// ConnectBefore runs this handler ahead of the window's default key handling, so keys
		// reach the password field first.
		window.KeyPressEvent+= BeforeKeyPressEvent;
		
		
		// The layout must exist before LoadForm fills its user list and before any key press
		// reaches BeforeKeyPressEvent.
		lc = new UserLoginLayout(returnKeyPressed, loginAction);
		
		lc.AddPositiveHandler (OnLoginOkClick);
		lc.AddNegativeHandler (OnLoginCancelClick);
		lc.Show();
		window.VBox.PackStart(lc, true, true, 0);
		
		
		base.InitializeForm();
		InitializeFormStrings();
		LoadForm();
		PresentationDomain.EnableCardReader (OnCardRead);
		PresentationDomain.EnableBarcodeScanner (OnCardRead);
		window.Maximize();
		window.Fullscreen();
	}
	
	[GLib.ConnectBefore]
	void BeforeKeyPressEvent (object o, Gtk.KeyPressEventArgs args)
	{
		Gdk.Key key = args.Event.Key;
		switch (key) {
			case Gdk.Key.Return:
			case Gdk.Key.KP_Enter:
				// Enter first dismisses an error that is showing; only the next Enter submits.
				if(lc.IsErrorVisible()) lc.HideError();
				else OkClick();
				break;
			case Gdk.Key.BackSpace:
				string password = lc.GetPassword();
				if(!string.IsNullOrEmpty(password))lc.SetPassword(password.Substring(0, password.Length - 1));
				break;
			default:
				// Keys with no Unicode value map to 0 and are ignored, so Shift or arrow keys add
				// nothing.
				char typedChar = (char)Gdk.Keyval.ToUnicode ((uint)key);
				if (typedChar != 0) lc.SetPassword(lc.GetPassword()+typedChar.ToString());
				break;
		}
	}

	protected override void InitializeFormStrings ()
	{
		base.InitializeFormStrings ();
		window.Title = loginAction == LoginAction.Login
			? Translator.GetString ("Login dialog title") : Translator.GetString ("Shift substitution title");
	}
	#endregion
	#region Events handler
	void LoadForm()
	{
		users = User.GetAll ();
		lc.LoadUsers(users);
	}
	#endregion
	#region Protected members

	protected override void OnClosing()
	{
		PresentationDomain.DisableBarcodeScanner(OnCardRead);
		PresentationDomain.DisableCardReader(OnCardRead);
	}

	public void DisableCancel ()
	{
		window.Deletable = false;
		lc.GetPinpad ().CloseDisabled = true;
	}

	void OkClick()
	{
		User u = lc.GetSelectedUser();
		User crd = u;
		// If the text is not the selected user's password, it is tried as a card code; blank text
		// gives null and so a denial.
		if (!crd.CheckPassword(lc.GetPassword()))
			crd = !string.IsNullOrWhiteSpace(lc.GetPassword()) ? User.GetByCard(lc.GetPassword()) : null;

		// For Login, only the user already logged in is accepted (anyone when no one is).
		if (crd == null || crd.Deleted || (loginAction == LoginAction.Login && BusinessDomain.LoggedInUser != null && crd.Id != BusinessDomain.LoggedInUser.Id)) {
			if (loginAction == LoginAction.Login)
				lc.ShowError(Translator.GetString("Accessing denied"));
			else {
				// A failed shift substitution is logged against the selected user, not the card
				// holder.
				ApplicationLogEntry.AddNew (Translator.GetString ("Failed login"), u.Id);
				lc.ShowError(Translator.GetString("Unable to authorize shift substitution"));
			}
			
			// The entry is cleared after each denial so the next attempt starts empty.
			lc.SetPassword(string.Empty);
			return;
		}

		RegisterLoginAction (crd);
		window.Respond(ResponseType.Ok);

	}
	
	/// <summary>
	/// Login switches to the user and keeps it as the last one logged in; every action hands the
	/// user on in SelectedUser.
	/// </summary>
	void RegisterLoginAction (User user)
	{
		if (loginAction == LoginAction.Login) {
			BusinessDomain.LoggedInUser = user;
			var config = BusinessDomain.AppConfiguration;
			config.LastLoggedInUserId = user.Id;
			config.SaveSetting(() => config.LastLoggedInUserId);
			ApplicationLogEntry.AddNew (Translator.GetString ("Successful login"), user.Id);
		}
		SelectedUser = user;
	}

	void OnCardRead (object sender, IdentificationReadArgs args)
	{
		var user = User.GetByCard(args.Identification);
		// Card and barcode reads apply the same checks as the OK path, without the password step
		// or the failure log.
		if (user == null || user.Deleted || (loginAction == LoginAction.Login && BusinessDomain.LoggedInUser != null && user.Id != BusinessDomain.LoggedInUser.Id)) {
			lc.ShowError(Translator.GetString("No user is associated with the specified card."));
			return;
		}
		RegisterLoginAction(user);
		window.Respond(ResponseType.Ok);
	}

	void OnLoginOkClick (object sender, EventArgs args)
	{
		OkClick ();
	}

	void OnLoginCancelClick (object sender, EventArgs args)
	{
		window.Respond(ResponseType.Cancel);
	}
	#endregion
}
