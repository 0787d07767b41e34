using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>
	/// Asks for a user and a password; Run answers Ok once the password matches, and SelectedUser
	/// is then the user who logged in.
	/// </summary>
	public abstract class UserLoginBase : DialogBase
	{
		public enum LoginAction
		{
			Login,
			// What another user logs in to allow on the touch screen.
			CHANGE_USER,
			AccessItem,
			Correction,
			Discount,
			PermitOperation,
			// An owner confirms a deletion of personal data (the Hub's privacy log).
			Authorize,
			// An owner confirms joining the database to a sync group.
			Sync,
			// An operator or manager logs in to run the end-of-day reports.
			CloseOperator,
			// A manager logs in where the logged in user may not go on.
			ForceManagerLogin,
			// A user logs in again to allow a tool after which the program restarts (delete period, database copy).
			ApplicationExit,
			// A user logs in again to allow switching the database to another currency.
			CurrencySwitch
		}

		public User SelectedUser { get; protected set; }

		/// <summary>
		/// The dialog of the first login add-in at /Warehouse/Presentation/Dialogs/UserLogin (by
		/// Order) that supports the action; where none does, or its dialog fails (logged), the
		/// program's own.
		/// </summary>
		public static UserLoginBase Create (LoginAction action)
		{
			foreach (IUserLogin login in PresentationDomain.GetAddins<IUserLogin> ("/Warehouse/Presentation/Dialogs/UserLogin").OrderBy (l => l.Order)) {
				UserLoginBase dialog = null;
				PresentationDomain.RunAddin (() => dialog = login.SupportsLoginAction (action) ? login.CreateDialog (action) : null);
				if (dialog != null)
					return dialog;
			}
			return new UserLogin (action);
		}
	}

	public class UserLogin : UserLoginBase
	{
		readonly Dialog dlgUserLogin;
		readonly ComboBox cboUser = ComboBox.NewText ();
		readonly Entry txtPassword = new Entry { Visibility = false, ActivatesDefault = true };
		readonly Label lblError = new Label ();
		readonly User [] users;

		public override Dialog DialogControl
		{
			get { return dlgUserLogin; }
		}

		public UserLogin (LoginAction action)
		{
			users = User.GetAll ().ToArray ();
			dlgUserLogin = new Dialog { Name = "dlgUserLogin", BorderWidth = 6, Resizable = false };
			dlgUserLogin.Icon = FormHelper.LoadImage ("Icons.User16.png").Pixbuf;
			foreach (User user in users)
				cboUser.AppendText (user.Name);
			cboUser.Active = users.Length > 0 ? 0 : -1;

			Table table = new Table (3, 2, false) { RowSpacing = 6, ColumnSpacing = 6, BorderWidth = 6 };
			table.Attach (new Label (Translator.GetString ("User:")) { Xalign = 0 }, 0, 1, 0, 1);
			table.Attach (cboUser, 1, 2, 0, 1);
			table.Attach (new Label (Translator.GetString ("Password:")) { Xalign = 0 }, 0, 1, 1, 2);
			table.Attach (txtPassword, 1, 2, 1, 2);
			table.Attach (lblError, 0, 2, 2, 3);
			foreach (IUserLoginMessageProvider provider in PresentationDomain.GetAddins<IUserLoginMessageProvider> ("/Warehouse/Presentation/Dialogs/UserLoginMessageProvider"))
				PresentationDomain.RunAddin (() => {
					if (provider.TryGetMessage (out string message, out ErrorSeverity _))
						dlgUserLogin.VBox.PackStart (new Label (message) { Name = "lblLoginMessage", Wrap = true }, false, true, 0);
				});
			dlgUserLogin.VBox.PackStart (table, true, true, 0);
			dlgUserLogin.VBox.ShowAll ();
			dlgUserLogin.AddButton (Stock.Cancel, ResponseType.Cancel);
			// Not a response button: OK answers only once the password matches.
			Button btnOK = new Button (Stock.Ok) { Name = "btnOK", CanDefault = true };
			dlgUserLogin.ActionArea.PackStart (btnOK);
			btnOK.Show ();
			dlgUserLogin.Default = btnOK;
			btnOK.Clicked += btnOK_Clicked;
			Initialize ();
			InitializeFormStrings ();
		}

		protected override void InitializeFormStrings ()
		{
			base.InitializeFormStrings ();
			dlgUserLogin.Title = string.Format ("{0} - {1}", DataHelper.ProductFullName, Translator.GetString ("Login"));
		}

		void btnOK_Clicked (object sender, System.EventArgs e)
		{
			User user = cboUser.Active < 0 ? null : users [cboUser.Active];
			if (user == null || !user.CheckPassword (txtPassword.Text)) {
				lblError.Text = Translator.GetString ("Invalid user name or password!");
				txtPassword.GrabFocus ();
				return;
			}
			SelectedUser = user;
			dlgUserLogin.Respond (ResponseType.Ok);
		}
	}
}
