/*
 * A dialog for the logged-in sync user's profile, loaded from a Glade resource. It shows the
 * user's database groups, lets the user add a database, switch offline mode on or off, change the
 * password, and open the online operations view. The profile is fetched on a background thread
 * once the window is mapped. While it loads, a spinner fills algMain; a SyncGroupsPanel then
 * replaces it. The panel's group-changed event reloads the profile and refreshes button
 * visibility. The dialog closes with Close, or with Apply after a password change.
 */
using Glade;
using Gtk;
using System;
using System.Linq;
using System.Threading;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Licensing;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Sync;
using Warehouse.Sync.Common;

internal sealed class ManageDatabasesDialog : DialogBase
{
	/// <summary>
	/// Used only on the first profile load, as the flag that creates the item-selection control;
	/// later reloads pass false.
	/// </summary>
	private readonly bool itemSelectionRequest;

	[Widget]
	private Dialog dlgManageMain;

	[Widget]
	private Alignment algMain;

	[Widget]
	private Button btnClose;

	[Widget]
	private Button btnAddDatabase;

	[Widget]
	private Button btnEnableOfflineMode;

	[Widget]
	private Button btnDisableOfflineMode;

	[Widget]
	private Button btnUser;

	private UserProfileDescription profileDescription;

	private SyncGroupsPanel itemSelectControl;

	/// <summary>
	/// Set from the create-database dialog and reported by HasSelection; it is never reset.
	/// </summary>
	private bool logoutRequested;

	public ManageDatabasesDialog (bool itemSelectionRequest)
	{
		this.itemSelectionRequest = itemSelectionRequest;
		Initialize ();
	}

	public bool HasSelection ()
	{
		return logoutRequested;
	}

	public override Dialog DialogControl => dlgManageMain;

	protected override void InitializeForm ()
	{
		ComponentHelper.LoadLocalGlade (this, "Warehouse.Sync.RsGe.Dialogs.Manage.ManageDialog.glade");

		dlgManageMain.Icon = FormHelper.LoadLocalImage (Resources.ManageDialogTitleLogoImage).Pixbuf;

		btnClose.SetChildImage (FormHelper.LoadImage ("window-close.svg"));
		btnAddDatabase.SetChildImage (FormHelper.LoadImage ("list-add.svg"));
		btnEnableOfflineMode.SetChildImage (FormHelper.LoadImage ("list-add.svg"));
		btnDisableOfflineMode.SetChildImage (FormHelper.LoadImage ("list-remove.svg"));

		base.InitializeForm ();

		// The profile load waits until the window is mapped, so the spinner appears inside a
		// visible dialog.
		dlgManageMain.Mapped += (object sender, EventArgs e) =>
		{
			dlgManageMain.ExposeEvent += dlgManageMain_ExposeEvent;
			LoadProfile (itemSelectionRequest, true);
		};

		btnAddDatabase.Clicked += btnAddDatabase_Clicked;
		// Button visibility is refreshed only when the licensed login succeeds; a failed or
		// cancelled login leaves the buttons as they were.
		btnEnableOfflineMode.Clicked += (sender, e) =>
		{
			if (AppAccessManager.TryLicensedLogin ())
			{
				UpdateControlsState ();
			}
		};
		btnDisableOfflineMode.Clicked += btnDisableOfflineMode_Clicked;

		Menu menu = new Menu ();
		ImageMenuItem miHistory = new ImageMenuItem (Translator.GetString ("View operations online"));
		miHistory.Image = FormHelper.LoadImage ("document-open-recent.svg");
		miHistory.Activated += (sender, e) =>
		{
			// The stored access token is appended unescaped straight after the configured URL.
			ComponentHelper.OpenUrlInBrowser (Config.OperationsOnlineViewUrl + SyncConfiguration.GetInstance ().ICAccessToken);
		};
		menu.Append (miHistory);
		ImageMenuItem miChangePassword = new ImageMenuItem (Translator.GetString ("Change password"));
		miChangePassword.Image = FormHelper.LoadImage ("dialog-password.svg");
		miChangePassword.Activated += btnChangePassword_Clicked;
		menu.Append (miChangePassword);
		menu.ShowAll ();
		btnUser.Clicked += (sender, e) =>
		{
			menu.Popup ();
		};

		btnClose.Clicked += (sender, e) =>
		{
			dlgManageMain.Respond (ResponseType.Close);
		};
		InitializeFormStrings ();

		UpdateControlsState ();
	}

