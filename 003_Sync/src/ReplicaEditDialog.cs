/*
 * An edit dialog for one replica of a sync group. It loads its layout from a local Glade resource
 * and fills the name field and two mode checkboxes from the ReplicaDescription. On OK it sends the
 * changes to the server through EditReplica. The wipe button notifies the server when the replica
 * is a remote one. For the local replica it stops sync, deletes the replica on the server, wipes
 * local data and deprovisions. The two wipe flags report the outcome to the caller, and
 * CollectEditedReplica copies the widget values back into the same replica object.
 */
using Glade;
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Sync.Common;
using Warehouse.Sync.Common.Exchange;

internal sealed class ReplicaEditDialog : DialogBase
{
	/// <summary>
	/// The replica being edited. Its Id is sent with every server call, the wipe handler may set
	/// IsWipePending on it, and CollectEditedReplica writes the edited values into it.
	/// </summary>
	private readonly ReplicaDescription replica;
	/// <summary>
	/// The group that owns the replica. Its Id is sent with EditReplica, its Replicas list decides
	/// whether Local data only may be turned on, and its Access enables or disables the wipe
	/// button.
	/// </summary>
	private readonly GroupDescription group;

	[Widget]
	private Gtk.Dialog dlgReplicaEdit;
	[Widget]
	private Gtk.Button btnWipe;
	[Widget]
	private Gtk.Button btnOK;
	[Widget]
	private Gtk.Button btnCancel;
	[Widget]
	private Gtk.Label lblDatabase;
	[Widget]
	private Gtk.Entry txtDatabase;
	[Widget]
	private Gtk.CheckButton chkReadOnlyMode;
	[Widget]
	private Gtk.Alignment algReadOnlyMode;
	[Widget]
	private Gtk.CheckButton chkLocalDataOnly;
	[Widget]
	private Gtk.Alignment algLocalDataOnly;

	public ReplicaEditDialog(ReplicaDescription replica, GroupDescription group)
	{
		this.replica = replica;
		this.group = group;
		Initialize();
	}

	/// <summary>
	/// Set to true after a successful remote wipe notification or a successful OK edit. It is never
	/// reset inside this class.
	/// </summary>
	private bool wipeScheduled;

	public bool GetWipeScheduled()
	{
		return wipeScheduled;
	}

	public void SetWipeScheduled(bool value)
	{
		wipeScheduled = value;
	}

	/// <summary>
	/// Set to true only after the local replica has been deleted on the server, its data wiped, and
	/// the deprovisioning step run.
	/// </summary>
	private bool wipeCompleted;

	public bool GetWipeCompleted()
	{
		return wipeCompleted;
	}

	public void SetWipeCompleted(bool value)
	{
		wipeCompleted = value;
	}

	public override Gtk.Dialog DialogControl
	{
		get { return dlgReplicaEdit; }
	}

	protected override bool SaveDialogSettings
	{
		get { return false; }
	}

