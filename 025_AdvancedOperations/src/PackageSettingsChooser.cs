/*
 * Shows and edits the PackageSettings list of one BookingProfile inside the ChooseEdit dialog. The
 * grid model wraps profile.PackageSettings, and an item's id is its position in that list. New and
 * Edit open a PackageEditDialog and write its result into the profile list, then call
 * OnEntitiesChanged to refresh the grid. Delete removes an item from the list directly, and Cancel
 * copies the model back into the profile.
 */
using System;
using System.Linq;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.Business;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Component;

internal sealed class PackageSettingsChooser : ChooseEdit<PackageSettings> {
	readonly BookingProfile profile;
	
	public PackageSettingsChooser (BookingProfile bookingProfile):base () {
		// The profile has to be set before Initialize, because GetAllEntities reads its list while
		// the form is being built.
		profile = bookingProfile;
		pickMode = false;
		Initialize ();
	}
	
	public override string[] SelectedEntitiesText { get {
			return SelectedItems.Select (item => item.Name).ToArray ();
		}
}
	
	/// <summary>
	/// Returns every loaded entity rather than only the highlighted rows, so SelectedEntitiesText
	/// names them all.
	/// </summary>
	public override PackageSettings[] SelectedItems { get {
			return entities.ToArray ();
		}
}
	
	protected override void InitializeForm () {
		base.InitializeForm ();
		global::Gtk.Image icon;
		icon = FormHelper.LoadImage (StringResolver.ResolveString(-1290939264));
		dlgChooseEdit.Icon = icon.Pixbuf;
		icon.Show ();
		icon = FormHelper.LoadImage (StringResolver.ResolveString(-1290939160));
		algDialogIcon.Add (icon);
		icon.Show ();
		InitializeFormStrings ();
		btnGroups.Visible = false;
		btnImport.Visible = false;
		btnExport.Visible = false;
		InitializeGrid ();
	}
	
	protected override string KeyForKeyboardBindings { get {
			return StringResolver.ResolveString(-1290938771);
		}
}
	
	protected override void InitializeFormStrings () {
		base.InitializeFormStrings ();
		dlgChooseEdit.Title = Translator.GetString (StringResolver.ResolveString(-1290939152), null);
		btnNew.SetChildLabelText (Translator.GetString (StringResolver.ResolveString(-1290939193), StringResolver.ResolveString(-1290939175)), false);
	}
	
	protected override void InitializeGrid () {
		base.InitializeGrid ();
		// The grid has only a name column. Groups are switched off and the toggle handler is
		// called directly so the grid takes that state.
		grid.ColumnController = new ColumnController { new Column (Translator.GetString (StringResolver.ResolveString(-1290939175), null), StringResolver.ResolveString(-1290938453), 0.2, StringResolver.ResolveString(-1290938453)) { MinWidth = 70 }};
		btnGroups.Active = false;
		btnGroups_Toggled (null, null);
	}
	
	/// <summary>
	/// The id is the entity's position in the model, found by reference, so two settings with equal
	/// values still get different ids.
	/// </summary>
	protected override object GetEntityId (PackageSettings entity) {
		PackageSettings target;
		target = entity;
		return entities.IndexOf (item => ReferenceEquals (item, target));
	}
	
	protected override void GetAllEntities (string filter) {
		// Wraps the profile's own list, and filtering looks at only the one registered property.
		entities = new BindingListModel<PackageSettings> (profile.PackageSettings, true);
		entities.FilterProperties.Add (StringResolver.ResolveString(-1290938453));
	}
	
	/// <summary>
	/// Edit and Delete are enabled only when rows exist and the permission flags allow them.
	/// </summary>
	protected override void RefreshTotalRows () {
		lblRowsValue.SetText (grid.Model.Count.ToString ());
		btnOK.Sensitive = okAllowed;
		if (grid.Model.Count > 0) {
			btnEdit.Sensitive = editAllowed;
			btnDelete.Sensitive = deleteAllowed;
		} else {
			btnEdit.Sensitive = false;
			btnDelete.Sensitive = false;
		}
	}
	
	/// <summary>
	/// Copies the model's current items into the profile before the base cancel logic runs.
	/// </summary>
	protected override void btnCancel_Clicked (object sender, EventArgs args) {
		profile.PackageSettings = entities.ToList ();
		base.btnCancel_Clicked (sender, args);
	}
	
	/// <summary>
	/// The focused row index addresses both the model and profile.PackageSettings, since the model
	/// is built from that list. A negative row or a row outside the model ends the handler.
	/// </summary>
	protected override void btnEdit_Clicked (object sender, EventArgs args) {
		int row;
		row = grid.FocusedRow;
		if (row < 0)
			return ;
		PackageSettings settings;
		try {
			settings = entities [row];
		}
		catch (global::System.ArgumentOutOfRangeException ) {
			return ;
		}
		selectedId = row;
		PackageEditDialog dialog;
		dialog = new PackageEditDialog (settings, profile);
		try {
			// When the dialog is cancelled, the grid is reinitialised and nothing is written. The
			// finally block still disposes the dialog.
			if (dialog.Run () != global::Gtk.ResponseType.Ok) {
				ReinitializeGrid (true);
				return ;
			}
			profile.PackageSettings [row] = dialog.GetSettings ();
		}
		finally {
			if (dialog != null)
				dialog.Dispose ();
		}
		OnEntitiesChanged (null);
	}
	
	protected override void btnNew_Clicked (object sender, EventArgs args) {
		selectedId = null;
		PackageEditDialog dialog;
		dialog = new PackageEditDialog (new PackageSettings (), profile);
		try {
			if (dialog.Run () != global::Gtk.ResponseType.Ok) {
				ReinitializeGrid (true);
				return ;
			}
			profile.PackageSettings.Add (dialog.GetSettings ());
			// Selects the appended item, whose index is the new last position, when the grid
			// refreshes.
			selectedId = profile.PackageSettings.Count - 1;
		}
		finally {
			if (dialog != null)
				dialog.Dispose ();
		}
		OnEntitiesChanged (null);
	}
	
	protected override bool DeleteEntity (PackageSettings entity, global::System.Collections.Generic.Dictionary<DeletePermission, bool> permissions) {
		// Records the position the entity held before it is removed from the profile list.
		selectedId = profile.PackageSettings.IndexOf (entity);
		profile.PackageSettings.Remove (entity);
		return true;
	}
	
	protected override bool AskDeleteSingleEntity (PackageSettings entity) {
		MessageOkCancel dialog;
		// The confirmation names the entity, and only OK allows the delete.
		dialog = new MessageOkCancel (Translator.GetString (StringResolver.ResolveString(-1290939345), null), StringResolver.ResolveString(-1290939264), string.Format (Translator.GetString (StringResolver.ResolveString(-1290939340), null), entity.Name), StringResolver.ResolveString(-1290938522));
		try {
			return dialog.Run () == global::Gtk.ResponseType.Ok;
		}
		finally {
			if (dialog != null)
				dialog.Dispose ();
		}
	}
	
	protected override bool AskDeleteMultipleEntities (int count) {
		MessageOkCancel dialog;
		// The count is formatted into the translated confirmation text.
		dialog = new MessageOkCancel (Translator.GetString (StringResolver.ResolveString(-1290939295), null), StringResolver.ResolveString(-1290939264), string.Format (Translator.GetString (StringResolver.ResolveString(-1290939313), null), count), StringResolver.ResolveString(-1290938522));
		try {
			return dialog.Run () == global::Gtk.ResponseType.Ok;
		}
		finally {
			if (dialog != null)
				dialog.Dispose ();
		}
	}
}
