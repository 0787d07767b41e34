/*
 * Lists the configured servers and lets the user add, edit and delete them. GetAllEntities loads
 * the rows from ServerEntity.GetAll and shows them in three columns, with text filtering on one
 * property. Adding and editing go through ServerEditDialog; after a committed change ServerDomain
 * is restarted and OnEntitiesChanged is raised. Delete first asks ServerEntity.RequestDelete; if
 * allowed, the server is stopped and then its record is deleted. The New, Edit and Delete rights
 * come from BusinessDomain.RestrictionTree, and the group, import and export controls are hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Server;

internal sealed class ServerChooseDialog : ChooseEdit<ServerEntity>
{
	public ServerChooseDialog(bool pickMode = false)
	{
		this.pickMode = pickMode;

		Initialize();

		// This dialog has no groups
		algGridGroups.Visible = false;
		btnGroups.Visible = false;
	}

	/// <summary>
	/// Reports the selected servers by their Name.
	/// </summary>
	public override string[] SelectedEntitiesText =>
		SelectedItems.Select(entity => entity.Name).ToArray();

	protected override void InitializeForm()
	{
		base.InitializeForm();

		var image = FormHelper.LoadLocalImage(StringResolver.Lookup(-1335700484));
		dlgChooseEdit.Icon = image.Pixbuf;
		image.Show();

		image = FormHelper.LoadLocalImage(StringResolver.Lookup(-1335700606));
		algDialogIcon.Add(image);
		image.Show();

		InitializeFormStrings();

		// New needs the access right and at least one entry in ServerDomain.AllServers, so with
		// zero servers adding stays off.
		newAllowed =
			BusinessDomain.RestrictionTree.HasAccess(StringResolver.Lookup(-1335700568)) &&
			ServerDomain.AllServers.Length > 0;
		
		editAllowed = BusinessDomain.RestrictionTree.HasAccess(StringResolver.Lookup(-1335700408));

		deleteAllowed = BusinessDomain.RestrictionTree.HasAccess(StringResolver.Lookup(-1335700427));

		// Hide import and export buttons
		btnImport.Visible = false;
		btnExport.Visible = false;

		InitializeGrid();
	}

	protected override string KeyForKeyboardBindings => StringResolver.Lookup(-1335700272);

	protected override void InitializeFormStrings()
	{
		base.InitializeFormStrings();

		dlgChooseEdit.Title = Translator.GetString(StringResolver.Lookup(-1335700234));
		btnNew.SetChildLabelText(Translator.GetString(StringResolver.Lookup(-1335700232), StringResolver.Lookup(-1335700242)));
	}

	protected override void InitializeGrid()
    {
        base.InitializeGrid();

        // A bool column that shows a translated marker for true and nothing for false, a text
        // column, and a column bound to the filtered property; relative widths 0.1, 0.2 and 0.5
        // with minimums of 70, 200 and 100.
        var cc = new ColumnController
                 {
                     new Column(Translator.GetString(StringResolver.Lookup(-1335700333)), new CellTextLookup<bool>(StringResolver.Lookup(-1335700333))
                                                                                     {
                                                                                         Alignment = Pango.Alignment.Center,
                                                                                         Lookup = new Dictionary<bool, string> { { false, string.Empty }, { true, Translator.GetString(StringResolver.Lookup(-1335700347)) } }
                                                                                     }, 0.1, StringResolver.Lookup(-1335700333))
                     {
                         MinWidth = 70
                     },
                     new Column(Translator.GetString(StringResolver.Lookup(-1335700341)), StringResolver.Lookup(-1335700295), 0.2, StringResolver.Lookup(-1335700295)) { MinWidth = 200 },
                     new Column(Translator.GetString(StringResolver.Lookup(-1335701175)), StringResolver.Lookup(-1335701175), 0.5, StringResolver.Lookup(-1335701175)) { MinWidth = 100 }
                 };

		grid.ColumnController = cc;
		grid.RowsDraggable = false;

		ReinitializeGrid(true, null);
	}

	protected override void GetAllEntities(string filter)
	{
		// Each call builds a fresh model from all servers; search then matches only the one
		// property added to FilterProperties.
		var items = ServerEntity.GetAll();
		entities = new BindingListModel<ServerEntity>(items);

		entities.FilterProperties.Add(StringResolver.Lookup(-1335701175));

		grid.Model = entities;
	}

	protected override void btnEdit_Clicked(object sender, EventArgs e)
	{
		var focused = grid.FocusedRow;
		// A negative row means nothing is focused; an index past the end is caught below and also
		// ends the edit quietly.
		if (focused < 0) return;

		ServerEntity entity;
		try
		{
			entity = entities[focused];
		}
		catch (ArgumentOutOfRangeException)
		{
			return;
		}

		// Set before the dialog runs, so it names this server even if the edit is cancelled.
		selectedId = entity.Id;

		using (var dlg = new ServerEditDialog(entity))
		{
			if (dlg.Run() != ResponseType.Ok)
				return;

			dlg.CommitEntity();
		}

        // Reached only after a commit; Cancel returns above, with no restart and no reload.
        ServerDomain.Restart();

		OnEntitiesChanged();
	}

	protected override void btnNew_Clicked(object sender, EventArgs e)
	{
		// Cleared first, so a cancelled add leaves it null; after OK it takes the id returned by
		// CommitEntity.
		selectedId = null;

		using (var dlg = new ServerEditDialog(null))
		{
			if (dlg.Run() != ResponseType.Ok)
				return;

			selectedId = dlg.CommitEntity().Id;
		}

        ServerDomain.Restart();

		OnEntitiesChanged();
	}

	protected override bool DeleteEntity(ServerEntity entity, Dictionary<DeletePermission, bool> optionalGridContextValues)
	{
		selectedId = entity.Id;

		var permission = ServerEntity.RequestDelete(entity.Id);
		// A refusal returns false after a warning that names the server: relations get one
		// message, while last-record and plain refusal share another. Any other permission falls
		// through to the delete.
		switch (permission)
		{
			case DeletePermission.HasRelations:
                using (var dlg = new MessageError(string.Format(Translator.GetString(StringResolver.Lookup(-1335700141)), entity.Name), null,
                                                                ErrorSeverity.Warning))
				{
                    dlg.DialogControl.Icon = FormHelper.LoadLocalImage(StringResolver.Lookup(-1335700484)).Pixbuf;
					dlg.Run();
				}
				return false;

			case DeletePermission.LastRecord:
			case DeletePermission.No:
                using (var dlg = new MessageError(string.Format(Translator.GetString(StringResolver.Lookup(-1335700208)), entity.Name), null,
                                                  ErrorSeverity.Warning))
				{
                    dlg.DialogControl.Icon = FormHelper.LoadLocalImage(StringResolver.Lookup(-1335700484)).Pixbuf;
					dlg.Run();
				}
				return false;
		}

        // The server is stopped before its record is deleted.
        ServerDomain.StopServer(entity.Id);
		ServerEntity.Delete(entity.Id);

		return true;
	}

	protected override bool AskDeleteSingleEntity(ServerEntity entity)
	{
		using (var dlg = new MessageOkCancel(Translator.GetString(StringResolver.Lookup(-1335700162)),
			null, string.Format(Translator.GetString(StringResolver.Lookup(-1335700182)), entity.Name),
			StringResolver.Lookup(-1335699984)))
		{
            dlg.DialogControl.Icon = FormHelper.LoadLocalImage(StringResolver.Lookup(-1335700484)).Pixbuf;
			// Only OK counts as yes, so closing the dialog also cancels the delete.
			return dlg.Run() == ResponseType.Ok;
		}
	}

	protected override bool AskDeleteMultipleEntities(int count)
	{
		using (var dlg = new MessageOkCancel(Translator.GetString(StringResolver.Lookup(-1335699991)),
			null, string.Format(Translator.GetString(StringResolver.Lookup(-1335700094)),
								count), StringResolver.Lookup(-1335699984)))
		{
            dlg.DialogControl.Icon = FormHelper.LoadLocalImage(StringResolver.Lookup(-1335700484)).Pixbuf;
			return dlg.Run() == ResponseType.Ok;
		}
	}

	/// <summary>
	/// Servers have no groups, which matches the hidden group pane.
	/// </summary>
	protected override long[] GetEntityGroups(ServerEntity selected) => null;
}