	private void dlgManageMain_ExposeEvent (object o, ExposeEventArgs args)
	{
		// Centering is applied once, 500 ms after the first expose; returning false stops the
		// timer. Removing the handler keeps later exposes from scheduling it again.
		GLib.Timeout.Add (500, () =>
		{
			dlgManageMain.WindowPosition = WindowPosition.Center;
			return false;
		});
		dlgManageMain.ExposeEvent -= dlgManageMain_ExposeEvent;
	}

	protected override void InitializeFormStrings ()
	{
		base.InitializeFormStrings ();
		UpdateDialogTitle ();
		btnClose.SetChildLabelText (Translator.GetString ("Close"));
		btnAddDatabase.SetChildLabelText (Translator.GetString ("Add database"));
		btnEnableOfflineMode.SetChildLabelText ("Enable offline mode");
		btnDisableOfflineMode.SetChildLabelText ("Disable offline mode");
	}

	private void UpdateDialogTitle ()
	{
		// The generic resource title is used when either name is blank; otherwise the title shows
		// the user's full name.
		dlgManageMain.Title = string.IsNullOrWhiteSpace (ClientConfiguration.LoggedInUserFirstName) || string.IsNullOrWhiteSpace (ClientConfiguration.LoggedInUserLastName) ? Translator.GetString (Resources.ManageDialogTitle) : string.Format (Translator.GetString ("Manage - {0} {1}"), ClientConfiguration.LoggedInUserFirstName, ClientConfiguration.LoggedInUserLastName);
		btnUser.SetChildLabelText (ClientConfiguration.LoggedInUserEmail);
	}

	private void LoadProfile (bool createItemSelectControl, bool restoreSelectedControl)
	{
		Widget control = algMain.Child;
		ValuePair activeItemSelection = null;
		if (control != null)
		{
			// View state is saved only from a SyncGroupsPanel and only when asked, so the rebuilt
			// panel can restore the same selection.
			if (control is SyncGroupsPanel selectControl && restoreSelectedControl)
			{
				activeItemSelection = selectControl.SaveViewState ();
			}

			algMain.Remove (control);
			algMain.LeftPadding = 0;
			algMain.RightPadding = 0;
			control.Destroy ();
		}

		Image loaderAnimImg = FormHelper.LoadAnimation ("indeterminate-progress-75x75.gif");
		loaderAnimImg.Show ();
		algMain.Add (loaderAnimImg);

		profileDescription = null;
		// The fetch runs off the UI thread while this loop waits in 50 ms slices and pumps UI
		// events, so the spinner keeps animating. The method still returns only after
		// profileDescription is set.
		AutoResetEvent profileLoadedEvent = new AutoResetEvent (false);
		DataHelper.FireAndForget (() =>
		{
			profileDescription = ClientSessionHelper.GetUserProfile (null, true, true, true);
			profileLoadedEvent.Set ();
		});
		while (!profileLoadedEvent.WaitOne (50))
		{
			ComponentHelper.ProcessUIEvents ();
		}

		algMain.Remove (loaderAnimImg);
		loaderAnimImg.Destroy ();

		itemSelectControl = new SyncGroupsPanel (profileDescription, dlgManageMain, createItemSelectControl);
		itemSelectControl.RestoreViewState (activeItemSelection);
		// A group change rebuilds the whole panel; the event's flag decides whether the current
		// selection is carried over.
		itemSelectControl.AddGroupChangedHandler ((object sender, FlagEventArgs e) =>
		{
			LoadProfile (false, e.GetEnabled ());
			UpdateControlsState ();
		});
		itemSelectControl.Show ();
		algMain.Add (itemSelectControl);
	}

