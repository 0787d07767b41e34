/*
 * Lists the custom end-of-day reports in a pick-mode chooser and lets the user run, create, edit
 * and delete them. GetAllEntities loads every report into a grid model that is filtered and sorted
 * by name. The New and Edit buttons collect choices through EndOfDayReportDialog, validate and
 * commit the entity, then call OnEntitiesChanged. That override refreshes the base list, rebuilds
 * the report menus and calls CustomEndOfDayReport.Flush. The new, edit and delete rights are read
 * from the restriction tree when the form is initialized.
 */
using System;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.TouchScreen;

internal sealed class CustomEndOfDayReportChooser : ChooseEdit<CustomEndOfDayReport>
{
	public CustomEndOfDayReportChooser()
		: base()
	{
		// Assigned before Initialize runs, so pick mode is already set while the base form is
		// built.
		pickMode = true;
		Initialize();
	}

	/// <summary>
	/// Gives one report name per selected item.
	/// </summary>
	public override string[] SelectedEntitiesText => SelectedItems.Select(x => x.Name).ToArray();

	public override string HelpFile => "configurar-touchscreen";

	protected override void InitializeForm()
	{
		base.InitializeForm();

		Image image = FormHelper.LoadImage("touchscreen-icon");
		dlgChooseEdit.Icon = image.Pixbuf;
		image.Show();

		// The window icon takes only the Pixbuf, so a second Image widget is loaded to be placed
		// into algDialogIcon.
		image = FormHelper.LoadImage("touchscreen-icon");
		algDialogIcon.Add(image);
		image.Show();

		// Each of the new, edit and delete rights is looked up under its own restriction key.
		newAllowed = BusinessDomain.RestrictionTree.HasAccess("new_customEndOfDayReports");
		editAllowed = BusinessDomain.RestrictionTree.HasAccess("edit_customEndOfDayReports");
		deleteAllowed = BusinessDomain.RestrictionTree.HasAccess("delete_customEndOfDayReports");

		btnGroups.Visible = false;
		btnImport.Visible = false;
		btnExport.Visible = false;
		btnGroups.Visible = false;

		grid.WidthRequest = 800;

		InitializeFormStrings();
		InitializeGrid();
	}

	protected override string KeyForKeyboardBindings => "configkiosk";

	protected override void InitializeFormStrings()
	{
		base.InitializeFormStrings();

		dlgChooseEdit.Title = Translator.GetString("Customized reports");

		btnOK.SetChildLabelText(Translator.GetString("Lock in favorites"), false);
		btnCancel.SetChildLabelText(Translator.GetString("Close"), false);
		btnNew.SetChildLabelText(Translator.GetString("report", "Name"), false);
	}

	protected override void InitializeGrid()
	{
		base.InitializeGrid();

		// The grid has a single column bound to CustomEndOfDayReport.Name, at least 70 wide.
		grid.ColumnController = new ColumnController
		{
			new Column(Translator.GetString("Name"), nameof(CustomEndOfDayReport.Name), 1, nameof(CustomEndOfDayReport.Name)) { MinWidth = 70 },
		};

		btnGroups.Active = true;
		btnGroups_Toggled(null, null);
	}

	protected override void GetAllEntities(string filter)
	{
		entities = new BindingListModel<CustomEndOfDayReport>(CustomEndOfDayReport.GetAll(), true);
		entities.FilterProperties.Add(nameof(CustomEndOfDayReport.Name));
		entities.Sort(nameof(CustomEndOfDayReport.Name), SortDirection.Ascending);
	}

	protected override void btnOK_Clicked(object sender, EventArgs e)
	{
		// Only the focused row is run, not the whole selection; with no focused row (index -1)
		// nothing happens.
		var index = grid.FocusedRow;
		if (index < 0)
			return;

		entities[index].Execute();
	}

