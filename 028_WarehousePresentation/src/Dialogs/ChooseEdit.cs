using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Gtk;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>
	/// Base of the dialogs that list one kind of entity in a grid filtered by a text, and add, edit
	/// and delete them through their own buttons; in pick mode OK answers with the selected
	/// entities. A derived dialog sets pickMode and the allowed actions, then calls Initialize; its
	/// InitializeForm calls InitializeFormStrings and InitializeGrid, whose btnGroups_Toggled call
	/// loads the grid. TGroup is the kind of group the entities are sorted into (EmptyGroup for none).
	/// </summary>
	public abstract class ChooseEdit<T, TGroup> : DialogBase
	{
		protected Dialog dlgChooseEdit;
		protected Alignment algDialogIcon;
		protected Alignment algGridGroups;
		protected Table tblFilter;
		protected Label lblFilter;
		protected Entry txtFilter;
		protected ListView grid;
		protected Viewport viewportHelp;
		protected Label lblHelp;
		/// <summary>The count of the grid's rows, under the filter.</summary>
		protected Label lblRowsValue;
		protected Button btnNew;
		protected Button btnEdit;
		protected Button btnDelete;
		protected ToggleButton btnGroups;
		protected Button btnImport;
		protected Button btnExport;
		protected Button btnOK;
		protected Button btnCancel;
		/// <summary>The left pane beside the grid, and in it the place of a preview of the focused entity.</summary>
		protected HBox hboLeft;
		protected Alignment algPreview;
		protected Alignment algPreviewWidget;
		/// <summary>The buttons a derived dialog adds under the dialog's own.</summary>
		protected VBox vboAddons;

		protected BindingListModel<T> entities;
		/// <summary>The id of the entity the grid selects when it is loaded again.</summary>
		protected long? selectedId;
		protected int? selectedGroupId;
		protected bool pickMode;
		protected bool newAllowed = true;
		protected bool editAllowed = true;
		protected bool deleteAllowed = true;
		protected bool okAllowed = true;
		/// <summary>Whether the dialog was disposed, for work that comes back to it later.</summary>
		protected bool disposed;
		readonly string filter;

		public override Dialog DialogControl
		{
			get { return dlgChooseEdit; }
		}

		/// <summary>The names of the selected entities, as a chooser's caller shows them.</summary>
		public abstract string[] SelectedEntitiesText { get; }

		/// <summary>The entity of the focused row, or the default when no row is focused.</summary>
		protected T SelectedEntity => entities != null && grid.FocusedRow >= 0 && grid.FocusedRow < entities.Count ? entities[grid.FocusedRow] : default (T);

		/// <summary>The selected rows' entities, or the focused row's when none is selected.</summary>
		public virtual T[] SelectedItems
		{
			get
			{
				if (entities == null)
					return new T[0];
				int[] rows = grid.Selection.Count > 0 ? grid.Selection.OrderBy (row => row).ToArray () :
					grid.FocusedRow >= 0 ? new[] { grid.FocusedRow } : new int[0];
				return rows.Where (row => row < entities.Count).Select (row => entities[row]).ToArray ();
			}
		}

		protected ChooseEdit () : this (string.Empty)
		{
		}

		/// <param name="filter">The text the list is filtered by when it opens.</param>
		protected ChooseEdit (string filter)
		{
			this.filter = filter ?? string.Empty;
		}

		protected override void InitializeForm ()
		{
			dlgChooseEdit = new Dialog { Name = "dlgChooseEdit", BorderWidth = 6 };
			algDialogIcon = new Alignment (0.5f, 0.5f, 0, 0) { Name = "algDialogIcon" };
			lblFilter = new Label { Name = "lblFilter", Xalign = 0 };
			txtFilter = new Entry { Name = "txtFilter", Text = filter };
			txtFilter.Changed += txtFilter_Changed;
			tblFilter = new Table (2, 3, false) { Name = "tblFilter", ColumnSpacing = 6, RowSpacing = 4 };
			tblFilter.Attach (lblFilter, 0, 1, 0, 1, AttachOptions.Fill, AttachOptions.Shrink, 0, 0);
			tblFilter.Attach (txtFilter, 1, 3, 0, 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Shrink, 0, 0);
			lblRowsValue = new Label { Name = "lblRowsValue", Xalign = 1 };
			tblFilter.Attach (lblRowsValue, 2, 3, 1, 2, AttachOptions.Fill, AttachOptions.Shrink, 0, 0);
			var hboTop = new HBox (false, 6);
			hboTop.PackStart (algDialogIcon, false, false, 0);
			hboTop.PackStart (tblFilter, true, true, 0);

			algGridGroups = new Alignment (0, 0, 1, 1) { Name = "algGridGroups", NoShowAll = true };
			grid = new ListView { Name = "grid", AllowMultipleSelect = true };
			grid.CellButtonPressEvent += grid_CellButtonPressEvent;
			var vbbButtons = new VButtonBox { Layout = ButtonBoxStyle.Start, Spacing = 4 };
			btnNew = AddButton (vbbButtons, new Button (), "btnNew", btnNew_Clicked);
			btnEdit = AddButton (vbbButtons, new Button (), "btnEdit", btnEdit_Clicked);
			btnDelete = AddButton (vbbButtons, new Button (), "btnDelete", btnDelete_Clicked);
			btnGroups = (ToggleButton) AddButton (vbbButtons, new ToggleButton (), "btnGroups", null);
			btnGroups.Toggled += btnGroups_Toggled;
			btnImport = AddButton (vbbButtons, new Button (), "btnImport", btnImport_Clicked);
			btnExport = AddButton (vbbButtons, new Button (), "btnExport", btnExport_Clicked);
			vboAddons = new VBox (false, 4) { Name = "vboAddons" };
			vbbButtons.PackStart (vboAddons, false, false, 0);
			algPreviewWidget = new Alignment (0, 0, 1, 1) { Name = "algPreviewWidget" };
			algPreview = new Alignment (0, 0, 1, 1) { Name = "algPreview", NoShowAll = true };
			algPreview.Add (algPreviewWidget);
			algPreviewWidget.Show ();
			hboLeft = new HBox (false, 6) { Name = "hboLeft", NoShowAll = true };
			hboLeft.PackStart (algPreview, true, true, 0);
			var hboGrid = new HBox (false, 6);
			hboGrid.PackStart (algGridGroups, false, true, 0);
			hboGrid.PackStart (hboLeft, false, true, 0);
			hboGrid.PackStart (grid, true, true, 0);
			hboGrid.PackStart (vbbButtons, false, false, 0);

			lblHelp = new Label { Name = "lblHelp", Xalign = 0 };
			viewportHelp = new Viewport { Name = "viewportHelp", NoShowAll = true };
			viewportHelp.Add (lblHelp);
			lblHelp.Show ();

			dlgChooseEdit.VBox.Spacing = 6;
			dlgChooseEdit.VBox.PackStart (hboTop, false, true, 0);
			dlgChooseEdit.VBox.PackStart (hboGrid, true, true, 0);
			dlgChooseEdit.VBox.PackStart (viewportHelp, false, true, 0);
			dlgChooseEdit.VBox.ShowAll ();
			// Not response buttons: OK answers only when something is selected.
			btnCancel = AddButton (dlgChooseEdit.ActionArea, new Button (), "btnCancel", btnCancel_Clicked);
			btnOK = AddButton (dlgChooseEdit.ActionArea, new Button (), "btnOK", btnOK_Clicked);
			dlgChooseEdit.ActionArea.ShowAll ();
			btnOK.Visible = pickMode;
			base.InitializeForm ();
		}

		static Button AddButton (Box box, Button button, string name, EventHandler clicked)
		{
			button.Name = name;
			button.Add (new Label ());
			if (clicked != null)
				button.Clicked += clicked;
			box.PackStart (button, false, false, 0);
			return button;
		}

		protected override void InitializeFormStrings ()
		{
			base.InitializeFormStrings ();
			lblFilter.SetText (Translator.GetString ("Filter:"));
			btnNew.SetChildLabelText (Translator.GetString ("New"));
			btnEdit.SetChildLabelText (Translator.GetString ("Edit"));
			btnDelete.SetChildLabelText (Translator.GetString ("Delete"));
			btnGroups.SetChildLabelText (Translator.GetString ("Groups"));
			btnImport.SetChildLabelText (Translator.GetString ("Import"));
			btnExport.SetChildLabelText (Translator.GetString ("Export"));
			btnOK.SetChildLabelText (Translator.GetString ("OK"));
			btnCancel.SetChildLabelText (pickMode ? Translator.GetString ("Cancel") : Translator.GetString ("Close"));
		}

		/// <summary>Sets the grid's columns; the btnGroups_Toggled call that ends it loads the grid.</summary>
		protected virtual void InitializeGrid ()
		{
		}

		/// <summary>Fills <see cref="entities"/> with the entities of <see cref="selectedGroupId"/>.</summary>
		protected abstract void GetAllEntities ();

		/// <summary>Loads the entities again and selects the one of <see cref="selectedId"/>.</summary>
		protected virtual void ReinitializeGrid (bool reinitGroups = true, int? selectedGroup = null)
		{
			selectedGroupId = selectedGroup;
			GetAllEntities ();
			if (entities != null) {
				entities.SetFilter (txtFilter.Text);
				grid.Model = entities;
				SelectFirstRow ();
			}
			RefreshButtons ();
			RefreshTotalRows ();
		}

		/// <summary>Called after the grid was loaded, to show what its rows sum up to.</summary>
		protected virtual void RefreshTotalRows ()
		{
		}

		/// <summary>Selects the row of <see cref="selectedId"/>, or the first row.</summary>
		protected virtual void SelectFirstRow ()
		{
			int row = entities.Count > 0 ? 0 : -1;
			for (int i = 0; selectedId != null && i < entities.Count; i++)
				if (Convert.ToInt64 (GetEntityId (entities[i]) ?? -1) == selectedId)
					row = i;
			grid.Selection.Clear ();
			if (row < 0)
				return;
			grid.Selection.Select (row);
			grid.FocusRow (row);
		}

		/// <summary>The id <see cref="selectedId"/> is compared with: the entity's Id, or null without one.</summary>
		protected virtual object GetEntityId (T entity)
		{
			return typeof (T).GetProperty ("Id")?.GetValue (entity);
		}

		void RefreshButtons ()
		{
			bool any = entities != null && entities.Count > 0;
			btnNew.Sensitive = newAllowed;
			btnEdit.Sensitive = editAllowed && any;
			btnDelete.Sensitive = deleteAllowed && any;
			btnOK.Sensitive = okAllowed && any;
		}

		/// <summary>The groups of the entity, for a dialog whose entities have groups.</summary>
		protected virtual long[] GetEntityGroups (T entity) => null;

		/// <summary>Called after entities were added, changed or deleted.</summary>
		protected virtual void OnEntitiesChanged (int? groupId = null)
		{
			ReinitializeGrid (true, groupId);
		}

		/// <summary>Edit is allowed to a user who may edit the entities or only preview them.</summary>
		protected void CheckForEditOrPreviewAvailability (string editKey, string previewKey)
		{
			editAllowed = BusinessDomain.RestrictionTree.HasAccess (editKey) || BusinessDomain.RestrictionTree.HasAccess (previewKey);
		}

		void txtFilter_Changed (object sender, EventArgs e)
		{
			if (entities == null)
				return;
			entities.SetFilter (txtFilter.Text);
			grid.Model = entities;
			SelectFirstRow ();
			RefreshButtons ();
		}

		/// <summary>Shows or hides the groups beside the grid and loads the grid again.</summary>
		protected void btnGroups_Toggled (object o, EventArgs args)
		{
			algGridGroups.Visible = btnGroups.Active;
			ReinitializeGrid (true, null);
		}

		void grid_CellButtonPressEvent (object sender, CellButtonPressEventArgs args)
		{
			if (args.EventButton.Type != Gdk.EventType.TwoButtonPress)
				return;
			if (pickMode)
				btnOK_Clicked (sender, args);
			else if (btnEdit.Sensitive)
				btnEdit_Clicked (sender, args);
		}

		protected virtual void btnCancel_Clicked (object o, EventArgs args)
		{
			dlgChooseEdit.Respond (ResponseType.Cancel);
		}

		protected virtual void btnOK_Clicked (object o, EventArgs args)
		{
			if (SelectedItems.Length > 0)
				dlgChooseEdit.Respond (ResponseType.Ok);
		}

		protected abstract void btnNew_Clicked (object o, EventArgs args);

		protected abstract void btnEdit_Clicked (object o, EventArgs args);

		protected virtual void btnDelete_Clicked (object o, EventArgs args)
		{
			DeleteSelectedEntities ();
		}

		protected virtual void btnImport_Clicked (object o, EventArgs args)
		{
		}

		protected virtual void btnExport_Clicked (object o, EventArgs args)
		{
		}

		/// <summary>
		/// Asks once for the selected entities, deletes each that may be deleted and loads the grid
		/// again when one was.
		/// </summary>
		protected void DeleteSelectedEntities ()
		{
			T[] selected = SelectedItems;
			if (selected.Length == 0)
				return;
			if (!(selected.Length == 1 ? AskDeleteSingleEntity (selected[0]) : AskDeleteMultipleEntities (selected.Length)))
				return;

			bool deleted = false;
			using (new DbMasterScope (BusinessDomain.DataAccessProvider))
				foreach (T entity in selected)
					deleted |= DeleteEntity (entity);
			if (deleted)
				OnEntitiesChanged ();
		}

		public override void Dispose ()
		{
			disposed = true;
			base.Dispose ();
		}

		/// <summary>Deletes the entity, or tells why it stays; true when it was deleted.</summary>
		protected abstract bool DeleteEntity (T entity);

		protected abstract bool AskDeleteSingleEntity (T entity);

		protected abstract bool AskDeleteMultipleEntities (int count);
	}

	/// <summary>
	/// The list dialog of entities without groups as the later dialogs write it: the entities are
	/// fetched for the filter text, and each deletion gets the answers given so far.
	/// </summary>
	public abstract class ChooseEdit<T> : ChooseEdit<T, EmptyGroup>
	{
		protected ChooseEdit ()
		{
		}

		protected ChooseEdit (string filter) : base (filter)
		{
		}

		protected virtual string KeyForKeyboardBindings => null;

		public override string KeyForKeyboardBingdings => KeyForKeyboardBindings;

		protected sealed override void GetAllEntities ()
		{
			GetAllEntities (txtFilter.Text);
		}

		protected abstract void GetAllEntities (string filter);

		protected sealed override bool DeleteEntity (T entity)
		{
			return DeleteEntity (entity, new Dictionary<DeletePermission, bool> ());
		}

		protected abstract bool DeleteEntity (T entity, Dictionary<DeletePermission, bool> answers);
	}
}