	protected override void InitializeForm()
	{
		// Every widget field below is used right after this call, so the layout must be loaded
		// first.
		ComponentHelper.LoadLocalGlade(this, "Warehouse.Sync.ReplicaDialog.glade", "Warehouse.Sync.LocalGlade");
		this.dlgReplicaEdit.Icon = FormHelper.LoadImage("ic_warehouse_sync").Pixbuf;

		// set images to native buttons
		this.btnOK.SetChildImage(FormHelper.LoadImage("ic_toolbar_ok"), null);
		this.btnCancel.SetChildImage(FormHelper.LoadImage("ic_toolbar_cancel"), null);

		// on realized
		dlgReplicaEdit.Realized += (object sender, EventArgs e) => {
			// Focus goes to the name field once the dialog has been realized.
			txtDatabase.GrabFocus();
		};

		// wipe button handler
		btnWipe.Clicked += (object sender, EventArgs e) => {
			// confirmation dialog
			using (var dialog = new Message(
				Translator.GetString("Wipe memory database"),
				null,
				string.Format(Translator.GetString("Are your sure you want to wipe memory database {0}?"), replica.Name),
				"ic_warehouse_alert")
			{
				Buttons = MessageButtons.YesNo,
			})
			{
				dialog.DialogControl.Icon = FormHelper.LoadImage("ic_warehouse_exclamation").Pixbuf;
				// Any answer other than Yes, including closing the confirmation, leaves without
				// calling the server.
				if (dialog.Run() != Gtk.ResponseType.Yes)
				{
					return;
				}
			}

			// client managing adapter
			var adapter = ClientSessionHelper.GetClientAdapter(null);

			// Comparing against the local replica id chooses the path. Another replica is only
			// reported to the server through WipeReplica, while the local one is deleted and wiped
			// in this process.
			if (adapter.GetReplicaId(false) != replica.Id) {  // replica to be wiped is not the local one

				// notify server of replica disposal
				var call = new ServiceResponse();
				var client = call.CreateClient();
				// The replica id is sent under GroupOperationIdParameter. DeleteReplica and
				// EditReplica below use the same key.
				call.Execute(
					client.WipeReplica,
					new Dictionary<string, string> {
						{ GroupOperations.GroupOperationIdParameter, replica.Id.ToString() }
					},
					true
				);
				// A communication error gets its own message. Any other error text, or a failed
				// call, shows the server-unavailable message instead. Both cases return without
				// changing the replica.
				var errorMessage = call.ExtractErrorMessage();

				// communication error
				if (errorMessage == ServiceResponse.CommunicationError) {
					using (var errorDialog = new MessageError(
						Translator.GetString("Attempt to send replica dispose notification failed."),
						ErrorSeverity.Error))
					{
						errorDialog.DialogControl.Icon = FormHelper.LoadLocalImage("ic_warehouse_sync").Pixbuf;
						errorDialog.Run();
					}
					return;
				}
				else if (call.HasFailed() || (errorMessage != null)) {
					// show dialog to the user
					using (var dialog = new MessageError(
						Translator.GetString("Replica cannot be disposed when server is not available"),
						ErrorSeverity.Error))
					{
						dialog.DialogControl.Icon = FormHelper.LoadLocalImage("ic_warehouse_sync").Pixbuf;
						dialog.Run();
					}
					return;
				} else {  // success

					// mark replica to be wiped
					replica.IsWipePending = true;
					// success
					using (var dialog = new MessageError(
						Translator.GetString("Server has been successfully notified of replica disposal. Please, restart the application."),
						ErrorSeverity.Notification))
					{
						dialog.DialogControl.Icon = FormHelper.LoadLocalImage("ic_warehouse_sync").Pixbuf;
						dialog.Run();
					}

					// No response is sent to the dialog here, so it stays open. The caller reads
					// this flag after the dialog closes.
					SetWipeScheduled(true);

					return;
				}

			} else {  // replica to be wiped is the local one

				// progress dialog
				using (var dialog = new MessageProgress(
					Translator.GetString("Disposing memory database"),
					Translator.GetString("This may take a few seconds..."),
					icon: "ic_warehouse_sync",
					cancellable: true))
				{
					// The progress dialog is shown before sync stops, so it is visible for the
					// whole delete and deprovision sequence.
					dialog.Show();
					// Sync is stopped before the delete request so no sync run touches the
					// database while it is being removed, and started again below if the request
					// fails.
					SyncManager.StopSync();

					var call = new ServiceResponse();
					var client = call.CreateClient();
					// event handling
					call.AddProgressHandler((s, args) => {
						// progress callback
						dialog.PulseCallback();
					});
					// Each progress event from the call pulses the progress dialog while
					// DeleteReplica runs.
					call.Execute(
						client.DeleteReplica,
						new Dictionary<string, string> {
							{ GroupOperations.GroupOperationIdParameter, replica.Id.ToString() }
						},
						true
					);
					// Any failure, with or without error text, restarts sync and shows the
					// communication-failure message. Local data is left untouched.
					var errorMessage = call.ExtractErrorMessage();

					// any error
					if (call.HasFailed() || (errorMessage != null)) {
						// the replica stays, so its sync runs again
						SyncManager.StartSync();
						using (var errorDialog = new MessageError(
							Translator.GetString("Disposing has failed because of communication failure between client and server."),
							ErrorSeverity.Error))
						{
							errorDialog.DialogControl.Icon = FormHelper.LoadLocalImage("ic_warehouse_sync").Pixbuf;
							errorDialog.Run();
						}
						return;
					}

					// wipe local data and deprovision
					adapter.WipeAllData();
					// Local data is wiped only after the server has accepted the delete.
					// Deprovisioning then reports its progress to the same dialog.
					dialog.Message = Translator.GetString("Deprovisioning ...");
					adapter.Deprovision(dialog.ProgressCallback);
				}

				// success
				using (var dialog = new MessageError(
					Translator.GetString("Memory database must be reinitialized on next synchronization."),
					ErrorSeverity.Notification))
				{
					dialog.DialogControl.Icon = FormHelper.LoadLocalImage("ic_warehouse_sync").Pixbuf;
					dialog.Run();
				}

				// Set only after the progress and notice dialogs have closed. The edit dialog
				// itself receives no response here.
				SetWipeCompleted(true);
			}
		};

		// ok button handler
		btnOK.Clicked += (object sender, EventArgs e) => {
			// validation of inputs
			var database = txtDatabase.Text;
			// A name that is blank or only whitespace stops the save and returns focus to the
			// field.
			if (string.IsNullOrWhiteSpace(database)) {
				// error
				MessageError.ShowDialog(
					Translator.GetString("Property '{0}' cannot be empty."),
					ErrorSeverity.Warning
				);
				txtDatabase.GrabFocus();
				return;
			}
			// The "Read only mode" checkbox maps to ReplicationMode.ReadOnly, and unchecked maps
			// to FullSync. CollectEditedReplica uses the same mapping.
			var mode = chkReadOnlyMode.Active ? ReplicationMode.ReadOnly : ReplicationMode.FullSync;
			var localDataOnly = chkLocalDataOnly.Active;

			// is operation valid

			// check for last own replica - not allowed to create LocalDataOnly for last replica of our own
			if (localDataOnly && !replica.LocalDataOnly) {
				// This check runs only when Local data only is being turned on for a replica that
				// did not have it. If no replica in the group has the local replica's id, the
				// change is refused. Example: the group holds replicas A and B and the local id is
				// C, so it fails; with local id B, it passes.
				var activeAdapter = ClientSessionHelper.GetClientAdapter(null);
				var replicaId = activeAdapter.GetReplicaId(false);
				if (group.Replicas.All(r => r.Id != replicaId)) {
					// local replica is not part of this group
					MessageError.ShowDialog(
						string.Format(Translator.GetString(
							"Cannot set property '{0}' because there are no changes made by local replica in this group."),
							Translator.GetString("Local data only")),
						ErrorSeverity.Warning
					);
					return;
				}
			}

			// update
			var call = new ServiceResponse();
			// Every value goes to the server as a string: the mode by ToString and the flag as
			// True or False. The local replica object is not changed by this call.
			call.Execute(
				call.CreateClient().EditReplica,
				new Dictionary<string, string> {
					{ GroupOperations.GroupIdParameter, group.Id.ToString() },
					{ GroupOperations.UpdateReplicaName, database },
					{ GroupOperations.UpdateMode, mode.ToString() },
					{ GroupOperations.UpdateLocalDataOnly, localDataOnly.ToString() },
					{ GroupOperations.GroupOperationIdParameter, replica.Id.ToString() }
				},
				true
			);

			// any error
			var failed = call.HasFailed();
			// Either error text or a failed call shows the warning and returns without a response,
			// so the dialog stays open for another try.
			if ((call.ExtractErrorMessage() != null) | failed) {
				MessageError.ShowDialog(
					Translator.GetString("Replica database has not been updated."),
					ErrorSeverity.Warning
				);
				return;
			}
			// success
			SetWipeScheduled(true);
			// The Ok response tells the caller the server accepted the edit. The caller can then
			// call CollectEditedReplica to copy the widget values into the replica.
			dlgReplicaEdit.Respond(Gtk.ResponseType.Ok);
		};

		// cancel button handler
		btnCancel.Clicked += (object sender, EventArgs e) => {
			dlgReplicaEdit.Respond(Gtk.ResponseType.Cancel);
		};

		base.InitializeForm();
		InitializeFormStrings();

		// checkbox for read only mode
		chkReadOnlyMode.Active = replica.Mode == ReplicationMode.ReadOnly;
		chkReadOnlyMode.Toggled += OnReadOnlyModeToggled;
		// Calling the handler once with nulls makes the explanation's visibility match the loaded
		// value before the dialog is shown.
		OnReadOnlyModeToggled(null, null);

		// checkbox for local data only
		chkLocalDataOnly.Active = replica.LocalDataOnly;
		chkLocalDataOnly.Toggled += OnLocalDataOnlyToggled;
		OnLocalDataOnlyToggled(null, null);

		// data bind
		txtDatabase.Text = replica.Name;
		// Wipe is allowed only when no wipe is already pending and the group grants ReadWrite
		// access.
		btnWipe.Sensitive = !replica.IsWipePending && group.Access == GroupAccessLevel.ReadWrite;
	}