	protected override void btnNew_Clicked(object sender, EventArgs e)
	{
		// In the type prompt, Ok (labelled General) gives a general report and Yes (labelled
		// Manager) gives a manager report; Cancel or closing the prompt returns before the editor
		// opens.
		var isManager = false;
		using (var reportType = new Message(Translator.GetString("What type of report do you want to create?"), "touchscreen-icon", Translator.GetString("Custom report"), "general-touchscreen"))
		{
			reportType.Buttons = MessageButtons.Ok | MessageButtons.Cancel | MessageButtons.Yes;
			reportType.SetButtonText(MessageButtons.Ok, Translator.GetString("General"));
			reportType.SetButtonText(MessageButtons.Yes, Translator.GetString("Manager"));

			var resultType = reportType.Run();
			if (resultType == ResponseType.Yes)
			{
				isManager = true;
			}
			else if (resultType != ResponseType.Ok)
			{
				return;
			}
		}

		// The second argument is the editor's starting name, the translated "Manager" or
		// "General", in the same position where editing passes the report's current name.
		using (var reportEdit = new EndOfDayReportDialog(isManager, isManager ? Translator.GetString("Manager") : Translator.GetString("General")))
		{
			if (reportEdit.Run() != ResponseType.Ok)
				return;

			// Name comes from the editor's button text and ReportIds from its selected actions.
			var customReport = new CustomEndOfDayReport
			{
				Name = reportEdit.GetButtonText(),
				IsManagerReport = isManager,
				ReportIds = reportEdit.GetSelectedActions(),
			};

			// A failed validation returns before CommitChanges and also skips OnEntitiesChanged,
			// so neither the list nor the menus are refreshed.
			if (!customReport.Validate(FormHelper.SimpleValidationCallback, null))
				return;

			customReport.CommitChanges();
		}

		OnEntitiesChanged(null);
	}

	protected override void btnEdit_Clicked(object sender, EventArgs e)
	{
		var index = grid.FocusedRow;

		if (index < 0)
			return;

		CustomEndOfDayReport customReport;
		// The catch handles a focused row index that lies past the end of the entity list; the
		// method then leaves without editing.
		try
		{
			customReport = entities[index];
		}
		catch (ArgumentOutOfRangeException)
		{
			return;
		}

		// The editor opens with the report's type, name and ids, but only the ids and name are
		// written back, so the manager/general type never changes on edit.
		using (var reportEdit = new EndOfDayReportDialog(customReport.IsManagerReport, customReport.Name, customReport.ReportIds))
		{
			if (reportEdit.Run() != ResponseType.Ok)
				return;

			customReport.ReportIds = reportEdit.GetSelectedActions();
			customReport.Name = reportEdit.GetButtonText();

			if (!customReport.Validate(FormHelper.SimpleValidationCallback, null))
				return;

			customReport.CommitChanges();
		}

		OnEntitiesChanged(null);
	}

	protected override bool DeleteEntity(CustomEndOfDayReport item, System.Collections.Generic.Dictionary<DeletePermission, bool> requireRemoval)
	{
		// Stores the id in the base field selectedId before the report is deleted; the method
		// returns true in every case.
		selectedId = item.Id;

		CustomEndOfDayReport.Delete(item.Id);
		return true;
	}

	protected override bool AskDeleteSingleEntity(CustomEndOfDayReport item)
	{
		using (var dlgAsk = new MessageOkCancel(Translator.GetString("Delete customized report?"), "touchscreen-icon", string.Format(Translator.GetString("Do you want to delete the customized report '{0}'?"), item.Name), "Delete"))
		{
			return dlgAsk.Run() == ResponseType.Ok;
		}
	}

	protected override bool AskDeleteMultipleEntities(int selectionCount)
	{
		using (var dlgAsk = new MessageOkCancel(Translator.GetString("Delete customized reports?"), "touchscreen-icon", string.Format(Translator.GetString("Do you want to delete {0} customized reports?"), selectionCount), "Delete"))
		{
			return dlgAsk.Run() == ResponseType.Ok;
		}
	}

	protected override void OnEntitiesChanged(int? groupId = null)
	{
		// The base refresh runs first, then menus are rebuilt and Flush is called, so each add or
		// edit that commits also updates the report menus.
		base.OnEntitiesChanged(groupId);
		MainMenuExtension.RebuildReportMenus();
		CustomEndOfDayReport.Flush();
	}
}