	private void UpdateControlsState ()
	{
		// Add database is shown only when the client has no replica id, a database is connected,
		// and the sync state is not Disconnected.
		Guid? databaseReplicaId = ((IClientSyncAdapter)ClientSessionHelper.GetClientAdapter (null))?.GetReplicaId (false);
		btnAddDatabase.Visible = !databaseReplicaId.HasValue && BusinessDomain.IsDatabaseConnected && DatabaseSyncManager.GetState () != ConnectionMode.Disconnected;
		bool isOfflineModeUsed = DatabaseSyncManager.CanSyncReplica ();
		// When replica sync is possible, exactly one of the two offline buttons shows: Disable if
		// a replica id exists, Enable otherwise. When it is not possible, neither shows.
		bool isOfflineModeManuallyEnabled = isOfflineModeUsed && DatabaseSyncManager.HasReplicaId ();
		btnEnableOfflineMode.Visible = isOfflineModeUsed && !isOfflineModeManuallyEnabled;
		btnDisableOfflineMode.Visible = isOfflineModeUsed && isOfflineModeManuallyEnabled;
	}

	private void btnChangePassword_Clicked (object sender, EventArgs e)
	{
		ServiceResponse response = new ServiceResponse ();
		response.Execute (new Func<byte[], byte[], byte[], byte[]> (response.CreateClient ().ResetRegistrationPassword), new System.Collections.Generic.Dictionary<string, string> { { "email", ClientConfiguration.LoggedInUserEmail } }, true);

		string error = response.ExtractErrorMessage ();
		// A non-null message other than "OK" counts as failure even when the call itself did not
		// fail.
		if (response.HasFailed () || error != null && error != "OK")
		{
			MessageError.ShowDialog (Translator.GetString ("Send password change request error"), ErrorSeverity.Error, response.GetLastError (), MessageButtons.Close);
			return;
		}

		// On success the access token is cleared and the logged-in user is reloaded before Apply
		// closes the dialog.
		SyncConfiguration.GetInstance ().ICAccessToken = string.Empty;
		ClientConfiguration.LoadLoggedInUser (null);
		dlgManageMain.Respond (ResponseType.Apply);
	}

	private void btnAddDatabase_Clicked (object sender, EventArgs e)
	{
		// The flag passed to the create dialog is true only when the profile already has at least
		// one group.
		using (SyncGroupCreateDialog createDatabaseDialog = new SyncGroupCreateDialog (profileDescription != null && profileDescription.Groups != null && profileDescription.Groups.Length != 0)) {
			if (createDatabaseDialog.Run () != ResponseType.Ok) {
				return;
			}
			logoutRequested = createDatabaseDialog.IsGroupCreated ();
		}

		LoadProfile (false, true);
		Guid? replicaId = SyncManager.GetReplicaId2 ();
		if (profileDescription?.Groups != null && replicaId.HasValue)
		{
			// After the reload, the page of the group holding the current replica is selected. For
			// example, index 2 with 3 pages selects page 2; the guard skips indexes beyond the
			// page count.
			int newDatabaseGroupIndex = profileDescription.Groups.IndexOf ((GroupDescription group) => group.Replicas.Any ((ReplicaDescription replica) => replica.Id == replicaId));
			if (itemSelectControl.GetPageCount () > newDatabaseGroupIndex)
			{
				itemSelectControl.SetCurrentPageIndex (newDatabaseGroupIndex);
			}
		}

		UpdateControlsState ();
	}

	private void btnDisableOfflineMode_Clicked (object sender, EventArgs e)
	{
		// Disabling requires an owner login; button visibility is refreshed only when that login
		// succeeds.
		if (AppAccessManager.TryOwnerLogin ())
		{
			UpdateControlsState ();
		}
	}
}
