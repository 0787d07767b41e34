/*
 * Shows a chooser dialog that lists label templates in a grid with name, phone, email and last
 * entry and reservation date columns, filtered by name. It hides the base dialog's group panel,
 * import and export, and gates new, edit and delete on access rights. It opens SheetEditDialog to
 * create or change a template, then raises OnEntitiesChanged so the list reloads.
 */
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using ListView = Warehouse.Component.ListView;

internal sealed class ItemChooserDialog
	: ChooseEdit<LabelTemplate>
{
	public ItemChooserDialog()
		: base()
	{
		Initialize();

		// Groups are not used: GetEntityGroups returns null, so the group panel and its button are
		// hidden.
		algGridGroups.Visible = false;
		btnGroups.Visible = false;
	}

	public override string[] SelectedEntitiesText
	{
		get
		{
			return this.SelectedItems.Select(item => item.Name).ToArray();
		}
	}

	protected override void InitializeForm()
	{
		base.InitializeForm();
		this.dlgChooseEdit.Icon = FormHelper.LoadImage("guestBook.png").Pixbuf;

		this.InitializeFormStrings();

		// Each button flag follows its own restriction key, checked once when the form is built.
		newAllowed = (BusinessDomain.RestrictionTree.HasAccess("New"));
		editAllowed = BusinessDomain.RestrictionTree.HasAccess("UpdateEntity");
		deleteAllowed = (BusinessDomain.RestrictionTree.HasAccess("EntityManagement"));

		btnImport.Visible = false;
		btnExport.Visible = false;

		InitializeGrid();
	}

	protected override string KeyForKeyboardBindings
	{
		get
		{
			return "ViewData";
		}
	}

	protected override void InitializeFormStrings()
	{
		base.InitializeFormStrings();

		dlgChooseEdit.Title = Translator.GetString("Guest");
		btnNew.SetChildLabelText(Translator.GetString("New", StringResolver.Lookup(-1335694122)));
	}

	protected override void InitializeGrid()
	{
		base.InitializeGrid();

		var columnController = new ListView.ColumnController();
		columnController.Add(new ListView.Column(Translator.GetString("Name"), "Name", 0.3, "Name") { MinWidth = 100 });
		columnController.Add(new ListView.Column(Translator.GetString("MobilePhoneCell"), "MobilePhone", 0.2, "MobilePhone") { MinWidth = 100 });
		columnController.Add(new ListView.Column(Translator.GetString("Email"), "Email", 0.2, "Email") { MinWidth = 100 });
		// The five relative widths sum to 1.0: 0.3 + 0.2 + 0.2 + 0.15 + 0.15.
		columnController.Add(new ListView.Column(Translator.GetString("DateLastEntryLabel"), "DateLastEntry", 1.5 / 10, "DateLastEntry") { MinWidth = 80 });
		columnController.Add(new ListView.Column(Translator.GetString("DateLastReservationLabel"), "DateLastReservation", 1.5 / 10, "DateLastReservation") { MinWidth = 80 });
		grid.ColumnController = columnController;

		grid.RowsDraggable = false;

		ReinitializeGrid(true, null);
	}

	protected override void GetAllEntities(string name)
	{
		// Ignores the name argument; all templates are loaded, and filtering is left to the
		// model's Name filter.
		entities = new BindingListModel<LabelTemplate>(LabelTemplate.GetAll(), true);
		entities.FilterProperties.Add(new[] { "Name" });
		grid.Model = entities;
	}

	protected override void btnEdit_Clicked(object sender, EventArgs e)
	{
		int row = grid.FocusedRow;
		if (row < 0)
			return;
		LabelTemplate entity;
		// The focused row can fall outside the model, so an out-of-range index just leaves the
		// handler.
		try
		{
			entity = entities[row];
		}
		catch (ArgumentOutOfRangeException)
		{
			return;
		}
		// Recorded before the edit dialog runs; a cancelled edit returns without refreshing.
		selectedId = entity.Id;
		using (var dialog = new SheetEditDialog(entity))
			if (((DialogBase)dialog).Run() == ResponseType.Ok)
				dialog.BuildConfig();
			else
				return;

		this.OnEntitiesChanged(null);
	}

	protected override void btnNew_Clicked(object sender, EventArgs e)
	{
		// Cleared first; only a confirmed dialog sets it to the id of the template that
		// BuildConfig returns.
		selectedId = null;
		using (var dialog = new SheetEditDialog(null))
			if (((DialogBase)dialog).Run() == ResponseType.Ok)
				selectedId = dialog.BuildConfig().Id;
			else
				return;
		this.OnEntitiesChanged(null);
	}

	protected override bool DeleteEntity(LabelTemplate entity, Dictionary<DeletePermission, bool> permission)
	{
		// Deletion by id always reports success; the permission map is not consulted.
		selectedId = entity.Id;
		LabelTemplate.DeleteById(entity.Id);
		return true;
	}

	protected override bool AskDeleteSingleEntity(LabelTemplate entity)
	{
		var dialog = new MessageOkCancel(Translator.GetString("ItemIsAboutToDeleteTitle"), null,
			string.Format(Translator.GetString("ItemIsAboutToDeleteMessage"), entity.Name),
			"Delete"
		);
		using (dialog)
			return dialog.Run() == ResponseType.Ok;
	}

	protected override bool AskDeleteMultipleEntities(int entityCount)
	{
		var dialog = new MessageOkCancel(Translator.GetString("AreYouSureTitle"), null,
			string.Format(Translator.GetString("DeleteRelativesConfirmation"), entityCount),
			"Delete"
		);
		using (dialog)
			return dialog.Run() == ResponseType.Ok;
	}

	protected override long[] GetEntityGroups(LabelTemplate item)
	{
		return null;
	}
}
