/*
 * Shows a group's user accesses as a two-column Gtk table. Each row holds a user's name with its
 * level, and a button that calls RemoveAccess. A last row offers "Add a new user" when the group's
 * Access is at most Administrator. The handlers run modal dialogs or a DeleteGroupUser service
 * call, write the change into group.Accesses and then call RebuildTable, which clears every child
 * and rebuilds the rows from group.Accesses. While a dialog is open, openAccessDialog makes
 * RebuildTable do nothing. When the logged-in user removes their own access, subscribers added
 * through AddChangedHandler are notified instead of a rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Gtk;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;
using Warehouse.Sync.Common;
using MessageButtons = Warehouse.Business.MessageButtons;
using Warehouse.Presentation;

/// <summary>
/// Group user access list
/// </summary>
internal sealed class AccessListTable : Table
{
	#region Fields

	private GroupDescription group;
	/// <summary>
	/// Maps each level to its display text and is filled once in the constructor; levels missing
	/// from it get no level text in the name cell.
	/// </summary>
	private readonly Dictionary<GroupAccessLevel, string> accessLevels;
	/// <summary>
	/// Set while a dialog started from a row or the add button runs, so RebuildTable returns at
	/// once and leaves the current buttons in place until the handler ends.
	/// </summary>
	private bool openAccessDialog;
	/// <summary>
	/// Raised by RemoveAccess when the removed user name equals the logged-in user's email; the
	/// table is not rebuilt in that case.
	/// </summary>
	private EventHandler yourselfRemoved;

	#endregion

	#region Constructors and destructors

	/// <inheritdoc />
	public AccessListTable (GroupDescription group) : base (1, 3, false)
	{
		this.group = group;
		this.accessLevels = AccessDescription.GetAllAccessLevels ().ToDictionary (pair => pair.Key, pair => pair.Value);

		this.RebuildTable ();
	}

	#endregion

	#region Public methods

	/// <summary>
	/// Adds a handler without a lock: the combined delegate is stored only if the field still holds
	/// the value it was built from, and otherwise the loop retries with the newer value.
	/// </summary>
	public void AddChangedHandler (EventHandler handler)
	{
		EventHandler prev, current = this.yourselfRemoved;
		do
		{
			prev      = current;
			EventHandler combination = (EventHandler) Delegate.Combine (prev, handler);
			current = Interlocked.CompareExchange<EventHandler> (ref this.yourselfRemoved, combination, prev);
		} while (current != prev);
	}

	/// <summary>
	/// Uses the same compare-and-retry loop as AddChangedHandler, but stores the delegate with the
	/// handler taken out.
	/// </summary>
	public void RemoveChangedHandler (EventHandler handler)
	{
		EventHandler prev, current = this.yourselfRemoved;
		do
		{
			prev      = current;
			EventHandler removal = (EventHandler) Delegate.Remove (prev, handler);
			current = Interlocked.CompareExchange<EventHandler> (ref this.yourselfRemoved, removal, prev);
		} while (current != prev);
	}

	/// <summary>
	/// Updates this list by the given group.
	/// </summary>
	public void SetGroup (GroupDescription group)
	{
		this.group = group;
		this.RebuildTable ();
	}

	#endregion

	#region Private methods

	private void RebuildTable ()
	{
		// While a dialog is open the table keeps its current rows; the handler rebuilds after it
		// resets the flag.
		if (this.openAccessDialog)
			return;

		// Walks the children from the end so that removing one does not shift those still to
		// visit. All three handlers are unhooked from every button, which has no effect for
		// handlers a button never had.
		for (int i = this.Children.Length - 1; i >= 0; i--)
		{
			Widget child = this.Children [i];

			if (child is Button button)
			{
				button.Clicked -= this.AddNewAccess;
				button.Clicked -= this.ProposeAccess;
				button.Clicked -= this.RemoveAccess;
			}

			this.Remove (child);
			child.Destroy ();
		}

		// Rows are attached at index NRows, and Gtk grows the table on each Attach past its end.
		// Resetting to 1 puts the first access in row 1, the next in row 2, and so on, with row 0
		// left empty.
		this.NRows = 1;

		foreach (AccessDescription access in this.group.Accesses)
		{
			this.AddAccess (access);
			}

		this.AddClosingWidget ();
	}

	private void AddAccess (AccessDescription access)
	{
		Widget label      = this.BuildNameLabel (access);
		uint   currentRow = this.NRows;

		// The name is a clickable button only when the group's Access is at most Administrator and
		// at most this access's Level. Equal levels pass; a row whose Level is below the group's
		// Access gets a plain label.
		if (this.group.Access <= GroupAccessLevel.Administrator && this.group.Access <= access.Level)
		{
			Button nameButton = new Button (label) { Relief = ReliefStyle.None };
			nameButton.Data ["Access"]  = access;
			nameButton.Clicked         += this.ProposeAccess;
			nameButton.ShowAll ();
			this.Attach (nameButton, 0, 1, currentRow, currentRow + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 1);
		}
		else
		{
			label.ShowAll ();
			this.Attach (label, 0, 1, currentRow, currentRow + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 5, 6);
		}

		Button button = new Button { Label = Translator.GetString ("Change") };
		button.Data ["Access"] = access;
		button.Clicked        += this.RemoveAccess;
		button.Show ();
		this.Attach (button, 1, 2, currentRow, currentRow + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 1);

		// Above Administrator the button stays visible but cannot be clicked.
		if (this.group.Access > GroupAccessLevel.Administrator)
			button.Sensitive = false;
	}

	private void AddClosingWidget ()
	{
		// Groups whose Access is above Administrator get no add row.
		if (this.group.Access > GroupAccessLevel.Administrator)
			return;

		uint  currentRow = this.NRows;
		Label dummy      = new Label ();
		dummy.Show ();
		this.Attach (dummy, 0, 1, currentRow, currentRow + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 1);

		Button button = new Button { Label = Translator.GetString ("Add a new user") };
		button.Clicked += this.AddNewAccess;
		button.Show ();
		this.Attach (button, 1, 2, currentRow, currentRow + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 1);
	}

	private Widget BuildNameLabel (AccessDescription access)
	{
		Label nameLabel = new Label
		{
			Xalign    = 0,
			Markup    = new PangoStyle { Text = access.UserName, Bold = true },
			Ellipsize = Pango.EllipsizeMode.End
		};

		HBox box = new HBox ();
		box.PackStart (nameLabel, true, true, 0);

		// The small level text appears only for levels found in accessLevels.
		if (this.accessLevels.TryGetValue (access.Level, out string accessLevel))
		{
			Label accessLabel = new Label { Markup = "<small>" + accessLevel + "</small>" };
			box.PackEnd (accessLabel, false, true, 0);
		}

		return box;
	}

	private void ProposeAccess (object sender, EventArgs e)
	{
		if (!(sender is Button button))
			return;

		try
		{
			this.openAccessDialog = true;
			AccessDescription access = (AccessDescription) button.Data ["Access"];

			// Finds the row's position in the array by comparing with ==. A cancelled dialog
			// returns through both finally blocks, so the flag is reset and no rebuild happens.
			int index = -1;
			for (int i = 0; i < this.group.Accesses.Length; i++)
				if (access == this.group.Accesses [i])
				{
					index = i;
					break;
				}

			SyncUserEditDialog dialog = new SyncUserEditDialog (access, this.group.Id);
			try
			{
				if ((int) dialog.Run () != (int) ResponseType.Ok)
					return;

				access = dialog.GetAccessDescription ();
			}
			finally
			{
				dialog.Dispose ();
			}

			// Writes the edited description back into the same slot of the group's array.
			this.group.Accesses [index] = access;
		}
		finally
		{
			this.openAccessDialog = false;
		}

		// Runs after the flag is cleared, because RebuildTable returns early while it is set.
		this.RebuildTable ();
	}

	private void RemoveAccess (object sender, EventArgs e)
	{
		if (!(sender is Button button))
			return;

		AccessDescription access = (AccessDescription) button.Data ["Access"];

		try
		{
			this.openAccessDialog = true;
			using (Message dialog = new Message (
				Translator.GetString ("Confirm access removal"),
				null,
				string.Format (Translator.GetString ("Are you sure you want to remove the permission {0} from the group?"), access.UserName),
				StringResources.GetString (-1678077371)) { Buttons = MessageButtons.YesNo })
			{
				dialog.DialogControl.Icon = FormHelper.LoadImage (StringResources.GetString (-1678070362)).Pixbuf;
				if ((int) dialog.Run () != (int) ResponseType.Yes)
					return;
			}

			ServiceResponse response = new ServiceResponse ();
			// Calls DeleteGroupUser with the user name and the group id as two named parameters.
			response.Execute (response.CreateClient ().DeleteGroupUser, new Dictionary<string, string>
				{
					{ StringResources.GetString (-1678069007), access.UserName },
					{ StringResources.GetString (-1678077782), this.group.Id.ToString () }
				}, true);

			string error = response.ExtractErrorMessage ();
			// One specific error text gets its own message, and any other error or failed response
			// gets a general one. In both cases the table is left as it was.
			if (error != null && error == StringResources.GetString (-1678069088))
			{
				MessageError.ShowDialog (string.Format (Translator.GetString (StringResources.GetString (-1678110979)), access.UserName), ErrorSeverity.Normal);
				return;
			}

			if (response.HasFailed () || error != null)
			{
				MessageError.ShowDialog (string.Format (Translator.GetString (StringResources.GetString (-1678111054)), access.UserName), ErrorSeverity.Normal);
				return;
			}
		}
		finally
		{
			this.openAccessDialog = false;
		}

		// Removing the logged-in user's own access raises yourselfRemoved and leaves the rows
		// unchanged.
		if (access.UserName == ClientConfiguration.LoggedInUserEmail)
		{
			this.yourselfRemoved?.Invoke (this, e);
			return;
		}

		// Except drops the removed entry and, being a set operation, also merges any entries that
		// compare equal.
		this.group.Accesses = this.group.Accesses.Except (new [] { access }).ToArray ();
		this.RebuildTable ();
	}

	private void AddNewAccess (object sender, EventArgs e)
	{
		try
		{
			this.openAccessDialog = true;

			AccessDescription access;
			SyncUserEditDialog dialog = new SyncUserEditDialog (null, this.group.Id);
			try
			{
				if ((int) dialog.Run () != (int) ResponseType.Ok)
					return;

				access = dialog.GetAccessDescription ();
			}
			finally
			{
				dialog.Dispose ();
			}

			// Union appends the new access unless an equal one is already present; a cancelled
			// dialog returns before this line.
			this.group.Accesses = this.group.Accesses.Union (new [] { access }).ToArray ();
		}
		finally
		{
			this.openAccessDialog = false;
		}

		this.RebuildTable ();
	}

	#endregion
}