	private void OnReadOnlyModeToggled(object sender, EventArgs e)
	{
		// Hiding the explanation requests a 10 by 10 size. GTK never makes a window smaller than
		// its content needs, so the dialog shrinks to fit the remaining widgets.
		if (chkReadOnlyMode.Active) { algReadOnlyMode.ShowAll(); } else { algReadOnlyMode.Hide(); dlgReplicaEdit.Resize(10, 10); }
	}

	private void OnLocalDataOnlyToggled(object sender, EventArgs e)
	{
		if (chkLocalDataOnly.Active) { algLocalDataOnly.ShowAll(); } else { algLocalDataOnly.Hide(); dlgReplicaEdit.Resize(10, 10); }
	}

	/// <summary>
	/// Each checkbox gets its explanation twice: once as a tooltip and once as a red wrapped label
	/// placed in its alignment. The toggle handlers show or hide that label.
	/// </summary>
	protected override void InitializeFormStrings() {

		base.InitializeFormStrings();

		// set form title
		dlgReplicaEdit.Title = Translator.GetString("Replica editation");

		// label for database
		lblDatabase.SetText(Translator.GetString("Database:"));

		// checkbox for read only mode
		chkReadOnlyMode.Label = Translator.GetString("Read only mode");
		chkReadOnlyMode.TooltipText = Translator.GetString("If checked, replica is able to download data from other replicas, but is unable to send own data to other replicas.");
		algReadOnlyMode.Add(
			new WrapLabel {
				Markup = new PangoStyle {
						Text = Translator.GetString("If checked, replica is able to download data from other replicas, but is unable to send own data to other replicas."),
						Color = Colors.Red
					}
			});

		// checkbox for local data only
		chkLocalDataOnly.Label = Translator.GetString("Local data only");
		chkLocalDataOnly.TooltipText = Translator.GetString("If checked, only local data are sent to other replicas. Recieved data from other replicas are never propagated to other replicas.");
		algLocalDataOnly.Add(
			new WrapLabel
			{
				Markup = new PangoStyle
				{
					Text = Translator.GetString("If checked, only local data are sent to other replicas. Recieved data from other replicas are never propagated to other replicas."),
					Color = Colors.Red
				}
			});

		// button wipe
		btnWipe.Label = Translator.GetString("Wipe memory database");

		// buttons ok/cancel
		btnOK.SetChildLabelText(Translator.GetString("OK"));
		btnCancel.SetChildLabelText(Translator.GetString("Cancel"));
	}

	/// <summary>
	/// Writes the current widget values into the replica passed to the constructor and returns that
	/// same object. It uses the same checkbox-to-mode mapping that OK sends to the server.
	/// </summary>
	public ReplicaDescription CollectEditedReplica()
	{
		// save back to data object
		replica.Mode = (chkReadOnlyMode.Active) ? ReplicationMode.ReadOnly : ReplicationMode.FullSync;
		replica.LocalDataOnly = chkLocalDataOnly.Active;
		replica.Name = txtDatabase.Text;
		return replica;
	}
}
