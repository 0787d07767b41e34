/*
 * Shows the cloud login dialog built from a glade file and exchanges the entered email and
 * password for an access token. InitializeForm binds the widgets, wires the buttons and runs the
 * base setup, then fills in the last email and the texts. Continue may loop through extra requests
 * when the service asks for an invitation code or a workstation. Only a successful request stores
 * the token and closes the dialog with Ok. Forgotten password and Register work without closing
 * the dialog.
 */
using System;
using Glade;
using Gtk;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Sync.Common;

internal sealed class SyncUserLoginDialog : DialogBase
{
#pragma warning disable 649
	/// <summary>
	/// These fields are filled by LoadLocalGlade from the same-named widgets in the glade file,
	/// which is why the never-assigned warning is suppressed.
	/// </summary>
	[Widget]
	private Gtk.Dialog dlgSyncUserLogin;
	[Widget]
	private Gtk.Alignment algImage;
	[Widget]
	private Gtk.Button btnRegister;
	[Widget]
	private Gtk.Button btnForgottenPassword;
	[Widget]
	private Gtk.Button btnOK;
	[Widget]
	private Gtk.Button btnCancel;
	[Widget]
	private Gtk.Label lblEmail;
	[Widget]
	private Gtk.Label lblPassword;
	[Widget]
	private Gtk.Entry txtEmail;
	[Widget]
	private Gtk.Entry txtPassword;
#pragma warning restore 649
	
	public SyncUserLoginDialog()
	{
		this.Initialize();
	}
	
	public override Gtk.Dialog DialogControl {
		get { return dlgSyncUserLogin; }
	}
	
	protected override bool SaveDialogSettings {
		get { return false; }
	}
	
	protected override void InitializeForm()
	{
		// This load must come first, because it binds every widget field used below.
		ComponentHelper.LoadLocalGlade(this, "UserLoginDialog.glade"); //NOXLATE
		
		dlgSyncUserLogin.Icon = FormHelper.LoadImage("IMG_SYDERIA_ICON").Pixbuf;
		
		btnOK.SetChildImage(FormHelper.LoadImage("IMG_CONTINUE"), null);
		btnCancel.SetChildImage(FormHelper.LoadImage("IMG_CANCEL"), null);
		Gtk.Image imgLogoSyderia = FormHelper.LoadLocalImage("IMG_SYDERIA_LOGIN_ICON"); //NOXLATE
		imgLogoSyderia.Show();
		algImage.Add(imgLogoSyderia);
		
		// Runs on realize, after the remembered email is filled in below, so a known email sends
		// focus straight to the password.
		dlgSyncUserLogin.Realized += (o, args) => {
			if (!string.IsNullOrEmpty(txtEmail.Text)) {
				txtPassword.GrabFocus();
				return;
			}
			txtEmail.GrabFocus();
		};
		
		btnForgottenPassword.Clicked += (o, args) => {
			string email;
			using (MessageEntry oMsgEntry = new MessageEntry(Translator.GetString("Sync.ForgottenPassword"),
			                                                  null, Translator.GetString("InsertYourEmail"), "DLG_RESET_SELDANEX_PASSWORD"))
			{
				oMsgEntry.Buttons = MessageButtons.OKCancel;
				if (oMsgEntry.Run() != ResponseType.Ok) {
					return;
				}
				
				email = oMsgEntry.Text;
			}
			if (string.IsNullOrWhiteSpace(email)) {
				MessageError.ShowDialog(Translator.GetString("EmailRequired"), ErrorSeverity.Critical);
				return;
			}
			ServiceResponse oManage = new ServiceResponse();
			oManage.Execute(oManage.CreateClient().ResetRegistrationPassword, new System.Collections.Generic.Dictionary<string, string>() { { "email", email } }, true); //NOXLATE
			string strError = oManage.ExtractErrorMessage();
			// There are three outcomes: no failure and no message means the request was sent, the
			// service text ERROR means it was rejected, and anything else is treated as a
			// communication problem.
			if (!oManage.HasFailed() && strError == null) {
				MessageError.ShowDialog(Translator.GetString("AskingPasswordResetSent"), ErrorSeverity.Info);
			} else if (strError == "ERROR") {
				MessageError.ShowDialog(Translator.GetString("AskingPasswordReset.ErrorMessage"), ErrorSeverity.Critical);
			} else {
				MessageError.ShowDialog(Translator.GetString("AskingPasswordReset.CommunicationError"), ErrorSeverity.Critical);
			}
		};
		
		// The address is a resource string followed by the current locale code.
		btnRegister.Clicked += (o, args) => ComponentHelper.OpenUrlInBrowser(StringResources.GetString(-1678069484) + Translator.CurrentLocale);
		
		btnOK.Clicked += (o, args) => {
			ServiceResponse oWebService = new ServiceResponse();
			ManageServiceClient oClient = oWebService.CreateClient();
			MessageProgress oMsgProgress = null;
			bool blFirstRequestForCode = false;
			string strAskedCode = null;
			do {
				string strError;
				using (oMsgProgress = new MessageProgress(
					null,
					Translator.GetString("ValidatingTheData"),
					null,
					true)) {
					oMsgProgress.Show();
					EventHandler msgProgressPulseCallback = (sender, e) => oMsgProgress.PulseCallback();
					// The handler lets ServiceCall's polling pulse this progress window. It is
					// removed right after the call, so a disposed window is not pulsed by later
					// calls on oWebService.
					oWebService.AddProgressHandler(msgProgressPulseCallback);
					var data = new System.Collections.Generic.Dictionary<string, string>() {
						{ "email", txtEmail.Text }, //NOXLATE
						{ "password", txtPassword.Text } }; //NOXLATE
					// On a retry, the code or workstation answer gathered below is sent along with
					// the same email and password.
					if (null != strAskedCode) {
						data.Add("code", strAskedCode);
					}
					oWebService.Execute(oClient.RequestAccessToken, data, true);
					oWebService.RemoveProgressHandler(msgProgressPulseCallback);
					strError = oWebService.ExtractErrorMessage();
					if (!oWebService.HasFailed() && null == strError) {
						System.Collections.Generic.Dictionary<string, string> result = oWebService.GetHeaders();
						SyncConfiguration.GetInstance().ICAccessToken = result["access_token"]; //NOXLATE
						SyncConfiguration.GetInstance().ICLastEmail = txtEmail.Text;
						ClientConfiguration.LoadLoggedInUser(result);
						dlgSyncUserLogin.Respond(ResponseType.Ok);
						// Leaving through break also disposes the progress window through the
						// using block.
						break;
					}
				}
				// Any failed attempt clears the stored token.
				SyncConfiguration.GetInstance().ICAccessToken = string.Empty;
				if (strError == "INVITATION_CODE") { //NOXLATE
					// The helper fills strAskedCode and blFirstRequestForCode. A continue in a
					// do-while jumps to the while test, so a retry happens only when
					// blFirstRequestForCode ends up true.
					if (ClientSessionHelper.TryGetManagerState(ref strAskedCode, ref blFirstRequestForCode)) {
						continue;
					}
					break; //No code returned
				}
				if (strError == "WORKSTATION") { //NOXLATE
					if (ClientSessionHelper.TryGetManagerStatus(ref strAskedCode, ref blFirstRequestForCode)) {
						continue;
					}
					break; //No workstation returned
				}
				MessageError.ShowDialog(Translator.GetString("LoginDataNotConfirmed"), ErrorSeverity.Error, oWebService.GetLastError());
				txtPassword.GrabFocus();
				// After a plain login failure the loop ends, so the user fixes the password and
				// presses Continue again.
				break;
			} while (blFirstRequestForCode);
		};
		
		btnCancel.Clicked += (o, args) => {
			dlgSyncUserLogin.Respond(ResponseType.Cancel);
		};
		
		base.InitializeForm();
		this.txtEmail.Text = SyncConfiguration.GetInstance().ICLastEmail;
		this.InitializeFormStrings();
	}
	
	protected override void InitializeFormStrings()
	{
		base.InitializeFormStrings();
		
		dlgSyncUserLogin.Title = Translator.GetString("Login");
		this.lblEmail.SetText(Translator.GetString("EmailOrUsername"));
		this.lblPassword.SetText(Translator.GetString("Password"));
		this.btnRegister.SetChildLabelText(Translator.GetString("Sync.Register"), false);
		this.btnForgottenPassword.SetChildLabelText(Translator.GetString("Sync.ForgottenPassword"), false);
		this.btnOK.SetChildLabelText(Translator.GetString("Continue"), false);
		this.btnCancel.SetChildLabelText(Translator.GetString("Cancel"), false);
	}
}
